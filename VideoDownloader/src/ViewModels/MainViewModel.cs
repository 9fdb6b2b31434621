using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NLog;
using VideoDownloader.Common.Commands;
using VideoDownloader.Common.Mediator;
using VideoDownloader.Common.Tools;
using VideoDownloader.Common.ViewModels;
using VideoDownloader.CustomControls;
using VideoDownloader.Enums;
using VideoDownloader.Facades;
using VideoDownloader.Model;
using VideoDownloader.Model.CustomEventArgs;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.TaskParameter;
using VideoDownloader.Model.Tasks;
using VideoDownloader.Persistent;
using VideoDownloader.PopUps;
using VideoDownloader.Settings;
using VideoDownloader.TaskManagers;
using VideoDownloader.Tools;
using VideoDownloader.Views;

namespace VideoDownloader.ViewModels
{
    /// <summary>
    /// The main window's view model. The task list holds the addresses being parsed and the
    /// downloads they become, in the download manager's queue order; the downloads restored from
    /// the last run are listed apart so the user can drop them. Exit saves what is unfinished.
    /// </summary>
    public class MainViewModel : ViewModelBase, ISubscriber, IPersistentInfoCollection
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly Dictionary<PersistentDownloadInfoViewModel, ITaskViewModel> _restoredTasks =
            new Dictionary<PersistentDownloadInfoViewModel, ITaskViewModel>();

        private DelegateCommand _addCommand;
        private CredentialsViewModel _credentialsViewModel;
        private DelegateCommand<object> _exitCommand;
        private HistoryView _historyView;
        private bool _isSyncingQueue;
        private DelegateCommand _showHistoryCommand;
        private DelegateCommand _showOptionsCommand;

        public MainViewModel()
        {
            TaskList = new ObservableCollection<ITaskViewModel>();
            TaskList.CollectionChanged += TaskListCollectionChanged;
            PersistentDownloads = new ObservableCollection<PersistentDownloadInfoViewModel>();
            AutomationViewModel = new AutomationViewModel(UserSettings.Instance.IsAutomationEnabled);
            DownloadManager.Instance.MaxSpeedString = UserSettings.Instance.MaxDownloadSpeed.ToString(CultureInfo.InvariantCulture);
            DownloadManager.Instance.MaxDownloadsString = UserSettings.Instance.MaxDownloads.ToString(CultureInfo.InvariantCulture);
            CollapsePanelViewModel = new CollapsePanelViewModel();
            DownloadManager.Instance.ItemMoved += DownloadManagerItemMoved;
            Mediator<ViewModelMessage>.Instance.Register(ViewLoaded, ViewModelMessage.ViewLoaded);
        }

        /// <summary>
        /// Adds the address on the clipboard: a parsing item starts reading it.
        /// </summary>
        public ICommand AddCommand
        {
            get { return _addCommand ?? (_addCommand = new DelegateCommand(AddFromClipboard)); }
        }

        public AutomationViewModel AutomationViewModel { get; private set; }

        /// <summary>
        /// The speed and parallel-download limits, shown on the main window and in the options.
        /// </summary>
        public CollapsePanelViewModel CollapsePanelViewModel { get; private set; }

        /// <summary>
        /// The saved accounts of the options' credentials tab; one for the program's life, since
        /// it listens for the account messages.
        /// </summary>
        public CredentialsViewModel CredentialsViewModel
        {
            get { return _credentialsViewModel ?? (_credentialsViewModel = new CredentialsViewModel()); }
        }

        /// <summary>
        /// Saves the unfinished tasks and the settings (limits, one-click), then ends the program. Its
        /// parameter is not used.
        /// </summary>
        public ICommand ExitCommand
        {
            get { return _exitCommand ?? (_exitCommand = new DelegateCommand<object>(Exit)); }
        }

        public bool IsAlreadyInExitState { get; private set; }

