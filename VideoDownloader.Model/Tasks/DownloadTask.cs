using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VideoDownloader.HtmlParser;
using VideoDownloader.Interface;
using VideoDownloader.Model.Actions;
using VideoDownloader.Model.Automation;
using VideoDownloader.Model.CustomEventArgs;
using VideoDownloader.Model.Download;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.Errors;
using VideoDownloader.Model.Exceptions;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Model.Subtasks;
using VideoDownloader.Model.TaskManagers;
using VideoDownloader.Model.TaskParameter;
using VideoDownloader.SmartDownloader;

namespace VideoDownloader.Model.Tasks
{
    /// <summary>
    /// The download of one video: a task of its own, or a subtask of a playlist. Start readies it, Wait
    /// puts it in its queue, and the queue's Continue runs it; the bytes go to a temp file, which a
    /// pause keeps and the next run continues, and then to Info.OutputName. A video given without a
    /// link (a playlist's) is opened by its run first, and takes the link of Parameters.Quality.
    /// </summary>
    public class DownloadTask : ITask
    {
        private readonly object m_lock = new object();
        private readonly TaskParameters m_parameters;
        private QualityInfo m_link;
        private TaskInfo m_info;
        private MediaFile m_media;
        private readonly IHierarchicalQueueN m_parentQueue;
        private readonly string m_tempPath;
        private State m_state = State.Initialized;
        private TaskAction m_currentAction;
        private IError m_error;
        private DownloadAction m_action;
        private bool m_fromStart;
        private int m_speedLimit;
        private long m_size;
        private long m_processed;

        public DownloadTask(TaskParameters parameters, IHierarchicalQueueN parentQueue)
        {
            // The map must have an entry, but its value may be null; that is a video to be opened
            // first. Only the first entry is used.
            if (parameters.VideoQualityInfoMap == null || parameters.VideoQualityInfoMap.Count == 0)
            {
                throw new FactoryException("A download task needs a link");
            }

            m_parameters = parameters;
            m_parentQueue = parentQueue;
            m_info = parameters.Info;
            m_link = parameters.VideoQualityInfoMap.First().Value;
            PersistentParameters persisted = parameters.PersistentParameters;
            // A restored temp path is reused so the transfer continues from it; otherwise a new
            // one is made.
            m_tempPath = persisted.TempPathes.Count > 0 ? persisted.TempPathes[0] : DownloadFiles.NewTempPath();
            m_currentAction = persisted.CurrentAction;
            // An unknown or negative link size gives 0, and Progress stays 0 until
            // DownloaderSizeKnown reports a size.
            m_size = m_link == null ? 0 : Math.Max(0, m_link.m_size);
            if (persisted.IsFinished)
            {
                m_state = State.Finished;
                // A finished restore counts as fully processed, so Progress shows 100.
                m_processed = m_size;
            }
            else if (File.Exists(m_tempPath))
            {
                // The bytes of an unfinished temp file count as already processed.
                m_processed = new FileInfo(m_tempPath).Length;
            }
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
            get { return m_info; }
        }

        public List<string> TempPathes
        {
            // A new list every call; changing it does not change the task.
            get { return new List<string> { m_tempPath }; }
        }

        public State State
        {
            get { return m_state; }
        }

        public TaskAction CurrentAction
        {
            get { return m_currentAction; }
        }

        public IError Error
        {
            get { return m_error; }
        }

        public long Size
        {
            get { return m_size; }
        }

        public long Processed
        {
            get { return m_processed; }
        }

        public double Progress
        {
            // A percent capped at 100. For example, 512 of 1024 bytes gives 50.
            get { return m_size > 0 ? Math.Min(100, m_processed * 100.0 / m_size) : 0; }
        }

        public double Speed
        {
            get
            {
                // Copied to a local, since another thread may replace m_action.
                DownloadAction action = m_action;
                return m_state == State.Working && action != null ? action.Downloader.Speed : 0;
            }
        }

