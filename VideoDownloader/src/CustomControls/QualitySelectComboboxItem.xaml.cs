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
        /// Combo box item for quality selection; its XAML holds only an empty Grid.
        /// </summary>
        public QualitySelectComboboxItem()
        {
            InitializeComponent();
        }
    }
}
