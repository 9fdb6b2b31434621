/*
 * Contract for logging into a site with stored LoginInfo over the given HTTP operations.
 */
using VideoDownloader.GlobalSettings;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite.SitesCommon
{
    public interface ILoginService
    {
        bool Login(LoginInfo info, IHttpOperations operations);
    }
}
