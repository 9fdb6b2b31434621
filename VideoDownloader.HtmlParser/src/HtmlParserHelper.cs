/*
 * Checks connectivity before a download and maps a page address to the site handler that parses
 * it. IsAlive first runs CheckInternet, which resolves a fixed host name and, only when the shared
 * HttpGen settings hold a proxy, fetches a page through that proxy. IsAlive then opens and closes
 * a TCP connection to the target host. TryFind may rewrite the caller's url and picks a handler by
 * host substring.
 */
using System;
using System.Linq;
using VideoDownloader.SupportedSite;
using System.Net;

using VideoDownloader.GlobalSettings;
using System.Net.Sockets;

namespace VideoDownloader.HtmlParser
{
    public static class HtmlParserHelper
    {
        /// <summary>
        /// Failures are reported by exception type: an unresolvable name means no network, while a
        /// failed proxy fetch means the network is up but the proxy is not usable.
        /// </summary>
        private static void CheckInternet()
        {            
            try
            {
                // The catch-all below discards the original exception, so every failure of this
                // lookup surfaces as the same type.
                Dns.GetHostEntry("www.google.com");
            }
            catch
            {
                throw new InternetNotConnectedException();
            }

            try
            {
                // With no proxy configured, the DNS test is treated as enough and no HTTP request
                // is made.
                if (string.IsNullOrEmpty(HttpGen.Instance().GlobalInfo.m_proxy))
                    return;

                HttpWebRequest req = HttpGen.Instance().CreateRequest("https://www.google.com");
                req.Timeout = 10000;
                // Only success matters, so the response is closed at once to release the
                // connection.
                HttpGen.Instance().GetResponse(req).Close();
            }
            catch
            {
                throw new ProxyErrorException();
            }
        }

        //check if this url site is alive
        internal static void IsAlive( string url )
        {
            CheckInternet();
            
            Uri uri = new Uri( url );
            new TcpClient( uri.Host, uri.Port ).Close();
        }

        /// <summary>
        /// url is by ref because a scheme may be added, and the caller keeps that form. Checks run
        /// top to bottom, and the first match wins.
        /// </summary>
        public static AbstractSite TryFind(ref string url)
        {
            Uri uri;

            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                url = "http://" + url;
                uri = new Uri(url);
            }

            if (uri.Host.Contains("myvideo"))
                return null;

            if (uri.Host.Contains("photobucket"))
                return null;

            if (uri.Host.Contains("break"))
                return new VideoDownloader.SupportedSite.Break();

            if (uri.Host.Contains("screen.yahoo"))
                return null;

            if (uri.Host.Contains("dailymotion"))
                return new VideoDownloader.SupportedSite.Dailymotion();

            if (uri.Host.Contains("liveleak"))
                return new VideoDownloader.SupportedSite.LiveLeak();

            if (uri.Host.Contains("metacafe"))
                return new VideoDownloader.SupportedSite.Metacafe();

            // The third test searches the whole absolute URI, so a marker in the path or query
            // selects this handler whatever the host.
            if (uri.Host.Contains("www.youtube.com") || uri.Host.Contains("youtu.be") || uri.AbsoluteUri.Contains("ytsearch"))
                return new VideoDownloader.SupportedSite.YouTube();

            if (uri.Host.Contains("veoh"))
                return new VideoDownloader.SupportedSite.Veoh();

            if (uri.Host.Contains("facebook"))
                return new VideoDownloader.SupportedSite.Facebook();

            if (uri.Host.Contains("stupidvideos"))
                return null;

            if (uri.Host.Contains("mtvmusic"))
                return null;

            if (uri.Host.Contains("mtv"))
                return null;

            if (uri.Host.Contains("nicovideo"))
                return null;

            if (uri.Host.Contains("video.google"))
                return null;

            if (uri.Host.Contains("hulu"))
                return null;

            if (uri.Host.Contains("rtl-now"))
                return null;

            if (uri.Host.Contains("video.google"))
                return null;

            if (uri.Host.Contains("vevo"))
                return new Vevo();

            if (uri.Host.Contains("tubeplus"))
                return null;

            if (uri.Host.Contains("comedycentral") || uri.Host.Contains("thedailyshow") || uri.Host.Contains("southparkstudios") || uri.Host.Contains("colbertnation") || uri.Host.Contains("atom") || uri.Host.Contains("jokes") || uri.Host.Contains("ultimatefighter") || uri.Host.Contains("tvland") || uri.Host.Contains("vh1"))
                return null;

            if (uri.Host.Contains("vkontakte") || uri.Host.Contains("vk"))
                return null;

            if (uri.Host.Contains("rutube"))
                return null;

            if (uri.Host.Contains("video.mail.ru"))
                return null;

            if (uri.Host.Contains("video.yandex.ru"))
                return null;

            if (uri.Host.Contains("movieclips"))
                return null;

            if (uri.Host.Contains("howcast"))
                return null;

            if (uri.Host.Contains("myspace"))
                return null;

            if (uri.Host.Contains("vimeo"))
                return new Vimeo();

            if (uri.Host.Contains("ted.com"))
                return new Ted();

            if (uri.Host.Contains("say-move.org"))
                return new Saymove();

            if (uri.Host.Contains("video.fc2.com"))
                return null;

            if (uri.Host.Contains("himado.in"))
                return null;

            if (uri.Host.Contains("pandora.tv"))
                return null;

            if (uri.Host.Contains("pideo.net"))
                return null;

            if (uri.Host.Contains("56.com"))
                return null;

            if (uri.Host.Contains("youku"))
                return null;

            if (uri.Host.Contains("globotv"))
                return null;

            // Null covers both the hosts listed above and hosts matching nothing, so callers
            // cannot tell these cases apart.
            return null;
        }
    }
}
