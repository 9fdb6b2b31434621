using System;
using System.Windows;

namespace VideoDownloader.Common.Tools
{
    /// <summary>
    /// The program's message box, shown on the UI thread whichever thread asks.
    /// </summary>
    public static class DravotoDialog
    {
        public static void Show(string title, string text)
        {
            Application application = Application.Current;
            if (application == null || application.Dispatcher.CheckAccess())
            {
                MessageBox.Show(text, title);
                return;
            }

            application.Dispatcher.Invoke(new Action(() => MessageBox.Show(application.MainWindow, text, title)));
        }
    }
}
