using System;
using VideoDownloader.Interface;

namespace VideoDownloader.SupportedSite.SitesCommon.EventHandling
{
    /// <summary>
    /// Thrown by a parser to stop with a result code; AbstractSite.Parse returns its Error.
    /// </summary>
    public class ParserException : Exception
    {
        public uint Error { get; set; }
    }

    /// <summary>
    /// YouTube's result codes; a private video shares ERROR_CODE.PRIVATE_VIDEO.
    /// </summary>
    public enum SiteParserErrors : uint
    {
        VideoIsPrivate = ERROR_CODE.PRIVATE_VIDEO,
        VideoNotExists = 88,
        VideoIsPrivateLogined = 90
    }
}
