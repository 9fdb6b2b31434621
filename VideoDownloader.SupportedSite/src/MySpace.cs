using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using VideoDownloader.Interface;
using VideoDownloader.GlobalSettings;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite
{
    public class MySpace : AbstractSite
    {
        public override SiteID SiteID
        {
            get { return SiteID.MySpace; }
        }

        public MySpace()
        {
        }

        private string FindLoginForm(string loginPage)
        {
            // With Singleline, .+? can cross line breaks. The lazy match stops at the first
            // </form> after the signin class, so only that form is kept. With no match, the result
            // is an empty string.
            Match match = Regex.Match(loginPage, @"(<form action.+?class=""signin standalone"".+?</form>)", RegexOptions.Singleline);
            return match.Groups[1].ToString();
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        /// <summary>
        /// Fetches the sign-in form, fills in the stored credentials and posts it. Fetching the
        /// form is outside the try, so an error there propagates to the caller.
        /// </summary>
        public override bool Login(string url)
        {
            bool success = true;
            string loginPage = null;
            
            var request = HttpGen.Instance().CreateRequest("https://www.myspace.com/auth/form");
            using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                loginPage = sr.ReadToEnd();

            try
            {
                // Any exception from here on, whether from the login lookup, the form or the post,
                // makes Login return false.
                LoginInfo login = HttpGen.Instance().GlobalInfo.Logins[(uint)SiteID.MySpace];
                string loginForm = FindLoginForm(loginPage);
                SetLoginAndPassword(ref loginForm, login.m_login, login.m_password);
                SubmitForm(loginForm);
            }
            catch
            {
                success = false;
            }

            return success;
        }

        public override bool LoginInfoExists()
        {
            return HttpGen.Instance().GlobalInfo.Logins.ContainsKey((uint)SiteID.MySpace);
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            // The page is fetched again here, whatever page.m_data held before.
            page.m_data = HTTPOperations.Instance.RequestSource(page.m_url);

            // An error page ends parsing with result code 70 and no link.
            if (page.m_data.Contains(@"sysMessage error"))
            {
                m_code = 70;
                return;
            }

            // At least three digits must follow "videoId", so shorter numbers near the word are
            // passed over.
            var match = Regex.Match(page.m_data, @"videoId.*?(\d{3,})", RegexOptions.IgnoreCase);
            string videoId = match.Groups[1].ToString();

            // With no video id, the embed's player URL is requested. Its redirect carries a config
            // address, and a link found in that config becomes the redirect URL with result
            // RETRY_REDIRECT.
            if (string.IsNullOrEmpty(videoId)) //most likely it's not from a myspace.com page, but it embebed
            {
                match = Regex.Match(page.m_data, @"<embed.+?""(http://.+?)""");
                string playerPath = match.Groups[1].ToString();
                var playerRequest = HttpGen.Instance().CreateRequest(playerPath);
                // Redirects are off so that the Location header, which holds the config parameter,
                // can be read directly.
                playerRequest.AllowAutoRedirect = false;
                var playerResponse = HttpGen.Instance().GetResponse(playerRequest);
                var location = playerResponse.Headers[HttpResponseHeader.Location];
                playerResponse.Close();

                // The config value runs up to the next "&" and is still URL-escaped in the header.
                match = Regex.Match(location, "config=(.+?)&");
                var configPath = Uri.UnescapeDataString(match.Groups[1].ToString());

                var configData = HTTPOperations.Instance.RequestSource(configPath);
                match = Regex.Match(configData, "a href=\"(http://movieclips.com.+?)\"");

                singleVideoInfo.m_redirectUrl = match.Groups[1].ToString();
                this.m_code = ERROR_CODE.RETRY_REDIRECT;
            }
            else
            {
                match = Regex.Match(page.m_data, @"releaseid.*?(\d+)", RegexOptions.IgnoreCase);
                string releaseId = match.Groups[1].ToString();

                // {1} is the release id and {0} the video id. The order in the string is the
                // reverse of the argument order.
                page.m_data = HTTPOperations.Instance.RequestSource(string.Format("http://mediaservices.myspace.com/services/rss.ashx?type=video&cb=97446&el=http://www.myspace.com/modules/videos/pages/videodetail.aspx?releaseId={1}&videoID={0}", videoId, releaseId));

                // Greedy with Singleline, so this spans from the first <item> to the last </item>.
                match = Regex.Match(page.m_data, @"<item>(.+)</item>", RegexOptions.Singleline);
                string item = match.Groups[1].ToString();

                match = Regex.Match(item, @"<title>(.+?)</title>", RegexOptions.Singleline);
                singleVideoInfo.m_title = System.Net.WebUtility.HtmlDecode(match.Groups[1].ToString());

                match = Regex.Match(item, @"<media:thumbnail url=""(.+?)""", RegexOptions.Singleline);
                singleVideoInfo.m_thumbnail = System.Net.WebUtility.HtmlDecode(match.Groups[1].ToString());

                // The leading space is part of the pattern.
                match = Regex.Match(item, @" <media:content url=""(.+?)""", RegexOptions.Singleline);
                QualityInfo qualityInfo = new QualityInfo(match.Groups[1].ToString());
                singleVideoInfo.AddVideoLinkInfo(qualityInfo);
            }
        }
        
        private void SetLoginAndPassword(ref string loginForm, string login, string password)
        {
            // "$" is doubled so Regex.Replace inserts it literally instead of reading it as a
            // substitution such as $1.
            string safeLogin = login == null ? null : login.Replace("$", "$$");
            string safePassword = password == null ? null : password.Replace("$", "$$");

            // Fills the empty value of the email input. The password input has no value attribute,
            // so one is added after its name.
            loginForm = Regex.Replace(loginForm, "<input type=\"text\"(.+?)id=\"emailStandalone\"(.+?)value=\"\"", "<input type=\"text\"$1id=\"emailStandalone\"$2value=\"" + safeLogin + "\"", RegexOptions.Singleline);

            loginForm = Regex.Replace(loginForm, "<input type=\"password\"(.+?)id=\"passwordStandalone\"(.+?)name=\"Password\"", "<input type=\"password\"$1id=\"passwordStandalone\"$2name=\"Password\" value=\"" + safePassword + "\"", RegexOptions.Singleline);
        }

        private void SubmitForm(string loginForm)
        {
            Match match = Regex.Match(loginForm, @"action=""(.+?)""");
            
            string actionUrl = null;
            if (match.Success)
                actionUrl = match.Groups[1].ToString();

            string formData = null;
            // Every self-closing input becomes name=value&. Only values are escaped. For example,
            // name="a" value="b c" gives "a=b%20c".
            foreach (Match m in Regex.Matches(loginForm, @"(<input.+?/>)", RegexOptions.Singleline))
            {
                string input = m.Groups[1].ToString();

                Match matchName = Regex.Match(input, @"name=""(.+?)""");
                string name = matchName.Groups[1].ToString();
                formData += name + "=";

                Match matchValue = Regex.Match(input, @"value=""(.+?)""");
                if (matchValue.Success)
                    formData += Uri.EscapeDataString(matchValue.Groups[1].ToString());

                formData += "&";
            }
            // Drops the "&" after the last field.
            formData = formData.TrimEnd('&');

            byte[] buffer = Encoding.ASCII.GetBytes(formData);

            var request = HttpGen.Instance().CreateRequest(actionUrl);
            // The redirect is handled by hand. Only a 302 Found counts as success, and its
            // Location is then requested.
            request.AllowAutoRedirect = false;

            request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:2.0) Gecko/20100101 Firefox/4.0";
            request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = buffer.Length;

            Stream stream = request.GetRequestStream();
            stream.Write(buffer, 0, buffer.Length);
            stream.Close();

            string location = null;
            using (var response = HttpGen.Instance().GetResponse(request))
            {
                // Any other status throws, and Login reports that as false.
                if (response.StatusCode != HttpStatusCode.Found)
                    throw new Exception();

                location = response.Headers[HttpResponseHeader.Location];
            }

            // The redirect target is requested and its body read and discarded.
            request = HttpGen.Instance().CreateRequest(location);

            using (var response = HttpGen.Instance().GetResponse(request))
                new StreamReader(response.GetResponseStream()).ReadToEnd();
        }
    }
}
