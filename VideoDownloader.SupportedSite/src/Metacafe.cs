using System.Text.RegularExpressions;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using VideoDownloader.SupportedSite.SitesCommon;

namespace VideoDownloader.SupportedSite
{
    /// <summary>
    /// The player's JSON names the video in "videoURL", with escaped slashes.
    /// </summary>
    public class Metacafe : AbstractSite
    {
        private static readonly Regex VideoUrlRegex = new Regex("\"videoURL\"\\s*:\\s*\"(?<Url>[^\"]+)\"", RegexOptions.Compiled);

        public override SiteID SiteID
        {
            get { return SiteID.Metacafe; }
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            // This has to come first, because it fills the page.m_data that the regex reads.
            OpenGraph.ReadPage(page, singleVideoInfo);

            // The captured value ends at the first quote after "videoURL".
            Match match = VideoUrlRegex.Match(page.m_data);
            if (match.Success)
            {
                // The captured text still holds JSON escapes such as "\/", so it is decoded before
                // it becomes the link.
                var qualityInfo = new QualityInfo(HexOperations.JSONDecode(match.Groups["Url"].Value));
                qualityInfo.m_formatType = FormatType.MP4;
                singleVideoInfo.AddVideoLinkInfo(qualityInfo);
            }
        }
    }
}
