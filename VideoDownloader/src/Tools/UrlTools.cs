using System;
using VideoDownloader.HtmlParser;
using VideoDownloader.SupportedSite;

namespace VideoDownloader.Tools
{
    public static class UrlTools
    {
        /// <summary>
        /// The site parser that handles the address, or null for an unsupported or malformed one.
        /// </summary>
        public static ISite GetSiteByUrl(string url)
        {
            try
            {
                return HtmlParserHelper.TryFind(ref url);
            }
            catch (UriFormatException)
            {
                return null;
            }
        }
    }
}
