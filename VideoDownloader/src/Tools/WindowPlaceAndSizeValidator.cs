using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VideoDownloader.Tools
{
    public static class WindowPlaceAndSizeValidator
    {
        /// <summary>
        /// Keeps a saved window placement usable on the current screens: the size is cut to the
        /// primary working area, and a window whose title bar would not be on any screen is
        /// centred on the primary one.
        /// </summary>
        public static void ValidateStartPlaceAndSize(ref double left, ref double top, ref double width, ref double height)
        {
            Rectangle primary = Screen.PrimaryScreen.WorkingArea;
            width = Math.Min(width, primary.Width);
            height = Math.Min(height, primary.Height);

            var titleBar = new Rectangle((int)left, (int)top, (int)width, 30);
            if (!Screen.AllScreens.Any(screen => screen.WorkingArea.IntersectsWith(titleBar)))
            {
                left = primary.Left + (primary.Width - width) / 2;
                top = primary.Top + (primary.Height - height) / 2;
            }
        }
    }
}
