/*
 * Carries no message or data; only the exception type has meaning.
 */
using System;

namespace VideoDownloader.HtmlParser
{
    class UnsupportedSiteException : Exception
    {
        public UnsupportedSiteException()
        { }
    }
}
