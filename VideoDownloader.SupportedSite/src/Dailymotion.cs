/*
 * Resolves a Dailymotion page into downloadable MP4 links. ParseSingleVideo takes the alphanumeric
 * id from the page URL and refetches the id-based video page to read its og:title and og:image
 * tags. It then either stops with a YouTube redirect or asks the embed page for stream URLs. Both
 * requests go through the IHttpOperations held in _operations. Each embed URL that passes the
 * filter becomes one MP4 QualityInfo on the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite
{
    public class Dailymotion : AbstractSite
    {
        // "http://www.dailymotion.com/video/x2n5afx_geometry-dash-enter-the-gates_videogames"
        private const string BaseEmbeddingUrl = "http://www.dailymotion.com/embed/video/";

        private const string BaseSingleVideoUrl = "http://www.dailymotion.com/video/";

        /// <summary>
        /// Captures the characters after "video/" or "video=" up to the first non-alphanumeric one;
        /// because of the *, a match can succeed with an empty id.
        /// </summary>
        private static readonly Regex VideoIdRegex;

        /// <summary>
        /// Finds JSON-escaped URLs in the embed page: literal \/ sequences after http:, then cdn,
        /// then video, with auth further on, all before a double quote. The quote is part of the
        /// match value but not of the Url group.
        /// </summary>
        private static readonly Regex EmbedVideoUrl;

        private readonly IHttpOperations _operations;

        public override SiteID SiteID
        {
            get { return SiteID.DailyMotion; }
        }

        static Dailymotion()
        {
            // http://www.dailymotion.com/embed/video/x2xkh06
            VideoIdRegex = new Regex(
                @"video[=/](?<VideoId>[a-zA-Z0-9]*)",
                RegexOptions.Compiled);

            EmbedVideoUrl = new Regex(
                    "(?<Url>http:\\\\\\/\\\\\\/[^\"]*?\\\\\\/cdn[^\"]*?\\\\\\/video[^\"]*?auth[^\"]*?)\"",
                    RegexOptions.Compiled);
        }

        public Dailymotion()
            : base()
        {
            _operations = HTTPOperations.Instance;
        }

        /// <summary>
        /// Lets the caller choose the IHttpOperations used for both the video page request and the
        /// embed page request.
        /// </summary>
        public Dailymotion(IHttpOperations operations)
        {
            this._operations = operations;
        }

        private string GetThumbnail(string pageSource)
        {
            string thumbnail = string.Empty;
            Misc.GetHtmlElement(pageSource, "\"og:image\" content=\"", "\"", ref thumbnail);
            return thumbnail;
        }

        private string GetTitle(string pageSource)
        {
            string title = string.Empty;
            Misc.GetHtmlElement(pageSource, "\"og:title\" content=\"", "\"", ref title);
            title = WebUtility.HtmlDecode(title);
            return title;
        }

        /// <summary>
        /// For ".../video/x2n5afx_geometry-dash..." the underscore ends the id, giving "x2n5afx"; a
        /// URL with no "video/" or "video=" gives an empty string.
        /// </summary>
        private string GetVideoId(string url)
        {
            var match = VideoIdRegex.Match(url);

            if (!match.Success)
            {
                return string.Empty;
            }

            return match.Groups["VideoId"].Value;
        }

        /// <summary>
        /// The embed page is fetched as soon as this is called, but matching, filtering and
        /// decoding run only while the caller enumerates the result. Any match whose text contains
        /// "manifest" is dropped.
        /// </summary>
        private IEnumerable<string> GetVideoUrlsFromEmbeddingAPI(string videoId)
        {
            var embedUrl = BaseEmbeddingUrl + videoId;
            var pageSource = _operations.RequestSource(embedUrl);

            return EmbedVideoUrl.Matches(pageSource)
                .Cast<Match>()
                .Where(url => !url.Value.Contains("manifest"))
                .Select(url => HexOperations.JSONDecode(url.Groups["Url"].Value));
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        /// <summary>
        /// Looks in the fetched page for a YouTube player link whose "&amp;amp;" is still
        /// HTML-encoded; on a hit it sets the watch URL and the error code, and the caller stops.
        /// </summary>
        private bool IsYoutube(PageData page, SingleVideoInfo singleVideoInfo)
        {
            Match match = Regex.Match(page.m_data, @"http://www.youtube.com/v/(.*?)\?hl=en&amp;fs=1");
            if (!match.Success)
            {
                return false;
            }
            singleVideoInfo.m_redirectUrl = "http://www.youtube.com/watch?v=" + match.Groups[1];
            m_code = SupportedSiteError.DAILYMOTION_USE_YOUTUBE;
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            var videoId = GetVideoId(page.m_url);
            // The page is refetched from the id-based URL even when the id is empty, so title and
            // thumbnail come from that page and not from the data passed in.
            page.m_url = BaseSingleVideoUrl + videoId;
            page.m_data = _operations.RequestSource(page.m_url);

            singleVideoInfo.m_title = GetTitle(page.m_data);
            singleVideoInfo.m_thumbnail = GetThumbnail(page.m_data);

            // Title and thumbnail are set before this check, so a YouTube redirect still carries
            // them.
            if (IsYoutube(page, singleVideoInfo))
            {
                return;
            }

            if (string.IsNullOrEmpty(videoId))
            {
                m_code = SupportedSiteError.DAILYMOTION_DONT_HAVE_ID;
                return;
            }

            foreach (var url in GetVideoUrlsFromEmbeddingAPI(videoId))
            {
                var qualityInfo = new QualityInfo(url);
                qualityInfo.m_formatType = FormatType.MP4;
                singleVideoInfo.AddVideoLinkInfo(qualityInfo);
            }
        }
    }
}
