using System;

namespace VideoDownloader.SupportedSite
{
    /// <summary>
    /// Country block exception. Thrown when script detects that video is blocked in country.
    /// </summary>
    public class ContryBlockException : Exception
    {
        /// <summary>
        /// Default constructor for ContryBlockException instance creation.
        /// </summary>
        public ContryBlockException()
        {
        }
    }
}
