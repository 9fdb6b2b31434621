using System.Drawing;
using System.Resources;

namespace VideoDownloader.Resources
{
    /// <summary>
    /// Strongly typed access to Resources.resx: the program's strings and bitmaps.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;

        /// <summary>
        /// The manager over Resources.resx; also read by key (GetString, GetObject).
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                // Created on first use and kept for the life of the process.
                if (resourceMan == null)
                {
                    // The base name is namespace plus resx file name; a different name finds no
                    // resources and GetString throws MissingManifestResourceException.
                    resourceMan = new ResourceManager("VideoDownloader.Resources.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static string Untitled
        {
            // Each read looks the key up again for the current UI culture; a key missing in every
            // culture gives null.
            get { return ResourceManager.GetString("Untitled"); }
        }

        public static string Video
        {
            get { return ResourceManager.GetString("Video"); }
        }

        public static string Videos
        {
            get { return ResourceManager.GetString("Videos"); }
        }

        public static string Of
        {
            get { return ResourceManager.GetString("Of"); }
        }

        public static string FilterAllFiles
        {
            get { return ResourceManager.GetString("FilterAllFiles"); }
        }

        public static string SSAudioBrowseDots
        {
            get { return ResourceManager.GetString("SSAudioBrowseDots"); }
        }

        public static string WndBtnAddAccount
        {
            get { return ResourceManager.GetString("WndBtnAddAccount"); }
        }

        public static string WndHeaderEditAccount
        {
            get { return ResourceManager.GetString("WndHeaderEditAccount"); }
        }

        public static string MsgTitleNoFile
        {
            get { return ResourceManager.GetString("MsgTitleNoFile"); }
        }

        public static string MsgTextNoFile
        {
            get { return ResourceManager.GetString("MsgTextNoFile"); }
        }

        public static string MsgTitleOpeningError
        {
            get { return ResourceManager.GetString("MsgTitleOpeningError"); }
        }

        public static string MsgTextOpeningError
        {
            get { return ResourceManager.GetString("MsgTextOpeningError"); }
        }

        public static string FullHDQuality
        {
            get { return ResourceManager.GetString("FullHDQuality"); }
        }

        public static string HDQuality
        {
            get { return ResourceManager.GetString("HDQuality"); }
        }

        public static string DVDQuality
        {
            get { return ResourceManager.GetString("DVDQuality"); }
        }

        public static string TVQuality
        {
            get { return ResourceManager.GetString("TVQuality"); }
        }

        public static string MobileQuality
        {
            get { return ResourceManager.GetString("MobileQuality"); }
        }

        public static string PresetSizeUpTo
        {
            get { return ResourceManager.GetString("PresetSizeUpTo"); }
        }

        public static Bitmap safe_preview
        {
            // A missing key gives null. An object of another type throws InvalidCastException.
            get { return (Bitmap)ResourceManager.GetObject("safe_preview"); }
        }

        public static Bitmap vd_24
        {
            get { return (Bitmap)ResourceManager.GetObject("vd_24"); }
        }

        public static Bitmap TaskPopupIconOK
        {
            get { return (Bitmap)ResourceManager.GetObject("TaskPopupIconOK"); }
        }

        public static Bitmap TaskPopupIconError
        {
            get { return (Bitmap)ResourceManager.GetObject("TaskPopupIconError"); }
        }
    }
}
