using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VideoDownloader.CustomControls
{
    /// <summary>
    /// An editable combo box. TextChangedManual turns true when the user types in it; the owner clears it.
    /// </summary>
    public class ComboBoxEditWithImg : ComboBox
    {
        /// <summary>
        /// The edited text is the combo box's own Text.
        /// </summary>
        public static readonly DependencyProperty EditableTextProperty = TextProperty;

        public ComboBoxEditWithImg()
        {
            IsEditable = true;
        }

        public bool TextChangedManual { get; set; }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            TextChangedManual = true;
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                TextChangedManual = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
