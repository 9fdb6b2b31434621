using System.IO;
using System.Linq;

namespace VideoDownloader.Common.Tools
{
    public static class FilenameTools
    {
        public static string RemoveInvalidCharsFromPath(string path)
        {
            return RemoveChars(path, Path.GetInvalidPathChars());
        }

        public static string RemoveInvalidCharsFromFileName(string fileName)
        {
            return RemoveChars(fileName, Path.GetInvalidFileNameChars());
        }

        /// <summary>
        /// Returns the path itself when no file is there, else the first free "name (n).ext":
        /// with a.mp4 and a (1).mp4 taken, a.mp4 gives a (2).mp4.
        /// </summary>
        public static string AddIndexToExistingFile(string path)
        {
            if (!File.Exists(path))
            {
                return path;
            }

            string directory = Path.GetDirectoryName(path) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            string indexedPath;
            int index = 1;
            do
            {
                indexedPath = Path.Combine(directory, string.Format("{0} ({1}){2}", name, index, extension));
                index++;
            }
            while (File.Exists(indexedPath));

            return indexedPath;
        }

        /// <summary>
        /// Creates the folder that holds the given path, so a file can be written there.
        /// </summary>
        public static void EnsureFolder(string path)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        private static string RemoveChars(string text, char[] chars)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return new string(text.Where(c => !chars.Contains(c)).ToArray());
        }
    }
}
