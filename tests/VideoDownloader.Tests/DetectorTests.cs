using System.Diagnostics;
using System.Linq;
using System.Threading;
using VideoDownloader.Interface;
using Xunit;

namespace VideoDownloader.Tests
{
    /// <summary>
    /// Classes in the "web" collection share one WebStandInFixture, and xunit runs them one after
    /// another rather than in parallel. So files put by one test class cannot be overwritten by
    /// another class mid-test.
    /// </summary>
    [Collection("web")]
    public class DetectorTests
    {
        private readonly WebStandInFixture m_web;

        public DetectorTests(WebStandInFixture web)
        {
            m_web = web;
        }

        private static SingleVideoInfo Info(SiteID site, params string[] urls)
        {
            var info = new SingleVideoInfo { m_siteID = site };
            foreach (var url in urls) info.AddVideoLinkInfo(new QualityInfo(url));
            return info;
        }

        private static void Detect(SingleVideoInfo info, DetectMode mode)
        {
            // Open must accept the info. Completion is then polled every 50 ms for up to 20 s, and
            // the test fails if the detector is still busy after that.
            var detector = new Detector.Detector();
            Assert.True(detector.Open(info, mode));
            var watch = Stopwatch.StartNew();
            while (!detector.isCompleted && watch.ElapsedMilliseconds < 20000) Thread.Sleep(50);
            Assert.True(detector.isCompleted);
        }

        [Fact]
        public void NormalKeepsLiveLinksWithTheirSizeAndRemovesDeadOnes()
        {
            m_web.PutStatus("http://cdn.detector.test/dead.flv", "404");
            m_web.Put("http://cdn.detector.test/live.flv", new byte[1234]);
            var info = Info(SiteID.Badongo, "http://cdn.detector.test/dead.flv", "http://cdn.detector.test/live.flv");
            Detect(info, DetectMode.Normal);
            // The 404 link is dropped and the live one keeps its place. Its size, 1234, comes from
            // the Content-Length of the response.
            Assert.Equal("http://cdn.detector.test/live.flv", info.VideoLink.Single().m_url);
            Assert.Equal(1234, info.VideoLink[0].m_size);
        }

        [Fact]
        public void AutoWithAProxyFallsBackToThePlainCheck()
        {
            // DailyMotion resolves to FFMpeg, which a proxy turns into the plain response check
            // (without it the COM media source would be activated, which Linux cannot do).
            m_web.Put("http://cdn.detector.test/auto.mp4", new byte[77]);
            var info = Info(SiteID.DailyMotion, "http://cdn.detector.test/auto.mp4");
            Detect(info, DetectMode.Auto);
            Assert.Equal(77, info.VideoLink.Single().m_size);
        }

        [Fact]
        public void RtmpLinkThatRtmpdumpCannotOpenIsRemovedAndLiveOnesTakeTheirCodecs()
        {
            using (var server = new RtmpStandIn()) {
                // The stand-in's stream name is the FLV video codec id it announces.
                string live = "rtmp://127.0.0.1:" + server.Port + "/app/";
                // Nothing is expected to listen on loopback port 1, so only that link should be
                // removed. The other two reach the RTMP server and announce codecs 2 and 7.
                var info = Info(SiteID.RtlNow, "rtmp://127.0.0.1:1/app/x", live + "2", live + "7");
                Detect(info, DetectMode.Normal);
                // The live links keep their order: stream "2" gives FLV1 and "7" gives H264.
                Assert.Equal(new[] { CodecID.FLV1, CodecID.H264 }, info.VideoLink.Select(l => l.m_video.CodecID).ToArray());
            }
        }
    }
}
