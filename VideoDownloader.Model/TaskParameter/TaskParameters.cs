using System;
using System.Collections.Generic;
using VideoDownloader.Interface;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.Exceptions;
using VideoDownloader.Model.Subtasks;

namespace VideoDownloader.Model.TaskParameter
{
    /// <summary>
    /// What a task is built from: its info and the chosen link of each video.
    /// </summary>
    [Serializable]
    public class TaskParameters
    {
        public TaskParameters(TaskInfo info, IDictionary<SingleVideoInfo, QualityInfo> videoQualityInfoMap,
            PersistentParameters persistentParameters)
        {
            Info = info;
            VideoQualityInfoMap = videoQualityInfoMap;
            PersistentParameters = persistentParameters ?? PersistentParameters.NotPersistent;
        }

        public TaskInfo Info { get; private set; }

        public IDictionary<SingleVideoInfo, QualityInfo> VideoQualityInfoMap { get; private set; }

        /// <summary>What a restored task resumes from: its temp files and whether it had finished.</summary>
        public PersistentParameters PersistentParameters { get; private set; }

        /// <summary>The preset a video without a link (a null map value) takes its link in, once opened.</summary>
        public PlaylistQuality Quality { get; set; }
    }

    /// <summary>
    /// A playlist: Info.OutputName is the folder, each map entry becomes a subtask. When the task was
    /// saved, SubtasksPersistentParameters holds the saved state of the videos it still had.
    /// </summary>
    [Serializable]
    public class PlaylistTaskParameters : TaskParameters
    {
        public PlaylistTaskParameters(TaskInfo info, IDictionary<SingleVideoInfo, QualityInfo> videoQualityInfoMap)
            : base(info, videoQualityInfoMap, null)
        {
        }

        public List<PersistentParameters> SubtasksPersistentParameters { get; set; }

        public PersistentParameters PersistedParameters { get; set; }
    }

    /// <summary>
    /// The saved state of a download: its action, temp files, whether it finished, and its info.
    /// </summary>
    [Serializable]
    public class PersistentParameters
    {
        public static readonly PersistentParameters NotPersistent =
            new PersistentParameters(TaskAction.Default, new List<string>(), false, null);

        public PersistentParameters(TaskAction currentAction, List<string> tempPathes, bool isFinished, ISubtaskInfo info)
        {
            CurrentAction = currentAction;
            TempPathes = tempPathes == null ? new List<string>() : new List<string>(tempPathes);
            IsFinished = isFinished;
            Info = info;
        }

        public TaskAction CurrentAction { get; private set; }

        public List<string> TempPathes { get; private set; }

        public bool IsFinished { get; private set; }

        public ISubtaskInfo Info { get; private set; }
    }

    [Serializable]
    public class TaskInfo : ISubtaskInfo
    {
        public TaskInfo(VideoSelectionResult result)
            : this(result.VideoInfo.m_url, result.VideoInfo.m_title, result.Duration, result.OutputPath,
                result.OutputType, result.VideoInfo.m_siteID)
        {
        }

        public TaskInfo(string url, string title, TimeSpan duration, string outputName, OutputType outputType, SiteID siteID)
        {
            Url = url;
            Title = title;
            Duration = duration;
            OutputName = outputName;
            OutputType = outputType;
            SiteID = siteID;
        }

        public string Url { get; private set; }
        public string Title { get; private set; }
        public TimeSpan Duration { get; private set; }
        public string OutputName { get; private set; }
        public OutputType OutputType { get; private set; }
        public SiteID SiteID { get; private set; }
    }

    public static class TaskParametersFactory
    {
        public static TaskParameters FromVideoSelectionResult(VideoSelectionResult result, TaskInfo info)
        {
            var video = result.VideoInfo as SingleVideoInfo;
            if (video == null || result.Link == null)
            {
                throw new FactoryException("A video task needs a single video and its link");
            }

            var map = new Dictionary<SingleVideoInfo, QualityInfo> { { video, result.Link.DownloadInfo } };
            return new TaskParameters(info, map, result.PersistentParameters);
        }
    }
}
