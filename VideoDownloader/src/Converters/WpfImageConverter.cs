/*
 * A one-way binding converter that turns a GDI+ Bitmap into a WPF BitmapSource. It takes a GDI
 * bitmap handle from the Bitmap, builds the BitmapSource from that handle and then frees the
 * handle through the gdi32 DeleteObject import. Null or non-Bitmap input gives null, and
 * ConvertBack throws.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace VideoDownloader.Converters
{
    [ValueConversion(typeof(Bitmap), typeof(ImageSource))]
    public class WpfImageConverter : IValueConverter
    {
        /// <summary>
        /// Frees a GDI object; the handle that GetHbitmap creates is not released by managed code
        /// on its own.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        #region Public Methods
        public object Convert(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;
            if (!(value is Bitmap))
                return null;

            Bitmap bitmap = (Bitmap)value;
            var hBitmap = bitmap.GetHbitmap();

            //converted                               
            var bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                      hBitmap,
                      IntPtr.Zero,
                      Int32Rect.Empty,
                      BitmapSizeOptions.FromEmptyOptions());
            // Each call creates a new handle through GetHbitmap, so each one must be freed here or
            // GDI handles pile up with every conversion.
            DeleteObject(hBitmap);

            return bitmapSource;
        }
        #endregion
        public object ConvertBack(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
 
    }
}