        public bool IsAutomationEnabled
        {
            get { return AutomationViewModel.IsAutomationEnabled; }
        }

        public ObservableCollection<PersistentDownloadInfoViewModel> PersistentDownloads { get; private set; }

        public ICommand ShowHistoryCommand
        {
            get { return _showHistoryCommand ?? (_showHistoryCommand = new DelegateCommand(ShowHistory)); }
        }

        public ICommand ShowOptionsCommand
        {
            get { return _showOptionsCommand ?? (_showOptionsCommand = new DelegateCommand(ShowOptions)); }
        }

        public ObservableCollection<ITaskViewModel> TaskList { get; private set; }

        public void Add(PersistentDownloadInfoViewModel infoViewModel)
        {
            PersistentDownloads.Add(infoViewModel);
        }

        public void Insert(int position, PersistentDownloadInfoViewModel infoViewModel)
        {
            PersistentDownloads.Insert(Math.Max(0, Math.Min(position, PersistentDownloads.Count)), infoViewModel);
        }

        /// <summary>
        /// Drops a restored download: its entry and its task.
        /// </summary>
        public void Remove(PersistentDownloadInfoViewModel infoViewModel)
        {
            ITaskViewModel viewModel;
            if (_restoredTasks.TryGetValue(infoViewModel, out viewModel))
            {
                RemoveTask(viewModel, true);
            }
            else
            {
                PersistentDownloads.Remove(infoViewModel);
            }
        }

        /// <summary>
        /// Restores the tasks saved at the last exit, each at its place in the list, and starts
        /// them again; each is also listed among the restored downloads.
        /// </summary>
        public void LoadPersistentTasks()
        {
            var persistentManager = new PersistentManager(UserSettings.Instance.MainPersistentListFilename);
            persistentManager.LoadState();
            foreach (IPersistentTask task in persistentManager.Tasks)
            {
                try
                {
                    PersistentDownloadInfoViewModel infoViewModel = task.Restore(this);
                    if (infoViewModel == null)
                    {
                        continue;
                    }

                    infoViewModel.Task = task;
                    ITaskViewModel viewModel = infoViewModel.CreateViewModel();
                    _restoredTasks.Add(infoViewModel, viewModel);
                    Add(infoViewModel);
                    AddTask(viewModel, infoViewModel.QueuePosition);
                }
                catch (Exception e)
                {
                    _logger.WarnException("Persistent task not restored", e);
                }
            }
        }

        public void SubscribeToParsingViewModel(ParsingViewModel parsingViewModel)
        {
            parsingViewModel.Completed += ParsingCompleted;
            parsingViewModel.Cancelled += ParsingCancelled;
        }

        /// <summary>
        /// A download that finishes or fails shows a popup, when the user wants popups.
        /// </summary>
        public void SubscribeToTaskViewModels(ITaskViewModel viewModel)
        {
            viewModel.Task.Completed += (sender, e) => ShowPopup(PopupMessageType.TaskCompleted, viewModel);
            viewModel.Task.StateChanged += (sender, e) =>
                {
                    if (e.State == State.Error)
                    {
                        ShowPopup(PopupMessageType.DownloadError, viewModel);
                    }
                };
        }

