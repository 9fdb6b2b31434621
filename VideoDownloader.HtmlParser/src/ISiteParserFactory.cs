/*
 * Creates site parsers, with the source chosen by overload.
 */
namespace VideoDownloader.HtmlParser
{
    public interface ISiteParserFactory
    {
        ISiteParser CreateWith( string url );
        ISiteParser CreateWith( string url, string filename );
    }
}
