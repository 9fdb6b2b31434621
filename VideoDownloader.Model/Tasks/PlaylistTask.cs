using System;
using System.Collections.Generic;
using System.Linq;
using VideoDownloader.Interface;
using VideoDownloader.Model.CustomEventArgs;
using VideoDownloader.Model.Download;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.Errors;
using VideoDownloader.Model.Subtasks;
using VideoDownloader.Model.TaskManagers;
using VideoDownloader.Model.TaskParameter;

namespace VideoDownloader.Model.Tasks
{
    /// <summary>
    /// A playlist: one subtask per video, written to the folder Info.OutputName. It is a queue of its
    /// own: at most MaxDownloads (0 for no limit) of its videos run at once, within the slots its own
    /// queue gives it. Its state sums up its subtasks'.
    /// </summary>
    public class PlaylistTask : ITask, IHierarchicalQueueN
    {
        /// <summary>
        /// Guards m_subtasks and the compare-and-set of m_state and m_currentAction; events are
        /// raised outside it.
        /// </summary>
        private readonly object m_lock = new object();
        private readonly PlaylistTaskParameters m_parameters;
        private readonly IHierarchicalQueueN m_parentQueue;
        private readonly List<ISubtask> m_subtasks = new List<ISubtask>();
        /// <summary>
        /// 0, the default, means no limit of its own.
        /// </summary>
        private int m_maxDownloads;
        private State m_state;
        private TaskAction m_currentAction;

