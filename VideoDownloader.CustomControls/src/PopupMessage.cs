using System.Windows;

namespace VideoDownloader.CustomControls
{
    /// <summary>
    /// Base of the popup message window; its look comes from PopupMessageStyle in VideoDownloader.Themes.
    /// </summary>
    public class PopupMessage : Window
    {
    }
}
