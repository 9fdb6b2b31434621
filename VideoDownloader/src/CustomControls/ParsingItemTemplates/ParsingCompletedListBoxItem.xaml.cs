/*
 * Code-behind for a parsing-stage list box item user control that loads its XAML and passes
 * left-button double-clicks to ExecuteActiveButtonCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VideoDownloader.Tools;
using VideoDownloader.CustomControls.ParsingItemTemplates;

namespace VideoDownloader.CustomControls.ParsingItemTemplates
{
    /// <summary>
    /// ParsingCompletedListBoxItem.xaml 的交互逻辑
    /// </summary>
    public partial class ParsingCompletedListBoxItem : UserControl
    {
        public ParsingCompletedListBoxItem()
        {
            InitializeComponent();
        }

        private void ExecuteActiveButtonCommand()
        {
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Right or middle double-clicks fall through without any call.
            if (e.ChangedButton == MouseButton.Left)
            {
                ExecuteActiveButtonCommand();
            }
        }
    }
}