        public TimeSpan EstimatedTime
        {
            get
            {
                double speed = Speed;
                // Bytes left over 1024 give KB, divided by the speed in KB/s. For example,
                // 2,097,152 bytes left at 512 KB/s gives 4 seconds.
                return speed > 0 && m_size > m_processed
                    ? TimeSpan.FromSeconds((m_size - m_processed) / 1024.0 / speed)
                    : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Always 1 for the queue's running count, whatever the state.
        /// </summary>
        public int WorkingTasksCount
        {
            get { return 1; }
        }

        public int SpeedLimit
        {
            set
            {
                lock (m_lock)
                {
                    // Also stored so that the next action starts with the current limit.
                    m_speedLimit = value;
                    if (m_action != null)
                    {
                        m_action.Downloader.SpeedLimit = value;
                    }
                }
            }
        }

        public int Continue(int count)
        {
            DownloadAction action = null;
            MediaFile media = null;
            lock (m_lock)
            {
                // Returns how many runs it started: 0 or 1. It starts only from Waiting, and a
                // count of 0 or less means there is no free slot.
                if (count <= 0 || m_state != State.Waiting)
                {
                    return 0;
                }
                m_state = State.Working;
                if (m_link == null)
                {
                    // Kept in m_media so CancelRun can cancel the open, and so Resolve can tell
                    // whether its run is still the current one.
                    media = m_media = new MediaFile(new List<Account>());
                }
                else
                {
                    action = NewAction();
                }
            }
            // Working is told before the run starts, so it never comes after the run's outcome.
            OnStateChanged(State.Working);
            if (media != null)
            {
                SetCurrentAction(TaskAction.Parse);
                // A background thread does not keep the process alive while a page is being
                // opened.
                new Thread(Resolve) { IsBackground = true, Name = "Open " + Info.Url }.Start(media);
                return 1;
            }
            SetCurrentAction(TaskAction.Download);
            action.Start();
            return 1;
        }

        public void Pause()
        {
            // Pausing a Working task frees its slot, so the queue is told.
            if (SetState(State.Paused, State.Initialized, State.Waiting, State.Working))
            {
                UpdateParentQueue();
            }
        }

        public void Remove(ISubtask subtask)
        {
        }

        /// <summary>
        /// Runs it again from the first byte, dropping the temp file and any error.
        /// </summary>
        public void Restart()
        {
            lock (m_lock)
            {
                // m_fromStart makes only the next action start from byte 0.
                CancelRun();
                m_error = null;
                m_fromStart = true;
                m_processed = 0;
                m_state = State.Initialized;
            }
            OnStateChanged(State.Initialized);
            OnProgressChanged();
            Wait();
        }

        public void Resume()
        {
            // Only a paused task resumes, by joining the queue again.
            if (m_state == State.Paused)
            {
                Wait();
            }
        }

        public void Start(object parameters)
        {
            lock (m_lock)
            {
                // Only a paused or failed task is readied. It joins the queue only on Wait.
                if (m_state != State.Paused && m_state != State.Error)
                {
                    return;
                }
                m_error = null;
                m_state = State.Initialized;
            }
            OnStateChanged(State.Initialized);
        }

        public void Stop()
        {
            // Every state but Finished returns to Initialized, so a finished task stays finished.
            if (SetState(State.Initialized, State.Waiting, State.Working, State.Paused, State.Error))
            {
                UpdateParentQueue();
            }
        }

        public void Wait()
        {
            // A Working task is cancelled and queued again. A Waiting or Finished task is left
            // alone.
            if (!SetState(State.Waiting, State.Initialized, State.Working, State.Paused, State.Error))
            {
                return;
            }
            var handler = QueueItemReadyToStart;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            UpdateParentQueue();
        }

        /// <summary>
        /// Enters state from one of the given states, ending a running transfer; false when the state
        /// was another.
        /// </summary>
        private bool SetState(State state, params State[] from)
        {
            lock (m_lock)
            {
                if (!from.Contains(m_state))
                {
                    return false;
                }
                // Cancelling here leaves any run in flight stale. ActionFinished and Resolve then
                // find the state or the current run changed, and drop its outcome.
                CancelRun();
                m_state = state;
            }
            OnStateChanged(state);
            return true;
        }

        private void CancelRun()
        {
            if (m_action != null)
            {
                m_action.Cancel();
            }
            if (m_media != null)
            {
                m_media.Cancel();
            }
        }

        /// <summary>Under the lock: the run of m_link into the temp file, then to the output name.</summary>
        private DownloadAction NewAction()
        {
            var action = new DownloadAction(m_link, m_tempPath, Info.OutputName, m_fromStart, m_speedLimit, m_action);
            m_fromStart = false;
            action.Finished += ActionFinished;
            action.Downloader.ProgressChanged += DownloaderProgressChanged;
            action.Downloader.SizeKnown += DownloaderSizeKnown;
            // Replacing m_action makes events and outcomes of an older run fail the sender and
            // action checks.
            return m_action = action;
        }

        /// <summary>
        /// The run of a task without a link, on a thread of its own: the video's page is parsed and its
        /// links detected, the preset's link taken and its extension given to the output name; then the
        /// download goes on as for a link given up front. A failed open ends in Error; a run paused,
        /// stopped or started again meanwhile ends here.
        /// </summary>
        private void Resolve(object state)
        {
            var media = (MediaFile)state;
            var result = ParsingResult.ParseError;
            media.DetectStarted += (s, e) => SetCurrentAction(TaskAction.Detect);
            // The result stays ParseError unless IsOpened reports otherwise, so a missing report
            // counts as a failed open.
            media.IsOpened += (s, r) => result = r;
            media.Open(new WebsiteParser(Info.Url));
            Link link = result != ParsingResult.Success ? null
                : AutomationQualitySelector.SelectLink(media.Links, AutomationQualitySelector.GetMaxHeight(m_parameters.Quality));
            DownloadAction action = null;
            IError error = null;
            lock (m_lock)
            {
                // The run was paused, stopped or restarted meanwhile. Its outcome is dropped
                // without an error.
                if (media != m_media || m_state != State.Working)
                {
                    return;
                }
                m_media = null;
                if (link == null)
                {
                    // A network failure is reported as such. Any other failed open, or no link for
                    // the preset, counts as LinkNotFound.
                    m_error = error = new DownloadError(result == ParsingResult.NetworkError ? ErrorMessageCategory.Network
                        : ErrorMessageCategory.LinkNotFound, "Opening " + Info.Url + ": " + result);
                    m_state = State.Error;
                }
                else
                {
                    m_link = link.DownloadInfo;
                    // The output takes the link's extension. For example, "clip.flv" becomes
                    // "clip.mp4" for an mp4 link.
                    m_info = new TaskInfo(Info.Url, Info.Title, Info.Duration, Path.ChangeExtension(Info.OutputName, link.GetExtension()),
                        OutputType.FromVideoFormat(link.VideoType), Info.SiteID);
                    action = NewAction();
                }
            }
            if (error != null)
            {
                SetCurrentAction(TaskAction.Default);
                OnFinished(error);
                return;
            }
            SetCurrentAction(TaskAction.Download);
            action.Start();
        }

        private void ActionFinished(DownloadAction action, IError error)
        {
            State state = error == null ? State.Finished : State.Error;
            lock (m_lock)
            {
                // The outcome of a cancelled or replaced run is ignored.
                if (action != m_action || m_state != State.Working)
                {
                    return;
                }
                m_error = error;
                m_state = state;
                if (error == null)
                {
                    // On success the downloader's final size becomes both size and processed, so
                    // Progress ends at 100 even when the link's size was off.
                    m_size = m_processed = action.Downloader.Size;
                }
            }
            OnFinished(error);
        }

        /// <summary>Tells a run's outcome, and the queue that its slot is free.</summary>
        private void OnFinished(IError error)
        {
            // The order is progress, then state, then Completed (only on success), then
            // QueueItemCompleted, then the queue, which may start the next item.
            OnProgressChanged();
            OnStateChanged(error == null ? State.Finished : State.Error);
            if (error == null)
            {
                var completed = Completed;
                if (completed != null)
                {
                    completed(this, new CompletedEventArgs(null));
                }
            }
            var handler = QueueItemCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            UpdateParentQueue();
        }

        private void DownloaderProgressChanged(object sender, EventArgs e)
        {
            DownloadAction action = m_action;
            if (action != null && sender == action.Downloader)
            {
                m_processed = action.Downloader.Processed;
                OnProgressChanged();
            }
        }

        private void DownloaderSizeKnown(object sender, EventArgs e)
        {
            var downloader = (LinkDownloader)sender;
            // An unknown size, or one already known, raises no event.
            if (downloader.Size <= 0 || downloader.Size == m_size)
            {
                return;
            }
            m_size = downloader.Size;
            var handler = SizeChanged;
            if (handler != null)
            {
                handler(this, new SizeChangedEventArgs(m_size));
            }
        }

        private void OnProgressChanged()
        {
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, new ProgressChangedEventArgs(Progress));
            }
        }

