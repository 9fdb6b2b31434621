using System;
using System.Drawing;
using System.IO;
using NLog;
using VideoDownloader.GlobalSettings;

namespace VideoDownloader.Model.Parsing
{
    public static class ThumbnailTools
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reads a saved cover into memory, so the file is not held open; null when it is missing or
        /// not an image.
        /// </summary>
        public static Bitmap LoadThumbnailFromDisk(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            try
            {
                using (var stream = new MemoryStream(File.ReadAllBytes(path)))
                using (var image = new Bitmap(stream))
                {
                    return new Bitmap(image);
                }
            }
            catch (Exception ex)
            {
                _logger.WarnException("Thumbnail loading failed", ex);
                return null;
            }
        }

        /// <summary>Fetches a video's thumbnail through HttpGen; null when it cannot be had.</summary>
        public static Bitmap LoadThumbnailFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            try
            {
                var response = HttpGen.Instance().GetResponse(HttpGen.Instance().CreateRequest(url));
                if (response == null)
                    return null;
                using (response)
                using (var stream = response.GetResponseStream())
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    buffer.Position = 0;
                    using (var image = new Bitmap(buffer))
                    {
                        return new Bitmap(image);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.WarnException("Thumbnail download failed", ex);
                return null;
            }
        }

        /// <summary>A copy scaled down to fit width x height, keeping the aspect; smaller images are copied as they are.</summary>
        public static Bitmap Fit(Bitmap image, int width, int height)
        {
            if (image == null)
                return null;
            double scale = Math.Min(1.0, Math.Min((double)width / image.Width, (double)height / image.Height));
            return new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
        }
    }
}
