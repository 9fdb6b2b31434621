using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using VideoDownloader.HtmlParser;
using VideoDownloader.Interface;
using VideoDownloader.SupportedSite;
using VideoDownloader.SupportedSite.SitesCommon.EventHandling;
using Xunit;

namespace VideoDownloader.Tests
{
    [Collection("web")]
    public class SiteTests
    {
        /// <summary>
        /// Every get_video_info address the parser asks for ends with this query, so Put must use
        /// the same text.
        /// </summary>
        private const string InfoQuery = "&hl=en&gl=US&ptk=vevo&el=detailpage";
        private readonly WebStandInFixture m_web;

        public SiteTests(WebStandInFixture web)
        {
            m_web = web;
        }

        [Fact]
        public void YouTubeVideoGetsItsFormatsTitleAndDuration()
        {
            m_web.Put("http://www.youtube.com/get_video_info?video_id=aaaaaaaaaaa" + InfoQuery,
                "status=ok&title=My+Clip&length_seconds=245");
            m_web.Put("http://www.youtube.com/watch?v=aaaaaaaaaaa", @"<script>{""url_encoded_fmt_stream_map"": """ +
                @"itag=22\u0026url=http%3A%2F%2Fr1.example%2Fvp%3Fid%3D1\u0026quality=hd720\u0026fallback_host=f\u0026type=video%2Fmp4%3B+codecs%3D%22avc1%2C+mp4a%22\u0026sig=S1," +
                @"itag=34\u0026url=http%3A%2F%2Fr1.example%2Fvp%3Fid%3D2\u0026quality=medium\u0026fallback_host=f\u0026type=video%2Fx-flv," +
                @"itag=5\u0026url=http%3A%2F%2Fr1.example%2Fvp%3Fid%3D3""}</script>");

            AbstractInfo info;
            Assert.Equal(0u, new YouTube().Parse("http://www.youtube.com/watch?v=aaaaaaaaaaa", out info));

            var video = (SingleVideoInfo)info;
            Assert.Equal("My Clip", video.m_title);
            Assert.Equal(245, video.m_duration);
            Assert.Equal(SiteID.YouTube, video.m_siteID);
            Assert.Equal(new[] { 22, 34 }, video.VideoLink.Select(l => l.m_qualityID));
            // The entry's sig value is appended to the decoded url as the signature parameter.
            Assert.Equal("http://r1.example/vp?id=1&signature=S1", video.VideoLink[0].m_url);
            Assert.Equal(FormatType.MP4, video.VideoLink[0].m_formatType);
            // quality=hd720 gives a height of 720.
            Assert.Equal(720, video.VideoLink[0].m_video.Height);
        }

        [Fact]
        public void YouTubePlaylistReadsTheFeedPagesWithoutDuplicates()
        {
            const string feed = "http://gdata.youtube.com/feeds/api/playlists/PLlist1?max-results=50&start-index=";
            string one = Entry("bbbbbbbbbbb", "One");
            m_web.Put("http://www.youtube.com/playlist?list=PLlist1", "<html></html>");
            // The duplicate entry "One" is listed once. The next page starts at 1 + 50 = 51, and
            // its empty feed ends the reading.
            m_web.Put(feed + "1", "<feed><title>My List</title>" + one + one + Entry("ccccccccccc", "Two") + "</feed>");
            m_web.Put(feed + "51", "<feed><title>My List</title></feed>");

            AbstractInfo info;
            Assert.Equal(0u, new YouTube().Parse("http://www.youtube.com/playlist?list=PLlist1", out info));

            var list = (ListVideoInfo)info;
            Assert.Equal("My List", list.m_title);
            Assert.Equal("PLlist1", list.m_videoID);
            Assert.Equal(new[] { "One", "Two" }, list.m_videoInfo.Select(v => v.m_title));
            // The "&amp;feature=..." part of the href is dropped from the video address.
            Assert.Equal("http://www.youtube.com/watch?v=ccccccccccc", list.m_videoInfo[1].m_url);
            // From the entry's yt:duration seconds='62'.
            Assert.Equal(62, list.m_videoInfo[1].m_duration);
        }

        [Fact]
        public void YouTubeSearchWithoutACountGivesOneVideo()
        {
            m_web.Put("http://gdata.youtube.com/feeds/api/videos?q=cats&max-results=50&start-index=1",
                "<feed>" + Entry("fffffffffff", "Cat") + Entry("ggggggggggg", "Dog") + "</feed>");

            // "ytsearch:" with no count keeps only the first result of the feed.
            var parser = new WebsiteParser("ytsearch:cats");
            var list = (ListVideoInfo)Parse(parser);

            Assert.Equal(0u, parser.Error);
            Assert.Equal("Cat", list.m_videoInfo.Single().m_title);
        }

