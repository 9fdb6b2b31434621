using System;
using System.Collections.Generic;
using System.Linq;
using VideoDownloader.GlobalSettings;
using VideoDownloader.HtmlParser;
using VideoDownloader.Interface;
using VideoDownloader.Model.Automation;
using VideoDownloader.Model.Parsing;
using Xunit;

namespace VideoDownloader.Tests
{
    [Collection("web")]
    public class MediaFileTests
    {
        private readonly WebStandInFixture m_web;

        public MediaFileTests(WebStandInFixture web)
        {
            m_web = web;
        }

        /// <summary>A YouTube video with a 720p link of 3000 bytes, a 360p link of 1000 bytes and a dead 360p link.</summary>
        private string PutVideo(string id)
        {
            // The itag 18 link (id + "c") gets no file, so it answers 404: that is the dead 360p
            // link.
            m_web.Put("http://www.youtube.com/get_video_info?video_id=" + id + "&hl=en&gl=US&ptk=vevo&el=detailpage",
                "status=ok&title=My+Clip&length_seconds=245");
            m_web.Put("http://www.youtube.com/watch?v=" + id, @"<script>{""url_encoded_fmt_stream_map"": """ +
                Format(22, id + "a", "hd720", "video%2Fmp4") + "," + Format(34, id + "b", "medium", "video%2Fx-flv") + "," +
                Format(18, id + "c", "medium", "video%2Fmp4") + @"""}</script>");
            m_web.Put("http://r1.example/vp?id=" + id + "a", new byte[3000]);
            m_web.Put("http://r1.example/vp?id=" + id + "b", new byte[1000]);
            return "http://www.youtube.com/watch?v=" + id;
        }

        private static string Format(int itag, string file, string quality, string type)
        {
            return @"itag=" + itag + @"\u0026url=http%3A%2F%2Fr1.example%2Fvp%3Fid%3D" + file + @"\u0026quality=" + quality +
                   @"\u0026fallback_host=f\u0026type=" + type;
        }

        private static List<string> Open(MediaFile media, ISiteParser parser)
        {
            var events = new List<string>();
            media.DetectStarted += (s, e) => events.Add("DetectStarted " + media.Title);
            media.IsOpened += (s, result) => events.Add(result.ToString());
            media.Open(parser);
            return events;
        }

        [Fact]
        public void SingleVideoIsDetectedThenOpenedWithItsLiveLinks()
        {
            var media = new MediaFile(new List<Account>());
            var events = Open(media, new WebsiteParser(PutVideo("mfvideo0001")));

            Assert.Equal(new[] { "DetectStarted My Clip", "Success" }, events);
            Assert.False(media.IsPlaylistOrChannel);
            Assert.Equal(TimeSpan.FromSeconds(245), media.Duration);
            // Detection drops the dead link. The live ones keep their sizes, 3000 and 1000, from
            // the responses.
            Assert.Equal(new long[] { 3000, 1000 }, media.Links.Select(l => l.Size).OrderByDescending(s => s));
        }

        [Fact]
        public void AutomationTakesTheLinkOfItsQuality()
        {
            var media = new MediaFile(new List<Account>());
            Open(media, new WebsiteParser(PutVideo("mfvideo0002")));

            // HD maps to itag 22, the 720p link, and TV maps to itag 34.
            Assert.Equal(22, new AutomationQualitySelector(media, new AutomationParameters(AutoQuality.HD, "/videos")).SelectedLink.DownloadInfo.m_qualityID);
            Assert.Equal(34, new AutomationQualitySelector(media, new AutomationParameters(AutoQuality.TV, "/videos")).SelectedLink.DownloadInfo.m_qualityID);
            // Nothing is as small as Mobile asks: the smallest link.
            var mobile = new AutomationQualitySelector(media, new AutomationParameters(AutoQuality.Mobile, "/videos"));
            Assert.Equal(34, mobile.SelectedLink.DownloadInfo.m_qualityID);
            // The path is the given folder plus the title plus the extension of the chosen link's
            // format.
            Assert.Equal("/videos/My Clip.flv", mobile.SelectedPath);
        }

        [Fact]
        public void PlaylistIsOpenedWithoutDetection()
        {
            const string feed = "http://gdata.youtube.com/feeds/api/playlists/PLmf1?max-results=50&start-index=";
            m_web.Put("http://www.youtube.com/playlist?list=PLmf1", "<html></html>");
            m_web.Put(feed + "1", "<feed><title>Mix</title><entry><title>One</title><link rel='alternate' type='text/html' " +
                "href='http://www.youtube.com/watch?v=mfvideo0003&amp;feature=youtube_gdata'/><yt:duration seconds='62'/></entry></feed>");
            // Pages are asked for 50 at a time: start-index 1, then 1 + 50 = 51. The empty second
            // page ends the list.
            m_web.Put(feed + "51", "<feed><title>Mix</title></feed>");

            var media = new MediaFile(new List<Account>());
            var events = Open(media, new WebsiteParser("http://www.youtube.com/playlist?list=PLmf1"));

            // A playlist raises no DetectStarted, only the result.
            Assert.Equal(new[] { "Success" }, events);
            Assert.True(media.IsPlaylistOrChannel);
            Assert.Equal("Mix", media.Title);
        }

        [Fact]
        public void PrivateVideoTriesTheSavedAccountsOfItsSite()
        {
            m_web.Put("http://www.youtube.com/get_video_info?video_id=mfprivate01&hl=en&gl=US&ptk=vevo&el=detailpage", "status=fail&errorcode=150");
            var wrong = new Account("user", "wrong", SiteID.YouTube);
            var otherSite = new Account("user", "right", SiteID.Vimeo);

            const string vevo = "http://www.vevo.com/watch/USUV70000002";
            m_web.Put("http://videoplayer.vevo.com//VideoService/AuthenticateVideo?authToken=123456&isrc=USUV70000002&domain=" + Uri.EscapeDataString(vevo),
                "{\"video\":{\"id\":\"mfprivate01\"}}");
            var redirected = new MediaFile(new List<Account>());
            // The vevo page leads to the private YouTube video. With no saved accounts, the result
            // is SavedAccountsFailed.
            Assert.Equal(new[] { "SavedAccountsFailed" }, Open(redirected, new WebsiteParser(vevo)));
            // The login is asked for the site the address led to.
            Assert.Equal(SiteID.YouTube, redirected.Site);
            Assert.Equal(new[] { "SavedAccountsFailed" },
                Open(new MediaFile(new List<Account> { wrong, otherSite }), new LoginOnlySite(PutVideo("mfprivate02"))));
            // A failed try leaves no YouTube login behind in GlobalInfo.
            Assert.False(GlobalSettings.GlobalSettings.GlobalInfo().Logins.ContainsKey((uint)SiteID.YouTube));

            var media = new MediaFile(new List<Account> { wrong, new Account("user", "right", SiteID.YouTube) });
            Assert.Equal(new[] { "DetectStarted My Clip", "Success" }, Open(media, new LoginOnlySite(PutVideo("mfprivate03"))));
            Assert.Equal(2, media.Links.Count);
            // The login that worked stays in the shared GlobalInfo. It is removed so other tests
            // find no YouTube login.
            GlobalSettings.GlobalSettings.GlobalInfo().Logins.Remove((uint)SiteID.YouTube);
        }

        [Fact]
        public void FailuresAreReportedAsErrorResults()
        {
            var unsupported = Open(new MediaFile(new List<Account>()), new WebsiteParser("http://unknown.example/clip"));
            Assert.Equal(new[] { "UnsupportedSite" }, unsupported);

            var missing = Open(new MediaFile(new List<Account>()), new WebsiteParser("http://www.youtube.com/watch?v=mfnopage001"));
            Assert.Single(missing);
            // The exact error depends on how the missing page is reported, so only "not Success"
            // is checked.
            Assert.NotEqual("Success", missing[0]);
        }

        [Fact]
        public void CancelledOpenReportsNothing()
        {
            var media = new MediaFile(new List<Account>());
            bool opened = false;
            // Cancel is called while detection has started. From then on IsOpened must never be
            // raised.
            media.DetectStarted += (s, e) => media.Cancel();
            media.IsOpened += (s, result) => opened = true;
            media.Open(new WebsiteParser(PutVideo("mfvideo0004")));

            Assert.False(opened);
        }

        /// <summary>
        /// A site showing its video only to the login "user"/"right" set for it in GlobalInfo.Logins, as the
        /// site parsers read their logins; otherwise it reports a private video.
        /// </summary>
        private class LoginOnlySite : ISiteParser
        {
            /// <summary>
            /// All page work goes to this parser. Error is taken from it only after a parse that
            /// passed the login check.
            /// </summary>
            private readonly WebsiteParser m_page;

            public LoginOnlySite(string url)
            {
                m_page = new WebsiteParser(url);
            }

            public uint Error { get; private set; }

            public string ErrorMessage
            {
                get { return m_page.ErrorMessage; }
            }

            public SiteID SiteID
            {
                get { return m_page.SiteID; }
            }

            public void GenerateSite()
            {
                m_page.GenerateSite();
            }

            public AbstractInfo ParseSite(uint error, string errorMessage)
            {
                LoginInfo login;
                // The login is looked up under the site ID of the page's address, and only the
                // password "right" is accepted.
                if (!GlobalSettings.GlobalSettings.GlobalInfo().Logins.TryGetValue((uint)SiteID, out login) || login.m_password != "right")
                {
                    Error = ERROR_CODE.PRIVATE_VIDEO;
                    return null;
                }

                AbstractInfo info = m_page.ParseSite(error, errorMessage);
                Error = m_page.Error;
                return info;
            }

            public string Path()
            {
                return m_page.Path();
            }
        }
    }
}
