using System.Net;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite.SitesCommon
{
    /// <summary>
    /// Reads the Open Graph meta tags (og:title, og:image) that the video pages carry.
    /// </summary>
    internal static class OpenGraph
    {
        public static string Get(string pageSource, string property)
        {
            string value = string.Empty;
            Misc.GetHtmlElement(pageSource, "\"" + property + "\" content=\"", "\"", ref value);
            return WebUtility.HtmlDecode(value);
        }

        /// <summary>
        /// Fetches the page and fills the title and thumbnail from its meta tags.
        /// </summary>
        public static void ReadPage(AbstractSite.PageData page, SingleVideoInfo singleVideoInfo)
        {
            page.m_data = HTTPOperations.Instance.RequestSource(page.m_url);
            singleVideoInfo.m_title = Get(page.m_data, "og:title");
            singleVideoInfo.m_thumbnail = Get(page.m_data, "og:image");
        }
    }
}
