/*
 * Code-behind for the login window: it applies the window style, reports the Caps Lock state
 * through the view-model mediator at start-up and after every key release, and copies the password
 * box text into LoginViewModel.Password on each change, taking it back when the box is shown
 * again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VideoDownloader.Common.Mediator;
using VideoDownloader.CustomControls;
using VideoDownloader.Settings;
using VideoDownloader.Tools;

namespace VideoDownloader.Views {
    /// <summary>
    /// Логика взаимодействия для LoginView.xaml
    /// </summary>
    public partial class LoginView {

        public LoginView() {
            InitializeComponent ();
            Style = (Style)TryFindResource ("MyWindowStyle");
            // Sent once at construction so the Caps Lock state is known before the first key
            // release.
            SendCapsLockStatus();
            tbLogin.Focus();
        }

        void NonRectWindowKeyUp (object sender, KeyEventArgs e) {
            SendCapsLockStatus();
        }

        void PasswordChanged (object sender, RoutedEventArgs e) {
            ((ViewModels.LoginViewModel)DataContext).Password = pbPassword.Password;
        }

        /// <summary>
        /// The box takes back the password, perhaps edited as plain text, when it is shown again.
        /// </summary>
        void PasswordVisibleChanged (object sender, DependencyPropertyChangedEventArgs e) {
            if (pbPassword.IsVisible) {
                pbPassword.Password = ((ViewModels.LoginViewModel)DataContext).Password;
            }
        }

        static void SendCapsLockStatus() {
            Mediator<ViewModelMessage>.Instance.NotifyColleagues (ViewModelMessage.CapsChanged, Console.CapsLock);
        }
    }
}
