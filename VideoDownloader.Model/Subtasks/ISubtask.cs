using System;
using System.Collections.Generic;
using VideoDownloader.Interface;
using VideoDownloader.Model.CustomEventArgs;
using VideoDownloader.Model.Tasks;

namespace VideoDownloader.Model.Subtasks
{
    /// <summary>
    /// One download with its progress. Sizes are bytes, Speed is KB/s.
    /// </summary>
    public interface ISubtask : IQueueItem, IPlayable, IPausable, IWaitable, IMultipleActions
    {
        ISubtaskInfo Info { get; }
        List<string> TempPathes { get; }
        long Size { get; }
        long Processed { get; }
        double Progress { get; }
        double Speed { get; }
        TimeSpan EstimatedTime { get; }
        event ProgressChangedEventHandler ProgressChanged;
        event SizeChangedEventHandler SizeChanged;
    }

    public interface ISubtaskInfo
    {
        string Url { get; }
        string Title { get; }
        TimeSpan Duration { get; }
        /// <summary>The output file; for a playlist, the folder its files go to.</summary>
        string OutputName { get; }
        OutputType OutputType { get; }
        SiteID SiteID { get; }
    }
}
