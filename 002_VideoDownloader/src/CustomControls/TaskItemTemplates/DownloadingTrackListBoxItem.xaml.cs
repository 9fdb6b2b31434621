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

		private void ExecuteActiveButtonCommand()
		{
		}

		private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if(e.ChangedButton == MouseButton.Left)
				ExecuteActiveButtonCommand();
		}

		#endregion
	}
}