        private static void RunOnUiThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Tasks report from their own threads, so the popup is shown on the UI thread.
        /// </summary>
        private static void ShowPopup(PopupMessageType type, ITaskViewModel viewModel)
        {
            if (UserSettings.Instance.ShowPopups)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(
                    () => PopupPresenter.Show(type, viewModel.Title, viewModel.Task.Info.OutputName)));
            }
        }

        private void AddFromClipboard()
        {
            string url = Clipboard.ContainsText() ? Clipboard.GetText().Trim() : string.Empty;
            if (url.Length == 0)
            {
                return;
            }

            var facade = new ParsingViewModelFacade(url, () => IsAutomationEnabled, () => AutomationViewModel.AutoParameters);
            AddTask(facade.CreateParsingViewModel(), -1);
        }

        /// <summary>
        /// Puts an item in the list at index (the end for -1) and starts it: a parsing item starts
        /// reading its address, a download joins the download manager's queue in list order and
        /// waits there for a slot.
        /// </summary>
        private void AddTask(ITaskViewModel viewModel, int index)
        {
            viewModel.Parent = this;
            viewModel.RemoveCommand = new DelegateCommand(() => RemoveTask(viewModel, true));
            viewModel.RemoveSelectedCommand = new DelegateCommand<IList>(
                items => RemoveTasks(items == null ? new ITaskViewModel[0] : items.OfType<ITaskViewModel>()));
            viewModel.RemoveAllCommand = new DelegateCommand(() => RemoveTasks(TaskList));
            viewModel.Subscribe(this);
            TaskList.Insert(index < 0 || index > TaskList.Count ? TaskList.Count : index, viewModel);

            if (viewModel is ParsingViewModel)
            {
                viewModel.Start(null);
                return;
            }

            DownloadManager.Instance.Add(viewModel);
            SyncQueueOrder();
            viewModel.StartAndQueue();
        }

        /// <summary>
        /// The download a finished parse chose: one video, or a playlist's videos.
        /// </summary>
        private static ITaskViewModel CreateDownloadViewModel(QualitySelectionResult selection)
        {
            var videoSelection = selection.Result as VideoSelectionResult;
            if (videoSelection != null)
            {
                TaskParameters parameters = TaskParametersFactory.FromVideoSelectionResult(videoSelection, new TaskInfo(videoSelection));
                return new TaskViewModel(parameters, selection.Cover);
            }

            var playlistSelection = (PlaylistSelectionResult)selection.Result;
            return new PlaylistViewModel(playlistSelection.Parameters, selection.Cover, DownloadManager.Instance);
        }

        /// <summary>
        /// A move in the download manager's queue (the row's move commands) is shown in the list:
        /// the item goes to the list place of the download that was at its new queue place.
        /// </summary>
        private void DownloadManagerItemMoved(IQueueItem item, int queueIndex)
        {
            if (_isSyncingQueue)
            {
                return;
            }

            RunOnUiThread(() =>
                {
                    var viewModel = item as ITaskViewModel;
                    List<ITaskViewModel> downloads = TaskList.Where(task => !(task is ParsingViewModel)).ToList();
                    if (viewModel == null || !TaskList.Contains(viewModel) || queueIndex >= downloads.Count)
                    {
                        return;
                    }

                    _isSyncingQueue = true;
                    TaskList.Move(TaskList.IndexOf(viewModel), TaskList.IndexOf(downloads[queueIndex]));
                    _isSyncingQueue = false;
                });
        }

        private void Exit(object parameter)
        {
            IsAlreadyInExitState = true;
            SaveUnfinishedTasks();
            SaveSettings();
            Application.Current.Shutdown();
        }

        private void ParsingCancelled(object sender, EventArgs e)
        {
            RunOnUiThread(() => RemoveTask((ITaskViewModel)sender, false));
        }

        /// <summary>
        /// A parse that ended with a choice is replaced in the list by its download. Completed may
        /// come from a worker thread (one-click download), so the list changes on the UI thread.
        /// </summary>
        private void ParsingCompleted(object sender, CompletedEventArgs e)
        {
            var parsingViewModel = (ParsingViewModel)sender;
            var selection = (QualitySelectionResult)e.Result;
            RunOnUiThread(() =>
                {
                    int index = TaskList.IndexOf(parsingViewModel);
                    if (index < 0)
                    {
                        return;
                    }

                    ITaskViewModel download;
                    try
                    {
                        download = CreateDownloadViewModel(selection);
                    }
                    catch (Exception exception)
                    {
                        _logger.ErrorException("Download task not created for " + parsingViewModel.URL, exception);
                        return;
                    }

                    RemoveTask(parsingViewModel, false);
                    AddTask(download, index);
                });
        }

        /// <summary>
        /// Takes an item out of the list and the queue; stop also ends its work unless it is done.
        /// </summary>
        private void RemoveTask(ITaskViewModel viewModel, bool stop)
        {
            foreach (var restored in _restoredTasks.Where(pair => pair.Value == viewModel).ToList())
            {
                _restoredTasks.Remove(restored.Key);
                PersistentDownloads.Remove(restored.Key);
            }

            if (!TaskList.Remove(viewModel))
            {
                return;
            }

            DownloadManager.Instance.Remove(viewModel);
            if (stop && !viewModel.IsFinished)
            {
                viewModel.Stop();
            }
        }

        private void RemoveTasks(IEnumerable<ITaskViewModel> viewModels)
        {
            foreach (ITaskViewModel viewModel in viewModels.ToList())
            {
                RemoveTask(viewModel, true);
            }
        }

        /// <summary>
        /// Keeps the limits and the one-click settings in the user settings and saves them.
        /// </summary>
        private void SaveSettings()
        {
            UserSettings.Instance.MaxDownloadSpeed = DynamicSpeedLimitList.Parse(DownloadManager.Instance.MaxSpeedString);
            UserSettings.Instance.MaxDownloads = DynamicSpeedLimitList.Parse(DownloadManager.Instance.MaxDownloadsString);
            AutomationViewModel.SaveAutomationParameters();
            UserSettings.Instance.IsAutomationEnabled = IsAutomationEnabled;
            UserSettings.Instance.SaveToRegistry();
        }

        /// <summary>
        /// Saves every unfinished item with its place in the list; the persistent folder is
        /// emptied first, since the items write their covers into it.
        /// </summary>
        private void SaveUnfinishedTasks()
        {
            var persistentManager = new PersistentManager(UserSettings.Instance.MainPersistentListFilename);
            persistentManager.ClearAllFiles();
            for (int i = 0; i < TaskList.Count; i++)
            {
                if (!TaskList[i].IsFinished)
                {
                    persistentManager.AddTask(TaskList[i].CreatePersistentTask(i));
                }
            }

            persistentManager.SaveState();
        }

        /// <summary>
        /// The history window only hides when closed, so the one instance is shown again.
        /// </summary>
        private void ShowHistory()
        {
            if (_historyView == null)
            {
                _historyView = new HistoryView { Owner = ViewRegistry.Instance.GetView(this) };
            }

            _historyView.Show();
            _historyView.Activate();
        }

        /// <summary>
        /// The options show this view model's limits and accounts; what was changed is saved when
        /// they close.
        /// </summary>
        private void ShowOptions()
        {
            var options = new Options { Owner = ViewRegistry.Instance.GetView(this), DataContext = this };
            options.ShowDialog();
            SaveSettings();
        }

        /// <summary>
        /// Puts the download manager's queue in list order: moving each item to the top, from the
        /// last to the first, leaves them in list order (parsing items are not queued).
        /// </summary>
        private void SyncQueueOrder()
        {
            _isSyncingQueue = true;
            foreach (ITaskViewModel viewModel in TaskList.Reverse().ToList())
            {
                DownloadManager.Instance.MoveTop(viewModel);
            }

            _isSyncingQueue = false;
        }

        /// <summary>
        /// A row dragged to another place in the list takes its download to that place in the
        /// queue.
        /// </summary>
        private void TaskListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Move && !_isSyncingQueue)
            {
                SyncQueueOrder();
            }
        }

        /// <summary>
        /// The main view is up: it gets the view models of its automation panel and limits panel.
        /// </summary>
        private void ViewLoaded(object parameter)
        {
            Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.SendAutomationViewModel, AutomationViewModel);
            Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.SendCollapsePanelViewModel, CollapsePanelViewModel);
        }
    }
}
