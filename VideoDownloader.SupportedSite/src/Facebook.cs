using System.Text.RegularExpressions;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using VideoDownloader.SupportedSite.SitesCommon;

namespace VideoDownloader.SupportedSite
{
    /// <summary>
    /// The page names an SD and an HD address ("sd_src", "hd_src") in Facebook's \u00-escaped form.
    /// </summary>
    public class Facebook : AbstractSite
    {
        private static readonly Regex SourceRegex = new Regex("\"(?:sd|hd)_src\"\\s*:\\s*\"(?<Url>[^\"]+)\"", RegexOptions.Compiled);

        public override SiteID SiteID
        {
            get { return SiteID.Facebook; }
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            OpenGraph.ReadPage(page, singleVideoInfo);

            // Every sd_src and hd_src match becomes one MP4 link, in page order. A page without
            // them gives no links and still returns 0.
            foreach (Match match in SourceRegex.Matches(page.m_data))
            {
                var qualityInfo = new QualityInfo(HexOperations.FromFacebookString(match.Groups["Url"].Value));
                qualityInfo.m_formatType = FormatType.MP4;
                singleVideoInfo.AddVideoLinkInfo(qualityInfo);
            }
        }
    }
}