        public PlaylistTask(PlaylistTaskParameters parameters, IHierarchicalQueueN parentQueue)
        {
            m_parameters = parameters;
            m_parentQueue = parentQueue;

            // Restoring a saved playlist: each saved video is matched by URL to its entry in
            // VideoQualityInfoMap. A saved video with no match or no Info is dropped, and map
            // entries with no saved video are not added.
            if (parameters.SubtasksPersistentParameters != null)
            {
                foreach (PersistentParameters saved in parameters.SubtasksPersistentParameters)
                {
                    KeyValuePair<SingleVideoInfo, QualityInfo> entry = parameters.VideoQualityInfoMap.FirstOrDefault(
                        e => saved.Info != null && e.Key.m_url == saved.Info.Url);
                    if (entry.Key != null)
                    {
                        AddSubtask(entry.Key, entry.Value, saved.Info as TaskInfo, saved);
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<SingleVideoInfo, QualityInfo> entry in parameters.VideoQualityInfoMap)
                {
                    AddSubtask(entry.Key, entry.Value, null, null);
                }
            }

            // Worked out once all subtasks exist; a playlist with no videos starts as Finished.
            m_state = GetSubtasksState();
            m_currentAction = GetSubtasksAction();
        }

        public event ActionChangedEventHandler ActionChanged;
        public event CompletedEventHandler Completed;
        public event ProgressChangedEventHandler ProgressChanged;
        public event QueueItemCompletedEventHandler QueueItemCompleted;
        public event QueueItemReadyToStartEventHandler QueueItemReadyToStart;
        public event SizeChangedEventHandler SizeChanged;
        public event StateChangedEventHandler StateChanged;

        public TaskParameters Parameters
        {
            get { return m_parameters; }
        }

        public ISubtaskInfo Info
        {
            get { return m_parameters.Info; }
        }

        public int MaxDownloads
        {
            set
            {
                m_maxDownloads = value;
                // A raised limit starts waiting videos at once; a lowered one stops nothing and
                // only holds back new starts.
                UpdateQueue();
            }
        }

        public State State
        {
            get { return m_state; }
        }

        public TaskAction CurrentAction
        {
            get { return m_currentAction; }
        }

        /// <summary>The error of the first failed video.</summary>
        public IError Error
        {
            get
            {
                ISubtask failed = Subtasks().FirstOrDefault(s => s.State == State.Error);
                return failed == null ? null : failed.Error;
            }
        }

        public List<string> TempPathes
        {
            get { return Subtasks().SelectMany(s => s.TempPathes).ToList(); }
        }

        public long Size
        {
            get { return Subtasks().Sum(s => s.Size); }
        }

        public long Processed
        {
            get { return Subtasks().Sum(s => s.Processed); }
        }

        public double Progress
        {
            get
            {
                List<ISubtask> subtasks = Subtasks();
                long size = subtasks.Sum(s => s.Size);
                // Weighted by bytes, not by video count: sizes 100 MB and 300 MB with 50 MB and 0
                // MB done give 12.5. Capped at 100, and 0 while no size is known.
                return size > 0 ? Math.Min(100, subtasks.Sum(s => s.Processed) * 100.0 / size) : 0;
            }
        }

        public double Speed
        {
            get { return Subtasks().Sum(s => s.Speed); }
        }

        public TimeSpan EstimatedTime
        {
            get
            {
                List<ISubtask> subtasks = Subtasks();
                double speed = subtasks.Sum(s => s.Speed);
                long left = subtasks.Sum(s => s.Size - s.Processed);
                // Speed is in KB/s, so the bytes left become KB first: 5242880 bytes left at 512
                // KB/s give 10 seconds.
                return speed > 0 && left > 0 ? TimeSpan.FromSeconds(left / 1024.0 / speed) : TimeSpan.Zero;
            }
        }

        /// <summary>How many of its videos are downloading now.</summary>
        public int WorkingTasksCount
        {
            get { return Subtasks().Count(s => s.State == State.Working); }
        }

        public int SpeedLimit
        {
            // The limit applies to each video, so three running videos at 100 may take up to 300
            // KB/s together.
            set { ForEach(s => s.SpeedLimit = value); }
        }

        /// <summary>
        /// Lets waiting videos start, as many as count and MaxDownloads allow; returns how many did.
        /// </summary>
        public int Continue(int count)
        {
            List<ISubtask> subtasks = Subtasks();
            int running = subtasks.Count(s => s.State == State.Working);
            // With MaxDownloads 3, one video running and count 5, free is 2. With more running
            // than the limit, free is negative and nothing starts.
            int free = Math.Min(count, m_maxDownloads > 0 ? m_maxDownloads - running : int.MaxValue);
            int started = 0;
            foreach (ISubtask subtask in subtasks)
            {
                if (started >= free)
                {
                    break;
                }
                // Each waiting video asks for one slot. One that does not start returns 0 and uses
                // none of the free count.
                if (subtask.State == State.Waiting)
                {
                    started += subtask.Continue(1);
                }
            }
            return started;
        }

        public void ForEach(Action<ISubtask> action)
        {
            foreach (ISubtask subtask in Subtasks())
            {
                action(subtask);
            }
        }

        public int GetCompletedTasksCount()
        {
            return Subtasks().Count(s => s.State == State.Finished);
        }

        public int GetFailedTasksCount()
        {
            return Subtasks().Count(s => s.State == State.Error);
        }

        public void Pause()
        {
            ForEach(s => s.Pause());
        }

        public void Remove(ISubtask subtask)
        {
            lock (m_lock)
            {
                // A subtask that is not in the list is ignored.
                if (!m_subtasks.Remove(subtask))
                {
                    return;
                }
            }
            // Unsubscribed before Stop, so the stopped video's own events no longer reach this
            // playlist; UpdateState then counts without it.
            Unsubscribe(subtask);
            subtask.Stop();
            UpdateState();
            UpdateQueue();
        }

        /// <summary>
        /// Failed videos start again from the first byte; paused and stopped ones go back in the queue.
        /// </summary>
        public void Restart()
        {
            // Working and Finished videos are left as they are.
            ForEach(s =>
                {
                    if (s.State == State.Error)
                    {
                        s.Restart();
                    }
                    else if (s.State == State.Paused || s.State == State.Initialized)
                    {
                        s.Wait();
                    }
                });
        }

        public void Resume()
        {
            ForEach(s => s.Resume());
        }

        public void Start(object parameters)
        {
            ForEach(s => s.Start(parameters));
        }

        public void Stop()
        {
            ForEach(s => s.Stop());
        }

        public void Wait()
        {
            ForEach(s => s.Wait());
        }

        /// <summary>
        /// A video entered Waiting or left Working: the parent queue shares out its slots again. Without a
        /// parent, only MaxDownloads limits.
        /// </summary>
        public void UpdateQueue()
        {
            if (m_parentQueue != null)
            {
                m_parentQueue.UpdateQueue();
            }
            else
            {
                // Without a parent there is no outside limit, so Continue is bounded by
                // MaxDownloads alone.
                Continue(int.MaxValue);
            }
        }

        private void AddSubtask(SingleVideoInfo video, QualityInfo quality, TaskInfo info, PersistentParameters saved)
        {
            if (info == null)
            {
                // A video without a link takes the playlist's type until its own link is known.
                OutputType outputType = quality == null ? Info.OutputType : OutputType.FromVideoFormat(quality.m_formatType);
                string outputName = DownloadFiles.OutputFileName(Info.OutputName, video.m_title, outputType.GetFileExtension());
                // Names are compared ignoring case: a second video with the same title gets "title
                // (1)", a third "title (2)".
                for (int i = 1; m_subtasks.Any(s => string.Equals(s.Info.OutputName, outputName, StringComparison.OrdinalIgnoreCase)); ++i)
                {
                    outputName = DownloadFiles.OutputFileName(Info.OutputName, video.m_title + " (" + i + ")",
                        outputType.GetFileExtension());
                }
                info = new TaskInfo(video.m_url, video.m_title, TimeSpan.FromSeconds(video.m_duration), outputName,
                    outputType, video.m_siteID);
            }

            // Each video gets a one-entry map and the playlist's Quality. It takes this playlist
            // as its queue, so its starts pass through these limits.
            var map = new Dictionary<SingleVideoInfo, QualityInfo> { { video, quality } };
            var subtask = new DownloadTask(new TaskParameters(info, map, saved) { Quality = m_parameters.Quality }, this);
            m_subtasks.Add(subtask);
            // Unsubscribe removes exactly this set of handlers.
            subtask.StateChanged += SubtaskStateChanged;
            subtask.ActionChanged += SubtaskActionChanged;
            subtask.ProgressChanged += SubtaskProgressChanged;
            subtask.SizeChanged += SubtaskSizeChanged;
            subtask.QueueItemCompleted += SubtaskQueueItemCompleted;
            subtask.QueueItemReadyToStart += SubtaskQueueItemReadyToStart;
        }

        private void Unsubscribe(ISubtask subtask)
        {
            subtask.StateChanged -= SubtaskStateChanged;
            subtask.ActionChanged -= SubtaskActionChanged;
            subtask.ProgressChanged -= SubtaskProgressChanged;
            subtask.SizeChanged -= SubtaskSizeChanged;
            subtask.QueueItemCompleted -= SubtaskQueueItemCompleted;
            subtask.QueueItemReadyToStart -= SubtaskQueueItemReadyToStart;
        }

        private List<ISubtask> Subtasks()
        {
            lock (m_lock)
            {
                // A copy, so callers can go through it without holding the lock while videos are
                // added or removed.
                return new List<ISubtask>(m_subtasks);
            }
        }

        /// <summary>
        /// Working while one works, else Waiting, Paused or Initialized while one is so; when all are
        /// done, Error if every one failed, else Finished.
        /// </summary>
        private State GetSubtasksState()
        {
            List<State> states = Subtasks().Select(s => s.State).ToList();
            // The order is the priority: one Working video makes the whole playlist Working.
            foreach (State state in new[] { State.Working, State.Waiting, State.Paused, State.Initialized })
            {
                if (states.Contains(state))
                {
                    return state;
                }
            }
            // An empty playlist counts as Finished, and so does one where at least one video
            // finished and the others failed.
            return states.Count > 0 && states.All(s => s == State.Error) ? State.Error : State.Finished;
        }

        private TaskAction GetSubtasksAction()
        {
            List<ISubtask> subtasks = Subtasks();
            // Detect counts in any state, Download only while the video is Working.
            if (subtasks.Any(s => s.State == State.Working && s.CurrentAction == TaskAction.Download))
            {
                return TaskAction.Download;
            }
            return subtasks.Any(s => s.CurrentAction == TaskAction.Detect) ? TaskAction.Detect : TaskAction.Default;
        }

        private void UpdateState()
        {
            State state;
            lock (m_lock)
            {
                // Comparing and setting under the lock means two threads seeing the same change
                // raise one event.
                state = GetSubtasksState();
                if (state == m_state)
                {
                    return;
                }
                m_state = state;
            }

            // Completed comes before StateChanged, and again each time the state turns Finished.
            var completed = Completed;
            if (state == State.Finished && completed != null)
            {
                completed(this, new CompletedEventArgs(null));
            }
            // If another thread changed the state meanwhile, the newer one is told after this one.
            while (true)
            {
                var handler = StateChanged;
                if (handler != null)
                {
                    handler(this, new StateChangedEventArgs(state));
                }
                State now = m_state;
                if (now == state)
                {
                    return;
                }
                state = now;
            }
        }

        private void UpdateAction()
        {
            TaskAction action;
            lock (m_lock)
            {
                action = GetSubtasksAction();
                if (action == m_currentAction)
                {
                    return;
                }
                m_currentAction = action;
            }

            var handler = ActionChanged;
            if (handler != null)
            {
                handler(this, new TaskActionEventArgs(action));
            }
        }

        private void SubtaskStateChanged(object sender, StateChangedEventArgs e)
        {
            UpdateState();
            UpdateAction();
        }

        private void SubtaskActionChanged(object sender, TaskActionEventArgs e)
        {
            UpdateAction();
        }

        private void SubtaskProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var handler = ProgressChanged;
            if (handler != null)
            {
                // Reports the playlist's own byte-weighted Progress, not the value in e.
                handler(this, new ProgressChangedEventArgs(Progress));
            }
        }

        private void SubtaskSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var handler = SizeChanged;
            if (handler != null)
            {
                handler(this, new SizeChangedEventArgs(Size));
            }
        }

        private void SubtaskQueueItemCompleted(object sender, EventArgs e)
        {
            var handler = QueueItemCompleted;
            if (handler != null)
            {
                // e goes on unchanged; only the sender becomes the playlist.
                handler(this, e);
            }
        }

        private void SubtaskQueueItemReadyToStart(object sender, EventArgs e)
        {
            var handler = QueueItemReadyToStart;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
