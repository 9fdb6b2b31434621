/*
 * Restores the window's position, size, list layout choice and maximized state from
 * `UserSettings.Instance` when the window is built, and writes them back to the registry when it
 * closes. Closing is cancelled and the window only hidden, so the same instance can be shown
 * again. The search box has two layouts: an idle one with a search image, and a search one with a
 * reset button. It switches between them only when the text goes from blank to non-blank or back.
 * A hint label is shown only while the box is empty and unfocused.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VideoDownloader.CustomControls;
using System.Windows.Threading;
using VideoDownloader.Common;
using VideoDownloader.Model;
using VideoDownloader.Settings;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace VideoDownloader.Views
{
    /// <summary>
    /// Interaction logic for HistoryView.xaml
    /// </summary>
    public partial class HistoryView: NonRectWindow
    {
        /// <summary>
        /// Saved in the settings as the chosen list layout. `Unknown` is stored when neither radio
        /// button is checked; on restore it matches no case, so the radio buttons keep their XAML
        /// state.
        /// </summary>
        public enum ListLayout : int
        {
            Unknown = -1,
            Wrap = 0,
            Stack = 1,
        }

        public HistoryView()
        {
            this.InitializeComponent();
            Style = (Style)TryFindResource("MyWindowStyle");
            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/VideoDownloader.Resources;Component/Resources/vd_256.ico"));

            // Starts in idle mode, so the first non-blank text switches the search box to its
            // search layout.
            _searchMode = false;
            ApplyHistorySettings();
        }

        private void ApplyHistorySettings()
        {
            // Negative infinity in either coordinate marks "no saved position"; a position is used
            // only when both coordinates are set.
            Point historyPosition = Settings.UserSettings.Instance.HistoryFormPosition;
            if (historyPosition.X != double.NegativeInfinity && historyPosition.Y != double.NegativeInfinity)
            {
                this.Left = historyPosition.X;
                this.Top = historyPosition.Y;
                // Manual startup location makes WPF honour `Left` and `Top` instead of the
                // placement configured for the window.
                this.WindowStartupLocation = WindowStartupLocation.Manual;
            }

            Size historySize = Settings.UserSettings.Instance.HistoryFormSize;
            // `Size.Empty` marks "no saved size"; in that case the window keeps its default
            // `Width` and `Height`.
            if (historySize != Size.Empty)
            {
                this.Width = historySize.Width;
                this.Height = historySize.Height;
            }

            switch (Settings.UserSettings.Instance.HistoryListLayout)
            {
                case ListLayout.Wrap:
                    rbWrapMode.IsChecked = true;
                    break;
                case ListLayout.Stack:
                    rbStackMode.IsChecked = true;
                    break;
            }

            // Maximizing comes after the bounds are set, so the saved normal bounds are what the
            // window returns to when restored.
            if (Settings.UserSettings.Instance.HistoryFormMaximized)
            {
                this.WindowState = WindowState.Maximized;
            }
        }
        private void btnResetSearch_Click(object sender, RoutedEventArgs e)
        {
            tbSearch.Text = "";
        }

        /// <summary>
        /// Clears the selection whenever a mouse press event reaches this list's handler.
        /// </summary>
        private void lvFoundHistory_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            lvFoundHistory.SelectedItem = null;
        }

        private void lvHistory_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            lvHistory.SelectedItem = null;
        }

        /// <summary>
        /// Settings are saved before hiding. Cancelling the close keeps the window alive instead of
        /// disposing it, so a later `Show` reuses it with its current contents.
        /// </summary>
        private void NonRectWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveHistorySettings();

            this.Hide();
            e.Cancel = true;
        }

        private void SaveHistorySettings()
        {
            // `RestoreBounds` gives the normal-state bounds even while maximized. A maximized
            // window therefore saves its pre-maximize size, not the screen size.
            UserSettings.Instance.HistoryFormPosition = new Point(RestoreBounds.Left, RestoreBounds.Top);
            UserSettings.Instance.HistoryFormSize = new Size(RestoreBounds.Width, RestoreBounds.Height);

            // `IsChecked` is `bool?`, so comparing with `true` treats an indeterminate (null)
            // state as unchecked.
            if (rbStackMode.IsChecked == true)
            {
                UserSettings.Instance.HistoryListLayout = ListLayout.Stack;
            }
            else if (rbWrapMode.IsChecked == true)
            {
                UserSettings.Instance.HistoryListLayout = ListLayout.Wrap;
            }
            else
                UserSettings.Instance.HistoryListLayout = ListLayout.Unknown;

            UserSettings.Instance.HistoryFormMaximized = this.WindowState == WindowState.Maximized;

            // Writes every history setting to the registry in one step, after all fields above are
            // set.
            UserSettings.Instance.SaveToRegistry();
        }

        /// <summary>
        /// The hint depends on focus as well as text, so it is rechecked when focus changes.
        /// </summary>
        private void tbSearch_FocusChanged(object sender, RoutedEventArgs e)
        {
            UpdateSearchToolTipVisibility();
        }

        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateSearchToolTipVisibility();
            UpdateSearchBoxDisplayMode();
        }

        /// <summary>
        /// Remembers the current layout, so margins, column span and visibility are changed only on
        /// a transition and not on every keystroke.
        /// </summary>
        bool _searchMode;
        private void UpdateSearchBoxDisplayMode()
        {
            // Uses `IsNullOrWhiteSpace` while the hint uses `IsNullOrEmpty`. Text of "  " hides
            // the hint but keeps the idle layout with the search image.
            if (!String.IsNullOrWhiteSpace(tbSearch.Text))
            {
                if (!_searchMode)
                {
                    // In search mode the box spans one grid column, leaving room for the reset
                    // button. The -5 right margin is offset by 5 of right padding.
                    tbSearch.Margin = new Thickness(0, 0, -5, 0);
                    tbSearch.Padding = new Thickness(0, 0, 5, 0);
                    Grid.SetColumnSpan(tbSearch, 1);
                    btnResetSearch.Visibility = Visibility.Visible;
                    imgSearch.Visibility = Visibility.Hidden;
                    _searchMode = true;
                }
            }
            else
            {
                if (_searchMode)
                {
                    tbSearch.Margin = new Thickness(0, 0, 0, 0);
                    tbSearch.Padding = new Thickness(0, 0, 0, 0);
                    Grid.SetColumnSpan(tbSearch, 2);
                    btnResetSearch.Visibility = Visibility.Hidden;
                    imgSearch.Visibility = Visibility.Visible;
                    _searchMode = false;
                }
            }
        }

        private void UpdateSearchToolTipVisibility()
        {
            if (String.IsNullOrEmpty(tbSearch.Text) && !tbSearch.IsFocused)
            {
                lblSearchToolTip.Visibility = Visibility.Visible;
            }
            else
                lblSearchToolTip.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Passing `false` checks stack mode and also disables the wrap button, so wrap cannot be
        /// chosen until this is called again with `true`.
        /// </summary>
        public void UpdateTileMode(bool tileModeEnabled)
        {
            rbWrapMode.IsChecked = tileModeEnabled;
            rbStackMode.IsChecked = !tileModeEnabled;
            rbWrapMode.IsEnabled = tileModeEnabled;
        }
    }
}
