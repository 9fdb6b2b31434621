using System.ComponentModel;

namespace VideoDownloader.Model.Automation
{
    /// <summary>
    /// The quality a one-click download takes. Each preset takes the largest link no taller than its
    /// frame height; Best takes the largest link.
    /// </summary>
    public enum AutoQuality
    {
        [Description("Best available")]
        Best,

        [Description("HD (720p)")]
        HD,

        [Description("DVD (480p)")]
        DVD,

        [Description("TV (360p)")]
        TV,

        [Description("Mobile (240p)")]
        Mobile
    }
}
