/*
 * Maps each PlaylistQuality value to its container format, its resource image, its localized
 * display name and a localized maximum-resolution text, and builds the list of qualities offered
 * in the quality combobox. Every mapping is a switch over the five known values and throws
 * ArgumentException for any other value. GetImage uses GetImageString to find the resource name,
 * then converts the resource bitmap into a WPF image.
 */
using System;
using VideoDownloader.Model;
using Localization = VideoDownloader.Resources.Resources;

namespace VideoDownloader.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Media.Imaging;

    public static class PlaylistQualityExtension
    {
        public static readonly string FullHDQualityImageName;
        public static readonly string HDQualityImageName;
        public static readonly string DVDQualityImageName;
        public static readonly string TVQualityImageName;
        public static readonly string MobileQualityImageName;

        /// <summary>
        /// The image-name fields are resource keys looked up by GetImage, assigned once here and
        /// read-only afterwards.
        /// </summary>
        static PlaylistQualityExtension()
        {
            FullHDQualityImageName = "hd_video_1080";
            HDQualityImageName = "hd_video_720";
            DVDQualityImageName = "DVD_quality";
            TVQualityImageName = "Standart_quality";
            MobileQualityImageName = "_3GP_320x240";
        }

        /// <summary>
        /// Every quality except Mobile maps to MP4; Mobile maps to 3GP.
        /// </summary>
        public static string GetFormat(this PlaylistQuality quality)
        {
            switch (quality)
            {
                case PlaylistQuality.Full:
                    return "MP4";
                case PlaylistQuality.HD:
                    return "MP4";
                case PlaylistQuality.DVD:
                    return "MP4";
                case PlaylistQuality.TV:
                    return "MP4";
                case PlaylistQuality.Mobile:
                    return "3GP";
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// A missing resource yields an empty BitmapImage rather than null, so callers always
        /// receive an image object.
        /// </summary>
        public static BitmapImage GetImage(this PlaylistQuality quality)
        {
            var resource = Localization.ResourceManager.GetObject(GetImageString(quality));
            var image = new BitmapImage();

            if (resource == null)
            {
                return image;
            }

            // The resource is a System.Drawing bitmap, which WPF cannot display directly, so it is
            // re-encoded as PNG into memory and decoded as a BitmapImage.
            var imagePicture = (System.Drawing.Bitmap)resource;
            var ms = new MemoryStream();

            // The source bitmap is disposed once its pixels have been written to the stream.
            imagePicture.Save(ms, ImageFormat.Png);
            imagePicture.Dispose();
            // Saving leaves the stream positioned at its end, so it is rewound for the decoder to
            // read from the start.
            ms.Position = 0;
            image.BeginInit();
            image.StreamSource = ms;
            image.EndInit();

            return image;
        }

        public static string GetImageString(this PlaylistQuality quality)
        {
            switch (quality)
            {
                case PlaylistQuality.Full:
                    return FullHDQualityImageName;
                case PlaylistQuality.HD:
                    return HDQualityImageName;
                case PlaylistQuality.DVD:
                    return DVDQualityImageName;
                case PlaylistQuality.TV:
                    return TVQualityImageName;
                case PlaylistQuality.Mobile:
                    return MobileQualityImageName;
                default:
                    throw new ArgumentException();
            }
        }

        public static string GetName(this PlaylistQuality quality)
        {
            switch (quality)
            {
                case PlaylistQuality.Full:
                    return Localization.FullHDQuality;
                case PlaylistQuality.HD:
                    return Localization.HDQuality;
                case PlaylistQuality.DVD:
                    return Localization.DVDQuality;
                case PlaylistQuality.TV:
                    return Localization.TVQuality;
                case PlaylistQuality.Mobile:
                    return Localization.MobileQuality;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Builds a new collection on every call, ordered from Full down to Mobile, so each caller
        /// can change its own copy.
        /// </summary>
        public static ObservableCollection<IQualitySelectComboboxItemViewModel> GetQualitiesCollection()
        {
            return new ObservableCollection<IQualitySelectComboboxItemViewModel>()
            {
                new QualitySelectComboboxItemViewModel(PlaylistQuality.Full),
                new QualitySelectComboboxItemViewModel(PlaylistQuality.HD),
                new QualitySelectComboboxItemViewModel(PlaylistQuality.DVD),
                new QualitySelectComboboxItemViewModel(PlaylistQuality.TV),
                new QualitySelectComboboxItemViewModel(PlaylistQuality.Mobile),
            };
        }

        /// <summary>
        /// Inserts a fixed resolution into the localized PresetSizeUpTo text, e.g. HD supplies
        /// "1280x720".
        /// </summary>
        public static string GetVideoSize(this PlaylistQuality quality)
        {
            switch (quality)
            {
                case PlaylistQuality.Full:
                    return string.Format(Localization.PresetSizeUpTo, "1920x1080");
                case PlaylistQuality.HD:
                    return string.Format(Localization.PresetSizeUpTo, "1280x720");
                case PlaylistQuality.DVD:
                    return string.Format(Localization.PresetSizeUpTo, "800x480");
                case PlaylistQuality.TV:
                    return string.Format(Localization.PresetSizeUpTo, "640x360");
                case PlaylistQuality.Mobile:
                    return string.Format(Localization.PresetSizeUpTo, "320x240");
                default:
                    throw new ArgumentException();
            }
        }
    }
}
