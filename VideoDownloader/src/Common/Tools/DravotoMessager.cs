namespace VideoDownloader.Common.Tools
{
    /// <summary>
    /// The messages shown when the chosen download does not fit on disk.
    /// </summary>
    public static class DravotoMessager
    {
        private const string NoFreeSpaceTitle = "Not enough disk space";

        public static void ShowMessageNoFreeSpaceOnOutputPath()
        {
            DravotoDialog.Show(NoFreeSpaceTitle, "There is not enough free space in the output folder for this video. Choose another folder or free some space.");
        }

        public static void ShowMessageNoFreeSpaceOnTempPath()
        {
            DravotoDialog.Show(NoFreeSpaceTitle, "There is not enough free space in the temporary folder for this video. Free some space on the system disk.");
        }
    }
}
