using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using VideoDownloader.SupportedSite.SitesCommon;

namespace VideoDownloader.SupportedSite
{
    /// <summary>
    /// The video address is the src of the page's HTML5 source tag.
    /// </summary>
    public class LiveLeak : AbstractSite
    {
        public override SiteID SiteID
        {
            get { return SiteID.LiveLeak; }
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            // ReadPage also downloads the page into page.m_data, so it has to run before the
            // source tag is searched.
            OpenGraph.ReadPage(page, singleVideoInfo);

            string videoUrl = null;
            // Only the first source tag is used. Without one, no link is added, but the title and
            // thumbnail are still filled.
            if (Misc.GetHtmlElement(page.m_data, "<source src=\"", "\"", ref videoUrl))
            {
                var qualityInfo = new QualityInfo(videoUrl);
                qualityInfo.m_formatType = FormatType.MP4;
                singleVideoInfo.AddVideoLinkInfo(qualityInfo);
            }
        }
    }
}
