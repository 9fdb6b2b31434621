using System.Collections.Generic;
using VideoDownloader.Interface;

namespace VideoDownloader.Model.Parsing
{
    /// <summary>A site an account can be saved for: the sites whose parsers log in.</summary>
    public class AccountType
    {
        /// <summary>
        /// A public, mutable list shared by every caller. Adding or removing an entry changes which
        /// sites can have saved accounts.
        /// </summary>
        public static readonly List<AccountType> SupportedAccountTypes = new List<AccountType>
            {
                new AccountType(SiteID.YouTube, "YouTube"),
                new AccountType(SiteID.VKontakte, "VKontakte"),
                new AccountType(SiteID.VideoYandex, "Yandex Video"),
                new AccountType(SiteID.MySpace, "MySpace"),
            };

        /// <summary>
        /// Private, so the entries above are the only AccountTypes.
        /// </summary>
        private AccountType(SiteID site, string name)
        {
            Site = site;
            Name = name;
        }

        public SiteID Site { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
