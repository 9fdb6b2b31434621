namespace VideoDownloader.Model.Enums
{
    /// <summary>
    /// What an item is busy with. Downloading is the name the playlist view uses for Download.
    /// </summary>
    public enum TaskAction
    {
        Default,
        Parse,
        Detect,
        Download,
        Downloading = Download
    }
}
