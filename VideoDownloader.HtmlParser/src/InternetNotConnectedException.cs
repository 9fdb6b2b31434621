/*
 * Raised when the connectivity check cannot resolve its fixed host name.
 */
using System;

namespace VideoDownloader.HtmlParser
{
    class InternetNotConnectedException : Exception
    {
        public InternetNotConnectedException()
        { }
    }
}
