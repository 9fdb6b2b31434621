using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using NLog;
using VideoDownloader.GlobalSettings;
using VideoDownloader.HtmlParser;
using VideoDownloader.Interface;
using VideoDownloader.Model.Enums;
using VideoDownloader.SupportedSite.SitesCommon.EventHandling;

namespace VideoDownloader.Model.Parsing
{
    public delegate void IsOpenedEventHandler(object sender, ParsingResult result);

    /// <summary>
    /// Opens one address: the site parser reads the page (logging in with the saved accounts when
    /// the video needs it), the detector checks a single video's links, and IsOpened reports how it
    /// ended. Opening runs on the caller's thread; Reopen queues itself to the thread pool.
    /// </summary>
    public class MediaFile
    {
        private const int CoverWidth = 120;
        private const int CoverHeight = 90;

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used by Open. Reopen tries only the account it is handed.
        /// </summary>
        private readonly List<Account> _accounts;

        /// <summary>Raised by Open, Reopen and Cancel; an open reports only while it is the latest.</summary>
        private int _generation;

        public MediaFile(List<Account> accounts)
        {
            // A null list becomes empty, so a login retry then finds no account and fails.
            _accounts = accounts ?? new List<Account>();
            Links = new List<Link>();
        }

        public enum ReopeningMode
        {
            /// <summary>The user entered an account for a private video: only that account is tried.</summary>
            AfterLogin
        }

        public event IsOpenedEventHandler IsOpened;

        public event EventHandler DetectStarted;

        public string Title { get; private set; }

        public TimeSpan Duration { get; private set; }

        public SiteID Site { get; private set; }

        public Bitmap Cover { get; private set; }

        public Bitmap OriginalSizeCover { get; private set; }

        public AbstractInfo VideoInfo { get; private set; }

        public List<Link> Links { get; private set; }

        public bool IsPlaylistOrChannel { get; private set; }

        public void Open(ISiteParser parser)
        {
            // Each Open takes a new generation, so any earlier open still running stops reporting.
            Open(parser, Interlocked.Increment(ref _generation), _accounts);
        }

        /// <summary>Sets the account as the site's login and opens the address again on a pool thread.</summary>
        public void Reopen(string url, Account account, SiteID site, ReopeningMode mode)
        {
            // Taken before queuing, so an Open or Cancel made after this call outdates the reopen
            // even before it runs.
            int generation = Interlocked.Increment(ref _generation);
            // The copy carries the given site, so it passes the site filter in
            // ParseWithSavedAccounts.
            var accounts = new List<Account> { new Account(account.Login, account.Password, site) };
            ThreadPool.QueueUserWorkItem(o => Open(new WebsiteParser(url), generation, accounts));
        }

        /// <summary>An open still running stops at its next step and reports nothing.</summary>
        public void Cancel()
        {
            Interlocked.Increment(ref _generation);
        }

        private bool IsCurrent(int generation)
        {
            return generation == Volatile.Read(ref _generation);
        }

        private void Open(ISiteParser parser, int generation, List<Account> accounts)
        {
            ParsingResult result;
            try
            {
                // Every exception becomes a result, so IsOpened is still raised if this open is
                // current: network failures give NetworkError, anything else ParseError.
                result = OpenCore(parser, generation, accounts);
            }
            catch (WebException ex)
            {
                _logger.WarnException("Opening " + parser.Path() + " failed", ex);
                result = ParsingResult.NetworkError;
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Opening " + parser.Path() + " failed", ex);
                result = ParsingResult.ParseError;
            }

            // Copied once, so an unsubscribe between the null check and the call cannot leave a
            // null handler.
            var handler = IsOpened;
            if (handler != null && IsCurrent(generation))
            {
                handler(this, result);
            }
        }

