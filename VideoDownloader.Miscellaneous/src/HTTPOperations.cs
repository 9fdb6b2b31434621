/*
 * Sends HTTP requests through HttpGen and returns what comes back: a redirect target, a decoded
 * page body, or the body of a form POST. RequestSource is the only instance member and is reached
 * through the Instance singleton that the static constructor creates, while Redirect and
 * SendFormRequestWithCookies are static. Each method builds a request with
 * HttpGen.Instance().CreateRequest, sets headers, reads the result of
 * HttpGen.Instance().GetResponse, and then closes or disposes the response. Only RequestSource
 * picks a text encoding from the Content-Type charset and undoes gzip or deflate compression.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using VideoDownloader.GlobalSettings;

namespace VideoDownloader.Miscellaneous
{
    public class HTTPOperations : IHttpOperations
    {
        /// <summary>
        /// Set once by the static constructor, and the private constructor keeps other code from
        /// creating more instances.
        /// </summary>
        private static readonly HTTPOperations _instance;

        public static HTTPOperations Instance
        {
            get { return _instance; }
        }


        static HTTPOperations()
        {
            _instance = new HTTPOperations();
        }


        private HTTPOperations()
        {
        }

        /// <summary>
        /// Requests inputUrl once without following redirects. If the status is one of those
        /// listed, outputUrl gets the Location header, which is null when that header is absent.
        /// Otherwise outputUrl gets the literal text "not redirected", which callers have to
        /// compare against.
        /// </summary>
        public static void Redirect(string inputUrl, ref string outputUrl)
        {
            var request = HttpGen.Instance().CreateRequest(inputUrl);
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1) DravotoVideoDownloader";
            request.Accept = "text/html, application/xhtml+xml, image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
            // With auto-redirect off, the 3xx status and its Location header stay visible here and
            // are not replaced by the target's response.
            request.AllowAutoRedirect = false;
            HttpWebResponse response = HttpGen.Instance().GetResponse(request);
            if ((response.StatusCode == HttpStatusCode.Moved) ||
(response.StatusCode == HttpStatusCode.Found) ||
                (response.StatusCode == HttpStatusCode.Ambiguous) ||
(response.StatusCode == HttpStatusCode.Ambiguous) ||
                (response.StatusCode == HttpStatusCode.Moved) ||
(response.StatusCode == HttpStatusCode.Found) ||
                (response.StatusCode == HttpStatusCode.Redirect) ||
(response.StatusCode == HttpStatusCode.UseProxy) ||
                (response.StatusCode == HttpStatusCode.RedirectKeepVerb) ||
(response.StatusCode == HttpStatusCode.RedirectMethod) ||
                (response.StatusCode == HttpStatusCode.TemporaryRedirect) ||
(response.StatusCode == HttpStatusCode.TemporaryRedirect))
            {
                outputUrl = response.Headers["Location"];
            }
            else
            {
                outputUrl = "not redirected";
            }
            response.Close();
        }

        /// <summary>
        /// Fetches url and returns its body as text. When headers is null, a default browser-like
        /// set is sent that also advertises gzip and deflate. When headers is given, the caller's
        /// set is copied onto the request and none of the defaults are added. A non-empty authKey
        /// is sent as the Authorization header exactly as given.
        /// </summary>
        public string RequestSource(string url, System.Net.WebHeaderCollection headers = null, string authKey = null)
        {
            string source;
            HttpWebRequest request = HttpGen.Instance().CreateRequest(url);
            if (headers == null)
            {
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:10.0.2) Gecko/20100101 Firefox/10.0.2 DravotoVideoDownloader";
                request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                request.Headers[HttpRequestHeader.AcceptEncoding] = "gzip, deflate";

            }
            else
            {
                Misc.SetHeadersToWebRequest(request, headers);
            }

            if (!String.IsNullOrEmpty(authKey))
            {
                request.Headers.Add(HttpRequestHeader.Authorization, authKey);
            }

            using (HttpWebResponse response = HttpGen.Instance().GetResponse(request))
            {
                // UTF-8 is used unless Content-Type names a charset, so "text/html;
                // charset=ISO-8859-1" yields ISO-8859-1. A charset name that .NET does not know
                // makes Encoding.GetEncoding throw.
                Encoding enc = Encoding.UTF8;
                Match m = Regex.Match(response.ContentType, "charset=([a-zA-Z0-9-]+)", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    string charset = m.Groups[1].ToString();
                    enc = Encoding.GetEncoding(charset);
                }

                Stream stream = response.GetResponseStream();
                // Content-Encoding is matched without regard to case. Disposing the reader also
                // disposes the wrapping decompression stream and the response stream under it.
                if (response.ContentEncoding.ToLower().Contains("gzip"))
                {
                    stream = new GZipStream(stream, CompressionMode.Decompress);
                }
                else if (response.ContentEncoding.ToLower().Contains("deflate"))
                {
                    stream = new DeflateStream(stream, CompressionMode.Decompress);
                }

                using (StreamReader reader = new StreamReader(stream, enc))
                {
                    source = reader.ReadToEnd();
                }
            }

            
            return source;
        }

        /// <summary>
        /// POSTs to url with the referer and two fixed cookies, follows redirects, and puts the
        /// UTF-8 body of the final response into htmlDoc. When isKeys is false, no body is sent and
        /// Content-Length is 0. Otherwise data is written as ASCII bytes, so non-ASCII characters
        /// become '?', and data is expected to be form-urlencoded to match the Content-Type.
        /// </summary>
        public static void SendFormRequestWithCookies(string url, ref string htmlDoc, string referer, string data, bool isKeys)
        {
            var request = HttpGen.Instance().CreateRequest(url);
            request.Method = "POST";
            request.AllowAutoRedirect = true;
            request.Referer = referer;
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1) DravotoVideoDownloader";
            request.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
            request.ContentType = "application/x-www-form-urlencoded";
            // Needs the request from CreateRequest to have a CookieContainer, because a null
            // container throws here.
            request.CookieContainer.Add(new Cookie("age_check", @"1", "/", ".youporn.com"));
            request.CookieContainer.Add(new Cookie("screen_width", @"1920", "/", ".youporn.com"));
            if (!isKeys)
            {
                request.ContentLength = 0;
            }
            else
            {
                // set mandatory params
                var postData = new ASCIIEncoding().GetBytes(data);
                // The body has to be written and the stream closed before GetResponse, because
                // this stream carries the POST data.
                var requestStream = request.GetRequestStream();
                requestStream.Write(postData, 0, postData.Length);
                requestStream.Close();
            }

            HttpWebResponse response = HttpGen.Instance().GetResponse(request);

            var htmlStreamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            htmlDoc = htmlStreamReader.ReadToEnd();
            htmlStreamReader.Close();
            response.Close();
        }
    }
}
