using System;
using VideoDownloader.Interface;

namespace VideoDownloader.SupportedSite
{
    public class MyVideo : AbstractSite
    {
        public override SiteID SiteID
        {
            get { return SiteID.MyVideo; }
        }

        public MyVideo()
        {
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            // The page is always fetched again here.
            page.m_data = VideoDownloader.Miscellaneous.HTTPOperations.Instance.RequestSource(page.m_url);

            System.Text.RegularExpressions.Regex regularExpression = new System.Text.RegularExpressions.Regex(@"(watch.*)");
            System.Text.RegularExpressions.Match match = regularExpression.Match(page.m_url);
            // When the URL contains "watch", the title is the anchor text of the link that ends
            // with the rest of the URL. Otherwise, or when that text is empty, the page's <title>
            // is used.
            if (!match.Success)
                VideoDownloader.Miscellaneous.Misc.GetHtmlElement(page.m_data, @"<title>", @"</title>", ref singleVideoInfo.m_title);
            else
            {
                // For ".../watch/12", the start marker is "watch/12' title=''>".
                string titleStart = match.Groups[1] + "' title=''>";
                VideoDownloader.Miscellaneous.Misc.GetHtmlElement(page.m_data, titleStart, @"</a>", ref singleVideoInfo.m_title);
                if (string.IsNullOrEmpty(singleVideoInfo.m_title))
                    VideoDownloader.Miscellaneous.Misc.GetHtmlElement(page.m_data, @"<title>", @"</title>", ref singleVideoInfo.m_title);
            }
            VideoDownloader.Miscellaneous.Misc.GetHtmlElement(page.m_data, @"<link rel='image_src' href='", @"' />", ref singleVideoInfo.m_thumbnail);
            singleVideoInfo.m_thumbnail = singleVideoInfo.m_thumbnail.TrimEnd(new char[] { ' ' });
            
            // The video URL is built from the thumbnail: "/thumbs" is removed and "_<digits>.jpg"
            // becomes ".flv". For example, "/thumbs/12_3.jpg" becomes "/12.flv".
            string url = singleVideoInfo.m_thumbnail.Replace("/thumbs", "");
            System.Text.RegularExpressions.Regex regExp = new System.Text.RegularExpressions.Regex(@"_\d+\.jpg");
            url = regExp.Replace(url, ".flv");
                
            QualityInfo quality = new QualityInfo(url);
            quality.m_formatType = FormatType.FLV;

            string durationStr = null;
            // The duration text follows the label "Länge " and runs up to the next "</".
            VideoDownloader.Miscellaneous.Misc.GetHtmlElement(page.m_data, @"Länge ", @"</", ref durationStr);
            singleVideoInfo.m_duration = VideoDownloader.Miscellaneous.Misc.TotalSeconds(durationStr);

            singleVideoInfo.AddVideoLinkInfo(quality);
        }
    }
}
