/*
 * Code-behind for a finished list box item. A ClearSelection mediator message with a non-null
 * argument empties the subtask selection. A left double-click over the designated grid runs the
 * open-folder link's command if that command can execute.
 */
using System.Windows.Input;
using VideoDownloader.Common.Mediator;
using VideoDownloader.Tools;

namespace VideoDownloader.CustomControls.MultiTaskItemTemplates
{
    public partial class MultiTrackListBoxItemFinished
    {
        public MultiTrackListBoxItemFinished()
        {
            InitializeComponent();
            Mediator<ViewModelMessage>.Instance.Register(ClearSelection, ViewModelMessage.ClearSelection);
        }

        private void ClearSelection(object obj)
        {
            if (obj != null)
                subtaskListbox.SelectedItems.Clear();
        }

        private void UserControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // IsMouseOver limits the double-click to that grid rather than the whole control.
            if (gridForMouseDoubleClick.IsMouseOver && e.ChangedButton == MouseButton.Left)
            {
                if (openFolderLink.Command != null && openFolderLink.Command.CanExecute(null))
                    openFolderLink.Command.Execute(null);
            }
        }
    }
}
