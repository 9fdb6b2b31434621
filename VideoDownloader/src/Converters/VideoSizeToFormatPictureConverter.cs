/*
 * A one-way binding converter that turns a VideoSize into a format picture. Input that is not a
 * VideoSize, or that has a zero dimension, gives null. Any other size is mapped to a standard
 * height through AspectUtils, and the converter then asks its VideoSizePicture for the matching
 * picture. ConvertBack throws.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using VideoDownloader.Model;
using VideoDownloader.Model.Utils;

namespace VideoDownloader.Converters
{
    [ValueConversion(typeof(VideoSize), typeof(Bitmap))]
    public class VideoSizeToFormatPictureConverter : IValueConverter
    {
        private VideoSizePicture _picture = new VideoSizePicture();

        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            if (!(value is VideoSize))
                return null;
            VideoSize videoSize = (VideoSize)value;
            // A zero width or height returns no picture, so such a size never reaches the
            // standard-height lookup.
            if (videoSize.Width == 0 || videoSize.Height == 0)
                return null;
            var videoHeight = AspectUtils.GetStandardHeight(videoSize);

            return _picture.GetByVideoHeight(videoHeight);
        }
        #endregion
        public object ConvertBack(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
