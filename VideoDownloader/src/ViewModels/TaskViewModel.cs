using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using VideoDownloader.Common.Commands;
using VideoDownloader.Common.Tools;
using VideoDownloader.Model;
using VideoDownloader.Model.CustomEventArgs;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.TaskParameter;
using VideoDownloader.Model.Tasks;
using VideoDownloader.Persistent;
using VideoDownloader.TaskManagers;
using Localization = VideoDownloader.Resources.Resources;

namespace VideoDownloader.ViewModels
{
    /// <summary>
    /// The list row of a single video's download, the counterpart of PlaylistViewModel: it mirrors
    /// its task's state, action and progress and hands pause, resume, stop and retry to it.
    /// </summary>
    public class TaskViewModel : ElementViewModel
    {
        private readonly ITask _task;
        private TaskAction _currentAction;
        private double _downloadedSize;
        private TimeSpan _estimatedTime;
        private DelegateCommand _openFolderCommand;
        private DelegateCommand _pauseCommand;
        private DelegateCommand _playFileCommand;
        private int _progress;
        private DelegateCommand _resumeCommand;
        private DelegateCommand _retryCommand;
        private double _size;
        private double _speed;
        private DelegateCommand _stopCommand;
        private DelegateCommand _taskMoveBottomCommand;
        private DelegateCommand _taskMoveDownCommand;
        private DelegateCommand _taskMoveTopCommand;
        private DelegateCommand _taskMoveUpCommand;

        /// <summary>
        /// The cover is kept twice: Cover is what the row shows, OriginalSizeCover is what
        /// CreatePersistentTask saves.
        /// </summary>
        public TaskViewModel(TaskParameters taskParameters, Bitmap cover)
        {
            _task = TaskFactory.CreateTask(taskParameters, DownloadManager.Instance);
            // Handlers go on before the task's values are copied below, so a change raised in
            // between still reaches the row.
            _task.StateChanged += TaskStateChanged;
            _task.ActionChanged += (sender, e) => CurrentAction = e.CurrentAction;
            _task.ProgressChanged += (sender, e) => UpdateProgress();
            _task.SizeChanged += (sender, e) => Size = e.Size;
            _task.Completed += TaskCompleted;
            // Both queue events are raised again with this view model as sender, so listeners see
            // the row, not the task.
            _task.QueueItemCompleted += (sender, e) => OnQueueItemCompleted(this, e);
            _task.QueueItemReadyToStart += (sender, e) => OnQueueItemReadyToStart(this, e);

            URL = _task.Info.Url;
            Title = _task.Info.Title;
            Duration = _task.Info.Duration;
            SiteID = _task.Info.SiteID;
            Cover = cover;
            OriginalSizeCover = cover;
            Size = _task.Size;
            CurrentAction = _task.CurrentAction;
            // Going through the State override means a task already in Error copies its Error and
            // refreshes the commands here too.
            State = _task.State;
            UpdateProgress();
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
                OnPropertyChanged("CurrentAction");
                // IsDownloading depends on both State and CurrentAction, so each of their setters
                // raises it.
                OnPropertyChanged("IsDownloading");
            }
        }

