/*
 * Code-behind for a parsing-error list box item that loads its XAML, sets a preview image from a
 * packed resource, and lets a left double-click run the retry button's command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VideoDownloader.Tools;
using VideoDownloader.CustomControls.ParsingItemTemplates;
using System.Windows.Media.Imaging;

namespace VideoDownloader.CustomControls.ParsingItemTemplates
{
    /// <summary>
    /// ParsingErrorListBoxItem.xaml 的交互逻辑
    /// </summary>
    public partial class ParsingErrorListBoxItem : UserControl
    {
        public ParsingErrorListBoxItem()
        {
            InitializeComponent();

            // The pack URI points into the VideoDownloader.Resources assembly, so that assembly
            // must be referenced and hold the image, or construction fails.
            _previewBlue.Source = BitmapFrame.Create(new Uri("pack://application:,,,/VideoDownloader.Resources;Component/Resources/preview_blue.png"));
        }

        private void ExecuteActiveButtonCommand()
        {
            // Runs with a null parameter and only when a command is bound and CanExecute agrees;
            // otherwise the double-click does nothing.
            if (retryBtn.Command != null && retryBtn.Command.CanExecute(null))
                retryBtn.Command.Execute(null);
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                ExecuteActiveButtonCommand();
            }
        }
    }
}
