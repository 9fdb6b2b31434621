using System;
using System.Text.RegularExpressions;
using VideoDownloader.Interface;
using VideoDownloader.GlobalSettings;
using VideoDownloader.SupportedSite.SitesCommon;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite
{
    public class Saymove : AbstractSite
    {
        public override SiteID SiteID
        {
            get { return SiteID.Saymove; }
        }

        public Saymove()
        {
        }

        private string GetTitle(string data)
        {
            // A lazy div match followed by a greedy h2 match, so the title runs from the first
            // <h2> to the last </h2> inside the div.
            string text = Regex.Match(data, @"<div id=""mov_info"">(.+?)</div>", RegexOptions.Singleline).Groups[1].ToString();
            string title = Regex.Match(text, @"<h2>(.+)</h2>", RegexOptions.Singleline).Groups[1].ToString();

            return title;
        }

        private string GetUrl(string site, string videoTag)
        {
            // Known hosts become their watch URL and are returned as a redirect. Contains also
            // matches subdomains.
            if (site.Contains("youtube.com")) //[site] => youtube.com, [video_id] => YSwucSDAT34
            {
                return "http://www.youtube.com/watch?v=" + videoTag;                
            }
            else if (site.Contains("video.fc2.com")) //[site] => video.fc2.com, [video_id] => 20072771
            {
                return "http://video.fc2.com/ru/content/" + videoTag;
            }
            else if (site.Contains("dailymotion.com")) //[site] => dailymotion.com, [video_id] => xfqjet
            {
                return "http://www.dailymotion.com/video/" + videoTag;
            }

            // Null means the host is unknown, and the link is asked from say-move.org instead.
            return null;
        }

        private string GetUrlOfUnknownSite(string data)
        {
            // The greedy .+ reaches the last id="movie", so only the content after it up to the
            // next </object> is taken.
            string movie = Regex.Match(data, @"<object.+id=""movie""(.+?)</object>", RegexOptions.Singleline).Groups[1].ToString();
            string flashVars = Regex.Match(movie, @"<param name=""FlashVars"" value=""(.+?)"" />", RegexOptions.Singleline).Groups[1].ToString();
            // FlashVars are appended to the query as they appear in the page.
            string query = string.Concat("http://say-move.org/get/gettest.php?", flashVars);

            string result = HTTPOperations.Instance.RequestSource(query, new System.Net.WebHeaderCollection(), null);
            // Only the <url> and </url> tags are removed. Any other text in the answer stays in
            // the link.
            return result.Replace("<url>", "").Replace("</url>", "");
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            page.m_data = HTTPOperations.Instance.RequestSource(page.m_url, new System.Net.WebHeaderCollection(), null);

            // Both values need an "&" on each side, so a value at the very end is not found.
            var videoIdMatch = Regex.Match(page.m_data, @"&video_id=(.+?)&", RegexOptions.Singleline);
            var siteMatch = Regex.Match(page.m_data, @"&site=(.+?)&", RegexOptions.Singleline);

            string videoTag = videoIdMatch.Groups[1].Value;
            string siteTag = siteMatch.Groups[1].Value;

            // When either value is missing, parsing stops with no code and no link.
            if (!videoIdMatch.Success || !siteMatch.Success)
            {
                return;
            }

            string url;
            url = GetUrl(siteTag, videoTag);

            if (!string.IsNullOrEmpty(url))
            {
                singleVideoInfo.m_redirectUrl = url;
                m_code = ERROR_CODE.RETRY_REDIRECT;
                return;
            }

            url = GetUrlOfUnknownSite(page.m_data);

            // Result code 76 when no link could be obtained.
            if (string.IsNullOrEmpty(url))
            {
                m_code = 76;
                return;
            }

            singleVideoInfo.m_title = GetTitle(page.m_data);
            singleVideoInfo.AddVideoLinkInfo(new QualityInfo(url));
        }
    }
}
