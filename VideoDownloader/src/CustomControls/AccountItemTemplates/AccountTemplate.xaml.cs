/*
 * Code-behind for an account item whose edit button opens a drop-out panel. A click places the
 * drop-out at the button's centre in window coordinates, sends EditAccountDownload through the
 * mediator, and then shows it. The entered, not-entered and EditAccountDownload messages each hide
 * the drop-out through CloseDropOut.
 */
using System.Windows;
using System.Windows.Controls;
using VideoDownloader.Common.Mediator;
using VideoDownloader.Common.ViewModels;
using VideoDownloader.Tools;

namespace VideoDownloader.CustomControls.AccountItemTemplates
{
    public partial class AccountTemplate : UserControl
    {
        #region Constructor

        public AccountTemplate()
        {
            InitializeComponent();
            Mediator<ViewModelMessage>.Instance.Register(EditAccountConfirmed, ViewModelMessage.AccountDataEntered);
            Mediator<ViewModelMessage>.Instance.Register(EditAccountCancelled, ViewModelMessage.AccountDataNotEntered);
            Mediator<ViewModelMessage>.Instance.Register(CloseDropOut, ViewModelMessage.EditAccountDownload);
        }
        #endregion

        private void CloseDropOut(object obj)
        {
            editAccountDropOut.IsShown = false;
        }

        private void DropOutIsClosing(object sender)
        {
            editAccountDropOut.CanClose = false;
            editAccountDropOut.IsShown = false;
        }

        private void EditAccountButtonClick(object sender, RoutedEventArgs e)
        {
            var parent = GetParentWindow();
            var posRelativeMain = btnEditAccount.TranslatePoint(new Point(), parent);
            // The point is the button's centre moved 6 pixels down; a button at (100,40) sized
            // 20x10 gives (110,51).
            var pointOnWindow = new Point(posRelativeMain.X + btnEditAccount.ActualWidth / 2, posRelativeMain.Y + btnEditAccount.ActualHeight / 2 + 6);
            editAccountDropOut.PlacementPoint = pointOnWindow;
            // This is sent before IsShown is set because EditAccountDownload is handled by
            // CloseDropOut; showing the drop-out afterwards keeps this one open.
            Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.EditAccountDownload, this);
            editAccountDropOut.IsShown = true;
        }

        private void EditAccountCancelled(object obj)
        {
            CloseDropOut(null);
        }

        private void EditAccountConfirmed(object obj)
        {
            CloseDropOut(null);
        }

        private Window GetParentWindow()
        {
            return Window.GetWindow(this);
        }
    }
}
