namespace VideoDownloader.Model.Automation
{
    /// <summary>The quality and folder a one-click download uses.</summary>
    public class AutomationParameters
    {
        /// <summary>
        /// Nothing is checked. A null folder gives an output path relative to the current folder.
        /// </summary>
        public AutomationParameters(AutoQuality quality, string outputFolder)
        {
            Quality = quality;
            OutputFolder = outputFolder;
        }

        public AutoQuality Quality { get; private set; }

        public string OutputFolder { get; private set; }
    }
}
