/*
 * Replaces each \xNN escape (backslash, x and two hex digits) with the single character of that
 * code and leaves all other text unchanged.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace VideoDownloader.Miscellaneous
{
    public class PartialUtfUrlDecoder : IUrlDecoder
    {
        private string ConvertSymbol(Match m)
        {
            var hexVal = m.Groups[1].Value;
            var unicode = Int32.Parse(hexVal, NumberStyles.HexNumber); 
            // letter eg. 'α' - greek alpha to replace match
            return ((char)unicode).ToString(CultureInfo.InvariantCulture);
        }

        public string Decode(string source)
        {
            // Only codes 0–255 can result, so \x3d becomes "=". A backslash-x that is not followed
            // by two hex digits is left as it is.
            return Regex.Replace(source, "\\\\x([0-9A-Fa-f][0-9A-Fa-f])", m => ConvertSymbol(m));
        }
    }
}
