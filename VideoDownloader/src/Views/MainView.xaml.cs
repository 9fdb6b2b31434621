/*
 * Code-behind for the main window, wiring window events and view-model mediator messages to layout
 * and settings. Position and size go to ApplicationSettings only in normal state, and moving,
 * resizing or clicking outside closes open drop-outs. Panels receive their view models through
 * mediator messages, hide-to-tray follows UserSettings, and closing saves settings before running
 * the exit command unless the view model is already exiting.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using VideoDownloader.Common;
using VideoDownloader.Common.Mediator;
using VideoDownloader.CustomControls;
using VideoDownloader.Settings;
using VideoDownloader.Tools;
using VideoDownloader.ViewModels;
using Point = System.Windows.Point;
using System.Windows.Documents;


namespace VideoDownloader.Views {

    public partial class MainView {

        public MainView() {
            InitializeComponent ();
            Style = (Style)TryFindResource ("MainWindowStyle");
            DragDropManager<ITaskViewModel> dragDropManager = new DragDropManager<ITaskViewModel> (taskList);
            dragDropManager.ListBox = taskList;



            SubscribeToMediatorMessages();
            SubscribeToEvents();
            // Applied once here, and again by InstanceSettingsSaved each time UserSettings raises
            // SettingsSaved.
            SetHideMode();
            Title = "Ultimate Video Downloader";
            Icon = BitmapFrame.Create (new Uri ("pack://application:,,,/VideoDownloader.Resources;Component/Resources/vd_256.ico"));
        }

        void ActivateWindow (object needToActivate) {
            // The payload is unboxed to bool, so a message sent with null or a non-bool value
            // throws; false leaves the window as it is.
            if (!(bool)needToActivate) {
                return;
            }
            // A minimized window is restored first so that Activate brings up a visible window.
            if (WindowState == WindowState.Minimized) {
                Restore ();
            }
            Activate ();
        }

        void BtnRemoveHoveredClick (object sender, RoutedEventArgs e) {
            // The count is read as it stands at the click: with 1 item or none the drop-out is
            // hidden, with 2 or more it stays open.
            if (lbPersistentDownloads.Items.Count <= 1) {
                dropOutPersistentDownloadsInfo.IsShown = false;
            }
        }

        void ClearSelection (object obj) {
            // TaskListPreviewMouseDown sends its sender, so selection clears on those messages; a
            // null payload is ignored.
            if ( obj != null ) {
                taskList.SelectedItems.Clear();
            }
        }

        void ClosePersistentDownloadsDropOut (object obj) {
            dropOutPersistentDownloadsInfo.IsShown = false;
        }

        void HidePersistentDownloadsInfo (object sender, RoutedEventArgs e) {
            dropOutPersistentDownloadsInfo.IsShown = false;
        }

        void InstanceSettingsSaved (object sender, EventArgs e) {
            SetHideMode();
        }

        void MainViewActivated (object sender, EventArgs e) {
            TaskbarWindowTools.StopWindowFlashing (this);
        }

        void MainViewLoaded (object sender, RoutedEventArgs e) {
            SmallScreenViewResizer();
        }

        void MainViewLocationChanged (object sender, EventArgs e) {
            // Only normal-state coordinates are kept, so a maximized or minimized window does not
            // overwrite the saved restore position.
            if (WindowState == WindowState.Normal) {
                ApplicationSettings.Instance.MainViewPosition = new Point (Left, Top);
            }
            // Drop-outs are placed from window-relative points taken when they open, so they are
            // closed rather than left behind when the window moves.
            Mediator<ViewModelMessage>.Instance.NotifyColleagues (ViewModelMessage.CloseDropOut, null);
            Mediator<ViewModelMessage>.Instance.NotifyColleagues (ViewModelMessage.ClosePersistentDownloadsInfoDropOut, null);
        }

        void MainViewPreviewMouseDown (object sender, RoutedEventArgs e) {
            // A press inside the drop-out keeps it open; any other press in the window closes it.
            if (!dropOutPersistentDownloadsInfo.IsMouseOver) {
                Mediator<ViewModelMessage>.Instance.NotifyColleagues (ViewModelMessage.ClosePersistentDownloadsInfoDropOut, null);
            }
        }

        void MainViewSizeChanged (object sender, SizeChangedEventArgs e) {
            Mediator<ViewModelMessage>.Instance.NotifyColleagues (ViewModelMessage.CloseDropOut, null);
            Mediator<ViewModelMessage>.Instance.NotifyColleagues (ViewModelMessage.ClosePersistentDownloadsInfoDropOut, null);
            if (WindowState == WindowState.Normal) {
                ApplicationSettings.Instance.MainViewSize = e.NewSize;
            }
        }

        void PersistentDownloadsCountClick (object sender, RoutedEventArgs e) {
            Hyperlink link = sender as Hyperlink;
            if (link == null) {
                return;
            }
            // Hyperlink is not a FrameworkElement, so the logical tree is walked up to the first
            // one; for a Hyperlink inside a Span inside a TextBlock, the Span is skipped and the
            // TextBlock becomes the container.
            FrameworkElement container = null;
            DependencyObject parentDependencyObject = link.Parent;
            while (container == null && parentDependencyObject != null) {
                container = parentDependencyObject as FrameworkElement;
                parentDependencyObject = LogicalTreeHelper.GetParent (parentDependencyObject);
            }
            if (container == null) {
                return;
            }
            Point containerCoordinates = container.TranslatePoint (new Point(), this);
            // The drop-out goes 20 units right of the container's left edge, at its bottom: a
            // container at (100, 40) with height 18 gives (120, 58).
            Point newPlacementPoint = new Point (containerCoordinates.X + 20.0, containerCoordinates.Y + container.ActualHeight);
            dropOutPersistentDownloadsInfo.PlacementPoint = newPlacementPoint;
            dropOutPersistentDownloadsInfo.IsShown = true;
        }

        void SetAutomationViewDataContext (object automationViewModel) {
            if (automationViewModel is AutomationViewModel) {
                automationView.DataContext = automationViewModel;
            }
        }

        void SetCollapsePanelDataContext (object collapsePanelViewModel) {
            if (collapsePanelViewModel is CollapsePanelViewModel) {
                LimitationsCollapsePanel.DataContext = collapsePanelViewModel;
            }
        }

        void SetHideMode () {
            if (UserSettings.Instance.HideToTray) {
                MinimizeToTrayExtensionClass.EnableHideToTray (this);
            }
            else {
                MinimizeToTrayExtensionClass.DisableHideToTray (this);
            }
        }

        /// <summary>
        /// Sizes depend on the primary screen only: 1024x600 sets MinHeight and Height to 550 and
        /// leaves width alone, 1366x768 only raises MinHeight to 600, and 800x600 also sets
        /// MinWidth and Width to 800.
        /// </summary>
        void SmallScreenViewResizer() {
            System.Drawing.Rectangle screenBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            if (screenBounds.Height <= 600) {
                MinHeight = 550.0;
                Height = 550.0;
            } else if (screenBounds.Height == 768) {
                MinHeight = 600.0;
            }
            if (screenBounds.Width <= 800) {
                MinWidth = 800.0;
                Width = 800.0;
            }
        }

        void SubscribeToEvents () {
            SizeChanged += MainViewSizeChanged;
            UserSettings.Instance.SettingsSaved += InstanceSettingsSaved;
            Loaded += MainViewLoaded;
            SizeChanged += MainViewSizeChanged;
            LocationChanged += MainViewLocationChanged;
            Activated += MainViewActivated;
            PreviewMouseDown += MainViewPreviewMouseDown;
        }

        void SubscribeToMediatorMessages () {
            Mediator<ViewModelMessage>.Instance.Register (ActivateWindow, ViewModelMessage.ActivateMainWindow);
            Mediator<ViewModelMessage>.Instance.Register (SetAutomationViewDataContext, ViewModelMessage.SendAutomationViewModel);
            Mediator<ViewModelMessage>.Instance.Register (SetCollapsePanelDataContext, ViewModelMessage.SendCollapsePanelViewModel);
            Mediator<ViewModelMessage>.Instance.Register (ClosePersistentDownloadsDropOut, ViewModelMessage.ClosePersistentDownloadsInfoDropOut);
            Mediator<ViewModelMessage>.Instance.Register( ClearSelection, ViewModelMessage.ClearSelection );
        }

        void TaskListPreviewMouseDown (object sender, MouseButtonEventArgs e) {
            // As a tunnelling handler it runs before the list handles the press, so the old
            // selection is cleared first.
            Mediator<ViewModelMessage>.Instance.NotifyColleagues( ViewModelMessage.ClearSelection, sender );
        }

        	void WindowClosing(object sender, CancelEventArgs e)
		{
			// The maximized flag is stored apart from position and size, which are saved only in
			// normal state, and settings are saved before any exit logic runs.
			ApplicationSettings.Instance.IsMaximized = WindowState == WindowState.Maximized;
			ApplicationSettings.Instance.Save();
			// When the view model is already exiting, the exit command is not run again from this
			// close.
			if (((MainViewModel)DataContext).IsAlreadyInExitState) return;
			ICommand exitCommand = ((MainViewModel)DataContext).ExitCommand;
			if (exitCommand != null) exitCommand.Execute(false);
		}
    }
}
