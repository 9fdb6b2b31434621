/*
 * Maintains the settings page's account list: rows wrapping each saved Account, ordered by site
 * with an AccountViewModel.Empty separator after every site group, and mirrored into
 * UserSettings.Instance.Accounts. It reacts to three mediator messages. A confirmed new account is
 * added, a settings tab change regroups the rows and rewrites the saved list in that order, and
 * entered edit data replaces an existing row's account. Every row created here shares one remove
 * command, and ListBoxVisibility tracks whether any rows exist.
 */
namespace VideoDownloader.ViewModels {
    #region

    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows.Input;

    using VideoDownloader.Common.Commands;
    using VideoDownloader.Common.Mediator;
    using VideoDownloader.Common.ViewModels;
    using VideoDownloader.Interface;
    using VideoDownloader.Model.Parsing;
    using VideoDownloader.Settings;
    using VideoDownloader.Tools;

    #endregion

    public class CredentialsViewModel : ViewModelBase {
        private EditAccountViewModel _addAccountViewModel;

        private bool _listBoxVisibility;

        private DelegateCommand<AccountViewModel> _removeAccountCommand;

        public CredentialsViewModel() {
            this._listBoxVisibility = false;
            // The add form starts with the account type the user last selected.
            this._addAccountViewModel = new EditAccountViewModel(new Account(UserSettings.Instance.LastSelectedAccountType), true);
            Mediator<ViewModelMessage>.Instance.Register(this.AccountAdditionConfirmed, ViewModelMessage.AccountCreation);
            Mediator<ViewModelMessage>.Instance.Register(this.AccountChanged, ViewModelMessage.SettingsTabSelectionChanged);
            Mediator<ViewModelMessage>.Instance.Register(this.AccountEdited, ViewModelMessage.AccountDataEntered);
            this.LoadAccounts();
        }

        public ObservableCollection<AccountViewModel> Accounts { get; set; }

        public EditAccountViewModel AddAccountViewModel {
            get {
                return this._addAccountViewModel;
            }
            set {
                if (this._addAccountViewModel == value) {
                    return;
                }

                this._addAccountViewModel = value;
                this.OnPropertyChanged("AddAccountViewModel");
            }
        }

        public bool ListBoxVisibility {
            get {
                return this._listBoxVisibility;
            }
            set {
                if (this._listBoxVisibility == value) {
                    return;
                }

                this._listBoxVisibility = value;
                this.OnPropertyChanged("ListBoxVisibility");
            }
        }

        public ICommand RemoveAccountCommand {
            get {
                return this._removeAccountCommand ?? (this._removeAccountCommand = new DelegateCommand<AccountViewModel>(this.RemoveAccount));
            }
        }

        private void AccountAdditionConfirmed(object obj) {
            var accountToAdd = this._addAccountViewModel.Account;
            // An account already in the saved list is ignored, so confirming it twice adds
            // nothing.
            if (UserSettings.Instance.Accounts.Contains(accountToAdd)) {
                return;
            }

            UserSettings.Instance.Accounts.Add(accountToAdd);

            var accountViewModel = new AccountViewModel(accountToAdd) { RemoveAccountCommand = this.RemoveAccountCommand };
            // Works on a copy of the current rows, separators included; GroupAccounts drops rows
            // whose Site is SiteID.None and places the new row in its site's group.
            var accounts = this.Accounts.ToList();
            accounts.Add(accountViewModel);

            this.RegroupAccounts(accounts);

            // Clears the form's login and password so it can take the next account.
            this._addAccountViewModel.ResetLoginPassword();
        }

        private void AccountChanged(object obj) {
            this.RegroupAccounts(this.Accounts);
            UserSettings.Instance.Accounts.Clear();
            // The settings list is rebuilt in the regrouped display order, without the separators.
            UserSettings.Instance.Accounts.AddRange(this.Accounts.Where(accountViewModel => accountViewModel != AccountViewModel.Empty).Select(accountViewModel => accountViewModel.Account));
        }

        /// <summary>
        /// A confirmed edit replaces its row's account, and the saved list is rebuilt from the rows.
        /// </summary>
        private void AccountEdited(object obj) {
            // Matches by reference on the editor passed as the message payload; a message from an
            // editor not attached to any row is ignored.
            var edited = this.Accounts.FirstOrDefault(accountViewModel => accountViewModel.EditAccountViewModel == obj);
            if (edited == null) {
                return;
            }

            edited.Account = edited.EditAccountViewModel.Account;
            this.AccountChanged(null);
        }

        private static List<AccountViewModel> GroupAccounts(IEnumerable<AccountViewModel> accounts) {
            // Drops rows with Site None, groups the rest by site in ascending SiteID order while
            // keeping each group's original order, and appends an Empty separator after every
            // group, including the last. Example: X (site 2), Y (site 1), Z (site 2) gives Y,
            // Empty, X, Z, Empty; no input gives an empty list.
            var enumerable =
                accounts.Where(acc => acc.Site != SiteID.None).GroupBy(acc => acc.Site).OrderBy(acc => acc.Key);
            var result = new List<AccountViewModel>();
            foreach (var siteAccounts in enumerable) {
                result.AddRange(siteAccounts.ToList());
                result.Add(AccountViewModel.Empty);
            }

            return result;
        }

        private void LoadAccounts() {
            var accountsViewModelList =
                UserSettings.Instance.Accounts.Select(acc => new AccountViewModel(acc)).ToList();

            foreach (var accountViewModel in accountsViewModelList) {
                accountViewModel.RemoveAccountCommand = this.RemoveAccountCommand;
            }

            this.Accounts = new ObservableCollection<AccountViewModel>(GroupAccounts(accountsViewModelList));
            // Subscribed after the collection is built, so every later change, including the Clear
            // during regrouping, recomputes ListBoxVisibility.
            this.Accounts.CollectionChanged += this.AccountsCollectionChanged;
            // Separators count as rows, but one exists only after a non-empty group, so here the
            // count is zero exactly when no account has a site.
            this.ListBoxVisibility = this.Accounts.Count > 0;
        }

        private void AccountsCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e) {
            this.ListBoxVisibility = this.Accounts.Count > 0;
        }

        private void RegroupAccounts(IEnumerable<AccountViewModel> accounts) {
            // Grouping fully builds its own list before the Clear below, which lets callers pass
            // this.Accounts itself.
            var accountsGrouped = GroupAccounts(accounts);
            this.Accounts.Clear();
            foreach (var accountViewModel in accountsGrouped) {
                this.Accounts.Add(accountViewModel);
            }
        }

        private void RemoveAccount(AccountViewModel accountViewModel) {
            if (accountViewModel == null) {
                return;
            }

            // Removes the row from the display and its account from the saved list, then regroups
            // the remaining rows.
            this.Accounts.Remove(accountViewModel);
            UserSettings.Instance.Accounts.Remove(accountViewModel.Account);
            this.RegroupAccounts(this.Accounts);
        }
    }
}
