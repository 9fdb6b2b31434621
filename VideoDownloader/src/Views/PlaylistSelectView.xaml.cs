/*
 * Drives a playlist selection window. The output-path combo box shows a one-way binding to
 * `OutputFile.DisplayFilePath` until the user types. It then rebinds two-way to
 * `OutputFileEditablePath`, and reverts to the display binding when it loses focus with the
 * drop-down closed. List items toggle their check box on click, and dragging with the left button
 * held copies the clicked state to every item the pointer enters. Mouse-wheel input is handed to
 * an outer scroll viewer. Two groups of sort menu items are kept mutually exclusive by hand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VideoDownloader.CustomControls;

namespace VideoDownloader.Views
{
    /// <summary>
    /// Interaction logic for PlaylistSelectView.xaml
    /// </summary>
    public partial class PlaylistSelectView
    {
        bool _isOutputPathChangedManual;
        public bool IsOutputPathChangedManual
        {
            get => _isOutputPathChangedManual;
            // Each assignment rebinds the box, even when the value is unchanged. Both binding
            // paths resolve against the box's data context.
            set
            {
                if (value)
                {
                    _isOutputPathChangedManual = true;
                    // `PropertyChanged` pushes every keystroke to `OutputFileEditablePath` at
                    // once, not only on focus loss.
                    Binding binding = new Binding("OutputFileEditablePath");
                    binding.Mode = BindingMode.TwoWay;
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    cmbOutputFile.SetBinding(ComboBoxEditWithImg.EditableTextProperty, binding);
                }
                else
                {
                    _isOutputPathChangedManual = false;
                    // One-way binding: the displayed path follows the model, and typing does not
                    // write back through it.
                    Binding binding = new Binding("OutputFile.DisplayFilePath");
                    binding.Mode = BindingMode.OneWay;
                    
                    // This clear before set binding fixing bug, that UI does not updated when binding changed
                    cmbOutputFile.SetBinding(ComboBoxEditWithImg.EditableTextProperty, "");
                    cmbOutputFile.SetBinding(ComboBoxEditWithImg.EditableTextProperty, binding);
                }
            }
        }

        public PlaylistSelectView()
        {
            InitializeComponent();
            Style = (Style)TryFindResource("MyWindowStyle");
        }
        
        /// <summary>
        /// The box flags the user's typing; the first edit switches its text to the editable path.
        /// </summary>
        private void CmbOutputFileEdited(object sender, RoutedEventArgs e)
        {
            // `TextChangedManual` is set by the combo box itself. Once the manual flag is true
            // this check fails, so only the first typed edit rebinds.
            if (cmbOutputFile.TextChangedManual && !IsOutputPathChangedManual)
            {
                IsOutputPathChangedManual = true;
            }
        }

        /// <summary>
        /// Restored default value
        /// </summary>
        private void CmbOutputFileLostFocus(object sender, RoutedEventArgs e)
        {
            // Skipped while the drop-down is open, so the typed path stays. `TextChangedManual` is
            // cleared first so that the next typing triggers the rebind again. `Handled` stops the
            // routed `LostFocus` from bubbling further.
            if(cmbOutputFile.IsDropDownOpen == false && IsOutputPathChangedManual)
            {
                cmbOutputFile.TextChangedManual = false;
                IsOutputPathChangedManual = false;
                e.Handled = true;
            }
        }
        

        private void list_MouseDoubleClick_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void list_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// State that a drag applies to entered items, set by the last click. It starts `true`, so
        /// dragging before any click checks items.
        /// </summary>
        private bool _dragCheckState=true;
        /// <summary>
        /// Toggles the item's check box. Example: clicking a checked item stores `false` and
        /// unchecks it, and a drag then unchecks each item entered. An indeterminate check box is
        /// left alone, and a click over the show-in-folder button does not toggle.
        /// </summary>
        private void ListBoxItemClicked(object sender, RoutedEventArgs e)
        {
            
            ListBoxItem listBoxItem = sender as ListBoxItem;
            
            if (listBoxItem == null)
                return;

            var checkBox = listBoxItem.Template.FindName("checkBox", listBoxItem) as CheckBox;
            if (checkBox == null)
                return;

            if (checkBox.IsChecked == null)
                return;

            var showInFolderButton = listBoxItem.Template.FindName("showInFolderButton", listBoxItem) as Button;
            if (showInFolderButton != null && showInFolderButton.IsMouseOver)
                return;

            _dragCheckState = !checkBox.IsChecked.Value;
            checkBox.IsChecked = _dragCheckState;
        }
        

        /// <summary>
        /// Runs only while the left button is held, turning a press and drag into a range check or
        /// uncheck.
        /// </summary>
        private void MouseEntered(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ListBoxItem listBoxItem = sender as ListBoxItem;
                if (listBoxItem == null)
                    return;

                var checkBox = listBoxItem.Template.FindName("checkBox", listBoxItem) as CheckBox;
                if (checkBox == null)
                    return;
                checkBox.IsChecked = _dragCheckState;
            }
        }

        /// <summary>
        /// Marking the event handled stops the inner control from scrolling. An equivalent wheel
        /// event with the same delta is raised on `scroll`, so the outer scroll viewer moves
        /// instead.
        /// </summary>
        private void ScrollMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            var eventArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArgs.RoutedEvent = UIElement.MouseWheelEvent;
            eventArgs.Source = sender;
            scroll.RaiseEvent(eventArgs);
        }

        

        /// <summary>
        /// Each handler checks its own item and unchecks the other three in the same group. The
        /// first group (`SortBy…`) and the second (`SortBy…Second`) are independent.
        /// </summary>
        private void SortByDateFirstListMenuItemChecked(object sender, RoutedEventArgs e)
        {
            SortByDate.IsChecked = true;
            SortByName.IsChecked = false;
            SortByDuration.IsChecked = false;
            SortByPopularity.IsChecked = false;
        }

        private void SortByDateSecondListMenuItemChecked(object sender, RoutedEventArgs e)
        {
            SortByDateSecond.IsChecked = true;
            SortByNameSecond.IsChecked = false;
            SortByDurationSecond.IsChecked = false;
            SortByPopularitySecond.IsChecked = false;
        }
        private void SortByDurationFirstListMenuItemChecked(object sender, RoutedEventArgs e)
        {
            SortByDate.IsChecked = false;
            SortByName.IsChecked = false;
            SortByDuration.IsChecked = true;
            SortByPopularity.IsChecked = false;
        }

        private void SortByDurationSecondListMenuItemChecked(object sender, RoutedEventArgs e)
        {
            SortByDateSecond.IsChecked = false;
            SortByNameSecond.IsChecked = false;
            SortByDurationSecond.IsChecked = true;
            SortByPopularitySecond.IsChecked = false;
        }
        private void SortByNameFirstListMenuItemChecked(object sender, RoutedEventArgs e)
        {
            SortByDate.IsChecked = false;
            SortByName.IsChecked = true;
            SortByDuration.IsChecked = false;
            SortByPopularity.IsChecked = false;
        }

        private void SortByNameSecondListMenuItemChecked(object sender, RoutedEventArgs e)
        {
            SortByDateSecond.IsChecked = false;
            SortByNameSecond.IsChecked = true;
            SortByDurationSecond.IsChecked = false;
            SortByPopularitySecond.IsChecked = false;
        }
        /// <summary>
        /// "Views" maps to the `SortByPopularity` item.
        /// </summary>
        private void SortByViewsFirstListMenuItemChecked(object sender, RoutedEventArgs e)
        {
            SortByDate.IsChecked = false;
            SortByName.IsChecked = false;
            SortByDuration.IsChecked = false;
            SortByPopularity.IsChecked = true;
        }

        private void SortByViewsSecondListMenuItemChecked(object sender, RoutedEventArgs e)
        {
            SortByDateSecond.IsChecked = false;
            SortByNameSecond.IsChecked = false;
            SortByDurationSecond.IsChecked = false;
            SortByPopularitySecond.IsChecked = true;
        }
    }
}
