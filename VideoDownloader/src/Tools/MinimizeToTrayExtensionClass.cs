using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace VideoDownloader.Tools
{
    /// <summary>
    /// While enabled, minimizing the window hides it and shows an icon in the notification area;
    /// clicking the icon brings the window back in the state it had before.
    /// </summary>
    public static class MinimizeToTrayExtensionClass
    {
        private const string IconUri = "pack://application:,,,/VideoDownloader.Resources;Component/Resources/vd_256.ico";

        /// <summary>
        /// One tray icon per window, keyed by the window itself; calling EnableHideToTray again for
        /// the same window adds nothing.
        /// </summary>
        private static readonly Dictionary<Window, TrayIcon> _trayIcons = new Dictionary<Window, TrayIcon>();

        public static void EnableHideToTray(this Window window)
        {
            if (!_trayIcons.ContainsKey(window))
            {
                _trayIcons.Add(window, new TrayIcon(window));
            }
        }

        public static void DisableHideToTray(this Window window)
        {
            TrayIcon trayIcon;
            if (_trayIcons.TryGetValue(window, out trayIcon))
            {
                trayIcon.Dispose();
                _trayIcons.Remove(window);
            }
        }

        private static Icon LoadIcon()
        {
            try
            {
                using (Stream stream = Application.GetResourceStream(new Uri(IconUri)).Stream)
                {
                    return new Icon(stream);
                }
            }
            catch (Exception)
            {
                // Any failure to locate or read the resource falls back to the stock application
                // icon, so building a TrayIcon does not fail over a missing icon.
                return SystemIcons.Application;
            }
        }

        private sealed class TrayIcon : IDisposable
        {
            private readonly Window _window;
            private readonly NotifyIcon _notifyIcon;
            private WindowState _restoreState;

            public TrayIcon(Window window)
            {
                _window = window;
                // A window that is already minimized is restored to Normal. Restoring it to
                // Minimized would raise StateChanged and hide it again at once.
                _restoreState = window.WindowState == WindowState.Minimized ? WindowState.Normal : window.WindowState;
                _notifyIcon = new NotifyIcon { Icon = LoadIcon() };
                _notifyIcon.Click += NotifyIconClick;
                _window.StateChanged += WindowStateChanged;
            }

            public void Dispose()
            {
                // The handler is detached first so that later state changes cannot show an icon
                // that has already been disposed.
                _window.StateChanged -= WindowStateChanged;
                _notifyIcon.Dispose();
            }

            private void NotifyIconClick(object sender, EventArgs e)
            {
                _window.Show();
                // The state is set after Show. A non-minimized state raises StateChanged, which
                // records it again as the restore state.
                _window.WindowState = _restoreState;
                _window.Activate();
                _notifyIcon.Visible = false;
            }

            private void WindowStateChanged(object sender, EventArgs e)
            {
                // Only non-minimized states are remembered, so a click brings back Maximized or
                // Normal, whichever came last.
                if (_window.WindowState != WindowState.Minimized)
                {
                    _restoreState = _window.WindowState;
                    return;
                }

                // The tooltip is refreshed on every minimize, so it follows title changes.
                _notifyIcon.Text = _window.Title;
                _notifyIcon.Visible = true;
                _window.Hide();
            }
        }
    }
}
