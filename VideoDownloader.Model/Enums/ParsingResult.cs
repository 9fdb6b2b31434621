using System.ComponentModel;

namespace VideoDownloader.Model.Enums
{
    /// <summary>
    /// How opening an address ended. The values after SavedAccountsFailed are errors whose
    /// descriptions ParsingErrorHandler shows.
    /// </summary>
    public enum ParsingResult
    {
        Success,
        NetworkError,
        SavedAccountsFailed,

        [Description("This site is not supported.")]
        UnsupportedSite,

        [Description("This address is not a video, playlist or channel page the program knows.")]
        UnsupportedUrl,

        [Description("The video does not exist or has been removed.")]
        VideoNotFound,

        [Description("The video is not available in your country.")]
        CountryBlocked,

        [Description("No downloadable video was found at this address.")]
        NoLinks,

        [Description("The page could not be read.")]
        ParseError
    }
}
