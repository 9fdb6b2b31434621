using System.Windows;
using System.Windows.Input;
using VideoDownloader.Common.Commands;
using VideoDownloader.Common.Mediator;
using VideoDownloader.Common.Tools;
using VideoDownloader.Common.ViewModels;
using VideoDownloader.Interface;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Settings;
using VideoDownloader.Tools;

namespace VideoDownloader.ViewModels
{
    /// <summary>
    /// The login prompt for a private video on one site. Logging in sends LoginApplied with the
    /// entered Account (kept in the saved accounts when asked to), cancelling sends LoginCanceled;
    /// either closes the prompt.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// Every account this prompt produces belongs to this site.
        /// </summary>
        private readonly SiteID _site;
        private DelegateCommand _cancelCommand;
        private bool _isCapsLockOn;
        private bool _isPasswordShowed;
        private bool _isRememberPassword;
        private string _login = string.Empty;
        private DelegateCommand _loginCommand;
        private string _password = string.Empty;

        public LoginViewModel(SiteID site)
        {
            _site = site;
            // LoginView reports the Caps Lock state as a boxed bool.
            Mediator<ViewModelMessage>.Instance.Register(capsLock => IsCapsLockOn = (bool)capsLock, ViewModelMessage.CapsChanged);
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel)); }
        }

        public bool IsCapsLockOn
        {
            get { return _isCapsLockOn; }
            set
            {
                _isCapsLockOn = value;
                OnPropertyChanged("IsCapsLockOn");
            }
        }

        public bool IsPasswordShowed
        {
            get { return _isPasswordShowed; }
            set
            {
                _isPasswordShowed = value;
                OnPropertyChanged("IsPasswordShowed");
            }
        }

        public bool IsRememberPassword
        {
            get { return _isRememberPassword; }
            set
            {
                _isRememberPassword = value;
                OnPropertyChanged("IsRememberPassword");
            }
        }

        public string Login
        {
            get { return _login; }
            set
            {
                // Null is stored as an empty string, so CanApplyLogin and the Account built from
                // the fields never see null.
                _login = value ?? string.Empty;
                OnPropertyChanged("Login");
            }
        }

        public ICommand LoginCommand
        {
            // Login needs a character that is not whitespace. The password only has to be
            // non-empty, so spaces are accepted.
            get { return _loginCommand ?? (_loginCommand = new DelegateCommand(ApplyLogin, CanApplyLogin)); }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value ?? string.Empty;
                OnPropertyChanged("Password");
            }
        }

        private void ApplyLogin()
        {
            var account = new Account(Login, Password, _site);
            var accounts = UserSettings.Instance.Accounts;
            // The settings are written to the registry only when an account is actually added. A
            // duplicate, as decided by Account equality, is neither added nor saved.
            if (IsRememberPassword && accounts != null && !accounts.Contains(account))
            {
                accounts.Add(account);
                UserSettings.Instance.SaveToRegistry();
            }

            // The prompt closes before listeners hear of the login. The account is sent whether or
            // not it was remembered.
            CloseView();
            Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.LoginApplied, account);
        }

        private void Cancel()
        {
            CloseView();
            // Cancelling carries no payload.
            Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.LoginCanceled, null);
        }

        private bool CanApplyLogin()
        {
            return !string.IsNullOrWhiteSpace(Login) && !string.IsNullOrEmpty(Password);
        }

        private void CloseView()
        {
            // If no window is registered for this view model, nothing is closed, but the message
            // is still sent.
            Window view = ViewRegistry.Instance.GetView(this);
            if (view != null)
            {
                view.Close();
            }
        }
    }
}
