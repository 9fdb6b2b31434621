using System.Windows;
using System.Windows.Controls;
using VideoDownloader.CustomControls;

namespace VideoDownloader.CustomControls
{
    /// <summary>
    /// QualitySelectComboboxItem.xaml 的交互逻辑
    /// </summary>
    public partial class QualitySelectComboboxItem : UserControl
    {
        /// <summary>
        /// Combo box item for quality selection; its XAML shows the link's video size, type and
        /// byte size.
        /// </summary>
        public QualitySelectComboboxItem()
        {
            InitializeComponent();
        }
    }
}
