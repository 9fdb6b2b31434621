using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace VideoDownloader.Tools
{
    public static class TaskbarWindowTools
    {
        private const uint FLASHW_STOP = 0;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Stops the window's taskbar button from flashing.
        /// </summary>
        public static void StopWindowFlashing(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            // The handle stays zero until the window's native window has been created, and then
            // there is nothing to stop.
            if (handle == IntPtr.Zero)
            {
                return;
            }

            // cbSize must hold the marshalled struct size. uCount and dwTimeout stay zero because
            // they only matter while the button is flashing.
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                hwnd = handle,
                dwFlags = FLASHW_STOP
            };
            // FlashWindowEx reports the window's previous active state, not success, so the result
            // is not checked.
            FlashWindowEx(ref info);
        }
    }
}
