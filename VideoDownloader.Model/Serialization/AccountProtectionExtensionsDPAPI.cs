using System.Security.Cryptography;
using System.Text;

namespace VideoDownloader.Model.Serialization
{
    /// <summary>
    /// Passwords are stored encrypted for the current user through DPAPI (ProtectedData), so the
    /// bytes saved are never the plain text and only the same user can read them back.
    /// </summary>
    public static class AccountProtectionExtensionsDPAPI
    {
        public static byte[] ProtectByDPAPI(this string text)
        {
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(text ?? string.Empty), null, DataProtectionScope.CurrentUser);
        }

        public static string UnprotectByDPAPI(this byte[] data)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
        }
    }
}
