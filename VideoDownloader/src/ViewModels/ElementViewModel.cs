/*
 * Base class for the list items that stand for download tasks. It holds the display data bound in
 * the UI: title, URL, cover, duration, site icon and error. Derived classes supply the task
 * control and status members. Several setters also raise change notifications for the computed
 * properties built on them, so the bindings stay current. It forwards completion and queue events
 * to subscribers. It also writes a task's cover image to the persistent folder under a unique
 * random name.
 */
#region using directives

using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using NLog;
using VideoDownloader.Common.ViewModels;
using VideoDownloader.Common.Commands;
using VideoDownloader.Interface;
using VideoDownloader.Model;
using VideoDownloader.Model.CustomEventArgs;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.Errors;
using VideoDownloader.Model.Subtasks;
using VideoDownloader.Model.Tasks;
using VideoDownloader.Persistent;
using VideoDownloader.Resources;
using VideoDownloader.Settings;

#endregion

namespace VideoDownloader.ViewModels
{
    public abstract class ElementViewModel : ViewModelBase, ITaskViewModel
    {
        private static readonly Logger _logger;

        private DelegateCommand _copyUrlCommand;
        private Bitmap _cover;
        private CoverType _coverType;
        private TimeSpan _duration;
        private IError _error;
        private bool _isSiteIconShowed;
        private Bitmap _originalSizeCover;
        private SiteID _siteID;
        private State _state;
        private string _title = string.Empty;
        private string _url = string.Empty;

        static ElementViewModel()
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        protected ElementViewModel() {}

        public ICommand CopyUrlCommand
        {
            get { return _copyUrlCommand ?? (_copyUrlCommand = new DelegateCommand(CopyUrlExecute)); }
        }

