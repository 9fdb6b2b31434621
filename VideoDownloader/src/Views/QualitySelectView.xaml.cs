/*
 * Drives a quality selection window. The output-path combo box uses the same switch as the
 * playlist window: one-way display binding by default, two-way editable binding after the first
 * typed edit, and a revert on focus loss. Pressing the mouse anywhere outside the box after typing
 * moves focus to `lblFocus`, which takes focus from the box. Escape closes the window through
 * `AnimatedClose`.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VideoDownloader.CustomControls;
using System.Windows.Media.Imaging;

namespace VideoDownloader.Views
{
    /// <summary>
    /// Interaction logic for QualitySelectView.xaml
    /// </summary>
    public partial class QualitySelectView
    {
        bool _isOutputPathChangedManual;
        public bool IsOutputPathChangedManual
        {
            get => _isOutputPathChangedManual;
            set
            {
                // Rebinds on every assignment. The two-way binding pushes each keystroke to
                // `OutputFileEditablePath`.
                if (value)
                {
                    _isOutputPathChangedManual = true;
                    Binding binding = new Binding("OutputFileEditablePath");
                    binding.Mode = BindingMode.TwoWay;
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    cmbOutputFile.SetBinding(ComboBoxEditWithImg.EditableTextProperty, binding);

                }
                else
                {
                    _isOutputPathChangedManual = false;
                    // One-way display binding; typed text is not written back through it.
                    Binding binding = new Binding("OutputFile.DisplayFilePath");
                    binding.Mode = BindingMode.OneWay;
                    cmbOutputFile.SetBinding(ComboBoxEditWithImg.EditableTextProperty, ""); // Пока не отбиндишь, ничего не обновишь
                    cmbOutputFile.SetBinding(ComboBoxEditWithImg.EditableTextProperty, binding);
                }
            }
        }

        Window _windowToClose;

        /// <summary>
        /// Plain get/set wrapper over `_windowToClose`, with no change notification.
        /// </summary>
        public Window WindowToClose
        {
            get { return _windowToClose; }
            set { _windowToClose = value; }
        }

        public QualitySelectView()
        {
            InitializeComponent();
            Style = (Style)TryFindResource("MyWindowStyle");
            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/VideoDownloader.Resources;Component/Resources/vd_256.ico", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// The box flags the user's typing; the first edit switches its text to the editable path.
        /// </summary>
        private void CmbOutputFileEdited(object sender, RoutedEventArgs e)
        {
            // Only the first typed edit rebinds; after that the manual flag keeps this check
            // false.
            if (cmbOutputFile.TextChangedManual && !IsOutputPathChangedManual)
            {
                IsOutputPathChangedManual = true;
            }
        }

        private void cmbOutputFile_LostFocus(object sender, RoutedEventArgs e)
        {
            // Not reverted while the drop-down is open. Clearing `TextChangedManual` lets later
            // typing switch to the editable binding again.
            if (cmbOutputFile.IsDropDownOpen == false && IsOutputPathChangedManual)
            {
                cmbOutputFile.TextChangedManual = false;
                IsOutputPathChangedManual = false;
                e.Handled = true;
            }
        }

        private void qualitySelect_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only after the user has typed: a press outside the box moves focus to `lblFocus`, so
            // the box loses focus.
            if(!cmbOutputFile.IsMouseOver)
                if (cmbOutputFile.TextChangedManual)
                {
                    lblFocus.Focus();
                }
        }
        /// <summary>
        /// Closes the window if escape was pressed
        /// </summary>
        private void QualitySelectKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys are ignored here.
            if (e.Key == Key.Escape)
            {
                qualitySelect.AnimatedClose();
            }
        }
    }
}
