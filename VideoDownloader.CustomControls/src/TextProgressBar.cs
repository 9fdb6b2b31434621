using System.Windows.Controls;

namespace VideoDownloader.CustomControls
{
    /// <summary>
    /// The progress bar of the task rows.
    /// </summary>
    public class TextProgressBar : ProgressBar
    {
    }
}
