using System.Windows.Controls;

namespace VideoDownloader.CustomControls
{
    /// <summary>
    /// A menu item of a group of which one is checked; the owner sets IsChecked on Click.
    /// </summary>
    public class RadioMenuItem : MenuItem
    {
    }
}
