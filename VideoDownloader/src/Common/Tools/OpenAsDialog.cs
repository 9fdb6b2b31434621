using System.Diagnostics;

namespace VideoDownloader.Common.Tools
{
    /// <summary>
    /// The Windows "Open with" dialog for a file no program is associated with.
    /// </summary>
    public static class OpenAsDialog
    {
        public static void ShowDialog(string path)
        {
            Process.Start("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + path);
        }
    }
}
