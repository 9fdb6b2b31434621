using System.Text.RegularExpressions;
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
            // 3 is the index of the closing "]" in "a[x]b".
            Assert.Equal(3, finalPos);

            Assert.True(Misc.GetHtmlElement("a[x]b", "[", "]", 1, ref element));
            Assert.Equal("x]", element);

            Assert.False(Misc.GetHtmlElement("a[xb", "[", "]", ref element));
        }

        [Fact]
        public void TotalSecondsReadsEachForm()
        {
            // 1*3600 + 2*60 + 3 = 3723.
            Assert.Equal(3723, Misc.TotalSeconds("1:02:03"));
            Assert.Equal(125, Misc.TotalSeconds("2:05"));
            Assert.Equal(42, Misc.TotalSeconds("42"));
            // Text that is not a time gives 0.
            Assert.Equal(0, Misc.TotalSeconds("soon"));
        }

        [Fact]
        public void TotalBytesReadsOneDigitSizes()
        {
            Assert.Equal(5 * 1024 * 1024, Misc.TotalBytes("5 Mb"));
            // The comma is taken as the decimal point: 1.5 * 1024 = 1536.
            Assert.Equal(1.5 * 1024, Misc.TotalBytes("1,5 Kb"));
        }

        [Fact]
        public void VideoInfoReadsViewsWithThousandsSeparators()
        {
            Assert.Equal(1234567, new VideoInfo("<b>1,234,567 views</b>", popularityMatch: new Regex("<b>(.+?)</b>")).Views);
            // A dot between digit groups is a thousands separator here, so "2.500" gives 2500, not
            // 2.5.
            Assert.Equal(2500, new VideoInfo("<b>2.500</b>", popularityMatch: new Regex("<b>(.+?)</b>")).Views);
        }

        [Fact]
        public void DecodersTurnEscapesIntoText()
        {
            Assert.Equal("Aé/b", HexOperations.JSONDecode("\\u0041\\u00e9\\/b"));
            // "\x41" becomes "A"; the trailing "\x4" has one hex digit and is left as it stands.
            Assert.Equal("A-b\\x4", new PartialUtfUrlDecoder().Decode("\\x41-b\\x4"));

            string text = null;
            // '+' becomes a space, while the encoded "%2B" becomes a literal plus.
            Assert.True(HexOperations.fromUTF8toString("a+b%2Bc", ref text));
            Assert.Equal("a b+c", text);
        }
    }
}
