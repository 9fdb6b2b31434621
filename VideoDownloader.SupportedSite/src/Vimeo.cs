/*
 * Turns a Vimeo page into direct video links by reading the clip id, a signature and a timestamp
 * from the page and asking play_redirect on player.vimeo.com for an SD and then an HD address.
 * Each request disables redirects, and the Location of a 302 reply becomes a link carrying its own
 * User-Agent and Accept headers. A failed SD request sets m_code to 68; a failed HD request adds
 * nothing and sets no code.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using NLog;
using VideoDownloader.Interface;
using VideoDownloader.GlobalSettings;
using VideoDownloader.Miscellaneous;
using VideoDownloader.Detector;


namespace VideoDownloader.SupportedSite
{
    public class Vimeo : AbstractSite
    {
        public override SiteID SiteID
        {
            get
            {
                return SiteID.Vimeo;
            }
        }

        public Vimeo()
            : base()
        {
        }
        

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            string clipId = null;
            // The fetched page is stored in page.m_data, and every value below is read from it,
            // except the address fallback for the clip id.
            page.m_data = HTTPOperations.Instance.RequestSource(page.m_url);
            // The clip id is taken from "clip_id=" first. Failing that, the first run of digits
            // in the page address is used.
            if (Regex.Match(page.m_data, "clip_id=(\\d+)", RegexOptions.Singleline).Success)
            {
                clipId = Regex.Match(page.m_data, "clip_id=(\\d+)", RegexOptions.Singleline).Groups[1].ToString();
            }
            else if (Regex.Match(page.m_url, "(\\d+)", RegexOptions.Singleline).Success)
            {
                clipId = Regex.Match(page.m_url, "(\\d+)", RegexOptions.Singleline).Groups[1].ToString();
            }
            singleVideoInfo.m_title = Regex.Match(page.m_data, "<h1 itemprop=\"name\">(.+?)</h1>", RegexOptions.Singleline).Groups[1].ToString();


            // Signature and timestamp come from the page's embedded JSON; when absent they are
            // empty strings and still go into the URL.
            string sign = Regex.Match(page.m_data, "\"signature\":\"(.+?)\"", RegexOptions.Singleline).Groups[1].ToString();
            string timeStamp = Regex.Match(page.m_data, "\"timestamp\":(\\d+)", RegexOptions.Singleline).Groups[1].ToString();

            string finalUrl = String.Format("http://player.vimeo.com/play_redirect?clip_id={0}&sig={1}&time={2}&quality=sd&codecs=H264,VP8,VP6&type=moogaloop_local&embed_location=", clipId, sign, timeStamp);
            HttpWebRequest req = HttpGen.Instance().CreateRequest(finalUrl);
            req.AllowAutoRedirect = false; 
            req.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:11.0) Gecko/20100101 Firefox/11.0";
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.Headers[HttpRequestHeader.AcceptLanguage] = "ru-ru,ru;q=0.8,en-us;q=0.5,en;q=0.3";
            req.Headers[HttpRequestHeader.AcceptEncoding] = "gzip, deflate";
            using (HttpWebResponse resp = HttpGen.Instance().GetResponse(req))
            {
                // Only a 302 with a Location header counts, and a null response is handled like
                // any other failure; the Location is stored as the SD link with a User-Agent and
                // Accept in its own header set.
                if (resp != null && resp.StatusCode == HttpStatusCode.Found && resp.Headers[HttpResponseHeader.Location] != null)
                {
                    QualityInfo quality = new QualityInfo(resp.Headers[HttpResponseHeader.Location]);
                    quality.m_headers[HttpRequestHeader.UserAgent] = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0) DravotoVideoDownloader";
                    quality.m_headers[HttpRequestHeader.Accept] = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                    singleVideoInfo.AddVideoLinkInfo(quality);
                }
                else
                {
                    m_code = 68;
                }
            }

            // The HD request repeats the SD one with quality=hd and runs even when SD failed; its
            // link is appended after the SD one.
            finalUrl = String.Format("http://player.vimeo.com/play_redirect?clip_id={0}&sig={1}&time={2}&quality=hd&codecs=H264,VP8,VP6&type=moogaloop_local&embed_location=", clipId, sign, timeStamp);
            req = HttpGen.Instance().CreateRequest(finalUrl);
            req.AllowAutoRedirect = false; 
            req.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:11.0) Gecko/20100101 Firefox/11.0";
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.Headers[HttpRequestHeader.AcceptLanguage] = "ru-ru,ru;q=0.8,en-us;q=0.5,en;q=0.3";
            req.Headers[HttpRequestHeader.AcceptEncoding] = "gzip, deflate";
            using (HttpWebResponse resp = HttpGen.Instance().GetResponse(req))
            {
                // Unlike the SD branch, a missing HD address leaves m_code unchanged.
                if (resp != null && resp.StatusCode == HttpStatusCode.Found && resp.Headers[HttpResponseHeader.Location] != null)
                {
                    QualityInfo quality = new QualityInfo(resp.Headers[HttpResponseHeader.Location]);
                    quality.m_headers[HttpRequestHeader.UserAgent] = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0) DravotoVideoDownloader";
                    quality.m_headers[HttpRequestHeader.Accept] = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                    singleVideoInfo.AddVideoLinkInfo(quality);
                }
            }
        }
    }
}
