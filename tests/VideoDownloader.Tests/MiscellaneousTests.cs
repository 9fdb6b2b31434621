using VideoDownloader.Miscellaneous;
using Xunit;

namespace VideoDownloader.Tests
{
    public class MiscellaneousTests
    {
        [Fact]
        public void GetHtmlElementCutsBetweenMarkers()
        {
            string element = null;
            int finalPos = 0;
            Assert.True(Misc.GetHtmlElement("a[x]b", "[", "]", ref element, ref finalPos));
            Assert.Equal("x", element);
            Assert.Equal(3, finalPos);

            Assert.True(Misc.GetHtmlElement("a[x]b", "[", "]", 1, ref element));
            Assert.Equal("x]", element);

            Assert.False(Misc.GetHtmlElement("a[xb", "[", "]", ref element));
        }

        [Fact]
        public void TotalSecondsReadsEachForm()
        {
            Assert.Equal(3723, Misc.TotalSeconds("1:02:03"));
            Assert.Equal(125, Misc.TotalSeconds("2:05"));
            Assert.Equal(42, Misc.TotalSeconds("42"));
            Assert.Equal(0, Misc.TotalSeconds("soon"));
        }

        [Fact]
        public void DecodersTurnEscapesIntoText()
        {
            Assert.Equal("Aé/b", HexOperations.JSONDecode("\\u0041\\u00e9\\/b"));
            Assert.Equal("A-b\\x4", new PartialUtfUrlDecoder().Decode("\\x41-b\\x4"));
        }
    }
}
