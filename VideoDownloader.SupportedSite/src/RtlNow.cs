/*
 * Resolves an RTL Now page into one RTMPE stream. The page holds a URL-escaped, host-relative path
 * after data:", which is joined to the page host and fetched as playlist XML. Title, duration and
 * image come from that XML by regex, and its filename node gives the stream URL. The RTMP
 * connection details split that URL into app and play path and pair it with a fixed player URL and
 * query.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using VideoDownloader.Detector;

namespace VideoDownloader.SupportedSite
{
    public class RtlNow : AbstractSite
    {
        public override SiteID SiteID
        {
            get
            {
                return SiteID.RtlNow;
            }
        }

        public RtlNow()
            : base()
		{ }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            page.m_data = HTTPOperations.Instance.RequestSource(page.m_url);
            string videoElement = null;
            Misc.GetHtmlElement(page.m_data, "data:\"", "\"", ref videoElement);
            // No data:" value means no player object was found on the page, so the error is set
            // before any second request.
            if (string.IsNullOrEmpty(videoElement))
            {
                m_code = SupportedSiteError.PARSERORG_NOT_FIND_OBJECTVIDEO;
                return;
            }
            videoElement = Uri.UnescapeDataString(videoElement);

            Uri pageUri = new Uri(page.m_url);
            // The unescaped value is a path on the same host, so only the host of the page URL is
            // kept.
            videoElement = "http://" + pageUri.Host + videoElement;
            page.m_data = HTTPOperations.Instance.RequestSource(videoElement);

            Match match = Regex.Match(page.m_data, "<title><!\\[CDATA\\[(.+?)\\]\\]></title>");
            singleVideoInfo.m_title = match.Groups[1].ToString();
            // The trailing :00 inside the duration tag is dropped before the text goes to
            // Misc.TotalSeconds.
            match = Regex.Match(page.m_data, "<duration>(.+?):00</duration>");
            singleVideoInfo.m_duration = Misc.TotalSeconds(match.Groups[1].ToString());
            match = Regex.Match(page.m_data, "<imageurl>(.+?)</imageurl>");
            singleVideoInfo.m_thumbnail = match.Groups[1].ToString();
            
            XmlDocument xDoc = new XmlDocument();
            // With no resolver set, loading does not fetch any external DTD or entity that the
            // playlist names.
            xDoc.XmlResolver = null;
            using (StringReader playlistReader = new StringReader(page.m_data))
            {
                xDoc.Load(playlistReader);
                XmlElement pRoot = xDoc.DocumentElement;
                // The path is relative to the root element, so it reads
                // root/playlist/videoinfo/filename.
                XmlNode xNode = pRoot.SelectSingleNode("playlist/videoinfo/filename");
                QualityInfo qInfo = new QualityInfo(xNode.InnerText);
                // Width, height and bitrate are fixed here, not read from the playlist.
                qInfo.m_video.Width = 640;
                qInfo.m_video.Height = 480;
                qInfo.m_video.Bitrate = 614400;
                qInfo.m_rtmpConnectionInfo = new RtmpConnectionInfo();
                // The RTMP page URL is taken from singleVideoInfo.m_url, not from the page URL
                // used for the requests.
                qInfo.m_rtmpConnectionInfo.pageUrl = singleVideoInfo.m_url;
                match = Regex.Match(qInfo.m_url, "rtmpe://[^/]+/([^/]+)/(.+)");
                string streampath = null;
                if (match.Success)
                {
                    qInfo.m_rtmpConnectionInfo.app = match.Groups[1].ToString() + "/";
                    streampath = match.Groups[2].ToString();
                }
                qInfo.m_rtmpConnectionInfo.playpath = string.Format("mp4:{0}?ivw=die_autohaendler/player&client=videoplayertype=content&user=USER_ID&session=SESSION_ID&angebot=rtlnow&starttime=00:00:00:00&timetype=2&fkcontent=947875&season=1", streampath);
                qInfo.m_rtmpConnectionInfo.flashUrl = "http://rtl-now.rtl.de/includes/rtlnow_videoplayer09_2.swf?ts=20101027";
                singleVideoInfo.AddVideoLinkInfo(qInfo);
            }
        }
    }
}
