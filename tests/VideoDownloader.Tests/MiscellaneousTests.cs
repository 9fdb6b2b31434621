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
        public void JSONDecodeTurnsEscapesIntoText()
        {
            Assert.Equal("Aé/b", HexOperations.JSONDecode("\\u0041\\u00e9\\/b"));
        }
    }
}
