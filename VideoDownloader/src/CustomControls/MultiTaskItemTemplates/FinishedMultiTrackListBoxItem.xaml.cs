/*
 * Code-behind for the finished list box item; constructing it only loads its XAML layout.
 */
using System.Windows;

namespace VideoDownloader.CustomControls.MultiTaskItemTemplates
{
    public partial class FinishedMultiTrackListBoxItem
    {
        public FinishedMultiTrackListBoxItem()
        {
            InitializeComponent();
        }
    }
}
