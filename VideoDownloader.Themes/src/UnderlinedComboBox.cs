using System.Windows;
using System.Windows.Controls;

namespace VideoDownloader.Themes
{
    /// <summary>
    /// A combo box drawn with a bottom line only, for choices set inside a line of text.
    /// </summary>
    public class UnderlinedComboBox : ComboBox
    {
        public UnderlinedComboBox()
        {
            BorderThickness = new Thickness(0, 0, 0, 1);
        }
    }
}
