/*
 * Backs the dialog for adding or editing a site account. It copies the given account's login and
 * password into editable fields, keeps the original as NotChangedAccount, and offers the site
 * choices from AccountType.SupportedAccountTypes. The commands report the outcome to other view
 * models through the Mediator, passing this instance so the receivers can read the edited values
 * back through Account. Cancel either clears the fields of a new account or rolls an edited one
 * back to NotChangedAccount.
 */
#region using directives

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using VideoDownloader.Common.Commands;
using VideoDownloader.Common.Mediator;
using VideoDownloader.Common.ViewModels;
using VideoDownloader.Interface;
using VideoDownloader.Model;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Resources;
using VideoDownloader.Settings;
using VideoDownloader.Tools;

#endregion

namespace VideoDownloader.ViewModels
{
    public class EditAccountViewModel : ViewModelBase
    {
        private readonly bool _isNewAccount;
        /// <summary>
        /// Chosen once in SetHeaderText, depending on whether the dialog adds or edits.
        /// </summary>
        private readonly string _editAccountHeaderText = Resources.Resources.WndHeaderEditAccount;
        private readonly string _newAccountHeaderText = Resources.Resources.WndBtnAddAccount;

        private string _accountPassword;
        private DelegateCommand _cancelAccountAdditionCommand;
        private DelegateCommand _changePasswordVisibilityCommand;
        private DelegateCommand _confirmAccountAdditionCommand;
        private string _headerText;
        private bool _isPasswordShowed;
        private string _login;
        private AccountType _selectedAccountType;

        public EditAccountViewModel(Account account, bool isNewAccount)
        {
            _login = account.Login;
            _accountPassword = account.Password;
            NotChangedAccount = account;
            _isNewAccount = isNewAccount;
            // Writes the field directly, so no change notification is raised while the object is
            // still being built.
            SetHeaderText();

            IsPasswordShowed = false;

            AccountTypes = new ObservableCollection<AccountType>(AccountType.SupportedAccountTypes);

            // An account with SiteID.None leaves the selection null; GetAccountType also yields
            // null for a site missing from the supported list.
            if (account.Site != SiteID.None)
            {
                SelectedAccountType = GetAccountType(account.Site);
            }
        }

        public Account Account
        {
            // Built fresh on every read from the current login, password and selected site, so it
            // never shares state with NotChangedAccount.
            get { return new Account(_login, _accountPassword, Site); }
        }

        public string AccountPassword
        {
            get { return _accountPassword; }
            set
            {
                _accountPassword = value;
                OnPropertyChanged("AccountPassword");
            }
        }

        public ObservableCollection<AccountType> AccountTypes { get; set; }

        public ICommand CancelAccountAdditionCommand
        {
            get
            {
                return _cancelAccountAdditionCommand ??
                       (_cancelAccountAdditionCommand = new DelegateCommand(CancelAccountAddition));
            }
        }

        public ICommand ChangePasswordVisibilityCommand
        {
            get
            {
                return _changePasswordVisibilityCommand ??
                       (_changePasswordVisibilityCommand = new DelegateCommand(() => IsPasswordShowed = !IsPasswordShowed));
            }
        }

        public ICommand ConfirmAccountAdditionCommand
        {
            get
            {
                return _confirmAccountAdditionCommand ??
                       (_confirmAccountAdditionCommand = new DelegateCommand(ConfirmAccountAddition));
            }
        }

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                if (_headerText == value)
                    return;
                _headerText = value;
                OnPropertyChanged("HeaderText");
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

        public string Login
        {
            get { return _login; }
            set
            {
                if (_login == value)
                    return;
                _login = value;
                OnPropertyChanged("Login");
            }
        }

        public Account NotChangedAccount { get; private set; }

        public AccountType SelectedAccountType
        {
            get { return _selectedAccountType; }
            set
            {
                if (_selectedAccountType == value)
                    return;
                _selectedAccountType = value;
                OnPropertyChanged("SelectedAccountType");
            }
        }

        private SiteID Site
        {
            // With nothing selected, the site reported is SiteID.Unknown rather than None.
            get { return SelectedAccountType == null ? SiteID.Unknown : SelectedAccountType.Site; }
        }

        private void CancelAccountAddition()
        {
            if (_isNewAccount)
            {
                // The message goes out while the fields still hold what was typed; they are
                // cleared only afterwards.
                Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.AccountViewClose, this);
                ResetLoginPassword();
            }
            else
            {
                Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.AccountDataNotEntered, this);
                // Restores login, password and site from NotChangedAccount, which is the last
                // confirmed state and not necessarily the constructor's input.
                RestorePreviousAccounts();
            }
        }

        private void ConfirmAccountAddition()
        {
            if (!_isNewAccount)
            {
                // Handlers receive this while NotChangedAccount still holds the previous values;
                // the next line then makes the edited values the baseline that a later cancel
                // returns to.
                Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.AccountDataEntered, this);
                NotChangedAccount = Account;
                return;
            }
            // A new account with a login or password that is empty or only whitespace is handled
            // like a cancel: the view closes and the fields are cleared.
            if (string.IsNullOrWhiteSpace(Login) || string.IsNullOrWhiteSpace(AccountPassword))
            {
                Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.AccountViewClose, this);
                ResetLoginPassword();
            }
            else
            {
                Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.AccountCreation, this);
                // Remembers the chosen site. With no selection this stores SiteID.Unknown.
                UserSettings.Instance.LastSelectedAccountType = Site;
            }
        }

        private AccountType GetAccountType(SiteID site)
        {
            // Takes the first match, or null if no supported type has this site.
            return AccountType.SupportedAccountTypes.Where(acc => acc.Site == site).FirstOrDefault();
        }

        public void ResetLoginPassword()
        {
            Login = string.Empty;
            AccountPassword = string.Empty;
        }

        private void RestorePreviousAccounts()
        {
            Login = NotChangedAccount.Login;
            AccountPassword = NotChangedAccount.Password;
            SelectedAccountType = GetAccountType(NotChangedAccount.Site);
        }

        private void SetHeaderText()
        {
            _headerText = _isNewAccount ? _newAccountHeaderText : _editAccountHeaderText;
        }
    }
}
