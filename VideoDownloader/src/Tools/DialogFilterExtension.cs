namespace VideoDownloader.Tools
{
    public static class DialogFilterExtension
    {
        /// <summary>
        /// The file dialog filter entry for a file extension: ".mp4" gives "MP4 (*.mp4)|*.mp4".
        /// </summary>
        public static string GetDialogFilter(this string extension)
        {
            string name = (extension ?? string.Empty).TrimStart('.');
            return string.Format("{0} (*.{1})|*.{1}", name.ToUpperInvariant(), name.ToLowerInvariant());
        }
    }
}
