/*
 * Raised when a request through the configured proxy fails or times out.
 */
using System;

namespace VideoDownloader.HtmlParser
{
    class ProxyErrorException : Exception
    {
        public ProxyErrorException()
        { }
    }
}
