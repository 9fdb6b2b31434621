/*
 * A user control that exposes a string Header1 dependency property for binding and hides its
 * SpeedLimitStP element when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace VideoDownloader.CustomControls
{
    public partial class CollapsePanel : UserControl
    {
        public static DependencyProperty HeaderOne = DependencyProperty.Register("Header1", typeof(string), typeof(CollapsePanel), null);

        public CollapsePanel()
        {
            InitializeComponent();
			// This runs after InitializeComponent because SpeedLimitStP exists only once the XAML
			// has loaded.
			SpeedLimitStP.Visibility = Visibility.Collapsed;
        }
        public string Header1
        {
            get
            {
                return (string)GetValue(HeaderOne);
            }
            set
            {
                SetValue(HeaderOne, value);
            }
        }
    }
}
