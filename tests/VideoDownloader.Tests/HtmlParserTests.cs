using System;
using System.Linq;
using VideoDownloader.HtmlParser;
using VideoDownloader.Interface;
using Xunit;

namespace VideoDownloader.Tests
{
    [Collection("web")]
    public class HtmlParserTests
    {
        private readonly WebStandInFixture m_web;

        public HtmlParserTests(WebStandInFixture web)
        {
            m_web = web;
        }

        private AbstractInfo Parse(WebsiteParser parser)
        {
            parser.GenerateSite();
            // ParseSite receives the error state left by GenerateSite.
            return parser.ParseSite(parser.Error, parser.ErrorMessage);
        }

        [Fact]
        public void VevoPageEndsWithTheYouTubeVideosLinks()
        {
            const string vevo = "http://www.vevo.com/watch/USUV70000001";
            // The double slash before VideoService and the escaped domain must match the program's
            // request exactly. The server maps path and query straight to a file name.
            m_web.Put("http://videoplayer.vevo.com//VideoService/AuthenticateVideo?authToken=123456&isrc=USUV70000001&domain=" + Uri.EscapeDataString(vevo),
                "{\"video\":{\"id\":\"eeeeeeeeeee\"}}");
            m_web.Put("http://www.youtube.com/get_video_info?video_id=eeeeeeeeeee&hl=en&gl=US&ptk=vevo&el=detailpage",
                "status=ok&title=Song&length_seconds=200");
            m_web.Put("http://www.youtube.com/watch?v=eeeeeeeeeee",
                @"<script>{""url_encoded_fmt_stream_map"": ""itag=18\u0026url=http%3A%2F%2Fr1.example%2Fvp%3Fid%3D9\u0026quality=medium\u0026fallback_host=f\u0026type=video%2Fmp4\u0026sig=S9""}</script>");

            var parser = new WebsiteParser(vevo);
            var video = (SingleVideoInfo)Parse(parser);

            Assert.Equal(0u, parser.Error);
            Assert.Equal(SiteID.YouTube, parser.SiteID);
            Assert.Equal("http://www.youtube.com/watch?v=eeeeeeeeeee", parser.Path());
            Assert.Equal("Song", video.m_title);
            // The sig value from the stream map is appended to the URL as the signature parameter.
            Assert.Equal("http://r1.example/vp?id=9&signature=S9", video.VideoLink.Single().m_url);
        }

        [Fact]
        public void LiveLeakPageGivesItsVideo()
        {
            m_web.Put("http://www.liveleak.com/view?i=abc_1", "<meta property=\"og:title\" content=\"Rock &amp; Roll\">" +
                "<meta property=\"og:image\" content=\"http://cdn.liveleak.com/t.jpg\"><video><source src=\"http://cdn.liveleak.com/v.mp4\" type=\"video/mp4\"></video>");

            // An address without a scheme is accepted.
            var parser = new WebsiteParser("www.liveleak.com/view?i=abc_1");
            var video = (SingleVideoInfo)Parse(parser);

            Assert.Equal(0u, parser.Error);
            Assert.Equal("Rock & Roll", video.m_title);
            Assert.Equal("http://cdn.liveleak.com/t.jpg", video.m_thumbnail);
            Assert.Equal(SiteID.LiveLeak, video.m_siteID);
            Assert.Equal("http://cdn.liveleak.com/v.mp4", video.VideoLink.Single().m_url);
        }

        [Fact]
        public void FailuresBecomeErrorsNotExceptions()
        {
            var unsupported = new WebsiteParser("http://www.example.org/video/1");
            Assert.Null(Parse(unsupported));
            Assert.Equal(ERROR_CODE.UNSUPPORTED_SITE, unsupported.Error);
            Assert.Equal(SiteID.Unknown, unsupported.SiteID);

            // A page the site can't read is looked into: here nothing answers, so it is the connection.
            var missing = new WebsiteParser("http://www.metacafe.com/watch/404/");
            Parse(missing);
            // Which of these three codes appears depends on how the failed request is seen. The
            // test only requires one of them, plus a message.
            Assert.Contains(missing.Error, new[] { ERROR_CODE.NO_INTERNET_CONNECTION, ERROR_CODE.PROXY_ERROR, ERROR_CODE.SITE_NOT_RESPONDING });
            Assert.False(string.IsNullOrEmpty(missing.ErrorMessage));
        }
    }
}
