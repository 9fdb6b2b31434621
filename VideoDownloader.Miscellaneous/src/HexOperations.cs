using System;
using System.Text.RegularExpressions;

namespace VideoDownloader.Miscellaneous
{
    public static class HexOperations
    {
        public static string FromFacebookString(string str)
        {
            const string old = @"\u00";
            const string esc = "%";

            var ret = str.Replace(old, esc);
            ret = Uri.UnescapeDataString(Uri.UnescapeDataString(ret));
            
            return ret;
        }

        /// <summary>
        /// Returns false and leaves str untouched when hexCode is null. If an exception occurs, str
        /// may already hold the text with pluses replaced.
        /// </summary>
        public static bool fromUTF8toString(string hexCode, ref string str)
        {
            if (hexCode == null)
            {
                return false;
            }

            try
            {
                // Runs before unescaping, so only a bare + is a space and an encoded %2B stays +.
                str = hexCode.Replace('+', ' ');
                str = Uri.UnescapeDataString(str);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string JSONDecode(string str)
        {
            var res = Regex.Replace(
                        str,
                        @"\\[Uu]([0-9A-Fa-f]{4})",
                        m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());

            return res.Replace("\\/", "/");
        }
    }
}
