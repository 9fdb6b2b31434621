using System;
using System.Security.Cryptography;
using System.Text;

namespace VideoDownloader.SupportedSite.SitesCommon
{
    /// <summary>
    /// Signs Globotv's video hash: the Base64 of the MD5 of the text's UTF-8 bytes.
    /// </summary>
    public static class MD5Globo
    {
        public static string GetMD5Base64Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
