/*
 * Code-behind for a list box item in the error state. It clears its subtask selection when the
 * mediator sends ClearSelection with a non-null argument. A left double-click over the designated
 * grid runs the retry button's command.
 */
using System.Windows.Controls;
using System.Windows.Input;
using VideoDownloader.Common.Mediator;
using VideoDownloader.Tools;

namespace VideoDownloader.CustomControls.MultiTaskItemTemplates
{
    public partial class MultiTrackListBoxItemError
    {
        public MultiTrackListBoxItemError()
        {
            InitializeComponent();
            Mediator<ViewModelMessage>.Instance.Register(ClearSelection, ViewModelMessage.ClearSelection);
        }

        private void ClearSelection(object obj)
        {
            if (obj != null)
                subtaskListbox.SelectedItems.Clear();
        }

        private void ExecuteActiveButtonCommand()
        {
            // The guard skips a missing or disabled command instead of throwing or running it.
            if (RetryBtn.Command != null && RetryBtn.Command.CanExecute(null))
                RetryBtn.Command.Execute(null);
        }

        private void UserControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (gridForMouseDoubleClick.IsMouseOver && e.ChangedButton == MouseButton.Left)
            {
                ExecuteActiveButtonCommand();
            }
        }
    }
}
