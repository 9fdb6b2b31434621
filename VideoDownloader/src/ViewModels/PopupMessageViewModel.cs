using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Input;
using System.Timers;
using NLog;
using VideoDownloader.Common.Commands;
using VideoDownloader.Common.Mediator;
using VideoDownloader.Common.ViewModels;
using VideoDownloader.CustomControls;
using VideoDownloader.Enums;
using VideoDownloader.Model;
using VideoDownloader.Resources;
using VideoDownloader.Tools;

namespace VideoDownloader.ViewModels
{
    /// <summary>
    /// ViewModel for popup message
    /// </summary>
    public class PopupMessageViewModel: ViewModelBase
    {
        #region Private Fields

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Life time of message
        /// </summary>
        private readonly Timer _messageLifeTimer;

        /// <summary>
        /// Message type
        /// </summary>
        private readonly PopupMessageType _messageType;

        /// <summary>
        /// The task's output file, which the popup's action shows in Explorer
        /// </summary>
        private readonly string _outputFilePath;

        private DelegateCommand _afterCloseCommand;

        private DelegateCommand _beforeCloseCommand;

        private DelegateCommand _closeCommand;

        private string _header;

        private AnimationType _hideAnimationType;

        private Bitmap _informationIcon;

        private string _message;

        private Bitmap _messageApplicationIcon;

        private DelegateCommand _popupActionCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PopupMessageViewModel"/> class.
        /// </summary>
        /// <param name="type">Message type</param>
        /// <param name="message">Message value</param>
        /// <param name="lifetime">Lifetime of message</param>
        public PopupMessageViewModel(PopupMessageType type, string message, TimeSpan lifetime)
        {
            MessageApplicationIcon = Resources.Resources.vd_24;
            InformationIcon = GetInformationIcon(type);
            Header = type.GetDescription();
            Message = message;
            Lifetime = lifetime;
            _messageType = type;
            IsClosed = false;
            // This is local time at construction, which can come well before Show.
            CreationTime = DateTime.Now;

            // System.Timers.Timer with AutoReset off fires Elapsed only once. Its interval must be
            // above zero and at most Int32.MaxValue milliseconds, so a zero or negative lifetime
            // throws here. The timer is not started until Show, so the countdown runs from
            // display, not from CreationTime.
            _messageLifeTimer = new Timer(lifetime.TotalMilliseconds)
                                {
                                    AutoReset = false
                                };
            // Elapsed is raised on a thread-pool thread, so CloseRequest handlers reached through
            // MessageLifeElapsed run off the UI thread and must marshal to it themselves.
            _messageLifeTimer.Elapsed += MessageLifeElapsed;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PopupMessageViewModel"/> class.
        /// </summary>
        /// <param name="type">Message type</param>
        /// <param name="message">Message value</param>
        /// <param name="lifetime">Lifetime of message</param>
        public PopupMessageViewModel(PopupMessageType type, string message, TimeSpan lifetime, string outputFilePath)
            : this(type, message, lifetime)
        {
            // This is set after the chained constructor has run. Popups built with the
            // three-argument constructor keep it null, so their action only closes them.
            _outputFilePath = outputFilePath;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets command to handle event after message was closed.
        /// </summary>
        public ICommand AfterCloseCommand
        {
            get { return _afterCloseCommand ?? (_afterCloseCommand = new DelegateCommand(OnMessageClosed)); }
        }

        /// <summary>
        /// Gets command to handle event before message was closed.
        /// </summary>
        public ICommand BeforeCloseCommand
        {
            get { return _beforeCloseCommand ?? (_beforeCloseCommand = new DelegateCommand(() =>
                                                                                               {
                                                                                                   // Detaching the handler means a tick that arrives
                                                                                                   // while a close is already under way no longer
                                                                                                   // requests a second close. The timer is not stopped;
                                                                                                   // only its handler is removed.
                                                                                                   _messageLifeTimer.Elapsed -= MessageLifeElapsed;
                                                                                                   IsClosed = true;
                                                                                               })); }
        }

        /// <summary>
        /// Gets command to close message manually.
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new DelegateCommand(CloseExecute)); }
        }

        /// <summary>
        /// Gets or sets creation time of message
        /// </summary>
        public DateTime CreationTime { get; private set; }

