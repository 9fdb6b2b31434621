/*
 * Shows a drop-out panel under the centre of a label when a hyperlink is clicked, announcing it
 * through the mediator first; CloseDropOut hides it again.
 */
using System.Windows;
using System.Windows.Controls;

using VideoDownloader.Resources;
using VideoDownloader.SupportedSite;
using VideoDownloader.Tools;
using VideoDownloader.Common.Mediator;

namespace VideoDownloader.CustomControls.ParsingItemTemplates {
    public partial class CaptureErrorPlayVideoItem : UserControl
    {
        public CaptureErrorPlayVideoItem()
        {
            this.InitializeComponent();
        }

        private void CloseDropOut(object obj)
        {
            dropOutWhatToDo.IsShown = false;
        }

        private Window GetParentWindow()
        {
            return Window.GetWindow(this);
        }

        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            Window window = GetParentWindow();

            var labelPosition = lblWhatToDo.TranslatePoint(new Point(0, 2), window);

            // Centre of the label in window coordinates, moved 6 further down; e.g. a label at
            // (100,50) sized 80×20 gives (140,68) once the 2-unit starting offset is added.
            var desiredPosition = new Point(labelPosition.X + lblWhatToDo.ActualWidth / 2, labelPosition.Y + lblWhatToDo.ActualHeight / 2 + 6);

            dropOutWhatToDo.PlacementPoint = desiredPosition;

            // Sent before the drop-out is shown, with this control as the sender.
            Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.DropOutHasShown, this);
            
            dropOutWhatToDo.IsShown = true;
        }

    }

}
