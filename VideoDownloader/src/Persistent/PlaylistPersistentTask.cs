/*
 * Serializable snapshot of a playlist download. The constructor records each subtask's action,
 * temp paths, finished state and info into the task's own parameters object. Restore hands those
 * parameters, a thumbnail loaded from disk and the download manager to a PlaylistViewModel that is
 * built only when the delegate runs.
 */
using System;
using System.Collections.Generic;
using VideoDownloader.Model.TaskParameter;
using VideoDownloader.Model.Tasks;
using VideoDownloader.ViewModels;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Model;
using VideoDownloader.Model.Enums;
using VideoDownloader.Tools;
using VideoDownloader.TaskManagers;

namespace VideoDownloader.Persistent
{
	[Serializable()]
    public class PlaylistPersistentTask : APersistentTask
	{
        private readonly PlaylistTaskParameters _parameters;

		private readonly string _thumbnailPath;
        private readonly int _queuePosition;

        public PlaylistPersistentTask(PlaylistTask task, string thumbnailPath, int queuePosition)
        {
			_thumbnailPath = thumbnailPath;
            _queuePosition = queuePosition;
			// This is a copy, so later changes to the task's temp paths do not reach the snapshot.
			TempFileNames = new System.Collections.Generic.List<string>(task.TempPathes);

            // This is the task's own parameters object, not a copy, so the lists assigned below
            // also appear on the live task.
            _parameters = (PlaylistTaskParameters)task.Parameters;

            // A new list is assigned each time, so building a snapshot of the same task twice does
            // not duplicate subtask entries.
            _parameters.SubtasksPersistentParameters = new List<PersistentParameters>();

            task.ForEach(subtask => _parameters.SubtasksPersistentParameters.Add(
                  new PersistentParameters(subtask.CurrentAction, subtask.TempPathes, subtask.State.IsFinished(), subtask.Info))
                  );

            // The playlist-level entry gets the default action, the copied temp file list, false
            // and no info.
            _parameters.PersistedParameters = new PersistentParameters(Model.Enums.TaskAction.Default, TempFileNames, false, null);
        }

        public override PersistentDownloadInfoViewModel Restore(MainViewModel mainViewModel)
		{
		    return 
                new PersistentDownloadInfoViewModel(
                                    mainViewModel,
									CreateSiteIcon(_parameters.Info.SiteID),
                                    _parameters.Info.Title,
                                    _parameters.Info.Url,
                                    () =>
                                        new PlaylistViewModel(
                                            _parameters,
                                            ThumbnailTools.LoadThumbnailFromDisk(_thumbnailPath),
                                            DownloadManager.Instance),
                                    _queuePosition
                                    );
		}
	}
}
