/*
 * Parses one URL into a media file and then hands the result to an automatic choice or to a
 * quality or playlist window, raising Completed with the chosen result or Cancelled. The
 * constructor builds a MediaFile and subscribes to its DetectStarted and IsOpened events, but
 * nothing is fetched until Start queues the open on a thread pool thread. DetectStarted copies the
 * title, duration, site and cover and sets Detecting. IsOpened maps the parse result to State and,
 * on success, either selects automatically or runs the selection window through the owner view's
 * dispatcher. A failed saved login opens a modal login dialog whose mediator messages reopen the
 * file or cancel the item, while Restart swaps in a fresh MediaFile and Stop cancels it and closes
 * any selection window.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using NLog;
using VideoDownloader.Common;
using VideoDownloader.Common.Tools;
using VideoDownloader.Common.ViewModels;
using VideoDownloader.CustomControls;
using VideoDownloader.Common.Commands;
using VideoDownloader.Enums;
using VideoDownloader.Facades;
using VideoDownloader.HtmlParser;
using VideoDownloader.Model;
using VideoDownloader.Model.Automation;
using VideoDownloader.Model.CustomEventArgs;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Model.TaskParameter;
using VideoDownloader.Model.Tasks;
using VideoDownloader.Persistent;
using VideoDownloader.Resources.Dictionary;
using VideoDownloader.Services;
using VideoDownloader.Settings;
using VideoDownloader.SmartDownloader;
using VideoDownloader.Tools;
using VideoDownloader.Views;
using VideoDownloader.Common.Mediator;

namespace VideoDownloader.ViewModels
{
    using Timer = System.Timers.Timer;

    public class ParsingViewModel : ElementViewModel
    {
        /// <summary>
        /// Static, so one lock object is shared by every instance; Stop holds it around Cancel, so
        /// cancellations from different items never run at the same time.
        /// </summary>
        private static readonly object _locker = new object();
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stored as delegates, not values, so the automation switch and its parameters are read at
        /// the moment parsing completes.
        /// </summary>
        private Func<AutomationParameters> _automationParameters;
        private DelegateCommand _cancelParseCommand;
        /// <summary>
        /// Reached from ParsingResultProcessing; it leaves State unchanged. Dispatcher.Invoke is
        /// synchronous, so the thread that reported the parse result waits here until the modal
        /// login dialog closes. Any exception from showing the dialog is logged and swallowed,
        /// leaving the item in its current state.
        /// </summary>
        private void SavedAccountsFailed()
        {
            _logger.Warn("ParsingViewModel can't open private video. All saved accounts failed. Url: {0}", URL);

            var ownerView = ViewRegistry.Instance.GetView(this.Parent);
            try
            {
                ownerView.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(ShowLoginView));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "ParsingViewModel.  Can not show login view.");
                System.Diagnostics.Trace.WriteLine(ex.Message);
                _logger.Error(
                  "ParsingViewModel failed showing LoginView with error: \"{0}\"; Url: {1}",
                  ex.Message,
                  URL);
            }
        }

        private void ShowLoginView()
        {
            // The login view model is built for the site the media file reported, so the dialog
            // asks for that site's account.
            var result = new LoginViewModel(_mediaFile.Site);
            var loginView = new LoginView
            {
                Owner = ViewRegistry.Instance.GetView(this.Parent),
                DataContext = result,
            };
            // When the dialog closes, focus goes back to the owner view.
            loginView.Closed += LoginViewClosed;
            ViewRegistry.Instance.Register(result, loginView);
            // Registered for this prompt only: the dialog's message is sent before ShowDialog
            // returns, so later prompts of this or another item don't reach these handlers.
            Mediator<ViewModelMessage>.Instance.Register(ReopenMediaFile, ViewModelMessage.LoginApplied);
            Mediator<ViewModelMessage>.Instance.Register(LoginCancelled, ViewModelMessage.LoginCanceled);

            // ShowDialog blocks until the dialog closes, so the Unregister calls below run only
            // after any login message has been handled.
            loginView.ShowDialog();
            Mediator<ViewModelMessage>.Instance.Unregister(ReopenMediaFile, ViewModelMessage.LoginApplied);
            Mediator<ViewModelMessage>.Instance.Unregister(LoginCancelled, ViewModelMessage.LoginCanceled);
        }

        private void LoginViewClosed(object sender, EventArgs e)
        {
            ViewRegistry.Instance.GetView(Parent).Focus();
        }

        /// <summary>
        /// Stop sets State to Stopped first, so a LoginApplied message arriving after this is
        /// ignored by ReopenMediaFile.
        /// </summary>
        private void LoginCancelled(object obj)
        {
            Stop();
            OnCancelled();
        }

        /// <summary>
        /// Receives the account from the LoginApplied message. A null account, or an item that is
        /// already Completed or Stopped, is ignored. Any other non-null value is cast to Account,
        /// so a message carrying another type throws here.
        /// </summary>
        private void ReopenMediaFile(object account)
        {
            if (account == null || State == ParsingState.Completed || State == ParsingState.Stopped)
            {
                return;
            }
            _mediaFile.Reopen(URL, (Account)account, _mediaFile.Site, MediaFile.ReopeningMode.AfterLogin);
        }

        /// <summary>
        /// Same sequence as a cancelled login: the media file is cancelled, any selection window is
        /// closed, the item is marked Stopped and then Cancelled is raised.
        /// </summary>
        private void CancelParse()
        {
            Stop();
            OnCancelled();
        }


        private Func<bool> _isAutomationEnabled;
        private bool _isOpeningWithSniffer;
        /// <summary>
        /// Set to true only in ShowQualitySelectView; Stop reads it to decide whether to close the
        /// quality window.
        /// </summary>
        private bool _isQualitySelectViewShowed;
        private bool _isWhatToDoMessageShown;
        private MediaFile _mediaFile;
        private DelegateCommand _openURLCommand;
        private PlaylistSelectView _playlistSelectView;
        private QualitySelectView _qualitySelectView;
        private DelegateCommand _retryCommand;
        private ParsingState _state;
        private DelegateCommand _showWhatToDoMessageCommand;
        private string _error;

        /// <summary>
        /// Only prepares the item: cover and icon flags are set asynchronously on the thread pool,
        /// the MediaFile is created and subscribed, but Start must be called before anything is
        /// opened.
        /// </summary>
        public ParsingViewModel(
            string url,
            Func<bool> isAutomationEnabled,
            Func<AutomationParameters> automationParameters)
        {
            this.URL = url;
            ThreadPool.QueueUserWorkItem(obj => SetCoverAndIcon());
            _isQualitySelectViewShowed = false;
            InitAutomationParameters(isAutomationEnabled, automationParameters);
            InitializeMediaFile();
        }

        public ICommand CancelParseCommand
        {
            get
            {
                // Built on first access and cached, so every binding gets the same command
                // instance.
                return _cancelParseCommand ?? (_cancelParseCommand = new DelegateCommand(CancelParse));
            }
        }

        public override TaskAction CurrentAction
        {
            get { return TaskAction.Parse; }
            // Assignments are ignored; this item always reports Parse.
            set { }
        }

        public string Error
        {
            get
            {
                return _error;
            }

            private set
            {
                // Skips the notification when the text is unchanged, so clearing an empty Error in
                // Restart raises nothing.
                if (_error == value)
                {
                    return;
                }
                _error = value;
                OnPropertyChanged("Error");
            }
        }

        public bool IsDetecting
        {
            get
            {
                // Covers both StartingDetection and Detecting; the State setter raises this
                // property's change together with State.
                return State == ParsingState.StartingDetection || State == ParsingState.Detecting;
            }
        }

        public override bool IsDownloading
        {
            get { return false; }
        }

        public override bool IsFailed
        {
            get { return _state == ParsingState.Error; }
        }

        public override bool IsFinished
        {
            get { return _state == ParsingState.Completed; }
        }

        public override bool IsPaused
        {
            get { return false; }
        }

        public bool IsWhatToDoMessageShown
        {
            get
            {
                return _isWhatToDoMessageShown;
            }

            set
            {
                _isWhatToDoMessageShown = value;
                OnPropertyChanged("IsWhatToDoMessageShown");
            }
        }

        public override bool IsWorking
        {
            // True while Opening or Detecting only; StartingDetection, errors and finished states
            // count as not working.
            get { return _state == ParsingState.Opening || _state == ParsingState.Detecting; }
        }

        public ICommand OpenURLCommand
        {
            get
            {
                return _openURLCommand ?? (_openURLCommand = new DelegateCommand(OpenUrl));
            }
        }

        public ICommand RetryCommand
        {
            get { return _retryCommand ?? (_retryCommand = new DelegateCommand(Restart)); }
        }

        public ICommand ShowWhatToDoMessageCommand
        {
            get
            {
                return _showWhatToDoMessageCommand ?? (_showWhatToDoMessageCommand = new DelegateCommand(ShowWhatToDoMessageExecute));
            }
        }

        public override int SpeedLimit
        {
            // Any assignment throws NotSupportedException.
            set { throw new NotSupportedException(); }
        }

        public ParsingState State
        {
            get
            {
                return _state;
            }

            set
            {
                // Raises both notifications on every assignment, even of the same value, because
                // IsDetecting is derived from State and has no setter of its own.
                _state = value;
                OnPropertyChanged("State");
                OnPropertyChanged("IsDetecting");
            }
        }

        public override ITask Task
        {
            // Reading Task throws NotSupportedException, so callers must not ask a parsing item
            // for it.
            get { throw new NotSupportedException(); }
        }
        private void CompleteParsing()
        {
            // Automatic selection is used only when automation is on and the video info reports it
            // cannot hold many different videos. Otherwise a window is needed: Invoke runs
            // ShowSelectionView on the owner view's UI thread and blocks until it returns.
            if (_isAutomationEnabled() && !_mediaFile.VideoInfo.CanHasManyDifferentVideos())
            {
                SetSelectionResultByAutomationParameters();
            }
            else
            {
                ViewRegistry.Instance.GetView(Parent).Dispatcher.Invoke(
                    DispatcherPriority.Normal,
                    new Action(ShowSelectionView));
            }
        }


        public override IPersistentTask CreatePersistentTask(int queuePosition)
        {
            // Only the URL and queue position are stored; nothing from the parse is kept.
            return new ParsingPersistentTask(
                URL, queuePosition);
        }

        /// <summary>
        /// Shared RequestClose handler for both selection windows. Anything that is not an
        /// AbstractSelectionResult, including null, raises Cancelled and leaves the window for its
        /// own code to close. A valid result is wrapped with the cover, raised as Completed, and
        /// then the window is closed with animation.
        /// </summary>
        private void HandleQualitySelectViewClosing(object result, BaseCustomWindow qualitySelectView)
        {
            System.Diagnostics.Trace.WriteLine("## QualitySelect window closing requested.");
            if (!(result is AbstractSelectionResult))
            {
                _logger.Info("ParsingViewModel has received invalid quality choising result and cancelled processing for for url: {0}",  URL);
                OnCancelled();
            }
            else
            {
                _logger.Info("ParsingViewModel has received valid quality choising result for url: {0}", URL);
                OnCompleted(new QualitySelectionResult(result as AbstractSelectionResult, _mediaFile.Cover));
                qualitySelectView.AnimatedClose();
            }
        }

        private void InitAutomationParameters(
         Func<bool> isAutomationEnabled,
         Func<AutomationParameters> automationParameters)
        {
            _isAutomationEnabled = isAutomationEnabled;
            _automationParameters = automationParameters;
        }

        private void InitializeMediaFile()
        {
            // Built from the currently saved accounts, which is what lets a private video be
            // retried with them before the login dialog appears.
            _mediaFile = new MediaFile(UserSettings.Instance.Accounts);
            _mediaFile.IsOpened += MediaFileIsOpened;
            _mediaFile.DetectStarted += MediaFileDetectStarted;
        }

        private void MediaFileDetectStarted(object sender, EventArgs e)
        {
            // Copies the metadata known at the start of detection so the list shows it while State
            // is Detecting.
            Title = _mediaFile.Title;
            Duration = _mediaFile.Duration;
            SiteID = _mediaFile.Site;
            Cover = _mediaFile.Cover;
            State = ParsingState.Detecting;
        }

        private void MediaFileIsOpened(object sender, VideoDownloader.Model.Enums.ParsingResult result)
        {
            _logger.Info("Media file open finished");

            // Keeps a duration already copied at detection and fills it only when still zero; the
            // cover is always refreshed because it may have changed since then.
            if (Duration == TimeSpan.Zero)
            {
                Duration = _mediaFile.Duration;
            }

            Cover = _mediaFile.Cover;
            OriginalSizeCover = _mediaFile.OriginalSizeCover;
            ParsingResultProcessing(result);
            // Only the success branch sets Completed, so errors, network failures and the login
            // path never reach CompleteParsing.
            if (State == ParsingState.Completed)
            {
                CompleteParsing();
            }
        }

        public event EventHandler Cancelled;
        private void OnCancelled()
        {
            // Copies the delegate first so a handler removed between the null check and the call
            // cannot cause a null invocation.
            EventHandler handler = Cancelled;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private void OnCompleted(QualitySelectionResult selectionResult)
        {
            base.OnCompleted(new CompletedEventArgs(selectionResult));
        }

        private void OpenUrl()
        {
            // An empty or null URL does nothing.
            if (string.IsNullOrEmpty(URL))
            {
            }
            else
            {
                try
                {
                    // Process.Start on a URL opens it with the system's default handler; any
                    // failure is logged and not rethrown.
                    System.Diagnostics.Process.Start(URL);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(
                        "ParsingViewModel. Cannot open URL at default browser");
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                    _logger.Error(
                        "ParsingViewModel failed opening URL using default browser with error: \"{0}\"; Url: {1}",
                        ex.Message,
                        URL);
                }
            }
        }

        private void ParsingResultProcessing(VideoDownloader.Model.Enums.ParsingResult result)
        {
            System.Diagnostics.Trace.WriteLine("Processing media file result");
            _logger.Info("ParsingViewModel is processing parsing result for url: {0}", URL);
            switch (result)
            {
                case VideoDownloader.Model.Enums.ParsingResult.Success:
                    // Success becomes Completed, which MediaFileIsOpened then follows with
                    // CompleteParsing.
                    State = ParsingState.Completed;
                    break;
                case VideoDownloader.Model.Enums.ParsingResult.NetworkError:
                    // A network error sets CaptureError with no message, unlike the default
                    // branch.
                    State = ParsingState.CaptureError;
                    break;
                case VideoDownloader.Model.Enums.ParsingResult.SavedAccountsFailed:
                    SavedAccountsFailed();
                    break;
                default:
                    // Every other result gets a user message from ParsingErrorHandler before the
                    // state becomes Error.
                    Error = ParsingErrorHandler.GetMessage(result);
                    State = ParsingState.Error;
                    break;
            }
        }

        public override void Pause()
        {
        }

        /// <summary>
        /// Cancels and detaches the current MediaFile before dropping it, so the old instance's
        /// late events no longer reach this item. Error is cleared, a fresh MediaFile is built and
        /// subscribed, and Start opens the URL again. Any exception is logged and not rethrown.
        /// </summary>
        public override void Restart()
        {
            try
            {
                _mediaFile.Cancel();
                UnsubscribeFromMediaFileEvents();
                _mediaFile = null;
                Error = string.Empty;
                InitializeMediaFile();
                Start(null);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "ParsingViewModel. Cannot restart parsing.");
                System.Diagnostics.Trace.WriteLine(ex.Message);
                _logger.Error(
                  "ParsingViewModel cannot restart parsing. Error: \"{0}\"; Url: {1}",
                  ex.Message,
                  URL);
            }
        }

        public override void Resume()
        {
        }

        private void SetCoverAndIcon()
        {
            // Runs on a thread pool thread queued by the constructor.
            CoverType = CoverType.SiteIcon;
            IsSiteIconShowed = true;
        }

        /// <summary>
        /// Automatic choice: picks a link from the automation parameters, then completes only if
        /// there is enough free space. If the checker cannot be built, the item ends in Error; if
        /// space is short, it stays neither completed nor cancelled.
        /// </summary>
        private void SetSelectionResultByAutomationParameters()
        {
            // The selector picks the link, output path and type from the current automation
            // parameters.
            var qualitySelector =
                new AutomationQualitySelector(_mediaFile, _automationParameters());
            var selectionResult = new VideoSelectionResult(
                _mediaFile.VideoInfo,
                qualitySelector.SelectedLink,
                qualitySelector.SelectedPath,
                qualitySelector.SelectedType,
                _mediaFile.Duration,
                PersistentParameters.NotPersistent);
            var qualitySelectionResult = new QualitySelectionResult(
                selectionResult, _mediaFile.Cover);
            FreeSpaceChecker freeSpaceChecker;

            try
            {
                freeSpaceChecker = new FreeSpaceChecker(selectionResult,
                    qualitySelector.SelectedLink);
            }
            catch (Exception exc)
            {
                _logger.WarnException("Argument exception", exc);
                Error = exc.Message;
                State = ParsingState.Error;
                return;
            }

            // Only EnoughFreeSpace completes the item; the two shortage results show a message,
            // and any other value does nothing.
            var checkingResult = freeSpaceChecker.Check();

            switch (checkingResult)
            {
                case FreeSpaceCheckingResult.EnoughFreeSpace:
                    OnCompleted(qualitySelectionResult);
                    break;

                case FreeSpaceCheckingResult.NoFreeSpaceOnOutputPath:
                    DravotoMessager.ShowMessageNoFreeSpaceOnOutputPath();
                    break;

                case FreeSpaceCheckingResult.NoFreeSpaceOnTempPath:
                    DravotoMessager.ShowMessageNoFreeSpaceOnTempPath();
                    break;
            }
        }

        private void ShowPlaylistSelectView()
        {
            // Kept in a field so Stop can close it and the RequestClose lambda can pass it to the
            // handler.
            var playlistSelectView = new PlaylistSelectView
            {
                Owner = ViewRegistry.Instance.GetView(Parent),
            };
            _playlistSelectView = playlistSelectView;
            // The facade is given the video info and the playlist quality list, then a playlist
            // XML reader and the user settings, before the view model is created.
            var playlistSelectViewModelBuilder = new PlaylistSelectViewModelFacade(
                _mediaFile.VideoInfo,
                PlaylistQualityExtension.GetQualitiesCollection());
            var playlistSelectViewModel = playlistSelectViewModelBuilder
                .WithPlaylistXmlReader(
                    new PlaylistXmlReader())
                .WithUserSettings(
                    UserSettings.Instance)
                .CreatePlaylistSelectViewModel();
            playlistSelectViewModel.RequestClose =
                new DelegateCommand<object>(
                    (result) => HandleQualitySelectViewClosing(result, _playlistSelectView));
            playlistSelectView.DataContext = playlistSelectViewModel;
            // The owner view is activated before the child is shown. Show is modeless and returns
            // at once; the choice arrives later through RequestClose.
            ViewRegistry.Instance.GetView(Parent).Activate();
            playlistSelectView.Show();
        }

        private void ShowQualitySelectView()
        {
            System.Diagnostics.Trace.WriteLine("## Show quality select window");
            _logger.Info("ParsingViewModel is showing QualitySelectWindow for url: {0}", URL);
            _qualitySelectView = new QualitySelectView
            {
                Owner = ViewRegistry.Instance.GetView(Parent),
            };
            // Unlike the playlist window, this view model is built from the parsed links and
            // duration.
            var qualitySelectViewModelBuilder = new QualitySelectViewModelFacade(
                _mediaFile.VideoInfo,
                _mediaFile.Links,
                _mediaFile.Duration);
            var qualitySelectViewModel = qualitySelectViewModelBuilder.CreateQualitySelectViewModel();
            qualitySelectViewModel.RequestClose =
                new DelegateCommand<object>((result) => HandleQualitySelectViewClosing(result, _qualitySelectView));
            _qualitySelectView.DataContext = qualitySelectViewModel;
            ViewRegistry.Instance.GetView(Parent).Activate();
            _qualitySelectView.Show();
            // Stop uses this flag to close the quality window later. The playlist window is
            // closed through its field instead.
            _isQualitySelectViewShowed = true;
        }


        private void ShowSelectionView()
        {
            // Playlists and channels get the playlist window; anything else gets the quality
            // window.
            if (_mediaFile.IsPlaylistOrChannel)
            {
                ShowPlaylistSelectView();
            }
            else
            {
                ShowQualitySelectView();
            }
        }

        private void ShowWhatToDoMessageExecute()
        {
            // Only sets the flag; the view is expected to react through the property change.
            IsWhatToDoMessageShown = true;
        }

        /// <summary>
        /// Opening runs on a thread pool thread. State is set before queuing, so a very fast open
        /// that fails is not overwritten by Opening.
        /// </summary>
        public override void Start(object parameters)
        {
            // The parser is built on the calling thread, and the open itself runs on the thread
            // pool.
            var fileParser = new WebsiteParser(URL);
            State = ParsingState.Opening;
            ThreadPool.QueueUserWorkItem(
                obj => _mediaFile.Open(fileParser));
        }

        public override void StartAndQueue()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cancels parsing, closes the quality or playlist window if it was shown, and marks the item Stopped.
        /// A later login message is then ignored.
        /// </summary>
        public override void Stop()
        {
            lock (_locker)
            {
                _mediaFile.Cancel();
            }
            if (_isQualitySelectViewShowed)
            {
                // Closes the quality window only if it was shown.
                _qualitySelectView.AnimatedClose();
            }
            if (_playlistSelectView != null)
            {
                // The playlist window is closed whenever its field is set.
                _playlistSelectView.AnimatedClose();
            }

            // Set last, so this holds even if no window was open.
            State = ParsingState.Stopped;
        }

        public override void Subscribe(ISubscriber viewModel)
        {
            // Passes this item back to the subscriber, which registers it through its
            // parsing-specific method.
            viewModel.SubscribeToParsingViewModel(this);
        }

        /// <summary>
        /// Removes the same two handlers InitializeMediaFile added; Restart calls this before
        /// dropping the old file.
        /// </summary>
        private void UnsubscribeFromMediaFileEvents()
        {
            _mediaFile.IsOpened -= MediaFileIsOpened;
            _mediaFile.DetectStarted -= MediaFileDetectStarted;
        }
    }
}
