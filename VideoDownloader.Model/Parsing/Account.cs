using System;
using VideoDownloader.Interface;

namespace VideoDownloader.Model.Parsing
{
    /// <summary>A saved login for a site. Two accounts are equal when all three values are.</summary>
    [Serializable]
    public class Account : IEquatable<Account>
    {
        public Account(SiteID site)
            : this(string.Empty, string.Empty, site)
        {
        }

        public Account(string login, string password, SiteID site)
        {
            Login = login;
            Password = password;
            Site = site;
        }

        public string Login { get; private set; }

        public string Password { get; private set; }

        public SiteID Site { get; private set; }

        public bool Equals(Account other)
        {
            // All three values must match. A null other is never equal.
            return other != null && Login == other.Login && Password == other.Password && Site == other.Site;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Account);
        }

        public override int GetHashCode()
        {
            // Password is left out, so accounts that differ only by password collide, while equal
            // accounts still hash the same. A null Login hashes as empty.
            return ((Login ?? string.Empty).GetHashCode() * 397) ^ (int)Site;
        }
    }
}
