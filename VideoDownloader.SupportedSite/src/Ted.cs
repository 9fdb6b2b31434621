using System.Text.RegularExpressions;
using VideoDownloader.Interface;
using VideoDownloader.SupportedSite.SitesCommon;

namespace VideoDownloader.SupportedSite
{
    /// <summary>
    /// A talk page lists its MP4 downloads by quality (low, medium, high) in its JSON.
    /// </summary>
    public class Ted : AbstractSite
    {
        /// <summary>
        /// The quality name is not captured, so links are added in page order with no label. The
        /// URL must start with "http" and contain ".mp4".
        /// </summary>
        private static readonly Regex DownloadRegex = new Regex("\"(?:low|medium|high)\"\\s*:\\s*\"(?<Url>http[^\"]+\\.mp4[^\"]*)\"", RegexOptions.Compiled);

        public override SiteID SiteID
        {
            get { return SiteID.Ted; }
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            OpenGraph.ReadPage(page, singleVideoInfo);

            foreach (Match match in DownloadRegex.Matches(page.m_data))
            {
                // The JSON writes slashes as \/, and these are turned back into / here.
                var qualityInfo = new QualityInfo(match.Groups["Url"].Value.Replace("\\/", "/"));
                qualityInfo.m_formatType = FormatType.MP4;
                singleVideoInfo.AddVideoLinkInfo(qualityInfo);
            }
        }
    }
}
