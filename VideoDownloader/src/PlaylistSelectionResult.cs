using System;
using VideoDownloader.Model;
using VideoDownloader.Model.TaskParameter;

namespace VideoDownloader
{
    /// <summary>
    /// What the playlist window hands back when the user goes ahead: the parameters of the
    /// playlist task, with the chosen videos, their links and the output folder.
    /// </summary>
    [Serializable]
    public class PlaylistSelectionResult : AbstractSelectionResult
    {
        public PlaylistSelectionResult(PlaylistTaskParameters parameters)
        {
            Parameters = parameters;
        }

        public PlaylistTaskParameters Parameters { get; private set; }
    }
}
