/*
 * Presents one playlist entry's download subtask to a WPF view by mirroring the subtask's state,
 * current action and progress into bindable properties and exposing open, play, pause, resume and
 * retry commands. The constructor subscribes to the subtask's events first and then copies its
 * current state and action through the same setters the event handlers use. From then on each
 * event handler writes into a property setter, which raises change notifications and, for state
 * changes, asks the owning window to re-query command availability. Queue events are passed on
 * unchanged through the base class, while Task and CreatePersistentTask are not supported for
 * playlist items.
 */
namespace VideoDownloader.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Common;
    using Common.Commands;
    using Common.Tools;
    using Model;
    using Model.Actions;
    using Model.CustomEventArgs;
    using Model.Download;
    using Model.Enums;
    using Model.Subtasks;
    using Model.Tasks;
    using NLog;
    using Persistent;
    using Localization = Resources.Resources;

    /// <summary>
    /// Wraps a single ISubtask and never owns a whole ITask, which is why the task-level members
    /// below throw NotSupportedException.
    /// </summary>
    public class PlaylistItemViewModel : ElementViewModel
    {
        #region Fields

        /// <summary>
        /// The subtask whose events drive every cached field below and which receives all start,
        /// stop, pause, resume and speed-limit calls.
        /// </summary>
        private readonly ISubtask _subtask;
        private int _progress;
        private double _downloadedSize;
        private TimeSpan _estimatedTime;
        private double _speed;
        private double _speedLimit;

        private ICommand _playFileCommand;
        private ICommand _openFolderCommand;
        private ICommand _retryCommand;
        private ICommand _resumeCommand;
        private ICommand _pauseCommand;

        /// <summary>
        /// Cached copy of the subtask state, updated only through the State setter, so
        /// notifications and command requery happen in one place.
        /// </summary>
        private State _state;
        private TaskAction _currentAction;

        #endregion Fields

        #region Constructors

        public PlaylistItemViewModel(ISubtask subtask)
        {
            _subtask = subtask;

            URL = _subtask.Info.Url;
            Title = subtask.Info.Title;
            Duration = subtask.Info.Duration;

            // Subscribing before copying the initial values means a change raised in between still
            // reaches the handlers; the copy then seeds State and CurrentAction through their
            // setters.
            SubscribeToTaskEvents();
            UpdatePropertiesFromSubtask();
        }

        #endregion Constructors

        #region Properties

        public string ActionString
        {
            get
            {
                // Any action other than Download or Detect falls through to "Unknown action ".
                switch (CurrentAction)
                {
                    case TaskAction.Download:
                        return "Downloading ";
                    case TaskAction.Detect:
                        return "Detecting ";
                    default:
                        return "Unknown action ";
                }
            }
        }

        public override TaskAction CurrentAction
        {
            get { return _currentAction; }

            set
            {
                if (_currentAction == value)
                {
                    return;
                }

                _currentAction = value;
                // IsDetecting, IsQueued, IsQueuedAndNotDetecting and ActionString are computed from
                // CurrentAction, so bindings to them need their own notification.
                OnPropertyChanged("CurrentAction");
                OnPropertyChanged("IsDetecting");
                OnPropertyChanged("IsQueued");
                OnPropertyChanged("IsQueuedAndNotDetecting");
                OnPropertyChanged("ActionString");
            }
        }

        /// <summary>
        /// DownloadedSize, EstimatedTime, Progress and Speed notify on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public double DownloadedSize
        {
            get { return _downloadedSize; }

            set
            {
                _downloadedSize = value;
                OnPropertyChanged("DownloadedSize");
            }
        }

        public TimeSpan EstimatedTime
        {
            get { return _estimatedTime; }

            set
            {
                _estimatedTime = value;
                OnPropertyChanged("EstimatedTime");
            }
        }

        public bool IsDetecting
        {
            get { return CurrentAction == TaskAction.Detect; }
        }

        /// <summary>
        /// These Is* properties read the live subtask state rather than the cached _state, so they
        /// can differ from State until the StateChanged handler has run.
        /// </summary>
        public override bool IsDownloading
        {
            get { return _subtask.State == State.Working && _subtask.CurrentAction == TaskAction.Download; }
        }

        public override bool IsFailed
        {
            get { return _subtask.State == State.Error; }
        }

        public override bool IsFinished
        {
            get { return _subtask.State == State.Finished; }
        }

        public override bool IsPaused
        {
            get { return _subtask.State == State.Paused; }
        }

        /// <summary>
        /// True for a queued state and also while detecting, e.g. a Working item whose action is
        /// Detect counts as queued here, whereas IsQueuedAndNotDetecting excludes that case.
        /// </summary>
        public bool IsQueued
        {
            get { return State.IsQueued() || CurrentAction == TaskAction.Detect; }
        }

        public bool IsQueuedAndNotDetecting
        {
            get { return !IsDetecting && State.IsQueued(); }
        }

        public override bool IsWorking
        {
            get { return _subtask.State == State.Working; }
        }

        /// <summary>
        /// Commands are created lazily on first access and then reused, so every binding shares one
        /// instance per item.
        /// </summary>
        public ICommand OpenFolderCommand
        {
            get { return _openFolderCommand ?? (_openFolderCommand = new DelegateCommand(OpenFolderExecute)); }
        }

        public ICommand PauseCommand
        {
            get
            {
                return _pauseCommand ??
                       (_pauseCommand = new DelegateCommand(Pause, PauseCanExecute));
            }
        }

        public ICommand PlayFileCommand
        {
            get { return _playFileCommand ?? (_playFileCommand = new DelegateCommand(PlayFileExecute)); }
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public ICommand ResumeCommand
        {
            get
            {
                return _resumeCommand ??
                       (_resumeCommand = new DelegateCommand(Resume, ResumeCanExecute));
            }
        }

        public ICommand RetryCommand
        {
            get { return _retryCommand ?? (_retryCommand = new DelegateCommand(Restart)); }
        }

        public double Speed
        {
            get { return _speed; }
            set
            {
                _speed = value;
                OnPropertyChanged("Speed");
            }
        }

        /// <summary>
        /// Write-only: the limit is cached and passed straight to the subtask, which applies it.
        /// </summary>
        public override int SpeedLimit
        {
            set
            {
                _speedLimit = value;
                _subtask.SpeedLimit = value;
            }
        }

        public override State State
        {
            get { return _state; }

            set
            {
                // Returning early on an unchanged value skips redundant notifications and the
                // synchronous dispatcher call in UpdateCommands.
                if (_state == value)
                {
                    return;
                }

                _state = value;

                // The error is copied from the subtask at the moment the state switches to Error.
                if (_state == State.Error)
                {
                    Error = _subtask.Error;
                }

                // Pause and Resume availability depends on Status, so commands are re-queried
                // before the notifications go out.
                UpdateCommands();
                OnPropertyChanged("State");
                OnPropertyChanged("Status");
                OnPropertyChanged("IsQueuedAndNotDetecting");
                OnPropertyChanged("StateString");
                OnPropertyChanged("IsQueued");
            }
        }

        public string StateString
        {
            get { return State.ToString(); }
        }

        /// <summary>
        /// Alias for State, so a binding to either name sees the same value and the State setter
        /// notifies both.
        /// </summary>
        public State Status
        {
            get { return State; }
            set { State = value; }
        }

        public ISubtask Subtask
        {
            get { return _subtask; }
        }

        public override ITask Task
        {
            get { throw new NotSupportedException(); }
        }

        #endregion Properties

        #region Methods

        public override IPersistentTask CreatePersistentTask(int queuePosition)
        {
            throw new NotSupportedException();
        }

        private void OpenFolderExecute()
        {
            string outputName = Subtask.Info.OutputName;

            Trace.WriteLine(string.Format("## Opening folder for task {0}", Title));
            Trace.Indent();
            Trace.WriteLine(string.Format("## Path to folder: {0}", Path.GetDirectoryName(outputName)));
            Trace.Unindent();

            // Any exception from the open attempt is caught and ignored, so the command never
            // throws into the UI.
            try
            {
                TryToOpenFolder(outputName);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Pause and Resume run on the thread pool, so the command returns to the caller without
        /// waiting for the subtask call.
        /// </summary>
        public override void Pause()
        {
            ThreadPool.QueueUserWorkItem(_ => Subtask.Pause());
        }

        private bool PauseCanExecute()
        {
            return Status == State.Working;
        }

        protected virtual void PlayFileExecute()
        {
            string outputName = Subtask.Info.OutputName;

            Trace.WriteLine(string.Format("Opening file {1} for task {0}", Title, outputName));
            // An empty or whitespace output name ends the command silently, while a named but
            // missing file shows the no-file message.
            if (string.IsNullOrWhiteSpace(outputName))
            {
                return;
            }

            if (!File.Exists(outputName))
            {
                DravotoDialog.Show(Localization.MsgTitleNoFile, Localization.MsgTextNoFile);
                return;
            }

            try
            {
                // Process.Start on a file path opens it with its associated application; a
                // Win32Exception, raised when the shell cannot start it, falls back to the open-as
                // dialog, and any other exception shows the opening-error message.
                Process.Start(outputName);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                OpenAsDialog.ShowDialog(outputName);
            }
            catch (Exception)
            {
                DravotoDialog.Show(Localization.MsgTitleOpeningError, Localization.MsgTextOpeningError);
            }
        }

        public override void Restart()
        {
            Subtask.Restart();
        }

        public override void Resume()
        {
            ThreadPool.QueueUserWorkItem(_ => Subtask.Resume());
        }

        private bool ResumeCanExecute()
        {
            return Status == State.Paused;
        }

        public override void Start(object parameters)
        {
            _subtask.Start(parameters);
        }

        /// <summary>
        /// Starts with no parameters and then blocks the calling thread in Wait.
        /// </summary>
        public override void StartAndQueue()
        {
            _subtask.Start(null);
            _subtask.Wait();
        }

        public override void Stop()
        {
            _subtask.Stop();
        }

        public override void Subscribe(ISubscriber mainViewModel)
        {
            mainViewModel.SubscribeToTaskViewModels(this);
        }

        private void SubscribeToTaskEvents()
        {
            _subtask.ProgressChanged += TaskProgressChanged;
            _subtask.Completed += TaskCompleted;
            _subtask.StateChanged += TaskStateChanged;
            _subtask.ActionChanged += TaskActionChanged;
            _subtask.QueueItemCompleted += TaskQueueItemCompleted;
            _subtask.QueueItemReadyToStart += TaskQueueItemReadyToStart;
        }

        private void TaskActionChanged(object sender, TaskActionEventArgs e)
        {
            CurrentAction = e.CurrentAction;
        }

        private void TaskCompleted(object sender, EventArgs e)
        {
            State = State.Finished;
        }

        private void TaskProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The cast drops any fraction of the reported progress, so 99.9 would show as 99.
            Progress = (int)e.Progress;
        }

        private void TaskQueueItemCompleted(object sender, EventArgs e)
        {
            OnQueueItemCompleted(sender, e);
        }

        private void TaskQueueItemReadyToStart(object sender, EventArgs e)
        {
            OnQueueItemReadyToStart(sender, e);
        }

        private void TaskStateChanged(object sender, StateChangedEventArgs e)
        {
            // The new state is read from the sender subtask rather than from the event arguments.
            State = ((ISubtask)sender).State;
        }

        private void TryToOpenFolder(string outputName)
        {
            string explorerArguments;
            // An existing file is opened with explorer's /select switch so it is highlighted in
            // its folder; otherwise the containing folder is opened if it exists, and nothing
            // happens if it does not.
            if (File.Exists(outputName))
            {
                explorerArguments = "/select, \"" + Path.GetFullPath(outputName) + "\"";
            }
            else
            {
                string directoryName = Path.GetDirectoryName(outputName);
                if (!Directory.Exists(directoryName))
                {
                    return;
                }

                explorerArguments = directoryName;
            }

            Process.Start("explorer.exe", explorerArguments);
        }

        private void UpdateCommands()
        {
            // Requery needs the view registered for the parent; without a parent or a view the
            // step is skipped.
            if (Parent == null)
            {
                return;
            }

            var window = ViewRegistry.Instance.GetView(Parent);
            if (window == null)
            {
                return;
            }

            // Invoke runs InvalidateRequerySuggested synchronously on the window's UI thread, so
            // WPF re-evaluates CanExecute on commands such as Pause and Resume even when the state
            // change arrived on another thread.
            window.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                     new Action(CommandManager.InvalidateRequerySuggested));
        }

        /// <summary>
        /// State is set before CurrentAction; both go through their setters so the initial values
        /// raise the usual notifications.
        /// </summary>
        private void UpdatePropertiesFromSubtask()
        {
            State = _subtask.State;
            CurrentAction = _subtask.CurrentAction;
        }

        #endregion Methods
    }
}