        public double DownloadedSize
        {
            get { return _downloadedSize; }
            set
            {
                // The progress setters have no equality check, so every progress event notifies
                // even when a value has not moved.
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

        public override bool IsDownloading
        {
            get { return State == State.Working && CurrentAction == TaskAction.Download; }
        }

        public override bool IsFailed
        {
            get { return State == State.Error; }
        }

        public override bool IsFinished
        {
            get { return State == State.Finished; }
        }

        public override bool IsPaused
        {
            get { return State == State.Paused; }
        }

        public bool IsQueued
        {
            get { return State.IsQueued(); }
        }

        /// <summary>
        /// True when the task writes one video file, which the row can then play.
        /// </summary>
        public bool IsSingleVideoTask
        {
            get { return _task.Parameters.VideoQualityInfoMap.Count == 1; }
        }

        public override bool IsWorking
        {
            get { return State == State.Working; }
        }

        public ICommand OpenFolderCommand
        {
            get { return _openFolderCommand ?? (_openFolderCommand = new DelegateCommand(OpenFolderExecute)); }
        }

        public ICommand PauseCommand
        {
            // CanExecute is read again only when WPF requeries, which UpdateCommands requests on
            // each state change.
            get { return _pauseCommand ?? (_pauseCommand = new DelegateCommand(Pause, () => IsWorking || IsQueued)); }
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
            get { return _resumeCommand ?? (_resumeCommand = new DelegateCommand(Resume, () => IsPaused)); }
        }

        public ICommand RetryCommand
        {
            // Retry and Stop have no CanExecute, so they stay enabled in every state.
            get { return _retryCommand ?? (_retryCommand = new DelegateCommand(Restart)); }
        }

        public double Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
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

        public override int SpeedLimit
        {
            set { _task.SpeedLimit = value; }
        }

        public override State State
        {
            get { return base.State; }
            set
            {
                if (base.State == value)
                {
                    return;
                }

                base.State = value;
                // Error is copied only on entering the Error state; leaving it keeps the last
                // error.
                if (value == State.Error)
                {
                    Error = _task.Error;
                }

                // Runs after base.State is set, so the requery sees the new state.
                UpdateCommands();
                OnPropertyChanged("IsDownloading");
                OnPropertyChanged("IsQueued");
            }
        }

        public ICommand StopCommand
        {
            get { return _stopCommand ?? (_stopCommand = new DelegateCommand(Stop)); }
        }

        public override ITask Task
        {
            get { return _task; }
        }

        public ICommand TaskMoveBottomCommand
        {
            get
            {
                return _taskMoveBottomCommand ?? (_taskMoveBottomCommand = new DelegateCommand(
                    () => DownloadManager.Instance.MoveBottom(this), () => DownloadManager.Instance.MoveBottomCanExecute(this)));
            }
        }

        public ICommand TaskMoveDownCommand
        {
            get
            {
                return _taskMoveDownCommand ?? (_taskMoveDownCommand = new DelegateCommand(
                    () => DownloadManager.Instance.MoveDown(this), () => DownloadManager.Instance.MoveDownCanExecute(this)));
            }
        }

        public ICommand TaskMoveTopCommand
        {
            get
            {
                return _taskMoveTopCommand ?? (_taskMoveTopCommand = new DelegateCommand(
                    () => DownloadManager.Instance.MoveTop(this), () => DownloadManager.Instance.MoveTopCanExecute(this)));
            }
        }

        public ICommand TaskMoveUpCommand
        {
            get
            {
                return _taskMoveUpCommand ?? (_taskMoveUpCommand = new DelegateCommand(
                    () => DownloadManager.Instance.MoveUp(this), () => DownloadManager.Instance.MoveUpCanExecute(this)));
            }
        }

        public override int Continue(int count)
        {
            return _task.Continue(count);
        }

        public override IPersistentTask CreatePersistentTask(int queuePosition)
        {
            // The cover is saved at its original size, along with the position the task holds in
            // the queue.
            return new PersistentTask(_task, SaveCover(OriginalSizeCover), queuePosition);
        }

        /// <summary>
        /// The task calls these back on its own threads, so they are queued on the thread pool
        /// and the caller returns at once.
        /// </summary>
        public override void Pause()
        {
            ThreadPool.QueueUserWorkItem(_ => _task.Pause());
        }

        public override void Restart()
        {
            ThreadPool.QueueUserWorkItem(_ => _task.Restart());
        }

        public override void Resume()
        {
            ThreadPool.QueueUserWorkItem(_ => _task.Resume());
        }

        public override void Start(object parameters)
        {
            // Unlike the other commands, Start runs on the caller's thread and returns only when
            // the task's Start does.
            _task.Start(parameters);
        }

        /// <summary>
        /// Readies the task and puts it in the Waiting state, where the download manager lets it
        /// run when a slot is free.
        /// </summary>
        public override void StartAndQueue()
        {
            ThreadPool.QueueUserWorkItem(_ =>
                {
                    // Start and Wait share one work item so Wait always runs after Start has
                    // returned.
                    _task.Start(null);
                    _task.Wait();
                });
        }

        public override void Stop()
        {
            ThreadPool.QueueUserWorkItem(_ => _task.Stop());
        }

        public override void Subscribe(ISubscriber mainViewModel)
        {
            mainViewModel.SubscribeToTaskViewModels(this);
        }

        public override void Wait()
        {
            ThreadPool.QueueUserWorkItem(_ => _task.Wait());
        }

        /// <summary>
        /// Explorer opens the folder with the output file selected, or the folder alone while the
        /// file is not there yet.
        /// </summary>
        private void OpenFolderExecute()
        {
            string outputName = _task.Info.OutputName;
            try
            {
                if (File.Exists(outputName))
                {
                    Process.Start("explorer.exe", "/select, \"" + Path.GetFullPath(outputName) + "\"");
                }
                else if (Directory.Exists(Path.GetDirectoryName(outputName)))
                {
                    // The folder is quoted so a path with spaces stays one argument.
                    Process.Start("explorer.exe", "\"" + Path.GetDirectoryName(outputName) + "\"");
                }
            }
            catch (Exception)
            {
                // Opening the folder is best effort.
            }
        }

        /// <summary>
        /// Plays the output file with its associated program, or offers "Open with" when there is
        /// none.
        /// </summary>
        private void PlayFileExecute()
        {
            string outputName = _task.Info.OutputName;
            if (!File.Exists(outputName))
            {
                DravotoDialog.Show(Localization.MsgTitleNoFile, Localization.MsgTextNoFile);
                return;
            }

            try
            {
                // Starting a file path uses the program associated with its type; a Win32Exception
                // from there, such as when no program is associated, leads to the "Open with"
                // dialog.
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

        private void TaskCompleted(object sender, CompletedEventArgs e)
        {
            // State is set before OnCompleted so completion handlers already see IsFinished.
            State = State.Finished;
            OnCompleted(e);
        }

        private void TaskStateChanged(object sender, StateChangedEventArgs e)
        {
            State = e.State;
        }

        /// <summary>
        /// Commands are enabled by state, so WPF re-queries them on the window's thread after every
        /// state change.
        /// </summary>
        private void UpdateCommands()
        {
            // With no view registered for Parent, no requery is requested and the buttons keep
            // their enabled state.
            var view = ViewRegistry.Instance.GetView(Parent);
            if (view != null)
            {
                view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(CommandManager.InvalidateRequerySuggested));
            }
        }

        private void UpdateProgress()
        {
            // Progress is truncated toward zero, so 99.9 shows as 99 until it reaches 100.
            Progress = (int)_task.Progress;
            // Processed is divided by 1024, so 5120 becomes 5.0.
            DownloadedSize = _task.Processed / 1024d;
            EstimatedTime = _task.EstimatedTime;
            Speed = _task.Speed;
        }
    }
}
