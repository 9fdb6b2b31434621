using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite
{
	public class StupidVideos: AbstractSite
	{
        public override SiteID SiteID
        {
            get
            {
                return SiteID.StupidVideos;
            }
        }

		public StupidVideos()
        {}

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            page.m_data = VideoDownloader.Miscellaneous.HTTPOperations.Instance.RequestSource(page.m_url);

            string id = null;
            if (!VideoDownloader.Miscellaneous.Misc.GetHtmlElement(page.m_data, @"videoID = '", @"'", ref id))
            {
                m_code = 68;
                return;
            }

            string part1 = id.Substring(0, 2);
            string part2 = id.Substring(2, 2);
            string part3 = id.Substring(4, 2);

            if (!VideoDownloader.Miscellaneous.Misc.GetHtmlElement(page.m_data, @"name=""title"" content=""", @"""", ref singleVideoInfo.m_title))
                VideoDownloader.Miscellaneous.Misc.GetHtmlElement(page.m_data, @"<title>", "</title>", ref singleVideoInfo.m_title);
            VideoDownloader.Miscellaneous.Misc.GetHtmlElement(page.m_data, @"image_src"" href=""", @"""", ref singleVideoInfo.m_thumbnail);

            string url = "http://videos.stupidvideos.com/2/00/" + part1 + "/" + part2 + "/" + part3 + "/" + id + ".flv";

            QualityInfo quality = new QualityInfo(url);
            quality.m_formatType = FormatType.FLV;
            
            singleVideoInfo.AddVideoLinkInfo(quality);
        }
	}
}
