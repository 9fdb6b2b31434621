/*
 * Picks the parser by overload: a url alone gives a WebsiteParser, while a url with a filename
 * gives a FileParser.
 */
namespace VideoDownloader.HtmlParser
{
    class SiteParserFactory : ISiteParserFactory
    {
        public ISiteParser CreateWith( string url )
        {
            return new WebsiteParser( url );
        }

        public ISiteParser CreateWith( string url, string filename )
        {
            return new FileParser( url, filename );
        }
    }
}
