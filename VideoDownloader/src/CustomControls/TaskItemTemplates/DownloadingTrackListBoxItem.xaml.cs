/*
 * Code-behind for the list item of a download in progress. A left double-click anywhere on the
 * control runs the command of whichever play or pause button is currently visible and allowed to
 * run, so the gesture acts like pressing that button.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace VideoDownloader.CustomControls.TaskItemTemplates
{
	/// <summary>
	/// Interaction logic for DownloadingTrackListBoxItem.xaml
	/// </summary>
	public partial class DownloadingTrackListBoxItem : UserControl
	{
		#region Members

		#endregion

		#region Constructors

		public DownloadingTrackListBoxItem()
		{
			InitializeComponent();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Play is tested first. If neither button is visible with a command that can execute,
		/// nothing runs.
		/// </summary>
		private void ExecuteActiveButtonCommand()
		{
			if (PlayButton.Visibility == Visibility.Visible &&
				PlayButton.Command != null && PlayButton.Command.CanExecute(null))
				PlayButton.Command.Execute(null);
			else if (PauseButton.Visibility == Visibility.Visible &&
				PauseButton.Command != null && PauseButton.Command.CanExecute(null))
				PauseButton.Command.Execute(null);
		}

		private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if(e.ChangedButton == MouseButton.Left)
				ExecuteActiveButtonCommand();
		}

		#endregion
	}
}
