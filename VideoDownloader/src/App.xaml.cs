/*
 * Starts the WPF application. The static constructor sets up file logging under the common
 * application data folder, reserves an unused call-stack dump path and hooks the AppDomain crash
 * handler before any instance code runs. OnStartup then attaches the dispatcher crash handler,
 * pushes proxy and login settings into GlobalSettings (again on every settings save), builds and
 * places the main window from saved bounds, attaches its view model and loads persisted tasks.
 * Both crash handlers end in LogAndShutdown; the AppDomain one first writes the parsed stack trace
 * to the reserved file. A global named mutex is taken, and a named semaphore is released once if
 * it already exists.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using NLog;
using VideoDownloader.Common;
using VideoDownloader.Common.Tools;
using VideoDownloader.Model;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Settings;
using VideoDownloader.Tools;
using VideoDownloader.ViewModels;
using VideoDownloader.Views;
using System.IO;
using System.Threading;
using VideoDownloader.Common.Mediator;
using System.Reflection;
using System.Diagnostics;
using Path = System.IO.Path;

namespace VideoDownloader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>    
    public partial class App
    {
        /// <summary>
        /// Same subfolder as APP_DATA_DIRECTORY, so crash dumps and logs end up in one directory.
        /// </summary>
        private const string CALL_STACK_TRACE_DIRECTORY = @"SYTEREX\UltimateVideoDownloader";
        private const string APP_DATA_DIRECTORY = @"SYTEREX\UltimateVideoDownloader";

        /// <summary>
        /// Fallback used by SetViewSize when a saved dimension is zero or negative.
        /// </summary>
        private readonly Size _defaultSize = new Size(895, 560);

        /// <summary>
        /// Opened by name in OnStartup, never created here; it stays null when no semaphore of that
        /// name exists.
        /// </summary>
        private static Semaphore _starterSemaphore;
        private static Mutex _workingMutex;
        private static Logger _logger;
        private static Stopwatch _stopwatch;
        /// <summary>
        /// Set once in the static constructor to the first CallStackUI{n}.txt that did not exist at
        /// that moment; read by the AppDomain crash handler.
        /// </summary>
        private static string _callStackTraceUiPath;


        static App()
        {                                 
            // CreateLogger must run first, because SetCallStackVariable writes through _logger.
            CreateLogger();
            SetCallStackVariable();                                                                                            
            // Registered here rather than in OnStartup, so exceptions on any thread are caught
            // from the first use of App onward; the dispatcher handler is only attached in
            // OnStartup.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            ApplicationSettings.ProgramAssembly = Assembly.GetExecutingAssembly();
        }

        private static void CreateLogger()
        {                                                        
            string appDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), APP_DATA_DIRECTORY);
            if (!Directory.Exists(appDataDirectory))
            {
                Directory.CreateDirectory(appDataDirectory);
            }
            string logFilepath = Path.Combine(appDataDirectory, "DravotoVideoDownloader.log");            
            _logger = LogManager.GetCurrentClassLogger();
            // Only the file name of the "file" target is changed; its layout and rules still come
            // from the loaded NLog configuration.
            var fileTarget = NLog.LogManager.Configuration.FindTargetByName("file") as NLog.Targets.FileTarget;
            fileTarget.FileName = logFilepath;

            var traceFilePath = Path.Combine(appDataDirectory, "Trace.log");
            // Trace output goes to Trace.log in the same folder; the message is flushed at once so
            // the file is written at startup.
            Trace.Listeners.Add(new TextWriterTraceListener(traceFilePath, "myListener"));
            Trace.TraceInformation("Test message.");
            Trace.Flush();
            
        }

        private static void CurrentDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogAndShutdown(e.Exception);
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; in that case no dump is written, but
            // shutdown still happens.
            var exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                MatchCollection matches = Regex.Matches(exception.StackTrace, @"\s*at\s+(\S.+)");
                if (matches.Count > 0)
                {
                    // save callstack to file
                    using (StreamWriter crashDump = File.CreateText(_callStackTraceUiPath))
                    {
                        // FileName receives the whole first frame text, not only the path.
                        crashDump.WriteLine("FileName = {0}", matches[0].Groups[1].Value);
                        Match fileLine = Regex.Match(matches[0].Groups[1].Value, @":line\s+(\d+)");
                        crashDump.WriteLine("Line = {0}", fileLine.Groups[1].Value);

                        int crashThreadId = AppDomain.GetCurrentThreadId();
                        crashDump.WriteLine("CodeType = Managed");
                        crashDump.WriteLine("CrashThreadId = {0}", crashThreadId);

                        crashDump.WriteLine("[CallStack]");
                        crashDump.WriteLine("UICallStackLine0 = Thread ({0}): {1}", crashThreadId, e.ExceptionObject.GetType());
                        for (int i = 0; i < matches.Count; i++)
                        {
                            crashDump.WriteLine("UICallStackLine{0} = {1} ", i + 1, matches[i].Groups[1].Value);
                        }
                    }
                }
            }
            // Runs whether or not a dump was written; LogAndShutdown skips logging on null but
            // still shuts down.
            LogAndShutdown(exception);
        }


        private static void LogAndShutdown(Exception e)
        {
            if (e != null)
            {
                _logger.ErrorException("Unhandled exception captured", e);
            }
            // This handler serves both the dispatcher and the AppDomain, so Current must still
            // exist when it runs, and Shutdown runs on the dispatcher's thread whichever thread
            // failed. Shutdown is forced because ShutdownMode is OnExplicitShutdown.
            Current.Dispatcher.Invoke(new Action(Current.Shutdown));
        }

        /// <summary>
        /// On startup.
        /// </summary>        
        private void OnStartup(object sender, StartupEventArgs e)
        {
            DispatcherUnhandledException += CurrentDispatcherUnhandledException;
            // Called directly once with a null sender; the same method then serves as the
            // SettingsSaved handler.
            InitGlobalSettings(null, EventArgs.Empty);
            UserSettings.Instance.SettingsSaved += InitGlobalSettings;
                    
            bool mutexCreated;
                                                  
            var view = new MainView();
            LocalizableDescriptionAttribute.ResourceManager = VideoDownloader.Resources.Resources.ResourceManager;
            // SetViewSize must come before SetViewPositionAndState, which falls back to view.Width
            // and view.Height when a saved dimension is zero.
            SetViewSize(view);
            SetViewPositionAndState(view);
            view.Show();

            // The window is already shown before its DataContext is set.
            var viewModel = new MainViewModel();
            view.DataContext = viewModel;
            
            // With this mode, closing the main window does not end the process; only an explicit
            // Shutdown does.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Registered before ViewLoaded is broadcast and before persistent tasks are loaded.
            ViewRegistry.Instance.Register(viewModel, view);

            Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.ViewLoaded, null);
            viewModel.LoadPersistentTasks();

            // The Mutex is kept in a static field, so the lock lasts as long as the process. If
            // the name already exists, ownership is not taken and only a warning is logged.
            _workingMutex = new Mutex(true, @"Global\DownloaderWorkingMutex", out mutexCreated);
            
            if (!mutexCreated)
            {
                _logger.Warn("Couldn't create mutex.");                
            }
            try
            {
                // OpenExisting throws when no semaphore of this name exists; the catch treats
                // that, or any failure to release, as a start without the starter.
                _starterSemaphore = Semaphore.OpenExisting(@"Global\Syterex");
                _starterSemaphore.Release();
            }
            catch (Exception)
            {
                _logger.Info("Application started without starter");
            }
        }

        /// <summary>
        /// The sites, the detector and the downloads reach the web through HttpGen, which takes
        /// the proxy and the site logins from here: the proxy when it is on, and the first saved
        /// account of each site. It runs at start and again whenever the settings are saved.
        /// </summary>
        private static void InitGlobalSettings(object sender, EventArgs e)
        {
            UserSettings settings = UserSettings.Instance;
            var info = new GlobalSettings.GlobalInfo();
            if (settings.ProxyEnabled && settings.Proxy != null)
            {
                info.m_proxy = settings.Proxy.Address + ":" + settings.Proxy.Port;
                if (settings.Proxy.AuthorizationRequired)
                {
                    info.m_username = settings.Proxy.Login;
                    info.m_password = settings.Proxy.Password;
                }
            }

            // A null account list yields no logins. Keys are the site cast to uint, so for
            // duplicate sites the first account in the list wins.
            foreach (Account account in settings.Accounts ?? new List<Account>())
            {
                if (!info.Logins.ContainsKey((uint)account.Site))
                {
                    info.Logins.Add((uint)account.Site, new GlobalSettings.LoginInfo(account.Login, account.Password));
                }
            }

            // A freshly built GlobalInfo is passed on each call, so a proxy switched off or an
            // account removed is not carried over from earlier settings.
            GlobalSettings.GlobalSettings.Init(info);
        }

        /// <summary>
        /// The EditAccountFields template's password box hands its text to the EditAccountViewModel,
        /// and takes the view model's password back whenever it is shown again (after the plain-text
        /// view, or after the fields were reset or restored).
        /// </summary>
        private void AccountPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Assumes the sender is a PasswordBox whose DataContext is an EditAccountViewModel;
            // any other pairing throws on the cast.
            var box = (System.Windows.Controls.PasswordBox)sender;
            ((EditAccountViewModel)box.DataContext).AccountPassword = box.Password;
        }

        private void AccountPasswordVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var box = (System.Windows.Controls.PasswordBox)sender;
            // Only the change to visible copies the password back; becoming hidden leaves the view
            // model untouched.
            if (box.IsVisible)
            {
                box.Password = ((EditAccountViewModel)box.DataContext).AccountPassword;
            }
        }

        public static void SetCallStackVariable()
        {           
            try
            {
                string appDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CALL_STACK_TRACE_DIRECTORY);
                if (!Directory.Exists(appDataDirectory))
                {
                    Directory.CreateDirectory(appDataDirectory);
                }

                // Example: if CallStackUI0.txt and CallStackUI1.txt exist, the loop checks 0, 1
                // and 2 and keeps CallStackUI2.txt. The increment after building the path leaves
                // path as the last name checked.
                int i = 0;
                string path;
                
                do
                {
                    path = Path.Combine(appDataDirectory, "CallStackUI" + i + ".txt");
                    i++;
                } 
                while (File.Exists(path));                                

                _callStackTraceUiPath = path;

                _logger.Info("Stack variable created successfully");
            }
            catch (Exception)
            {
                // Logging is itself wrapped, because the logger may be the thing that failed.
                try
                {
                    _logger.Warn("Exception in App.CreateStackVariable(). It may affect on call stack logging.");
                }
                catch (Exception)
                {
                    // passing by if cannot write to log file
                }
            }
        }

        private void SetViewPositionAndState(Window view)
        {
            double viewLeft = ApplicationSettings.Instance.MainViewPosition.X;
            double viewTop = ApplicationSettings.Instance.MainViewPosition.Y;
            // Zero means no saved size, so the width and height already set by SetViewSize are
            // used.
            double viewWidth = ApplicationSettings.Instance.MainViewSize.Width == 0 ?
                                         view.Width : ApplicationSettings.Instance.MainViewSize.Width;
            double viewHeight = ApplicationSettings.Instance.MainViewSize.Height == 0 ?
                                          view.Height : ApplicationSettings.Instance.MainViewSize.Height;

            // The four values are passed by ref, so whatever the validator leaves in them is what
            // gets applied to the window.
            WindowPlaceAndSizeValidator.ValidateStartPlaceAndSize(ref viewLeft, ref viewTop, ref viewWidth,
                                                                  ref viewHeight);
            // Manual placement is required for Left and Top to take effect instead of a
            // system-chosen position.
            view.WindowStartupLocation = WindowStartupLocation.Manual;
            view.Left = viewLeft;
            view.Top = viewTop;
            view.Width = viewWidth;
            view.Height = viewHeight;
            // Maximizing after the bounds are set leaves the saved bounds as the size the window
            // restores to.
            if (ApplicationSettings.Instance.IsMaximized)
                view.WindowState = WindowState.Maximized;
        }

        private void SetViewSize(FrameworkElement view)
        {                        
            // Example: saved size 0×0 gives 895×560; saved 1000×0 gives 1000×560.
            view.Width = ApplicationSettings.Instance.MainViewSize.Width > 0 ? ApplicationSettings.Instance.MainViewSize.Width : _defaultSize.Width;

            view.Height = ApplicationSettings.Instance.MainViewSize.Height > 0
                              ? ApplicationSettings.Instance.MainViewSize.Height
                              : _defaultSize.Height;
        }
    }
}
