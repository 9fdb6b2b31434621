using System;

namespace VideoDownloader.SupportedSite
{
    /// <summary>
    /// Country block exception. Thrown when script detects that video is blocked in country.
    /// </summary>
    public class CountryBlockException : Exception
    {
        /// <summary>
        /// Default constructor for CountryBlockException instance creation.
        /// </summary>
        public CountryBlockException()
        {
        }
    }
}
