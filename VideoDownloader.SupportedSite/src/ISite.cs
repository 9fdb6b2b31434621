/*
 * Contract for a supported site: whether login is required and stored, its SiteID, and parsing a
 * URL into an AbstractInfo with a uint result.
 */
using VideoDownloader.Interface;

namespace VideoDownloader.SupportedSite
{
    public interface ISite
    {
        bool MandatoryLogin { get; }
        SiteID SiteID { get; }

        bool Login(string url);

        bool LoginInfoExists();

        uint Parse(string url, out AbstractInfo info);
    }
}
