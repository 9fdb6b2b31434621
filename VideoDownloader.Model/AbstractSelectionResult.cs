using System;

namespace VideoDownloader.Model
{
    /// <summary>
    /// What a selection window hands back when the user goes ahead: one video or a playlist choice.
    /// </summary>
    [Serializable]
    public abstract class AbstractSelectionResult
    {
    }
}
