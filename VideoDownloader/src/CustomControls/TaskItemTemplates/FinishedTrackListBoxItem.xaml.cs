/*
 * Code-behind for a finished track list box item that turns a left double-click into running
 * either the play link's command or the open-folder link's command, chosen from link state and the
 * bound TaskViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VideoDownloader.ViewModels;
using VideoDownloader.CustomControls.TaskItemTemplates;

namespace VideoDownloader.CustomControls.TaskItemTemplates
{
    /// <summary>
    /// FinishedTrackListBoxItem.xaml 的交互逻辑
    /// </summary>
    public partial class FinishedTrackListBoxItem : UserControl
    {
        public FinishedTrackListBoxItem()
        {
            InitializeComponent();
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton==MouseButton.Left)
            {
                // Assumes DataContext is a TaskViewModel: another type throws InvalidCastException
                // and null throws NullReferenceException. Short-circuiting means the cast is
                // reached only when playLink is enabled.
                if (playLink.IsEnabled && ((TaskViewModel)DataContext).IsSingleVideoTask)//打开视频文件
                {
                    if (playLink.Command != null)
                    {
                        playLink.Command.Execute(null);
                    }
                }
                else if (openFolderLink.IsEnabled)
                {
                    if (openFolderLink.Command != null)
                    {
                        openFolderLink.Command.Execute(null);
                    }
                }
            }
        }
    }
}
