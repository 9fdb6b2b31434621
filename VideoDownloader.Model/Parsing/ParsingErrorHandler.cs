using VideoDownloader.Model.Enums;

namespace VideoDownloader.Model.Parsing
{
    public static class ParsingErrorHandler
    {
        /// <summary>The text shown for a failed open.</summary>
        public static string GetMessage(ParsingResult result)
        {
            return result.GetDescription();
        }
    }
}