        /// <summary>
        /// Tells state; if another thread changed the state meanwhile, tells the newer one after it.
        /// </summary>
        private void OnStateChanged(State state)
        {
            while (true)
            {
                var handler = StateChanged;
                if (handler != null)
                {
                    handler(this, new StateChangedEventArgs(state));
                }
                // The state is read again after the handler. If another thread changed it
                // meanwhile, the newer state is told too, so listeners end on the current one.
                State now = m_state;
                if (now == state)
                {
                    return;
                }
                state = now;
            }
        }

        private void SetCurrentAction(TaskAction action)
        {
            // No event is raised when the action is unchanged.
            if (m_currentAction == action)
            {
                return;
            }
            m_currentAction = action;
            var handler = ActionChanged;
            if (handler != null)
            {
                handler(this, new TaskActionEventArgs(action));
            }
        }

        /// <summary>
        /// A slot was taken or freed: the queue lets waiting items go on. Without a queue it runs at once.
        /// </summary>
        private void UpdateParentQueue()
        {
            if (m_parentQueue != null)
            {
                m_parentQueue.UpdateQueue();
            }
            else
            {
                // With no queue the task runs itself. Continue starts it only when it is Waiting
                // and returns 0 otherwise.
                Continue(1);
            }
        }
    }
}
