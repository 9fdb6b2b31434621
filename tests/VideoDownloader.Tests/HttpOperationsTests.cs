using System.Linq;
using VideoDownloader.Miscellaneous;
using Xunit;

namespace VideoDownloader.Tests
{
    [Collection("web")]
    public class HttpOperationsTests
    {
        private readonly WebStandInFixture m_web;

        public HttpOperationsTests(WebStandInFixture web)
        {
            m_web = web;
        }

        [Fact]
        public void GetByteSequenceFromHttpReadsTheRange()
        {
            byte[] data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            m_web.Put("http://www.dailymotion.com/cdn/x1.flv", data);
            byte[] range = null;
            // Start 10, end 20 with the end excluded: ten bytes, values 10 to 19.
            Assert.True(Misc.GetByteSequenceFromHttp("http://www.dailymotion.com/cdn/x1.flv", 10, 20, ref range));
            Assert.Equal(data.Skip(10).Take(10).ToArray(), range);
        }
    }
}
