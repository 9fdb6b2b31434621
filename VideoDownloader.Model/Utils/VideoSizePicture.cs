using System.Drawing;

namespace VideoDownloader.Model.Utils
{
    /// <summary>
    /// The quality badge for a frame height, taken from the program's resources (the manager the app
    /// hands to LocalizableDescriptionAttribute); null for a height with no badge.
    /// </summary>
    public class VideoSizePicture
    {
        public Bitmap GetByVideoHeight(int height)
        {
            var manager = LocalizableDescriptionAttribute.ResourceManager;
            string name = GetResourceName(height);
            return manager == null || name == null ? null : manager.GetObject(name) as Bitmap;
        }

        private static string GetResourceName(int height)
        {
            switch (height)
            {
                case 1080:
                    return "hd_video_1080";
                case 720:
                    return "hd_video_720";
                case 480:
                    return "DVD_quality";
                case 360:
                    return "Standart_quality";
                case 240:
                    return "_3GP_320x240";
                default:
                    return null;
            }
        }
    }
}
