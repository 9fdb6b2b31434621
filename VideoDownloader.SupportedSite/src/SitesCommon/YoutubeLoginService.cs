using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using VideoDownloader.GlobalSettings;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite.SitesCommon
{
    /// <summary>
    /// Signs in to the account service YouTube uses: reads the sign-in form's hidden fields, posts
    /// them back with the login and password, and succeeds when the answer sets the session cookie
    /// (kept in HttpGen's cookies for the later requests of this thread).
    /// </summary>
    public class YoutubeLoginService : ILoginService
    {
        private const string LoginPageUrl = "https://accounts.google.com/ServiceLogin?service=youtube";
        private const string LoginPostUrl = "https://accounts.google.com/ServiceLoginAuth";

        public bool Login(LoginInfo info, IHttpOperations operations)
        {
            string form = operations.RequestSource(LoginPageUrl, null, null);

            var fields = Regex.Matches(form, @"<input type=""hidden""[^>]*?name=""([^""]+)""[^>]*?value=""([^""]*)""")
                .Cast<Match>()
                .Where(m => m.Groups[1].Value != "Email" && m.Groups[1].Value != "Passwd")
                .Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)))
                .Concat(new[] { "Email=" + Uri.EscapeDataString(info.m_login), "Passwd=" + Uri.EscapeDataString(info.m_password) });
            byte[] data = Encoding.UTF8.GetBytes(string.Join("&", fields));

            HttpWebRequest request = HttpGen.Instance().CreateRequest(LoginPostUrl);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            using (HttpWebResponse response = HttpGen.Instance().GetResponse(request))
            {
                return response != null && request.CookieContainer.GetCookies(request.RequestUri)["SID"] != null;
            }
        }
    }
}
