using System.Net.Sockets;
using VideoDownloader.Interface;
using VideoDownloader.SupportedSite;
using VideoDownloader.SupportedSite.SitesCommon.EventHandling;

namespace VideoDownloader.HtmlParser
{
    /// <summary>
    /// Parses a pasted address with the site TryFind picks, following redirects to other sites.
    /// </summary>
    public class WebsiteParser : ISiteParser
    {
        /// <summary>
        /// Up to five redirects are followed, so one call parses at most six times.
        /// </summary>
        private const int MaxRedirects = 5;

        private string _url;
        private AbstractSite _site;

        public WebsiteParser(string url)
        {
            _url = url;
        }

        public uint Error { get; private set; }

        public string ErrorMessage { get; private set; }

        public SiteID SiteID
        {
            get { return _site == null ? SiteID.Unknown : _site.SiteID; }
        }

        public void GenerateSite()
        {
            _site = HtmlParserHelper.TryFind(ref _url);
            if (_site == null)
            {
                Fail(ERROR_CODE.UNSUPPORTED_SITE, "The site is not supported");
            }
        }

        /// <summary>
        /// error and errorMessage are the result to keep when no site was found.
        /// </summary>
        public AbstractInfo ParseSite(uint error, string errorMessage)
        {
            // A parse that asked for a login logs in on the next try, when a login is stored.
            bool loginAsked = Error == ERROR_CODE.PRIVATE_VIDEO || Error == (uint)SiteParserErrors.VideoIsPrivateLogined;
            // The incoming result survives only when _site is null and the loop never runs.
            Error = error;
            ErrorMessage = errorMessage;
            AbstractInfo info = null;

            for (int redirects = 0; _site != null; ++redirects)
            {
                if ((_site.MandatoryLogin || loginAsked) && _site.LoginInfoExists())
                {
                    _site.Login(_url);
                }

                Error = _site.Parse(_url, out info);
                // The loop goes on only when the site asks for a redirect and names a target.
                if (Error != ERROR_CODE.RETRY_REDIRECT || info == null || string.IsNullOrEmpty(info.m_redirectUrl) || redirects == MaxRedirects)
                {
                    break;
                }

                _url = info.m_redirectUrl;
                // A redirect to an unsupported site sets _site to null and UNSUPPORTED_SITE,
                // ending the loop with the info from the last parse.
                GenerateSite();
            }

            if (Error == ERROR_CODE.PARSE_FAILED)
            {
                DiagnoseConnection();
            }
            else if (Error != 0 && _site != null)
            {
                ErrorMessage = "The site reported error " + Error;
            }

            return info;
        }

        public string Path()
        {
            return _url;
        }

        /// <summary>
        /// If the site does answer, the generic message stays and Error is left unchanged.
        /// </summary>
        private void DiagnoseConnection()
        {
            ErrorMessage = "The page could not be parsed";
            try
            {
                HtmlParserHelper.IsAlive(_url);
            }
            catch (InternetNotConnectedException)
            {
                Fail(ERROR_CODE.NO_INTERNET_CONNECTION, "No internet connection");
            }
            catch (ProxyErrorException)
            {
                Fail(ERROR_CODE.PROXY_ERROR, "The proxy server does not answer");
            }
            catch (SocketException)
            {
                Fail(ERROR_CODE.SITE_NOT_RESPONDING, "The site does not answer");
            }
        }

        private void Fail(uint error, string message)
        {
            Error = error;
            ErrorMessage = message;
        }
    }
}
