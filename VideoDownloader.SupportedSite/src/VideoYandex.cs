/*
 * Resolves a Yandex video page into downloadable links or into a redirect to another video site,
 * and can log in to the Yandex passport with stored credentials. Login fetches the passport page,
 * cuts out the MainLogin form with FindLoginForm, fills it with SetLoginAndPassword and posts it
 * through SubmitForm; an exception thrown in those steps turns into a false result.
 * ParseSingleVideo chooses by the page address: "#top" and "#search" pages load a JSON listing and
 * set a redirect URL to one chosen link. Any other page goes through ProcessYandexVideo, which
 * requests a token, a metadata XML and one location per available format. The outcome is kept in
 * m_code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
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
    public class VideoYandex : AbstractSite
    {
        public override SiteID SiteID
        {
            get
            {
                return SiteID.VideoYandex;
            }
        }


        
        public VideoYandex()
            : base()
        {
        }
      
        /// <summary>
        /// Returns the first form whose tag begins with name="MainLogin", from &lt;form through the
        /// first &lt;/form&gt;; Singleline lets the dot cross line breaks. With no such form the
        /// empty group text is returned, and the later steps then throw inside Login's try, giving
        /// false.
        /// </summary>
        private String FindLoginForm(String loginPage)
        {
            Match matcher;
            matcher = Regex.Match(loginPage, "(<form\\s*?name=\"MainLogin\".+?</form>)", RegexOptions.Singleline);
            return matcher.Groups[1].ToString();
        }

        /// <summary>
        /// Every page counts as a single video, including the "#top" and "#search" listings, which
        /// ParseSingleVideo turns into a redirect.
        /// </summary>
        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        public override bool Login(String url)
        {
            bool res = true;// по умолчанию считаем, что залогинились

            String source = null;
            // The passport page is read outside the try, so a network or HTTP error here reaches
            // the caller as an exception instead of a false result.
            HttpWebRequest req = HttpGen.Instance().CreateRequest("http://passport.yandex.ru/passport?mode=passport");
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
            {
                source = sr.ReadToEnd();
            }

            

            // Everything from the credentials lookup to the final GET runs inside this try: a
            // missing Logins entry, a form with no inputs or a reply other than 302 all end as
            // false.
            try
            {
                // Credentials for this site are stored under its SiteID; LoginInfoExists checks the
                // same key.
                LoginInfo login = HttpGen.Instance().GlobalInfo.Logins[(uint)SiteID.VideoYandex];
                String form = FindLoginForm(source);
                SetLoginAndPassword(ref form, login.m_login, login.m_password);

                SubmitForm(form);
            }
            catch
            {
                res = false;
            }

            return res;
        }
        public override bool LoginInfoExists()
        {
            return HttpGen.Instance().GlobalInfo.Logins.ContainsKey((uint)SiteID.VideoYandex);
        }
        /// <summary>
        /// Takes the query after the last "?" of the address and the last filmId value in it.
        /// RightToLeft starts the scan at the end, yet the lazy groups still reach the full value:
        /// for "...#search?text=a&amp;filmId=12-3&amp;p=1", urlEnd is
        /// "text=a&amp;filmId=12-3&amp;p=1" and idData is "12-3".
        /// </summary>
        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            Match matcher = Regex.Match(page.m_url, "\\?(.+?)$", RegexOptions.RightToLeft);
            string urlEnd = matcher.Groups[1].ToString();
            string jsonString = null;
            matcher = Regex.Match(urlEnd, "filmId=([0-9-]+?)", RegexOptions.RightToLeft);
            string idData = matcher.Groups[1].ToString();
            if (page.m_url.Contains("#top"))
            {
                // In the "#top" case idData is replaced by the filmPos number, and later steps
                // read it as a position in the listing.
                matcher = Regex.Match(urlEnd, "filmPos=(\\d+)");
                idData = matcher.Groups[1].ToString();
                // The whole query is forwarded after frg=1, so filmPos and any other parameters
                // reach the JSON endpoint unchanged.
                jsonString = Miscellaneous.HTTPOperations.Instance.RequestSource(String.Format("http://video.yandex.ru/ru/json/_top?frg=1&{0}", urlEnd));
            }
            else if (page.m_url.Contains("#search"))
            {
                jsonString = Miscellaneous.HTTPOperations.Instance.RequestSource(String.Format("http://video.yandex.ru/ru/json/_search?frg=1&{0}", urlEnd));
            }
            else
            {
                // Ordinary video pages end here: ProcessYandexVideo adds the links to
                // singleVideoInfo, its result of 0 or 70 becomes m_code, and the listing steps
                // below are skipped.
                this.m_code = ProcessYandexVideo(page, singleVideoInfo);
                return;
            }
            List<String> names = new List<String>();
            List<String> urls = new List<String>();
            // The place of each kept link in the whole listing, which filmId and filmPos count.
            List<int> positions = new List<int>();
            // The reply carries HTML inside a JSON string, so its quotes arrive as backslash-quote
            // pairs; group 1 is the link title and group 2 its href, still holding escaped
            // slashes.
            MatchCollection matches = Regex.Matches(jsonString, "<a class=\\\\\"b-pseudo-link\\\\\".*?title=\\\\\"(.+?)\\\\\"\\s*href=\\\\\"(.+?)\\\\\"");
            foreach (Match match in matches)
            {

                names.Add(match.Groups[1].ToString());
                urls.Add(match.Groups[2].ToString());
                positions.Add(positions.Count);
            }
            // names, urls and positions are kept index-aligned. Each removal steps i back by one so
            // that the element shifted into slot i is checked too.
            for (int i = 0; i < urls.Count; i++)
            {
                // A link is kept only when its address contains one of these four fragments; the
                // test is a case-sensitive substring match anywhere in the address.
                if (!urls[i].Contains("youtube") && !urls[i].Contains("rutube") && !urls[i].Contains("video.yandex") && !urls[i].Contains("video.mail"))
                {
                    urls.RemoveAt(i);
                    names.RemoveAt(i);
                    positions.RemoveAt(i);
                    i--;
                }
            }
            List<String> ids = new List<String>();
            // The film ids are collected from the same listing in page order, so a matching
            // position in ids is a position in the whole listing.
            matches = Regex.Matches(jsonString, "{'b\\\\\\\\-video':{name:'b\\\\\\\\-video',&quot;filmId&quot;:&quot;(.+?)&quot;");
            foreach (Match match in matches)
            {
                ids.Add(match.Groups[1].ToString());
            }
            // When no id equals idData, index stays 0 and the first kept link is used; an id whose
            // link was removed gives -1, which fails the parse below.
            int index = 0;
            // i is a listing position, and positions.IndexOf(i) turns it into the slot of that
            // link in the filtered urls. Example: with links 0 to 3 and link 1 removed, positions
            // is [0, 2, 3], so a match at ids[2] gives index 1.
            for (int i = 0; i < ids.Count; i++)
            {
                if (ids[i] != idData) continue;
                index = positions.IndexOf(i);
                break;
            }
            if (page.m_url.Contains("#top"))
            {

                // For the bare "#top" page there is no filmPos and the first link is used.
                // Otherwise filmPos counts from 1 in the whole listing, so filmPos=3 picks its third
                // link, and fails the parse when that link was removed.
                if (page.m_url != "http://video.yandex.ru/#top")
                {
                    // Worked case: with positions [0, 2, 3], filmPos=3 looks up position 2, found
                    // at slot 1, so urls[1] is taken.
                    singleVideoInfo.m_redirectUrl = urls[positions.IndexOf(Int32.Parse(idData) - 1)];
                }
                else
                    singleVideoInfo.m_redirectUrl = urls[0];
            }
            else if (page.m_url.Contains("#search"))
            {
                // Search pages use the slot found by the id loop.
                singleVideoInfo.m_redirectUrl = urls[index];
            }
            singleVideoInfo.m_redirectUrl = singleVideoInfo.m_redirectUrl.Replace("\\", "");
            // These two branches add no video links; only m_redirectUrl and this code are set.
            m_code = ERROR_CODE.RETRY_REDIRECT;
        }

        /// <summary>
        /// Reads the video page and takes globalId, the text after the quoted part that follows
        /// static.video.yandex.ru/ up to the next "',"; every later address is built by appending
        /// to it. The requests run in a fixed order: token first, then the metadata XML, whose
        /// title and format tags decide which extra locations are fetched, each carrying the token.
        /// </summary>
        private uint ProcessYandexVideo(PageData page, SingleVideoInfo videoInfo)
        {
            string sourceMain = Miscellaneous.HTTPOperations.Instance.RequestSource(page.m_url);
            Match matcher = Regex.Match(sourceMain, "http://static.video.yandex.ru/'.*?'(.+?)',", RegexOptions.Singleline);
            string globalId = matcher.Groups[1].ToString();
            // The thumbnail is set before any request that can fail, so it stays filled even when
            // the token step returns 70.
            videoInfo.m_thumbnail = "http://static.video.yandex.ru/get" + globalId + "1.120x72.jpg";
            string sourceXmlToken = null;
            try
            {
                // Only this request is guarded; a failure in any later request propagates to the
                // caller of ParseSingleVideo.
                sourceXmlToken = Miscellaneous.HTTPOperations.Instance.RequestSource("http://static.video.yandex.ru/get-token" + globalId);
            }
            catch
            {
               return 70;
            }
            matcher = Regex.Match(sourceXmlToken, "<token>(.+?)</token>");
            string token = matcher.Groups[1].ToString();
            string sourceXml = Miscellaneous.HTTPOperations.Instance.RequestSource("http://static.video.yandex.ru/get" + globalId + "0h.xml");
            matcher = Regex.Match(sourceXml, "<title>(.+?)</title>");
            videoInfo.m_title = matcher.Groups[1].ToString();
            // The 450x334 FLV location is always requested and added first, whatever formats the
            // metadata lists; the format blocks below append after it in this order.
            string sourceLocationXml = Miscellaneous.HTTPOperations.Instance.RequestSource("http://streaming.video.yandex.ru/get-location" + globalId + "m450x334.flv?token=" + token);
            matcher = Regex.Match(sourceLocationXml, "<video-location>(.+?)</video-location>");
            // HtmlDecode turns entity-encoded characters in the location, such as &amp; between
            // query parameters, back into plain ones.
            QualityInfo qualityInfo = new QualityInfo(WebUtility.HtmlDecode(matcher.Groups[1].ToString()));
            videoInfo.AddVideoLinkInfo(qualityInfo);
            // Each extra format is requested only when its closing tag text appears in the
            // metadata XML.
            if (sourceXml.Contains("</flv_h264_hd_720p>"))
            {
                sourceLocationXml = HTTPOperations.Instance.RequestSource("http://streaming.video.yandex.ru/get-location" + globalId + "m1280x720.flv?token=" + token + "&kbytes-per-second=412&unlimited-prefix-kbytes=4120");
                matcher = Regex.Match(sourceLocationXml, "<video-location>(.+?)</video-location>");
                qualityInfo = new QualityInfo(WebUtility.HtmlDecode(matcher.Groups[1].ToString()));
                videoInfo.AddVideoLinkInfo(qualityInfo);
            }
            if (sourceXml.Contains("</flv_h264_med>"))
            {
                sourceLocationXml = HTTPOperations.Instance.RequestSource("http://streaming.video.yandex.ru/get-location" + globalId + "medium.flv?token=" + token + "&kbytes-per-second=412&unlimited-prefix-kbytes=4120");
                matcher = Regex.Match(sourceLocationXml, "<video-location>(.+?)</video-location>");
                qualityInfo = new QualityInfo(WebUtility.HtmlDecode(matcher.Groups[1].ToString()));
                videoInfo.AddVideoLinkInfo(qualityInfo);
            }
            if (sourceXml.Contains("</mpeg4_low>"))
            {
                sourceLocationXml = HTTPOperations.Instance.RequestSource("http://streaming.video.yandex.ru/get-location" + globalId + "0.mp4?token=" + token + "&kbytes-per-second=412&unlimited-prefix-kbytes=4120");
                matcher = Regex.Match(sourceLocationXml, "<video-location>(.+?)</video-location>");
                qualityInfo = new QualityInfo(WebUtility.HtmlDecode(matcher.Groups[1].ToString()));
                // The MP4 entries get fixed frame sizes, 320x240 for the low one and 1024x768 for
                // the medium one, and canUseFFMpegDetect is switched off once any MP4 is added.
                qualityInfo.m_video.Width = 320;
                qualityInfo.m_video.Height = 240;
                videoInfo.AddVideoLinkInfo(qualityInfo);
                videoInfo.canUseFFMpegDetect = false;
            }
            if (sourceXml.Contains("</mpeg4_med"))
            {
                sourceLocationXml = HTTPOperations.Instance.RequestSource("http://streaming.video.yandex.ru/get-location" + globalId + "medium.mp4?token=" + token + "&kbytes-per-second=412&unlimited-prefix-kbytes=4120");
                matcher = Regex.Match(sourceLocationXml, "<video-location>(.+?)</video-location>");
                qualityInfo = new QualityInfo(WebUtility.HtmlDecode(matcher.Groups[1].ToString()));
                qualityInfo.m_video.Width = 1024;
                qualityInfo.m_video.Height = 768;
                videoInfo.AddVideoLinkInfo(qualityInfo);
                videoInfo.canUseFFMpegDetect = false;
            }
            
            // 0 is returned whenever the token request succeeded.
            return 0;
        }
        /// <summary>
        /// Fills the login field only when its value attribute is empty, keeping the text between
        /// &lt;input and the name. The password field gets a new value attribute right after its
        /// name, so SubmitForm's input pattern, which takes the first value after each name, reads
        /// it.
        /// </summary>
        private void SetLoginAndPassword(ref String loginForm, String login, String password)
        {
            // Dollar signs are doubled in the replacement string, so a "$" in a
            // login or password is inserted literally rather than read as a group reference like
            // "$1".
            String safeLogin = (login ?? String.Empty).Replace("$", "$$");
            String safePassword = (password ?? String.Empty).Replace("$", "$$");
            // The lazy (.+?) starts at the first <input and may cross line breaks, so $1 can span
            // earlier inputs; they are written back unchanged.
            loginForm = Regex.Replace(loginForm, "<input(.+?)name=\"login\"(.+?)value=\"\"", "<input$1name=\"login\"$2value=\"" + safeLogin + "\"", RegexOptions.Singleline);
            loginForm = Regex.Replace(loginForm, "<input(.+?)name=\"passwd\"", "<input$1name=\"passwd\" value=\"" + safePassword + "\"", RegexOptions.Singleline);
            
        }


        /// <summary>
        /// Posts every input's name and value to the form's action address without following
        /// redirects, requires a 302 reply, then sends a GET for its Location.
        /// </summary>
        private void SubmitForm(String loginForm)
        {
            Match m;

            m = Regex.Match(loginForm, "action=\"(.+?)\"");
            String posturl = null;
            if (m.Success)
            {
                posturl = m.Groups[1].ToString();
            }

            // ищем данные

            String postdata = null;
            // Each match adds one pair in page order with the value escaped; quotes may be single
            // or double. Example: inputs login "a b" and passwd "p&q" give
            // "login=a%20b&passwd=p%26q" once the trailing "&" is trimmed.
            foreach (Match input in Regex.Matches(loginForm,
                "<input.*?name=\"(.+?)\".*?value=['\"](.*?)['\"]", RegexOptions.Singleline))
            {
                if (!input.Success)
                {
                    continue;
                }

                String key = input.Groups[1].ToString();
                String val = input.Groups[2].ToString();

                postdata += key + "=" + Uri.EscapeDataString(val) + "&";
            }

            // postdata starts null and += treats null as empty, so it stays null only when no
            // input matched; TrimEnd then throws, which Login turns into false.
            postdata = postdata.TrimEnd('&');

            // отсылаем данные

            
            byte[] postdata_binary = Encoding.ASCII.GetBytes(postdata);

            HttpWebRequest req = HttpGen.Instance().CreateRequest(posturl);
            // Redirects are not followed, so the 302 and its Location header can be checked and
            // used below.
            req.AllowAutoRedirect = false;


            req.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:2.0) Gecko/20100101 Firefox/4.0";
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = postdata_binary.Length;

            using (Stream s = req.GetRequestStream())
                s.Write(postdata_binary, 0, postdata_binary.Length);


            String location;
            using (HttpWebResponse resp = HttpGen.Instance().GetResponse(req))
            {
                // Any status other than 302 Found is thrown as an exception, which Login catches
                // and reports as false.
                if (resp.StatusCode != HttpStatusCode.Found)
                {
                    throw new Exception();
                }

                location = resp.Headers[HttpResponseHeader.Location];
            }

            // идем на стартовую страницу

            req = HttpGen.Instance().CreateRequest(location);
            using (HttpWebResponse resp = HttpGen.Instance().GetResponse(req))
            {
                // The reply body is read to the end and its text is not kept.
                new StreamReader(resp.GetResponseStream()).ReadToEnd();
            }

        }
    }

}
