using System;
using System.Linq;

namespace VideoDownloader.Model.Utils
{
    public static class AspectUtils
    {
        private static readonly int[] StandardHeights = { 240, 360, 480, 720, 1080 };

        /// <summary>
        /// The standard frame height (240, 360, 480, 720 or 1080) nearest to the size's height as a
        /// 16:9 frame would have it, so a wide 1920x800 video counts as 1080.
        /// </summary>
        public static int GetStandardHeight(VideoSize size)
        {
            int height = Math.Max(size.Height, size.Width * 9 / 16);
            return StandardHeights.OrderBy(h => Math.Abs(h - height)).First();
        }
    }
}
