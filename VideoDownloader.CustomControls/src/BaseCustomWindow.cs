using System.Windows;
using VideoDownloader.CustomControls.Tools;

namespace VideoDownloader.CustomControls
{
    /// <summary>
    /// A window that can fade out before it closes.
    /// </summary>
    public class BaseCustomWindow : Window
    {
        /// <summary>
        /// Fades the window out, then closes it.
        /// </summary>
        public void AnimatedClose()
        {
            AnimationTools.FadeOut(this, Close);
        }
    }
}