        /// <summary>
        /// Gets or sets header
        /// </summary>
        public string Header
        {
            get { return _header; }
            set
            {
                if (_header == value) return;
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the animation type when popup is closed
        /// </summary>
        public AnimationType HideAnimationType
        {
            get { return _hideAnimationType; }
            set
            {
                if (_hideAnimationType == value) return;
                _hideAnimationType = value;
                OnPropertyChanged("HideAnimationType");
            }
        }

        /// <summary>
        /// Gets or sets information icon
        /// </summary>
        public Bitmap InformationIcon
        {
            get { return _informationIcon; }
            set
            {
                // Bitmaps are compared by instance, so a separate Bitmap with the same pixels
                // still raises a change.
                if (ReferenceEquals(_informationIcon, value)) return;
                _informationIcon = value;
                OnPropertyChanged("InformationIcon");
            }
        }

        /// <summary>
        /// Gets a value indicating whether message is closed.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Gets lifetime of message.
        /// </summary>
        public TimeSpan Lifetime { get; private set; }

        /// <summary>
        /// Gets or sets message text
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                if (_message == value) return;
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Gets or sets Message application icon
        /// </summary>
        public Bitmap MessageApplicationIcon
        {
            get { return _messageApplicationIcon; }
            set
            {
                if (ReferenceEquals(_messageApplicationIcon, value)) return;
                _messageApplicationIcon = value;
                OnPropertyChanged("MessageApplicationIcon");
            }
        }

        /// <summary>
        /// Gets command to perform action activated by popup.
        /// </summary>
        public ICommand PopupActionCommand
        {
            get { return _popupActionCommand ?? (_popupActionCommand = new DelegateCommand(PopupActionExecute)); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Executes close action.
        /// </summary>
        public void CloseExecute()
        {
            OnCloseRequested();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets information icon 
        /// </summary>
        /// <param name="type">Popup message type</param>
        /// <returns>Icon or null if none in collection</returns>
        private static Bitmap GetInformationIcon(PopupMessageType type)
        {
            // Types not listed here return null, which leaves InformationIcon empty.
            switch (type)
            {
                case PopupMessageType.TaskCompleted:
                case PopupMessageType.AllCompleted:
                    return Resources.Resources.TaskPopupIconOK;

                case PopupMessageType.DownloadError:
                case PopupMessageType.ConversionError:
                    return Resources.Resources.TaskPopupIconError;
            }

            return null;
        }

        /// <summary>
        /// Message life timer elapsed.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event argument</param>
        private void MessageLifeElapsed(object sender, ElapsedEventArgs e)
        {
            // The message is marked closed before the request is raised, so handlers already see
            // IsClosed as true.
            IsClosed = true;
            OnCloseRequested();
        }

        /// <summary>
        /// Close requested event occur
        /// </summary>
        private void OnCloseRequested()
        {
            // Copying the delegate first stops a handler removed by another thread, between the
            // check and the call, from causing a null invocation. This matters because the timer
            // raises this event off the UI thread.
            var handler = CloseRequest;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Message closed event occur
        /// </summary>
        public void OnMessageClosed()
        {
            var handler = MessageClosed;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Quick close event occur
        /// </summary>
        private void OnQuickCloseRequested()
        {
            var handler = QuickCloseRequest;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Show requested event occur
        /// </summary>
        private void OnShowRequested()
        {
            var handler = ShowRequest;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Execute popup action.
        /// </summary>
        private void PopupActionExecute()
        {
            // AllCompleted asks for disc burning through the mediator and returns early, so no
            // Explorer window opens for it.
            if (_messageType == PopupMessageType.AllCompleted)
            {
                Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.BurnDownloadedFiles, true);
                CloseExecute();
                return;
            }

            if (!String.IsNullOrWhiteSpace(_outputFilePath))
            {
                // File.Exists is false for a directory or a missing path, so only an existing file
                // is revealed. In every other case the popup just closes.
                if (File.Exists(_outputFilePath))
                {
                    // Explorer's "/select," switch opens the containing folder with the file
                    // highlighted. The quotes keep a path with spaces as one argument, e.g. C:\My
                    // Videos\clip.mp4 gives /select, "C:\My Videos\clip.mp4".
                    string parentFolderArg = "/select, \"" + Path.GetFullPath(_outputFilePath) + "\"";
                    try
                    {
                        Process.Start("explorer.exe", parentFolderArg);
                    }
                    catch (Exception)
                    {
                        // A failed Explorer start is only logged, and the popup still closes
                        // below.
                        _logger.Info("Cannot start explorer to show file folder");
                    }
                }
            }

            CloseExecute();
        }

        /// <summary>
        /// Quick close message. Message is closed without any animation.
        /// </summary>
        public void QuickClose()
        {
            OnQuickCloseRequested();
        }

        /// <summary>
        /// Shows message.
        /// </summary>
        public void Show()
        {
            // The timer starts before ShowRequest is raised, so the lifetime counts from this call
            // even if showing takes time.
            _messageLifeTimer.Start();
            OnShowRequested();
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs before message will be closed
        /// </summary>
        public event CloseRequestEventHandler CloseRequest;

        /// <summary>
        /// Occurs after popup message was closed
        /// </summary>
        public event MessageClosedEventHandler MessageClosed;

        /// <summary>
        /// Represents the method that will handle quick close event.
        /// </summary>
        public event CloseRequestEventHandler QuickCloseRequest;

        /// <summary>
        /// Represents the method that will handle show message event.
        /// </summary>
        public event ShowRequestEventHandler ShowRequest;

        #endregion

        #region Public Delegates

        /// <summary>
        /// Represents the method that will handle close event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        public delegate void CloseRequestEventHandler(object sender);

        /// <summary>
        /// Represents the method that will handle message closed event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        public delegate void MessageClosedEventHandler(object sender);

        /// <summary>
        /// Represents the method that will handle show message event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        public delegate void ShowRequestEventHandler(object sender);

        #endregion
    }
}
