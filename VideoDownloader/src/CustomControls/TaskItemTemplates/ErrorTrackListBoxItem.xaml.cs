/*
 * Code-behind for the list item of a failed download, where a left double-click runs the retry
 * button's command, the same action as clicking it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VideoDownloader.CustomControls.Tools;
using VideoDownloader.Interface;
using VideoDownloader.Model;
using VideoDownloader.Model.Tasks;
using VideoDownloader.PopUps;
using VideoDownloader.Properties;
using VideoDownloader.Resources;
using VideoDownloader.ViewModels;

namespace VideoDownloader.CustomControls.TaskItemTemplates
{
	/// <summary>
	/// Interaction logic for ErrorTrackListBoxItem.xaml
	/// </summary>
	public partial class ErrorTrackListBoxItem : UserControl
	{
		public ErrorTrackListBoxItem()
		{
			InitializeComponent();
		}

		private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Any other mouse button, a missing command, or a command that refuses to run leaves
			// the double-click without effect.
			if (e.ChangedButton == MouseButton.Left && RetryBtn.Command != null && RetryBtn.Command.CanExecute(null))
			{
				RetryBtn.Command.Execute(null);
			}
		}
	}
}
