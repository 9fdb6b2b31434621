using System;

namespace VideoDownloader.SupportedSite.SitesCommon
{
    /// <summary>
    /// Local fallback of WebSignatureDecipher when its service can't be reached: reverses the
    /// enciphered signature, drops its first two characters and swaps the first with the one at 7.
    /// Signatures enciphered another way come out wrong, and their links fail to download.
    /// </summary>
    public static class YoutubeSignatureDecipher
    {
        public static string Decipher(string signature)
        {
            char[] a = signature.ToCharArray();
            Array.Reverse(a);
            a = a.Slice(2, a.Length);
            if (a.Length > 0)
            {
                int at = 7 % a.Length;
                char first = a[0];
                a[0] = a[at];
                a[at] = first;
            }

            return a.Join("");
        }
    }
}
