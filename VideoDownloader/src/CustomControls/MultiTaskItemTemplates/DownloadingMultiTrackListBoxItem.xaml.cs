/*
 * Code-behind for a list box item user control whose constructor only loads its XAML, so this
 * class adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using VideoDownloader.Tools;
using VideoDownloader.CustomControls.MultiTaskItemTemplates;

namespace VideoDownloader.CustomControls.MultiTaskItemTemplates
{
    /// <summary>
    /// DownloadingMultiTrackListBoxItem.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadingMultiTrackListBoxItem : UserControl
    {
        public DownloadingMultiTrackListBoxItem()
        {
            InitializeComponent();
        }
    }
}
