/*
 * Turns a video page on this site into downloadable links, a YouTube redirect or an error code.
 * Process rebuilds the page URL from its video id, fetches it through the injected IHttpOperations
 * and checks it for login markers. If a video tag is present, it parses the page's embedded vars
 * object for the title, the thumbnail and per-quality URLs. When that object has no quality URLs,
 * it falls back to the mobile page and probes each source URL. Login, URL probing and stored
 * credentials go through the HttpGen singleton and are keyed by LoginKey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using VideoDownloader.GlobalSettings;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite
{
    public class VKontakte : AbstractSite
    {
        /// <summary>
        /// Key of this site's credentials in GlobalInfo.Logins, shared by Login, LoginInfoExists
        /// and Process.
        /// </summary>
        private const uint LoginKey = (uint)SiteID.VKontakte;

        /// <summary>
        /// Used only for fetching page sources in Process; login and URL probing use HttpGen
        /// instead.
        /// </summary>
        private readonly IHttpOperations _operations;
        private static readonly List<string> _qualities;

        public override bool MandatoryLogin
        {
            get { return true; }
        }

        public override SiteID SiteID
        {
            get { return SiteID.VKontakte; }
        }

        static VKontakte()
        {
            // Vars keys read in this order, so links are added from lowest to highest quality.
            _qualities = new List<string> { "url240", "url360", "url480", "url720" };
        }

        public VKontakte()
        {
            _operations = HTTPOperations.Instance;
        }

        /// <summary>
        /// Lets a caller supply its own page fetcher in place of the singleton.
        /// </summary>
        public VKontakte(IHttpOperations operations)
        {
            _operations = operations;
        }

        /// <summary>
        /// A URL is accepted only if its response Content-Type contains "video"; any exception
        /// while requesting counts as rejection rather than propagating.
        /// </summary>
        private static bool CheckVideoUrl(string url)
        {
            bool result = true;

            try
            {
                HttpWebRequest webRequest = HttpGen.Instance().CreateRequest(url);
                using (HttpWebResponse webresponse = HttpGen.Instance().GetResponse(webRequest))
                {
                    if (!webresponse.ContentType.Contains("video"))
                    {
                        result = false;
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        private List<string> GetAllVideoUrls(string content)
        {
            List<string> urls = new List<string>();

            // The lazy group captures each src value up to its closing quote, only for source tags
            // whose type begins with "video".
            MatchCollection matches = Regex.Matches(content, "<source src=\"(.*?)\" type=\"video");
            for (int i = 0; i < matches.Count; i++)
            {
                string url = matches[i].Groups[1].Value;
                // Each candidate costs one network round trip.
                if (CheckVideoUrl(url))
                {
                    urls.Add(url);
                }
            }

            return urls;
        }

        private string GetFlashvars(string data)
        {
            // Captures the object literal from its opening brace to the first closing brace after
            // it.
            Match m = Regex.Match(data, "var vars = ({.+?})");
            if (!m.Success)
            {
                return String.Empty;
            }

            var result = Regex.Replace(m.Groups[1].Value, @"\\([^\\])", match => match.Groups[1].Value);

            return Regex.Replace(result, @"\\\\", @"\");
        }

        private List<string> GetVideoUrlsFromFlashvars(JObject flashvars)
        {
            // Missing keys are skipped, so vars holding only url240 and url480 yield those two
            // URLs in that order.
            return _qualities.Where(quality => flashvars[quality] != null).Select(quality => flashvars[quality].ToObject<string>()).ToList();
        }

        protected override bool isSingleVideo(PageData page)
        {
            // Every page is handled as a single video, so parsing goes through ParseSingleVideo.
            return true;
        }

        public override bool Login(string url)
        {
            bool result = true;

            // Result stays true unless the response body contains the parent.onLoginFailed marker.
            HttpWebRequest webRequest = HttpGen.Instance().CreateRequest("https://login.vk.com/?act=login");
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; en-US) AppleWebKit/534.10 (KHTML, like Gecko) Chrome/8.0.552.237 Safari/534.10";
            webRequest.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            // The password is re-encoded from UTF-8 into code page 1251 bytes and byte-escaped,
            // while the login is escaped with Uri.EscapeDataString.
            Encoding cp1251 = Encoding.GetEncoding(1251);

            LoginInfo loginInfo = HttpGen.Instance().GlobalInfo.Logins[LoginKey];
            string password = loginInfo.m_password;
            byte[] passBytes = Encoding.Convert(Encoding.UTF8, cp1251, Encoding.UTF8.GetBytes(password));

            // from_host is vk.com when the page host contains vk.com, otherwise vkontakte.ru.
            string requestData = string.Format(new Uri(url).Host.Contains("vk.com") ? "act=login&q=1&al_frame=1&expire=&captcha_sid=&captcha_key=&from_host=vk.com&email={0}&pass={1}" : "act=login&q=1&al_frame=1&expire=&captcha_sid=&captcha_key=&from_host=vkontakte.ru&email={0}&pass={1}", Uri.EscapeDataString(loginInfo.m_login), Misc.EscapeByteArray(passBytes));
            byte[] data = cp1251.GetBytes(requestData);
            // ContentLength must be set before the request stream is opened.
            webRequest.ContentLength = data.Length;

            using (Stream dataStream = webRequest.GetRequestStream())
                dataStream.Write(data, 0, data.Length);

            using (HttpWebResponse webresponse = HttpGen.Instance().GetResponse(webRequest))
            {
                using (StreamReader sr = new StreamReader(webresponse.GetResponseStream()))
                {
                    var content = sr.ReadToEnd();
                    if (content.Contains("parent.onLoginFailed"))
                    {
                        result = false;
                    }
                }
            }
            
            return result;
        }

        public override bool LoginInfoExists()
        {
            return HttpGen.Instance().GlobalInfo.Logins.ContainsKey(LoginKey);
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            // The status code is kept in m_code for the base class.
            m_code = Process(page, singleVideoInfo);
        }

        public uint Process(PageData page, SingleVideoInfo videoInfo)
        {
            var match = Regex.Match(page.m_url, @"(video[-]{0,1}\d+_\d+)");
            var newUrl = match.Groups[0].ToString();
            newUrl = @"http://" + new Uri(page.m_url).Host + "/" + newUrl;
            page.m_data = _operations.RequestSource(newUrl, null, null);

            // A quick-login block in the page means the session is not logged in.
            if (page.m_data.Contains("<div id=\"quickLogin\">"))
            {
                return (uint)Misc.ErrorCode.MUST_LOGIN;
            }
            if (page.m_data.Contains("Ошибка доступа"))
            {
                // With credentials already stored, an access error asks for a fresh login rather
                // than a first one.
                if (HttpGen.Instance().GlobalInfo.Logins[LoginKey] != null)
                {
                    return (uint)Misc.ErrorCode.LOGIN_AGAIN;
                }
                
                return (uint)Misc.ErrorCode.MUST_LOGIN;
            }

            // Looks for the vtag in its JSON-escaped form by regex, then through GetHtmlElement;
            // only when both find nothing usable is the page treated as a YouTube embed.
            if (!Regex.Match(page.m_data, @"vtag\\"":\\""(.+?)\\""").Success)
            {
                string videoTag = "";
                if (!Misc.GetHtmlElement(page.m_data, "\\\"vtag\\\":\\\"", "\\\"", ref videoTag) || String.IsNullOrEmpty(videoTag)) 
                {
                    return ProcessYouTube(videoInfo, page.m_data);
                }
            }

            var json = GetFlashvars(page.m_data);
            var flashvars = JObject.Parse(json);

            // title and thumbnail
            videoInfo.m_title = flashvars["md_title"].ToObject<string>();
            videoInfo.m_thumbnail = flashvars["jpg"].ToObject<string>();

            var urls = GetVideoUrlsFromFlashvars(flashvars);

            // fallback if we can't get urls from flashvars: the mobile page lists every url
            if (!urls.Any())
            {
                var mobileUrl = newUrl.Replace("http://", "http://m.");
                var source = _operations.RequestSource(mobileUrl, null, null);
                urls = GetAllVideoUrls(source);
            }

            foreach (var url in urls)
            {
                // Links keep the order in which they were found.
                videoInfo.AddVideoLinkInfo(new QualityInfo(url));
            }

            return (uint)Misc.ErrorCode.SUCCESS;
        }

        private static uint ProcessYouTube(SingleVideoInfo videoInfo, string content)
        {
            // Matches both the plain and the JSON-escaped embed URL, capturing the id up to the
            // closing quote.
            var plainMatch = Regex.Match(content, @"http://www.youtube.com/embed/(.+?)\""");
            var escapedMatch = Regex.Match(content, @"http:\\/\\/www.youtube.com\\/embed\\/(.+?)\\""");

            // The plain form wins when both are present; the id goes into a watch URL returned
            // with GO_TO_REDIRECTURL.
            if (plainMatch.Success)
            {
                videoInfo.m_redirectUrl = "http://www.youtube.com/watch?v=" + plainMatch.Groups[1].Value;
                return (uint)Misc.ErrorCode.GO_TO_REDIRECTURL;
            }
            
            if(escapedMatch.Success)
            {
                videoInfo.m_redirectUrl = "http://www.youtube.com/watch?v=" + escapedMatch.Groups[1].Value;
                return (uint)Misc.ErrorCode.GO_TO_REDIRECTURL;
            }

            // Neither form of embed URL was found, so the page is reported as unsupported.
            return (uint)Misc.ErrorCode.UNSUPPORTED;
        }
    }
}