        private ParsingResult OpenCore(ISiteParser parser, int generation, List<Account> accounts)
        {
            parser.GenerateSite();
            // Set before the error check, so a failed open still tells which site it was.
            Site = parser.SiteID;
            if (parser.Error != 0)
            {
                return ToParsingResult(parser.Error);
            }

            AbstractInfo info = parser.ParseSite(0, null);
            // Read again, as parsing may change the parser's site.
            Site = parser.SiteID;
            // The login retry replaces info. Only when every saved account fails is the result
            // SavedAccountsFailed.
            if (NeedsLogin(parser.Error))
            {
                info = ParseWithSavedAccounts(parser, accounts);
                if (info == null)
                {
                    return ParsingResult.SavedAccountsFailed;
                }
            }

            // Covers an error left by the login retry and a parse that returned nothing without an
            // error.
            if (parser.Error != 0 || info == null)
            {
                return parser.Error != 0 ? ToParsingResult(parser.Error) : ParsingResult.ParseError;
            }

            VideoInfo = info;
            Title = info.m_title;
            // None keeps the parser's site.
            if (info.m_siteID != SiteID.None)
            {
                Site = info.m_siteID;
            }

            // Loaded for playlists as well as single videos. It is null when the thumbnail cannot
            // be had, and Fit passes null through.
            OriginalSizeCover = ThumbnailTools.LoadThumbnailFromUrl(info.m_thumbnail);
            Cover = ThumbnailTools.Fit(OriginalSizeCover, CoverWidth, CoverHeight);

            var single = info as SingleVideoInfo;
            // Anything not a single video skips detection, and Links stays empty.
            if (info.CanHasManyDifferentVideos() || single == null)
            {
                IsPlaylistOrChannel = true;
                return ParsingResult.Success;
            }

            Duration = TimeSpan.FromSeconds(single.m_duration);
            // Checked before DetectStarted, so an outdated open never signals detection.
            if (!IsCurrent(generation))
            {
                return ParsingResult.Success;
            }

            DetectStarted?.Invoke(this, EventArgs.Empty);
            var detector = new global::VideoDownloader.Detector.Detector();
            detector.Open(single, DetectMode.Auto);
            // Polls every 50 ms. An outdated open returns Success here, but IsOpened is not raised
            // for it.
            while (!detector.isCompleted)
            {
                if (!IsCurrent(generation))
                {
                    return ParsingResult.Success;
                }

                Thread.Sleep(50);
            }

            // Read again after the detector has worked on this same object.
            Duration = TimeSpan.FromSeconds(single.m_duration);
            // The site's thumbnail wins. The detector's preview is used only when that failed.
            if (OriginalSizeCover == null && single.PreviewBitmap != null)
            {
                OriginalSizeCover = single.PreviewBitmap;
                Cover = ThumbnailTools.Fit(OriginalSizeCover, CoverWidth, CoverHeight);
            }

            // Each link gets the final Duration for its size estimate.
            Links = single.VideoLink.Select(quality => new Link(quality, Duration)).ToList();
            return Links.Count > 0 ? ParsingResult.Success : ParsingResult.NoLinks;
        }

        /// <summary>
        /// Tries each of the site's accounts as its login until a parse no longer asks for one.
        /// Null when none works; the site's previous login is then put back.
        /// </summary>
        private AbstractInfo ParseWithSavedAccounts(ISiteParser parser, List<Account> accounts)
        {
            // Logins is program-wide, so every access takes its lock. Parsing runs outside the
            // lock.
            var logins = global::VideoDownloader.GlobalSettings.GlobalSettings.GlobalInfo().Logins;
            uint key = (uint)Site;
            LoginInfo previous;
            lock (logins)
            {
                // Saved so that a retry where no account works can put it back.
                logins.TryGetValue(key, out previous);
            }

            // Only accounts for the site just detected are tried, in list order.
            foreach (var account in accounts.Where(a => a.Site == Site))
            {
                lock (logins)
                {
                    // Each try overwrites the site's login. On success the working account stays
                    // set.
                    logins[key] = new LoginInfo(account.Login, account.Password);
                }

                AbstractInfo info = parser.ParseSite(0, null);
                if (!NeedsLogin(parser.Error))
                {
                    return info;
                }

                _logger.Info("Saved account {0} failed for {1}", account.Login, parser.Path());
            }

            lock (logins)
            {
                if (previous != null)
                    logins[key] = previous;
                else
                    logins.Remove(key);
            }

            return null;
        }

        /// <summary>A private video: the site wants a login, or rejected the one it had.</summary>
        private static bool NeedsLogin(uint code)
        {
            // Either code starts the saved-account retry, and the retry stops at the first parse
            // that returns neither.
            return code == ERROR_CODE.PRIVATE_VIDEO || code == (uint)SiteParserErrors.VideoIsPrivateLogined;
        }

        private static ParsingResult ToParsingResult(uint code)
        {
            // Codes not listed here give ParseError.
            if (code == ERROR_CODE.NO_INTERNET_CONNECTION || code == ERROR_CODE.PROXY_ERROR || code == ERROR_CODE.SITE_NOT_RESPONDING)
                return ParsingResult.NetworkError;
            if (code == ERROR_CODE.UNSUPPORTED_SITE)
                return ParsingResult.UnsupportedSite;
            if (code == ERROR_CODE.NOT_SUPPORTED_URL)
                return ParsingResult.UnsupportedUrl;
            if (code == (uint)SiteParserErrors.VideoNotExists)
                return ParsingResult.VideoNotFound;
            if (code == SupportedSiteError.MOVIECLIPS_NOT_AVAIL_COUNTRY)
                return ParsingResult.CountryBlocked;
            return ParsingResult.ParseError;
        }
    }
}
