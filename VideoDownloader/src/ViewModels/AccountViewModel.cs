using System.Windows.Input;
using VideoDownloader.Common.ViewModels;
using VideoDownloader.Interface;
using VideoDownloader.Model.Parsing;

namespace VideoDownloader.ViewModels
{
    /// <summary>
    /// One saved account in the credentials list. Empty is the separator row between sites.
    /// </summary>
    public class AccountViewModel : ViewModelBase
    {
        public static readonly AccountViewModel Empty = new AccountViewModel(new Account(SiteID.None));

        public AccountViewModel(Account account)
        {
            Account = account;
            EditAccountViewModel = new EditAccountViewModel(account, false);
        }

        public Account Account { get; set; }

        /// <summary>
        /// The row's edit drop-out; CredentialsViewModel takes its Account when an edit is confirmed.
        /// </summary>
        public EditAccountViewModel EditAccountViewModel { get; private set; }

        public string Login
        {
            get { return Account.Login; }
        }

        public ICommand RemoveAccountCommand { get; set; }

        public SiteID Site
        {
            get { return Account.Site; }
        }
    }
}
