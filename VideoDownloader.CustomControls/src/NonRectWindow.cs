using System.Windows;

namespace VideoDownloader.CustomControls
{
    /// <summary>
    /// Base of the program's windows; its look comes from the window styles in VideoDownloader.Themes.
    /// </summary>
    public class NonRectWindow : BaseCustomWindow
    {
        /// <summary>
        /// Shows the window again in its normal state, e.g. after it was minimized or hidden to the tray.
        /// </summary>
        public void Restore()
        {
            Show();
            WindowState = WindowState.Normal;
        }
    }
}
