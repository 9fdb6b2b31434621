/*
 * Code-behind for the error list box item; constructing it only loads its XAML.
 */
using System.Windows;

namespace VideoDownloader.CustomControls.MultiTaskItemTemplates
{
    public partial class ErrorMultiTrackListBoxItem
    {
        public ErrorMultiTrackListBoxItem()
        {
            InitializeComponent();
        }
    }
}