        private static string Entry(string id, string title)
        {
            return "<entry><title>" + title + "</title><link rel='alternate' type='text/html' href='http://www.youtube.com/watch?v=" +
                   id + "&amp;feature=youtube_gdata'/><yt:duration seconds='62'/></entry>";
        }

        [Fact]
        public void YouTubeFailuresBecomeResultCodes()
        {
            AbstractInfo info;
            m_web.Put("http://www.youtube.com/get_video_info?video_id=ppppppppppp" + InfoQuery, "status=fail&errorcode=150");
            // errorcode=150 maps to VideoIsPrivate.
            Assert.Equal((uint)SiteParserErrors.VideoIsPrivate, new YouTube().Parse("http://www.youtube.com/watch?v=ppppppppppp", out info));

            // No format map on the watch page: the ParserException's code.
            m_web.Put("http://www.youtube.com/get_video_info?video_id=qqqqqqqqqqq" + InfoQuery, "status=ok&title=T");
            m_web.Put("http://www.youtube.com/watch?v=qqqqqqqqqqq", "<html></html>");
            Assert.Equal((uint)SiteParserErrors.VideoIsPrivate, new YouTube().Parse("http://www.youtube.com/watch?v=qqqqqqqqqqq", out info));

            // No watch page at all.
            Assert.Equal(ERROR_CODE.PARSE_FAILED, new YouTube().Parse("http://www.youtube.com/watch?v=rrrrrrrrrrr", out info));
            Assert.IsType<SingleVideoInfo>(info);

            Assert.Equal(ERROR_CODE.NOT_SUPPORTED_URL, new YouTube().Parse("http://www.youtube.com/about", out info));

            // An empty info page ends the parse rather than waiting on it.
            m_web.Put("http://www.youtube.com/get_video_info?video_id=sssssssssss" + InfoQuery, "");
            var parser = new WebsiteParser("http://www.youtube.com/watch?v=sssssssssss");
            // The 5-second bound turns a hang into a failed assertion instead of a stuck run.
            Assert.True(Task.Run(() => Parse(parser)).Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal((uint)SiteParserErrors.VideoNotExists, parser.Error);
        }

        [Fact]
        public void VimeoTakesItsLinksFromThePlayRedirects()
        {
            // {0} takes "sd" or "hd". clip_id, sig and time come from the page's clip_id,
            // "signature" and "timestamp".
            const string redirect = "http://player.vimeo.com/play_redirect?clip_id=123&sig=ab&time=99&quality={0}&codecs=H264,VP8,VP6&type=moogaloop_local&embed_location=";
            m_web.Put("http://vimeo.com/123", "<h1 itemprop=\"name\">Clip</h1> clip_id=123 \"signature\":\"ab\",\"timestamp\":99");
            m_web.PutStatus(string.Format(redirect, "sd"), "302 http://cdn.example/sd.mp4");
            m_web.PutStatus(string.Format(redirect, "hd"), "302 http://cdn.example/hd.mp4");

            AbstractInfo info;
            Assert.Equal(0u, new Vimeo().Parse("http://vimeo.com/123", out info));

            var video = (SingleVideoInfo)info;
            Assert.Equal("Clip", video.m_title);
            Assert.Equal(SiteID.Vimeo, video.m_siteID);
            Assert.Equal(new[] { "http://cdn.example/sd.mp4", "http://cdn.example/hd.mp4" }, video.VideoLink.Select(l => l.m_url));
            // Links carry a User-Agent header for the download.
            Assert.NotNull(video.VideoLink[0].m_headers[HttpRequestHeader.UserAgent]);

            // No HD answer leaves that quality out.
            m_web.Put("http://vimeo.com/456", "clip_id=456 \"signature\":\"ab\",\"timestamp\":99");
            m_web.PutStatus(string.Format(redirect.Replace("123", "456"), "sd"), "302 http://cdn.example/sd456.mp4");
            m_web.PutStatus(string.Format(redirect.Replace("123", "456"), "hd"), "404");
            var parser = new WebsiteParser("http://vimeo.com/456");
            video = (SingleVideoInfo)Parse(parser);
            Assert.Equal(0u, parser.Error);
            Assert.Equal("http://cdn.example/sd456.mp4", video.VideoLink.Single().m_url);

            // Without a clip_id marker the id comes from the address, not from the page's first digits.
            m_web.Put("http://vimeo.com/789", "<meta charset=\"utf-8\"> \"signature\":\"ab\",\"timestamp\":99");
            m_web.PutStatus(string.Format(redirect.Replace("123", "789"), "sd"), "302 http://cdn.example/sd789.mp4");
            Assert.Equal(0u, new Vimeo().Parse("http://vimeo.com/789", out info));
            Assert.Equal("http://cdn.example/sd789.mp4", ((SingleVideoInfo)info).VideoLink.Single().m_url);
        }

        [Fact]
        public void GoogleVideoKeepsTheLastDocidAndFailsWithoutALink()
        {
            // Doubled braces are literal braces under string.Format, so the query is
            // {"docid":"22",...}.
            const string docinfo = "http://video.google.com//docinfo?{{\"docid\":\"{0}\",\"source\":1,\"autoplay\":true,\"hl\":\"ru\",\"title_len\":128,\"desc_len\":1024}}";
            m_web.Put("http://video.google.com/videoplay?hl=en&docid=22", "<title>Clip</title>");
            m_web.Put(string.Format(docinfo, "22"), @"videoUrl=http%3A%2F%2Fcdn.example%2F22.flv\u0026");

            AbstractInfo info;
            // docid appears twice, and only the last, 22, is requested.
            Assert.Equal(0u, new GoogleVideo().Parse("http://video.google.com/videoplay?hl=en&docid=1&docid=22", out info));
            Assert.Equal("Clip", info.m_title);
            Assert.Equal("http://cdn.example/22.flv", ((SingleVideoInfo)info).VideoLink.Single().m_url);

            m_web.Put("http://video.google.com/videoplay?docid=33", "<title>Gone</title>");
            m_web.Put(string.Format(docinfo, "33"), "{}");
            // A docinfo answer with no videoUrl fails the parse, and the link list stays empty.
            Assert.Equal(ERROR_CODE.PARSE_FAILED, new GoogleVideo().Parse("http://video.google.com/videoplay?docid=33", out info));
            Assert.Empty(((SingleVideoInfo)info).VideoLink);
        }

        [Fact]
        public void VideoYandexListingsRedirectToTheChosenVideo()
        {
            // filmId 222 and filmPos 2 both point at the second entry.
            string listing = YandexEntry("111", "http://vimeo.com/1") + YandexEntry("222", "http://www.youtube.com/watch?v=two") +
                             YandexEntry("333", "http://rutube.ru/three");
            // The "#search?..." fragment is asked for as json/_search with frg=1 and the same
            // parameters.
            m_web.Put("http://video.yandex.ru/ru/json/_search?frg=1&text=cats&filmId=222", listing);
            m_web.Put("http://video.yandex.ru/ru/json/_top?frg=1&filmPos=2", listing);

            // Positions count the whole listing, the unsupported first link included.
            AbstractInfo info;
            Assert.Equal(ERROR_CODE.RETRY_REDIRECT, new VideoYandex().Parse("http://video.yandex.ru/#search?text=cats&filmId=222", out info));
            Assert.Equal("http://www.youtube.com/watch?v=two", info.m_redirectUrl);
            Assert.Equal(ERROR_CODE.RETRY_REDIRECT, new VideoYandex().Parse("http://video.yandex.ru/#top?filmPos=2", out info));
            Assert.Equal("http://www.youtube.com/watch?v=two", info.m_redirectUrl);
        }

        private static string YandexEntry(string id, string url)
        {
            return @"{'b\\-video':{name:'b\\-video',&quot;filmId&quot;:&quot;" + id + @"&quot;}}<a class=\""b-pseudo-link\"" title=\""T\"" href=\""" +
                   url + @"\""></a>";
        }

        [Fact]
        public void UrlFileReadsThePlaylistAndClosesTheFile()
        {
            // A drive-relative path, which here is a file in the current folder.
            string path = "C:" + Guid.NewGuid().ToString("N") + ".json";
            File.WriteAllText(path, "{\"Title\":\"Saved\",\"Entries\":[{\"Url\":\"http://www.youtube.com/watch?v=hhhhhhhhhhh\",\"Title\":\"H\"}]}");

            AbstractInfo info;
            Assert.Equal(0u, new UrlFile().Parse(path, out info));
            Assert.Equal("H", ((ListVideoInfo)info).m_videoInfo.Single().m_title);
            // On Windows both calls throw while another handle holds the file open, so they check
            // that Parse closed it.
            File.WriteAllText(path, "");
            File.Delete(path);
        }

        private static AbstractInfo Parse(WebsiteParser parser)
        {
            // ParseSite is handed the error state left by GenerateSite.
            parser.GenerateSite();
            return parser.ParseSite(parser.Error, parser.ErrorMessage);
        }

        [Fact]
        public void BreakSendsYouTubeVideosOnAsARedirect()
        {
            // An embed url under /youtubeid/ becomes a YouTube watch address, and the page title
            // is kept.
            m_web.Put("http://www.break.com/video/clip-1", "<meta name=\"embed_video_title\" content=\"Clip\">" +
                "<meta name=\"embed_video_url\" content=\"http://embed.break.com/a/youtubeid/ddddddddddd\">");

            AbstractInfo info;
            Assert.Equal(ERROR_CODE.RETRY_REDIRECT, new Break().Parse("http://www.break.com/video/clip-1", out info));
            Assert.Equal("http://www.youtube.com/watch?v=ddddddddddd", info.m_redirectUrl);
            Assert.Equal("Clip", info.m_title);
        }
    }
}
