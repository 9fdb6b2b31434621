/*
 * Contract for a parser that builds a site, reports an error code and message, and returns parsed
 * info.
 */
namespace VideoDownloader.HtmlParser
{
    public interface ISiteParser
    {
        uint Error { get; }
        string ErrorMessage { get; }
        Interface.SiteID SiteID { get; }

        void GenerateSite();
        Interface.AbstractInfo ParseSite( uint error, string errorMessage );
        string Path();
    }
}
