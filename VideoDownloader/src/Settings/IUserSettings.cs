/*
 * Exposes remembered user choices: recently selected folders and the last chosen playlist quality.
 */
using System.Collections.Generic;
using VideoDownloader.Model;

namespace VideoDownloader.Settings
{
    public interface IUserSettings
    {
        List<string> LastSelectedFolders { get; }
        PlaylistQuality LastSelectedPlaylistQuality { get; set; }
        
    }
}
