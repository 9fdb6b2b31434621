using System.IO;

namespace VideoDownloader.Model.Download
{
    /// <summary>
    /// Where downloads are written while they run, and how a finished one becomes its output file.
    /// </summary>
    public static class DownloadFiles
    {
        private static string s_tempFolder = Path.GetTempPath();

        public static string TempFolder
        {
            get { return s_tempFolder; }
            set { s_tempFolder = value; }
        }

        public static string NewTempPath()
        {
            return Path.Combine(TempFolder, "vd_" + Path.GetRandomFileName() + ".part");
        }

        /// <summary>
        /// title with the characters a file name cannot hold replaced, plus extension, in folder.
        /// </summary>
        public static string OutputFileName(string folder, string title, string extension)
        {
            string name = string.IsNullOrWhiteSpace(title) ? "video" : title.Trim();
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return Path.Combine(folder ?? string.Empty, name + extension);
        }

        /// <summary>
        /// Moves the finished temp file to the output name, replacing a file already there.
        /// </summary>
        public static void MoveToOutput(string tempPath, string outputName)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(outputName));
            Directory.CreateDirectory(folder);
            if (File.Exists(outputName))
            {
                File.Delete(outputName);
            }
            File.Move(tempPath, outputName);
        }
    }
}
