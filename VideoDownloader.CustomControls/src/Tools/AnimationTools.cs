using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace VideoDownloader.CustomControls.Tools
{
    public static class AnimationTools
    {
        private static readonly TimeSpan FadeDuration = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// Animates the element's opacity to zero and calls <paramref name="completed"/> at the end.
        /// </summary>
        public static void FadeOut(UIElement element, Action completed)
        {
            var animation = new DoubleAnimation(0.0, FadeDuration);
            animation.Completed += (sender, e) => completed();
            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }
    }
}
