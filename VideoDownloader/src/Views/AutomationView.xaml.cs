using System.Windows.Controls;
using System.Windows.Forms;
using VideoDownloader.ViewModels;
using Localization = VideoDownloader.Resources.Resources;

namespace VideoDownloader.Views
{
    /// <summary>
    /// One-click download settings on the main window: on or off, the quality and the folder.
    /// Its DataContext is the AutomationViewModel that MainView receives.
    /// </summary>
    public partial class AutomationView
    {
        public AutomationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The last folder entry is the browse entry: picking it asks for a folder, which is put
        /// first in the list and selected; cancelling goes back to the folder chosen before.
        /// </summary>
        private void CmbFolderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as AutomationViewModel;
            if (viewModel == null || cmbFolder.SelectedItem as string != Localization.SSAudioBrowseDots)
            {
                return;
            }

            string previous = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as string : null;
            var dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                if (!viewModel.OutputFolders.Contains(dialog.SelectedPath))
                {
                    viewModel.OutputFolders.Insert(0, dialog.SelectedPath);
                }

                previous = dialog.SelectedPath;
            }

            Dispatcher.BeginInvoke(new System.Action(() => viewModel.SelectedFolder = previous));
        }
    }
}
