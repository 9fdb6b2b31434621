/*
 * A one-way binding converter that formats an int count as the number, a space and the localized
 * word for video or videos; null or non-int input gives null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using VideoDownloader.Resources;

namespace VideoDownloader.Converters
{
    [ValueConversion(typeof(int), typeof(string))]
    public class VideosNumConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter,CultureInfo culture)
        {
            if (value == null)
                return null;
            if (!(value is int))
                return null;
            int count = (int)value;
            // Only exactly 1 takes the singular word; 0, negatives and larger counts all use the
            // plural, so 0 becomes "0 " followed by Videos.
            if (count == 1)
                return count + " " + Resources.Resources.Video;

            return count + " " + Resources.Resources.Videos;
        }
        #endregion
        public object ConvertBack(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
