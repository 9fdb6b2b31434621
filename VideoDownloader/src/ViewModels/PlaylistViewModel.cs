/*
 * Wraps a playlist download task as a bindable view model. The constructor gets a PlaylistTask
 * from TaskFactory, builds one PlaylistItemViewModel per subtask and subscribes to events from
 * both the task and each subtask. Those events raise property changes for progress, speed, size,
 * track counts and state. Commands either queue task operations on the thread pool or pass queue
 * reordering to DownloadManager. Changes to Items (add, remove, reset) recompute the track
 * statistics, and the view model removes itself through RemoveCommand once Items is empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using VideoDownloader.Common.Commands;
using VideoDownloader.Common.Mediator;
using VideoDownloader.Common.Tools;
using VideoDownloader.Model;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.Exceptions;
using VideoDownloader.Model.TaskManagers;
using VideoDownloader.Model.TaskParameter;
using VideoDownloader.Model.Tasks;
using VideoDownloader.Model.CustomEventArgs;
using VideoDownloader.Model.Subtasks;
using VideoDownloader.Persistent;
using VideoDownloader.Settings;
using VideoDownloader.TaskManagers;
using VideoDownloader.Tools;

namespace VideoDownloader.ViewModels
{
    internal class PlaylistViewModel : ElementViewModel
    {
        /// <summary>
        /// Divisor for the speed throttle: with 2, only every second progress event updates Speed.
        /// </summary>
        private const int FREQUENCY_SPEED_UPDATE = 2;
        /// <summary>
        /// The only task this view model drives; it is set in the constructor and never replaced.
        /// </summary>
        private readonly PlaylistTask _task;
        private TaskAction _currentAction;
        /// <summary>
        /// Call counter used by SetSpeedForFrequency; it is reset to 0 on each call that updates
        /// Speed.
        /// </summary>
        private int _currentSpeedUpdateRun;
        private double _downloadedSize;
        private int _errorTracksNum;
        private TimeSpan _estimatedTime;
        private bool _isExpanded;
        private DelegateCommand _openFolderCommand;
        private OutputType _outputType;
        private DelegateCommand _pauseAllTasksCommand;
        private DelegateCommand _prepareToDragDropCommand;
        private int _progress;
        private DelegateCommand _removeAllItemsCommand;
        private DelegateCommand<PlaylistItemViewModel> _removeItemCommand;
        private DelegateCommand _removeSelectedItemsCommand;
        private DelegateCommand _removeSelectedTaskCommand;
        private DelegateCommand _resumeAllTaskCommand;
        private DelegateCommand _retryCommand;
        private PlaylistItemViewModel _selectedItem;
        private double _size;
        private double _speed;
        /// <summary>
        /// Last value set through SpeedLimit; IsSpeedInDelta compares measured speeds against it.
        /// </summary>
        private int _speedLimit;
        private State _state;
        private DelegateCommand _stopCommand;
        private DelegateCommand _taskMoveBottomCommand;
        private DelegateCommand _taskMoveDownCommand;
        private DelegateCommand _taskMoveTopCommand;
        private DelegateCommand _taskMoveUpCommand;
        private ICommand _testItemCommand;
        private int _tracksCompletedNum;
        private int _tracksTotalNum;

        #region Constructors

        public PlaylistViewModel(TaskParameters taskParameters, Bitmap cover, IHierarchicalQueueN parentQueue)
            : this(taskParameters, cover, cover, parentQueue)
        {
        }

        /// <summary>
        /// Throws FactoryException when TaskFactory returns anything other than a PlaylistTask, so
        /// _task is non-null after construction.
        /// </summary>
        public PlaylistViewModel(TaskParameters taskParameters, Bitmap cover, Bitmap originalSizeCover,
            IHierarchicalQueueN parentQueue)
        {
            var task = TaskFactory.CreateTask(taskParameters, parentQueue);
            _task = task as PlaylistTask;

            if (_task == null)
            {
                throw new FactoryException("Expected task type: " + typeof (PlaylistTask) + " but was: " +
                                           task.GetType());
            }

            // The per-playlist download limit is read from user settings once, at construction;
            // later settings changes do not reach this task.
            _task.MaxDownloads = UserSettings.Instance.MaxDownloadsInPlaylist;
            SubscribeToTaskEvents(_task);

            URL = _task.Info.Url;
            CoverType = CoverType.ICO;
            IsSiteIconShowed = true;
            Duration = _task.Info.Duration;
            OutputType = _task.Info.OutputType;
            Size = _task.Size;
            SiteID = _task.Info.SiteID;
            Cover = cover;
            OriginalSizeCover = originalSizeCover;
            ChosenItems = new ObservableCollection<PlaylistItemViewModel>();
            Items = new ObservableCollection<PlaylistItemViewModel>();
            // Item view models share this view model's remove commands, so removing from an item's
            // context goes through RemoveItem and RemoveSelectedItems here.
            _task.ForEach(subtask =>
                {
                    var item = new PlaylistItemViewModel(subtask)
                        {
                            RemoveCommand = RemoveItemCommand,
                            RemoveAllCommand = RemoveAllItemsCommand,
                            RemoveSelectedCommand = RemoveSelectedItemsCommand
                        };
                    Items.Add(item);
                    SubscribeToItemEvents(item);
                });

            // Runs only after Items is filled, so the adds above do not trigger per-item recounts.
            // The Reset sent here computes the statistics once; if the playlist has no subtasks,
            // it also calls RemoveCommand on this view model.
            SubscribeToItemCollectionEvents();

            // Copied last from the task. Setting State also calls UpdateCommands, which needs
            // Parent.
            CurrentAction = _task.CurrentAction;
            State = _task.State;
            Title = _task.Info.Title;
        }

        #endregion

        #region Properties

        public ObservableCollection<PlaylistItemViewModel> ChosenItems { get; set; }

        /// <summary>
        /// IsDownloading and IsSpeedVisible are derived from this value, so the setter raises
        /// change notifications for them as well.
        /// </summary>
        public sealed override TaskAction CurrentAction
        {
            get { return _currentAction; }
            set
            {
                if (value == _currentAction)
                {
                    //No change detected. Returning.
                    return;
                }

                _currentAction = value;
                OnPropertyChanged("CurrentAction");
                OnPropertyChanged("IsDownloading");
                OnPropertyChanged("IsSpeedVisible");
            }
        }

        protected double DownloadedSize
        {
            get { return _downloadedSize; }
            set
            {
                if (value.Equals(_downloadedSize))
                {
                    //No change detected. Returning.
                    return;
                }

                _downloadedSize = value;
                OnPropertyChanged("DownloadedSize");
            }
        }

        public int ErrorTracksNum
        {
            get { return _errorTracksNum; }
            set
            {
                if (value == _errorTracksNum)
                {
                    //No change detected. Returning.
                    return;
                }

                _errorTracksNum = value;
                OnPropertyChanged("ErrorTracksNum");
                // IsAnyTracksWithError is computed from this count, so the setter notifies it too.
                OnPropertyChanged("IsAnyTracksWithError");
            }
        }

        public TimeSpan EstimatedTime
        {
            get { return _estimatedTime; }
            set
            {
                if (value == _estimatedTime)
                {
                    //No change detected. Returning.
                    return;
                }

                _estimatedTime = value;
                OnPropertyChanged("EstimatedTime");
            }
        }

        public bool IsAnyTracksWithError
        {
            get { return ErrorTracksNum != 0; }
        }

        public override bool IsDownloading
        {
            get { return CurrentAction == TaskAction.Downloading; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded)
                {
                    //No change detected. Returning.
                    return;
                }

                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public override bool IsFailed
        {
            get { return State == State.Error; }
        }

        public override bool IsFinished
        {
            get { return State == State.Finished; }
        }

        public bool IsInitialized
        {
            get { return State == State.Initialized; }
        }

        /// <summary>
        /// True only when State is neither Initialized nor Waiting; IsSpeedVisible uses it to hide
        /// the speed before the task has really started.
        /// </summary>
        public bool IsNotInitializedAndNotWaiting
        {
            get
            {
                if (IsInitialized)
                {
                    return false;
                }

                return IsWaiting == false;
            }
        }

        public bool IsPausable
        {
            get { return true; }
        }

        public override bool IsPaused
        {
            get { return State == State.Paused; }
        }

        public bool IsQueued
        {
            get { return State.IsQueued(); }
        }

        public bool IsSpeedVisible
        {
            get { return IsDownloading && IsNotInitializedAndNotWaiting; }
        }

        public bool IsWaiting
        {
            get { return State == State.Waiting; }
        }

        public override bool IsWorking
        {
            get { return State == State.Working; }
        }

        public ObservableCollection<PlaylistItemViewModel> Items { get; private set; }

        public ICommand OpenFolderCommand
        {
            get { return _openFolderCommand ?? (_openFolderCommand = new DelegateCommand(OpenFolderExecute)); }
        }

        public OutputType OutputType
        {
            get { return _outputType; }
            set
            {
                if (value == _outputType)
                {
                    //No change detected. Returning
                    return;
                }

                _outputType = value;
                OnPropertyChanged("OutputType");
            }
        }

        public ICommand PauseCommand
        {
            get { return _pauseAllTasksCommand ?? (_pauseAllTasksCommand = new DelegateCommand(Pause)); }
        }

        public ICommand PrepareToDragDropCommand
        {
            get
            {
                return _prepareToDragDropCommand ?? (_prepareToDragDropCommand = new DelegateCommand(
                    PrepareToDragDrop));
            }
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value)
                {
                    //No change detected. Returning.
                    return;
                }

                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public ICommand RemoveAllItemsCommand
        {
            get
            {
                return _removeAllItemsCommand ?? (_removeAllItemsCommand = new DelegateCommand(RemoveAllItems));
            }
        }

        public ICommand RemoveItemCommand
        {
            get { return _removeItemCommand ?? (_removeItemCommand = new DelegateCommand<PlaylistItemViewModel>(RemoveItem, item => item != null)); }
        }

        public ICommand RemoveSelectedItemsCommand
        {
            get
            {
                return _removeSelectedItemsCommand ??
                       (_removeSelectedItemsCommand = new DelegateCommand(RemoveSelectedItems));
            }
        }

        public ICommand RemoveSelectedTaskCommand
        {
            get
            {
                return _removeSelectedTaskCommand ??
                       (_removeSelectedTaskCommand = new DelegateCommand(RemoveSelectedTaskExecute));
            }
        }

        public ICommand ResumeCommand
        {
            get { return _resumeAllTaskCommand ?? (_resumeAllTaskCommand = new DelegateCommand(Resume)); }
        }

        public ICommand RetryCommand
        {
            get { return _retryCommand ?? (_retryCommand = new DelegateCommand(Restart)); }
        }

        /// <summary>
        /// A non-null new selection is broadcast as TakeExcerpt through the mediator before it is
        /// stored. Clearing the selection with null sends no message.
        /// </summary>
        public PlaylistItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value == _selectedItem)
                {
                    return;
                }

                if (value != null)
                {
                    Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.TakeExcerpt, value);
                }

                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public double Size
        {
            get { return _size; }
            set
            {
                if (value.Equals(_size))
                {
                    //No change detected. Returning.
                    return;
                }

                _size = value;
                OnPropertyChanged("Size");
            }
        }

        public double Speed
        {
            get { return _speed; }
            set
            {
                if (value.Equals(_speed))
                {
                    //No change detected. Returning.
                    return;
                }

                _speed = value;
                OnPropertyChanged("Speed");
            }
        }

        /// <summary>
        /// Write-only. The value is stored for IsSpeedInDelta and pushed to each item currently in
        /// Items.
        /// </summary>
        public override int SpeedLimit
        {
            set
            {
                _speedLimit = value;

                foreach (var task in Items)
                {
                    task.SpeedLimit = value;
                }
            }
        }

        /// <summary>
        /// Passes straight through to Status, so both names read and write the same field.
        /// </summary>
        public sealed override State State
        {
            get { return Status; }
            set { Status = value; }
        }

        public State Status
        {
            get { return _state; }
            set
            {
                // Null and repeated states are ignored. This keeps UpdateCommands and the eight
                // notifications from running when nothing changed.
                if (value == null || value == _state)
                {
                    return;
                }

                _state = value;

                // When the state becomes Error, the task's error is copied into Error so the view
                // can show it.
                if (_state == State.Error)
                {
                    Error = Task.Error;
                }

                UpdateCommands();
                OnPropertyChanged("Status");
                OnPropertyChanged("IsWaiting");
                OnPropertyChanged("IsInitialized");
                OnPropertyChanged("IsDownloading");
                OnPropertyChanged("IsQueued");
                OnPropertyChanged("IsNotInitializedAndNotWaiting");
                OnPropertyChanged("UnderProgressText");
                OnPropertyChanged("IsSpeedVisible");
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
                return _taskMoveBottomCommand ?? (_taskMoveBottomCommand = new DelegateCommand(TaskMoveBottom,
                                                                                               TaskMoveBottomCanExecute));
            }
        }

        public ICommand TaskMoveDownCommand
        {
            get
            {
                return _taskMoveDownCommand ?? (_taskMoveDownCommand = new DelegateCommand(TaskMoveDown,
                                                                                           TaskMoveDownCanExecute));
            }
        }

        public ICommand TaskMoveTopCommand
        {
            get
            {
                return _taskMoveTopCommand ?? (_taskMoveTopCommand = new DelegateCommand(TaskMoveTop,
                                                                                         TaskMoveTopCanExecute));
            }
        }

        public ICommand TaskMoveUpCommand
        {
            get
            {
                return _taskMoveUpCommand ?? (_taskMoveUpCommand = new DelegateCommand(TaskMoveUp,
                                                                                       TaskMoveUpCanExecute));
            }
        }

        public ICommand TestCommand => _testItemCommand ?? (_testItemCommand = new DelegateCommand(Test));

        /// <summary>
        /// Alias for Progress; reading and writing it goes through Progress and raises only the
        /// Progress notification.
        /// </summary>
        public int TotalProgress
        {
            get { return Progress; }
            set { Progress = value; }
        }

        public int TracksCompletedNum
        {
            get { return _tracksCompletedNum; }
            set
            {
                if (value == _tracksCompletedNum)
                {
                    //No change detected. Returning.
                    return;
                }

                _tracksCompletedNum = value;
                OnPropertyChanged("TracksProgressInfo");
                OnPropertyChanged("TracksCompletedNum");
            }
        }

        public string TracksProgressInfo
        {
            // Built from the two counts and the localized "Of" resource, for example "3 of 10".
            // Both count setters notify this property.
            get { return TracksCompletedNum + " " + Resources.Resources.Of + " " + TracksTotalNum; }
        }

        public int TracksTotalNum
        {
            get { return _tracksTotalNum; }
            set
            {
                if (value == _tracksTotalNum)
                {
                    //No change detected. Returning.
                    return;
                }

                _tracksTotalNum = value;
                OnPropertyChanged("TracksProgressInfo");
                OnPropertyChanged("TracksTotalNum");
            }
        }

        public override int WorkingTasksCount
        {
            get { return Task.WorkingTasksCount; }
        }

        /// <summary>
        /// Move and Replace return false, so reordering or replacing items does not trigger a
        /// recount or self-removal.
        /// </summary>
        private bool AddOrRemoveActions(NotifyCollectionChangedAction action)
        {
            if (action == NotifyCollectionChangedAction.Add ||
                action == NotifyCollectionChangedAction.Remove ||
                action == NotifyCollectionChangedAction.Reset)
            {
                return true;
            }

            return false;
        }

        public override int Continue(int count)
        {
            return _task.Continue(count);
        }

        /// <summary>
        /// Saves the full-size cover, not the display cover, together with the queue position.
        /// </summary>
        public override IPersistentTask CreatePersistentTask(int queuePosition)
        {
            return new PlaylistPersistentTask(_task, SaveCover(OriginalSizeCover), queuePosition);
        }

        /// <summary>
        /// True only when speed lies strictly between 110% and 150% of the limit. With a limit of
        /// 100, a speed of 120 gives true and 160 gives false. With a limit of 0, every speed gives
        /// false, because it is either at most 0 or at least 0.
        /// </summary>
        public bool IsSpeedInDelta(double speed)
        {
            if (speed <= _speedLimit + _speedLimit * 0.1)
            {
                return false;
            }

            if (speed >= _speedLimit + _speedLimit * 0.5)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each item handler asks the task for the current aggregate value instead of counting
        /// events, so repeated or out-of-order subtask events cannot leave a count off.
        /// </summary>
        private void ItemActionChanged(object sender, TaskActionEventArgs taskActionEventArgs)
        {
            CurrentAction = _task.CurrentAction;
        }

        private void ItemCompleted(object sender, CompletedEventArgs e)
        {
            TracksCompletedNum = _task.GetCompletedTasksCount();
        }

        private void ItemStateChanged(object sender, StateChangedEventArgs e)
        {
            ErrorTracksNum = _task.GetFailedTasksCount();
        }

        /// <summary>
        /// Logs the folder of the output, then tries to open it. Any exception from that attempt is
        /// swallowed, so a failure never reaches the command caller.
        /// </summary>
        private void OpenFolderExecute()
        {
            var outputName = Task.Info.OutputName;

            Trace.WriteLine("## Opening folder for task " + Title);
            Trace.Indent();
            Trace.WriteLine("## Path to folder: " + Path.GetDirectoryName(outputName));
            Trace.Unindent();

            try
            {
                TryToOpenFolder(outputName);
            }
            catch (Exception)
            {
                //Catch and do nothing.
            }
        }

        /// <summary>
        /// Pause, Restart, Resume, Stop and Wait each queue the task call on the thread pool. The
        /// UI thread does not block, and the method returns before the task has acted.
        /// </summary>
        public override void Pause()
        {
            ThreadPool.QueueUserWorkItem(_ => Task.Pause());
        }

        private void PrepareToDragDrop()
        {
            IsExpanded = false;
        }

        /// <summary>
        /// Clearing Items raises a Reset. That recomputes the statistics with zero items and then
        /// removes this view model through RemoveCommand.
        /// </summary>
        private void RemoveAllItems()
        {
            Task.Stop();
            Items.Clear();
        }

        /// <summary>
        /// Unsubscribes first, so the removed subtask no longer updates this view model. Then it
        /// removes the subtask from the task and the item from Items; removing the last item also
        /// removes this view model.
        /// </summary>
        private void RemoveItem(PlaylistItemViewModel item)
        {
            UnsubscribeFromItemEvents(item);
            Task.Remove(item.Subtask);
            Items.Remove(item);
        }

        private void RemoveSelectedItems()
        {
            // With the collection handler detached, the loop does not recount statistics for every
            // removed item.
            UnsubscribeFromItemCollectionEvents();
            // Works on a copy, because removing from Items can change ChosenItems while it is
            // being walked.
            var items = ChosenItems.ToList();

            foreach (var item in items)
            {
                UnsubscribeFromItemEvents(item);
                Task.Remove(item.Subtask);
                Items.Remove(item);
            }

            // Clears only the local copy; ChosenItems itself is left as it was.
            items.Clear();
            // Reattaching sends one Reset. That recomputes the counts once for the whole batch and
            // removes this view model if nothing is left.
            SubscribeToItemCollectionEvents();
        }

        private void RemoveSelectedTaskExecute()
        {
            RemoveSelectedItems();
        }

        private void RemoveThisViewModelIfEmpty()
        {
            if (Items.Count == 0)
            {
                RemoveCommand.Execute(this);
            }
        }

        public override void Restart()
        {
            ThreadPool.QueueUserWorkItem(_ => Task.Restart());
        }

        public override void Resume()
        {
            ThreadPool.QueueUserWorkItem(_ => Task.Resume());
        }

        /// <summary>
        /// With FREQUENCY_SPEED_UPDATE = 2, the counter runs 0, 1, 2 (reset to 0), then 1. So the
        /// first call updates Speed, the second skips, the third updates, and so on, halving how
        /// often the speed display changes.
        /// </summary>
        private void SetSpeedForFrequency(double speed)
        {
            if (_currentSpeedUpdateRun%FREQUENCY_SPEED_UPDATE == 0)
            {
                SetSpeedWithConditions(speed);

                _currentSpeedUpdateRun = 0;
            }

            _currentSpeedUpdateRun++;
        }

        /// <summary>
        /// A speed just above the limit (110% to 150%) is shown as the limit itself. Negative
        /// speeds are shown as 0.
        /// </summary>
        private void SetSpeedWithConditions(double speed)
        {
            if (IsSpeedInDelta(speed))
            {
                Speed = _speedLimit;
            }
            else
            {
                Speed = speed > 0 ? speed : 0;
            }
        }

        /// <summary>
        /// The parameters argument is ignored; the task continues with its own current working-task
        /// count.
        /// </summary>
        public override void Start(object parameters)
        {
            ThreadPool.QueueUserWorkItem(_ => Task.Continue(Task.WorkingTasksCount));
        }

        /// <summary>
        /// Starts each existing item; this view model's task is not called directly here.
        /// </summary>
        public override void StartAndQueue()
        {
            foreach (var item in Items)
            {
                item.StartAndQueue();
            }
        }

        public override void Stop()
        {
            ThreadPool.QueueUserWorkItem(_ => Task.Stop());
        }

        /// <summary>
        /// The default sendEvent = true sends a synthetic Reset right away, so statistics reflect
        /// the current Items as soon as the handler is attached.
        /// </summary>
        private void SubscribeToItemCollectionEvents(bool sendEvent = true)
        {
            Items.CollectionChanged += TasksCollectionChanged;

            if (sendEvent)
            {
                TasksCollectionChanged(Items, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public override void Subscribe(ISubscriber mainViewModel)
        {
            mainViewModel.SubscribeToTaskViewModels(this);
        }

        private void SubscribeToItemEvents(PlaylistItemViewModel item)
        {
            item.Subtask.StateChanged += ItemStateChanged;
            item.Subtask.Completed += ItemCompleted;
            item.Subtask.ActionChanged += ItemActionChanged;
        }

        /// <summary>
        /// Takes ISubtask, so it works against that interface's events; the constructor passes the
        /// PlaylistTask.
        /// </summary>
        private void SubscribeToTaskEvents(ISubtask task)
        {
            task.StateChanged += TaskStateChanged;
            task.QueueItemCompleted += TaskQueueItemCompleted;
            task.Completed += TaskCompleted;
            task.ProgressChanged += TaskProgressChanged;
            task.SizeChanged += TaskSizeChanged;
        }

        /// <summary>
        /// Completion of the whole playlist task always marks this view model Finished, whatever
        /// state the task reported before.
        /// </summary>
        private void TaskCompleted(object sender, CompletedEventArgs e)
        {
            State = State.Finished;
        }

        /// <summary>
        /// The four move commands pass this view model to the DownloadManager singleton. Their
        /// CanExecute results are checked again whenever UpdateCommands invalidates the command
        /// requery.
        /// </summary>
        public void TaskMoveBottom()
        {
            DownloadManager.Instance.MoveBottom(this);
        }

        private bool TaskMoveBottomCanExecute()
        {
            return DownloadManager.Instance.MoveBottomCanExecute(this);
        }

        public void TaskMoveDown()
        {
            DownloadManager.Instance.MoveDown(this);
        }

        private bool TaskMoveDownCanExecute()
        {
            return DownloadManager.Instance.MoveDownCanExecute(this);
        }

        public void TaskMoveTop()
        {
            DownloadManager.Instance.MoveTop(this);
        }

        private bool TaskMoveTopCanExecute()
        {
            return DownloadManager.Instance.MoveTopCanExecute(this);
        }

        public void TaskMoveUp()
        {
            DownloadManager.Instance.MoveUp(this);
        }

        private bool TaskMoveUpCanExecute()
        {
            return DownloadManager.Instance.MoveUpCanExecute(this);
        }

        private void TaskProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            UpdateProgressAndSpeed();
        }

        /// <summary>
        /// Forwards the event with this view model as the sender, not the task.
        /// </summary>
        private void TaskQueueItemCompleted(object sender, EventArgs e)
        {
            OnQueueItemCompleted(this, e);
        }

        /// <summary>
        /// Handles only Add, Remove and Reset. Recounting comes before the empty check, so the
        /// statistics are current when the view model removes itself.
        /// </summary>
        private void TasksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!AddOrRemoveActions(e.Action))
            {
                return;
            }

            UpdateUiStats();
            RemoveThisViewModelIfEmpty();
        }

        private void TaskSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size = e.Size;
        }

        private void TaskStateChanged(object sender, StateChangedEventArgs e)
        {
            State = e.State;
        }

        private void Test()
        {
            EstimatedTime = _task.EstimatedTime;
        }

        /// <summary>
        /// Opens Explorer only when outputName itself is an existing directory. The path is quoted
        /// so that spaces survive as a single argument.
        /// </summary>
        private void TryToOpenFolder(string outputName)
        {
            if (Directory.Exists(outputName))
            {
                Process.Start("explorer.exe", "\"" + outputName + "\"");
            }
        }

        private void UnsubscribeFromItemCollectionEvents()
        {
            Items.CollectionChanged -= TasksCollectionChanged;
        }

        private void UnsubscribeFromItemEvents(PlaylistItemViewModel item)
        {
            item.Subtask.StateChanged -= ItemStateChanged;
            item.Subtask.Completed -= ItemCompleted;
            item.Subtask.ActionChanged -= ItemActionChanged;
        }

        /// <summary>
        /// Does nothing when Parent is null. Otherwise it calls InvalidateRequerySuggested
        /// synchronously on the parent view's dispatcher, so CanExecute is checked again after a
        /// state change even when the state change arrives on a worker thread.
        /// </summary>
        private void UpdateCommands()
        {
            if (Parent == null)
            {
                return;
            }

            var view = ViewRegistry.Instance.GetView(Parent);

            if (view != null)
            {
                view.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(CommandManager.InvalidateRequerySuggested));
            }
        }

        private void UpdateProgressAndSpeed()
        {
            // The fractional part is cut off: a task progress of 57.9 shows as 57. Processed is
            // divided by 1024, so 2048 becomes 2.0.
            Progress = (int) _task.Progress;
            DownloadedSize = _task.Processed/1024d;
            EstimatedTime = _task.EstimatedTime;
            SetSpeedForFrequency(_task.Speed);
        }

        private void UpdateUiStats()
        {
            TracksTotalNum = Items.Count;
            TracksCompletedNum = _task.GetCompletedTasksCount();
            ErrorTracksNum = _task.GetFailedTasksCount();
            Size = Task.Size;
            // Duration is the sum of item durations; for example, 3:00 plus 4:30 gives 7:30.
            Duration = Items.Aggregate(TimeSpan.Zero, (total, item) => total + item.Duration);
            UpdateProgressAndSpeed();
        }

        public override void Wait()
        {
            ThreadPool.QueueUserWorkItem(_ => Task.Wait());
        }

        #endregion
    }
}
