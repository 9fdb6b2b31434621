using System;
using System.IO;
using System.Threading;

namespace VideoDownloader.Common.Tools
{
    public static class FileOperations
    {
        private const int RetryInterval = 50;

        /// <summary>
        /// Deletes the file, retrying while it is still in use for up to timeout milliseconds;
        /// returns whether it is gone.
        /// </summary>
        public static bool RemoveFile(string path, int timeout)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeout);
            while (true)
            {
                try
                {
                    File.Delete(path);
                    return true;
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }

                if (DateTime.Now >= deadline)
                {
                    return false;
                }

                Thread.Sleep(RetryInterval);
            }
        }
    }
}
