using System;
using NLog;
using VideoDownloader.Interface;
using VideoDownloader.SupportedSite.SitesCommon.EventHandling;

namespace VideoDownloader.SupportedSite
{
    /// <summary>
    /// Base of the site parsers: Parse asks the link-kind checks in turn and runs the matching
    /// Parse* on a new info object, reporting the result through m_code (0 is success).
    /// </summary>
    public abstract class AbstractSite : ISite
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The page being parsed; the Parse* methods fetch m_data themselves and may change m_url.
        /// </summary>
        public class PageData
        {
            public string m_url;
            public string m_data;
        }

        protected uint m_code;

        protected AbstractSite()
        {
        }

        public abstract SiteID SiteID { get; }

        public virtual bool MandatoryLogin
        {
            get { return false; }
        }

        public virtual bool Login(string url)
        {
            return false;
        }

        public virtual bool LoginInfoExists()
        {
            return false;
        }

        /// <summary>
        /// info is set whenever a check matched, even on error: a redirect travels in its
        /// m_redirectUrl. isSingleVideo is asked first, since some sites build there what the
        /// later checks read.
        /// </summary>
        public uint Parse(string url, out AbstractInfo info)
        {
            // Reset on every call, because Parse* methods set m_code without throwing (for example
            // RETRY_REDIRECT).
            m_code = 0;
            info = null;
            var page = new PageData { m_url = url };

            try
            {
                // The first check that returns true wins, so the order decides which link kind is
                // used. The search spec check runs before the plain search query check. If no
                // check matches, NOT_SUPPORTED_URL is returned with info still null.
                if (isSingleVideo(page))
                    ParseSingleVideo(page, Start(new SingleVideoInfo(), url, out info));
                else if (isPlaylist(page))
                    ParsePlaylist(page, Start(new ListVideoInfo(), url, out info));
                else if (isListPlaylist(page))
                    ParseListOfPlaylists(page, Start(new ListListVideoInfo(), url, out info));
                else if (isUserChannel(page))
                    ParseUserChannel(page, Start(new UserChannelInfo(), url, out info));
                else if (isSearchQuerySpecConstruction(page))
                    ParseSearchQuerySpecConstruction(page, Start(new ListVideoInfo(), url, out info));
                else if (isSearchQuery(page))
                    ParseSearchQuery(page, Start(new ListVideoInfo(), url, out info));
                else if (isFullEpisode(page))
                    ParseFullEpisode(page, Start(new FullEpisodeInfo(), url, out info));
                else
                    return ERROR_CODE.NOT_SUPPORTED_URL;
            }
            catch (ParserException e)
            {
                // A ParserException carries its own code. Any other exception is logged and
                // becomes PARSE_FAILED.
                m_code = e.Error;
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Parsing " + url + " failed");
                m_code = ERROR_CODE.PARSE_FAILED;
            }

            // Returns 0, or the code that a Parse* set or that an exception mapped to.
            return m_code;
        }

        private T Start<T>(T created, string url, out AbstractInfo info) where T : AbstractInfo
        {
            // Fills m_url, m_siteID and the out parameter before Parse* runs. The caller therefore
            // gets info even when Parse* throws.
            created.m_url = url;
            created.m_siteID = SiteID;
            info = created;
            return created;
        }

        protected virtual bool isSingleVideo(PageData page)
        {
            return false;
        }

        protected virtual bool isPlaylist(PageData page)
        {
            return false;
        }

        protected virtual bool isListPlaylist(PageData page)
        {
            return false;
        }

        protected virtual bool isUserChannel(PageData page)
        {
            return false;
        }

        protected virtual bool isSearchQuery(PageData page)
        {
            return false;
        }

        protected virtual bool isSearchQuerySpecConstruction(PageData page)
        {
            return false;
        }

        protected virtual bool isFullEpisode(PageData page)
        {
            return false;
        }

        protected virtual void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
        }

        protected virtual void ParsePlaylist(PageData page, ListVideoInfo playListInfo)
        {
        }

        protected virtual void ParseListOfPlaylists(PageData page, ListListVideoInfo listListVideoInfo)
        {
        }

        protected virtual void ParseUserChannel(PageData page, UserChannelInfo channelInfo)
        {
        }

        protected virtual void ParseSearchQuery(PageData page, ListVideoInfo searchQueryInfo)
        {
        }

        protected virtual void ParseSearchQuerySpecConstruction(PageData page, ListVideoInfo searchQueryInfo)
        {
        }

        protected virtual void ParseFullEpisode(PageData page, FullEpisodeInfo fullEpisodeInfo)
        {
        }
    }
}
