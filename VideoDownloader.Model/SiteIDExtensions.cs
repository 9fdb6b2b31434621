using System.Drawing;
using VideoDownloader.Interface;

namespace VideoDownloader.Model
{
    public static class SiteIDExtensions
    {
        /// <summary>
        /// The site's icon from the program's resources (the resource named after the site), or a
        /// blank 16x16 placeholder when there is none.
        /// </summary>
        public static Bitmap GetSiteThumbnail(this SiteID site)
        {
            var manager = LocalizableDescriptionAttribute.ResourceManager;
            var icon = manager == null ? null : manager.GetObject(site.ToString()) as Bitmap;
            return icon ?? new Bitmap(16, 16);
        }
    }
}