        public Bitmap Cover
        {
            // Only an Internal cover is shown; any other cover type gets the shared preview
            // resource, even when a bitmap has been stored.
            get { return CoverType != CoverType.Internal ? Resources.Resources.safe_preview : _cover; }
            set
            {
                if (_cover == value)
                    return;
                _cover = value;
                OnPropertyChanged("Cover");
            }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
            protected set
            {
                if (_duration == value)
                    return;
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        public string ErrorMessage
        {
            get { return Error == null ? string.Empty : Error.GetMessageCategory().GetDescription(); }
        }

        public Bitmap OriginalSizeCover
        {
            get { return _originalSizeCover; }
            set
            {
                if (_originalSizeCover == value)
                    return;
                _originalSizeCover = value;
                OnPropertyChanged("OriginalSizeCover");
            }
        }

        public CoverType CoverType
        {
            get { return _coverType; }
            set
            {
                _coverType = value;
                OnPropertyChanged("CoverType");
                // Cover depends on CoverType, so its binding is refreshed as well.
                OnPropertyChanged("Cover");
            }
        }

        public IError Error
        {
            get { return _error; }
            set
            {
                if (_error == value)
                    return;
                _error = value;
                OnPropertyChanged("Error");
                // ErrorMessage is derived from Error and has no setter of its own, so it is
                // announced here.
                OnPropertyChanged("ErrorMessage");
            }
        }

        public bool IsSiteIconShowed
        {
            get { return _isSiteIconShowed; }
            set
            {
                _isSiteIconShowed = value;
                OnPropertyChanged("IsSiteIconShowed");
            }
        }

        public SiteID SiteID
        {
            get { return _siteID; }
            set
            {
                _siteID = value;
                OnPropertyChanged("SiteID");
                // TaskSite is computed from the site id, so its thumbnail is looked up again on
                // each read.
                OnPropertyChanged("TaskSite");
            }
        }

        public ViewModelBase Parent { get; set; }

        public ICommand RemoveAllCommand { get; set; }

        public ICommand RemoveCommand { get; set; }

        public ICommand RemoveSelectedCommand { get; set; }

        public virtual State State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        public Bitmap TaskSite
        {
            get { return _siteID.GetSiteThumbnail(); }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                    return;
                // The equality test runs before null is coerced. Setting null while the title is
                // already empty still raises a notification, and the value stays empty.
                _title = value ?? string.Empty;
                OnPropertyChanged("Title");
            }
        }

        public string URL
        {
            get { return _url; }
            set
            {
                if (_url == value)
                    return;
                // Because of this coercion _url is never null, so CopyUrlExecute always passes a
                // string to the clipboard.
                _url = value ?? string.Empty;
                OnPropertyChanged("URL");
            }
        }

        public virtual int WorkingTasksCount
        {
            // Counts as a single task unless a derived class overrides it.
            get { return 1; }
        }

        public abstract TaskAction CurrentAction { get; set; }
        public abstract bool IsDownloading { get; }
        public abstract bool IsFailed { get; }
        public abstract bool IsFinished { get; }
        public abstract bool IsPaused { get; }
        public abstract bool IsWorking { get; }
        public abstract int SpeedLimit { set; }
        public abstract ITask Task { get; }

        /// <summary>
        /// Lets up to count of the item's waiting downloads start and returns how many did; an item
        /// with no download of its own starts none.
        /// </summary>
        public virtual int Continue(int count)
        {
            return 0;
        }

        /// <summary>
        /// Puts the item's downloads in the Waiting state; an item with none has nothing to do.
        /// </summary>
        public virtual void Wait()
        {
        }

        public abstract IPersistentTask CreatePersistentTask(int queuePosition);
        public abstract void Pause();
        public abstract void Restart();
        public abstract void Resume();
        public abstract void Start(object parameters);
        public abstract void StartAndQueue();
        public abstract void Stop();
        public abstract void Subscribe(ISubscriber mainViewModel);

        public event ActionChangedEventHandler ActionChanged;
        public event CompletedEventHandler Completed;
        public event QueueItemCompletedEventHandler QueueItemCompleted;
        public event QueueItemReadyToStartEventHandler QueueItemReadyToStart;
        public event StateChangedEventHandler StateChanged;

        private void CopyUrlExecute()
        {
            Clipboard.SetText(_url);
        }

        /// <summary>
        /// Calls when the task is completed
        /// </summary>
        public void OnCompleted(CompletedEventArgs e)
        {
            // Copying the delegate first keeps a handler that unsubscribes between the null check
            // and the call from causing a null invocation.
            CompletedEventHandler handler = Completed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnQueueItemCompleted(object sender, EventArgs e)
        {
            QueueItemCompletedEventHandler handler = QueueItemCompleted;

            if (handler != null)
            {
                // Passes the given sender on unchanged, rather than this, so handlers see the
                // object that raised the original event.
                handler(sender, e);
            }
        }

        protected void OnQueueItemReadyToStart(object sender, EventArgs e)
        {
            QueueItemReadyToStartEventHandler handler = QueueItemReadyToStart;

            if (handler != null)
            {
                // Like OnQueueItemCompleted, this forwards the original sender.
                handler(sender, e);
            }
        }

        /// <summary>
        /// Returns the full path of the saved image, or an empty string if saving failed.
        /// </summary>
        protected static string SaveCover(Bitmap cover)
        {
            if (!Directory.Exists(UserSettings.DefaultPersistentPath))
            {
                Directory.CreateDirectory(UserSettings.DefaultPersistentPath);
            }

            string randomFile = Path.GetRandomFileName();
            string coverPath = Path.Combine(UserSettings.DefaultPersistentPath, randomFile);

            // Draws new names until one is not taken, so an existing file is never overwritten.
            while (File.Exists(coverPath))
            {
                randomFile = Path.GetRandomFileName();
                coverPath = Path.Combine(UserSettings.DefaultPersistentPath, randomFile);
            }

            try
            {
                // Only this call is guarded. Errors from checking or creating the folder are not
                // caught and reach the caller.
                cover.Save(coverPath);
            }
            catch (Exception)
            {
                _logger.Warn("Thumbnail image for persistent task not saved");
                // Any save failure, including a null cover, ends as a logged warning and an empty
                // path instead of an exception.
                coverPath = string.Empty;
            }

            return coverPath;
        }
    }
}
