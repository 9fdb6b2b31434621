/*
 * Code-behind for the options window, hosting the add-account drop-out and the proxy password box.
 * The drop-out opens at the centre of the add-account button and is hidden by account-creation,
 * account-view-close and CloseDropOut messages, by presses outside it, by window moves and by tab
 * switches. The proxy password is loaded from UserSettings here and written back on each change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VideoDownloader.Common.Mediator;
using VideoDownloader.CustomControls;
using VideoDownloader.Settings;
using VideoDownloader.Tools;
using VideoDownloader.ViewModels;

namespace VideoDownloader.Views {
    /// <summary>
    /// Логика взаимодействия для OptionsView.xaml
    /// </summary>
    public partial class Options  {

        public Options() {
            InitializeComponent ();
            Style = (Style)TryFindResource ("MyWindowStyle");
            MouseDown += OptionsMouseDown;
            LocationChanged += OptionsLocationChanged;
            tabControl.SelectionChanged += TabControlSelectionChanged;
            Mediator<ViewModelMessage>.Instance.Register(AddAccountConfirmed, ViewModelMessage.AccountCreation);
            Mediator<ViewModelMessage>.Instance.Register(AddAccountCancelled, ViewModelMessage.AccountViewClose);
            Mediator<ViewModelMessage>.Instance.Register(CloseDropOut, ViewModelMessage.CloseDropOut);
            // A PasswordBox exposes no bindable password, so the stored proxy password is copied
            // in by hand.
            pbProxyPassword.Password = UserSettings.Instance.Proxy.Password;
        }

        void AddAccountCancelled (object obj) {
            CloseDropOut (null);
        }

        void AddAccountConfirmed (object obj) {
            CloseDropOut (null);
        }

        void BtnAddAccountClick (object sender, RoutedEventArgs e) {
            Point coordinates = btnAddAccount.TranslatePoint (new Point(), this);
            // Placement is the button's centre in window coordinates: a button at (200, 100) sized
            // 80x24 gives (240, 112).
            Point placementPoint = new Point (coordinates.X + btnAddAccount.ActualWidth / 2.0, coordinates.Y + btnAddAccount.ActualHeight / 2.0);
            addAccountDropOut.PlacementPoint = placementPoint;
            // This window is registered for CloseDropOut too, so the broadcast comes before
            // IsShown is set, keeping its own drop-out from being hidden again.
            Mediator<ViewModelMessage>.Instance.NotifyColleagues (ViewModelMessage.CloseDropOut, this);
            addAccountDropOut.IsShown = true;
        }

        void CloseDropOut (object obj) {
            addAccountDropOut.IsShown = false;
        }

        void DropOutIsClosing (object sender) {
            // CanClose is cleared before hiding, and an EditAccountViewModel data context gets its
            // login and password reset; any other context is left untouched.
            addAccountDropOut.CanClose = false;
            addAccountDropOut.IsShown = false;
            EditAccountViewModel context = addAccountDropOut.DataContext as EditAccountViewModel;
            if (context != null) {
                context.ResetLoginPassword();
            }
        }

        static void OptionsLocationChanged (object sender, EventArgs e) {
            Mediator<ViewModelMessage>.Instance.NotifyColleagues (ViewModelMessage.CloseDropOut, null);
        }

        void OptionsMouseDown (object sender, MouseButtonEventArgs e) {
            if (!addAccountDropOut.IsMouseOver) {
                CloseDropOut (null);
            }
        }

        void ProxyPasswordChanged (object sender, RoutedEventArgs e) {
            UserSettings.Instance.Proxy.Password = pbProxyPassword.Password;
        }

        static void TabControlSelectionChanged (object sender, SelectionChangedEventArgs e) {
            // SelectionChanged bubbles up from selectors inside the tabs, so only changes whose
            // source is a TabControl close drop-outs and announce the tab switch.
            if (e.Source is TabControl) {
                Mediator<ViewModelMessage>.Instance.NotifyColleagues (ViewModelMessage.CloseDropOut, null);
                Mediator<ViewModelMessage>.Instance.NotifyColleagues (ViewModelMessage.SettingsTabSelectionChanged, null);
            }
        }
    }
}
