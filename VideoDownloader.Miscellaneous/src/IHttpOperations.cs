/*
 * Contract for fetching the source text of a URL, with optional request headers and an authKey.
 */
using System.Net;

namespace VideoDownloader.Miscellaneous
{
    public interface IHttpOperations
    {
        string RequestSource(string url, WebHeaderCollection headers = null, string authKey = null);
    }
}
