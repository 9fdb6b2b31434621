/*
 * Builds an RTMP MP4 link for a MovieClips clip from its player config XML. The clip id comes from
 * the page URL, and the config at /player/config/{id} supplies the file path, title and image. If
 * that lookup fails, the same config is read again for a country-region flag, which picks the
 * error code. A URL without an id returns with nothing set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite
{
    public class MovieClips : AbstractSite
    {
        public override SiteID SiteID
        {
            get
            {
                return SiteID.MovieClips;
            }
        }

        public MovieClips()
            : base()
        { }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            string id = parseVideoID(page.m_url);
            if (id == null) return;

            string url = String.Format("http://movieclips.com/player/config/{0}", id);
            List<string> names = new List<string>();
            names.Add("file_path"); names.Add("clip_title"); names.Add("image");
            Hashtable ht = null;
            // When the properties lookup fails, the same URL is read for country-region. The value
            // "false" means the clip is not available in this country; anything else means no URL
            // was found.
            if (!Misc.ParseXml(url, "properties", names, ref ht))
            {
                 names = new List<string>();
                 names.Add("country-region");
                 ht = new Hashtable();
                 if (!Misc.ParseXmlValues(url, names, ref ht))
                     m_code = SupportedSiteError.MOVIECLIPS_CANT_FIND_URL;
                 else
                     if ((ht != null) && (0 < ht.Count) && (!String.IsNullOrEmpty(ht["country-region"].ToString())) && (ht["country-region"].ToString().Equals("false")))
                        m_code = SupportedSiteError.MOVIECLIPS_NOT_AVAIL_COUNTRY;
                     else
                        m_code = SupportedSiteError.MOVIECLIPS_CANT_FIND_URL;
                 return;
            }
            // A successful parse with no values returns without setting m_code.
            if ((ht == null) || (0 >= ht.Count))
                return;

            // The stream is RTMP, so FFmpeg detection and multi-threaded download are switched
            // off, and the page URL is passed along with the link.
            singleVideoInfo.canUseFFMpegDetect = false;
            singleVideoInfo.m_siteID = SiteID.MovieClips;
            singleVideoInfo.m_thumbnail = Convert.ToString(ht["image"]);
            singleVideoInfo.m_title = Convert.ToString(ht["clip_title"]);
            singleVideoInfo.m_url = page.m_url;
            QualityInfo info = new QualityInfo("rtmp://media.movieclips.com/ondemand/" + Convert.ToString(ht["file_path"]));
            info.m_pageUrl = page.m_url;
            info.m_protocol = Protocol.RTMP;
            info.m_formatType = FormatType.MP4;
            info.m_useMultiThreadDownload = false;
            singleVideoInfo.AddVideoLinkInfo(info);
        }

        private string parseVideoID(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;

            try
            {
                Match match = Regex.Match(url, @"/([a-zA-Z0-9]{1,})-", RegexOptions.Singleline);
                string id = match.Groups[1].ToString();
                return string.IsNullOrEmpty(id) ? null : id;
            }
            catch { return null; }
            
        }
    }
}
