/*
 * Serializable snapshot of a single download task that Restore turns back into a queue entry. The
 * constructor keeps the task's video-to-quality map, its subtask info, current action and temp
 * paths, plus a thumbnail path. Restore rebuilds a selection result and task parameters from
 * these. It defers creating the TaskViewModel until the delegate runs.
 */
using System;
using VideoDownloader.Common;
using VideoDownloader.Interface;
using VideoDownloader.Model.TaskParameter;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Model;
using VideoDownloader.Model.Tasks;
using VideoDownloader.ViewModels;
using VideoDownloader.Model.Subtasks;
using System.Linq;
using System.Xml.Serialization;
using VideoDownloader.Model.Enums;
using VideoDownloader.Facades;

namespace VideoDownloader.Persistent
{
    [Serializable()]
    public class PersistentTask : APersistentTask
    {
        private readonly SerializableDictionary<SingleVideoInfo, QualityInfo> _videoQualityInfos;

        private readonly ISubtaskInfo _info;

        private readonly int _queuePosition;

        private readonly string _thumbnailPath;

        private readonly TaskAction _currentAction;

        public PersistentTask(ITask videoTask, string thumbnailPath, int queuePosition)
        {
            _queuePosition = queuePosition;

            _videoQualityInfos = new SerializableDictionary<SingleVideoInfo, QualityInfo>(videoTask.Parameters.VideoQualityInfoMap);
            _info = videoTask.Info;
            _currentAction = videoTask.CurrentAction;
            // This shares the task's own list object rather than copying it.
            TempFileNames = videoTask.TempPathes;

            _thumbnailPath = thumbnailPath;
        }

        private TaskParameters FromVideoSelectionResult(VideoSelectionResult result)
		{
			return TaskParametersFactory.FromVideoSelectionResult(result, new TaskInfo(result));
		}

		public override PersistentDownloadInfoViewModel Restore(MainViewModel mainViewModel)
		{
		    QualityInfo qualityInfo;
		    // Only the map's first key is used. Keys.First() throws on an empty map, and a null
		    // _info makes Restore return null.
		    if (_videoQualityInfos.TryGetValue(_videoQualityInfos.Keys.First(), out qualityInfo) && _info != null)
            {
				// The selection pairs the first video with a Link built from its quality and the
				// saved duration. The persistent parameters carry the saved action and temp files,
				// with false and null in the last two slots.
				var taskParameter = FromVideoSelectionResult(
								new VideoSelectionResult(
									_videoQualityInfos.Keys.First(),
									new Link(
										qualityInfo,
										_info.Duration
									),
									_info.OutputName,
									_info.OutputType,
									_info.Duration,
                                    new PersistentParameters(
                                        _currentAction,
                                        TempFileNames,
                                        false,
                                        null
                                    )
								)
								);

				// The thumbnail load and view model creation wait until the delegate runs. Every
				// invocation reuses the single taskParameter object built above.
				Func<ITaskViewModel> restore = () =>
					new TaskViewModel(
						   taskParameter,
						   Model.Parsing.ThumbnailTools.LoadThumbnailFromDisk(_thumbnailPath));

				return new PersistentDownloadInfoViewModel(mainViewModel, CreateSiteIcon(taskParameter.Info.SiteID), taskParameter.Info.Title, taskParameter.Info.Url, restore, _queuePosition);
            }

		    return null;
		}
	}
}
