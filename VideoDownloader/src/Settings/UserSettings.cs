/*
 * Loads and saves the application's per-user options as named values under a registry key. The
 * key's base path is read from the application configuration, with \UserSettings appended. One
 * instance is created when the type is first used, and its constructor reads the stored values at
 * once; callers change the public properties and then call SaveToRegistry to write them back.
 * Loading and saving each open one Regedit, pass it through a chain of small Load and Save
 * helpers, and close it in a finally block. A successful save also saves CoreSettings and then
 * raises SettingsSaved.
 */
namespace VideoDownloader.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using Microsoft.Win32;
    using NLog;
    using VideoDownloader.Common;
    using VideoDownloader.Interface;
    using VideoDownloader.Model;
    using VideoDownloader.Model.Automation;
    using VideoDownloader.Model.Parsing;
    using VideoDownloader.Model.Serialization;
    using VideoDownloader.Tools;
    using static VideoDownloader.Views.HistoryView;

    public class UserSettings : IUserSettings
    {
        /// <summary>
        /// Name of the appSettings entry in the application configuration that holds the base
        /// registry path; GetRegistryPath reads it for both loading and saving.
        /// </summary>
        private const string GeneralRegistryKey = "GeneralRegistryPath";

        /// <summary>
        /// Written after every folder name in the joined string, including the last; splitting with
        /// RemoveEmptyEntries drops the empty piece this leaves at the end.
        /// </summary>
        private const string SavedFoldersSeparator = "/r/n";
        private const string HideToTrayKey = "HideToTray";
        private const string ShowPopupsKey = "ShowPopups";
        private const string LastSelectedVideoKey = "LastSelectedVideo";
        private const string LastSelectedActionKey = "LastSelectedAction";
        private const string LastSelectedConversionKey = "LastSelectedConversion";
        private const string IsAutomationEnabledKey = "IsAutomationEnabled";
        private const string AutomationQualityKey = "AutomationQuality";
        private const string AutomationActionKey = "AutomationAction";
        private const string AutomationOutputFolderKey = "AutomationOutputFolder";
        private const string SnifferEnabledKey = "SnifferEnabled";
        private const string LastSelectedAccountTypeKey = "LastSelectedAccountType";
        private const string IsEditAccountPasswordShowedKey = "IsEditAccountPasswordShowed";
        private const string LastUpdateCheckKey = "LastUpdateCheckKey";
        private const string MaxSavedFoldersKey = "MaxSavedFolders";
        private const string LastSelectedFoldersKey = "LastSelectedFolders";
        private const string ProxyEnabledKey = "ProxyEnabled";
        private const string ProxyAddressKey = "ProxyAddress";
        private const string ProxyPortKey = "ProxyPort";
        /// <summary>
        /// Load and save both use this exact string, so changing it would stop earlier saved values
        /// from loading.
        /// </summary>
        private const string ProxyAuthorizationRequiredKey = "ProzyAuthorizationRequiredKey";
        private const string ProxyLoginKey = "ProxyLogin";
        private const string ProxyPasswordKey = "ProxyPassword";
        private const string MaxDownloadSpeedKey = "MaxDownloadSpeed";
        private const string MaxDownloadsKey = "MaxDownloads";
        private const string MaxConversionsKey = "MaxConversions";
        private const string MaxDownloadsInPlaylistKey = "MaxDownloadsInPlaylist";
        private const string MaxDetectsKey = "MaxDetects";
        private const string LastSelectedOptionsTabKey = "LastSelectedOptionsTab";
        private const string HistoryFormPositionKey = "HistoryFormPosition";
        private const string HistoryFormSizeKey = "HistoryFormSize";
        private const string MainPersistentListFilenameKey = "MainPersistentListFilename";
        private const string DownloaderPersistentListFilenameKey = "DownloaderPersistentListFilename";
        private const string HistoryListLayoutKey = "HistoryListLayout";
        /// <summary>
        /// The stored value name is spelled "HistoryFormMaximazed". Renaming it would stop earlier
        /// saved values from loading.
        /// </summary>
        private const string HistoryFormMaximizedKey = "HistoryFormMaximazed";
        private const string LastSelectedPlaylistQualityKey = "LastSelectedPlaylistQuality";

        public static readonly string DefaultFVDPath = CoreSettings.DefaultFVDPath;
        public static readonly string DefaultPersistentPath = Path.Combine(DefaultFVDPath, "Persistent");
        public static readonly string DefaultPlaylistsHistoryPath = Path.Combine(DefaultFVDPath, "PlaylistsHistory");

        private static readonly string DefaultDownloaderPersistentListFilename = Path.Combine(DefaultPersistentPath, "DownloaderPersistentList.xml");

        private static readonly string DefaultMainPersistentListFilename = Path.Combine(DefaultPersistentPath, "MainPersistentList.xml");

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created during type initialization, after the static fields declared above it, because
        /// C# runs static initializers in textual order. The constructor logs through Logger and
        /// falls back to the default list filenames, so this line must stay below them or the
        /// constructor would see null values.
        /// </summary>
        private static readonly UserSettings _instance = new UserSettings();

        /// <summary>
        /// Private so Instance is the only object; the stored values are read here, once, and
        /// nothing in this class reads them again.
        /// </summary>
        private UserSettings()
        {
            GetSettingsFromRegistry();
        }

        /// <summary>
        /// Raised by SaveToRegistry only after both the user settings and CoreSettings saved
        /// without failure.
        /// </summary>
        public event SettingsSavedEventHandler SettingsSaved;

        /// <summary>
        /// Taken from CoreSettings.Instance during loading; it is not set when no registry path is
        /// configured.
        /// </summary>
        public List<Account> Accounts { get; private set; }

        public string AutomationOutputFolder { get; set; }

        public AutoQuality AutomationQuality { get; set; }

        public string DownloaderPersistentListFilename { get; set; }

        public bool HideToTray { get; set; }

        public bool HistoryFormMaximized { get; set; }

        /// <summary>
        /// NegativeInfinity in both coordinates marks a position that was never stored;
        /// SaveHistorySettings writes an empty string for it.
        /// </summary>
        public Point HistoryFormPosition { get; set; }

        /// <summary>
        /// Size.Empty, whose width and height are NegativeInfinity, marks a size that was never
        /// stored.
        /// </summary>
        public Size HistoryFormSize { get; set; }

        public ListLayout HistoryListLayout { get; set; }

        public static UserSettings Instance
        {
            get { return _instance; }
        }

        public bool IsAutomationEnabled { get; set; }

        public SiteID LastSelectedAccountType { get; set; }

        /// <summary>
        /// Trimmed to MaxSavedFolders when loaded from a stored string, and again in place on every
        /// save.
        /// </summary>
        public List<string> LastSelectedFolders { get; set; }

        public int LastSelectedOptionsTab { get; set; }

        public PlaylistQuality LastSelectedPlaylistQuality { get; set; }

        public int LastSelectedQuality { get; set; }

        public DateTime LastUpdateCheck { get; set; }

        public string MainPersistentListFilename { get; set; }

        public int MaxDetects { get; set; }

        public int MaxDownloads { get; set; }

        public int MaxDownloadsInPlaylist { get; set; }

        public int MaxDownloadSpeed { get; set; }

        public int MaxSavedFolders { get; set; }

        public Proxy Proxy { get; set; }

        public bool ProxyEnabled { get; set; }

        public bool ShowPopups { get; set; }

        /// <summary>
        /// The &amp;&amp; short-circuit means CoreSettings is saved only after the common settings
        /// succeed, and the event fires only when both return true. A common-settings failure is
        /// logged inside SaveCommonSettings and is not rethrown.
        /// </summary>
        public void SaveToRegistry()
        {
            bool commonSettingsSaved = SaveCommonSettings(GeneralRegistryKey);
            bool coreSettingsSaved = commonSettingsSaved && CoreSettings.Instance.Save();
            if (coreSettingsSaved)
            {
                OnSettingsSaved(new EventArgs());
            }
        }

        /// <summary>
        /// Falls back from the stored folder to the user's Videos folder and then to the Personal
        /// (Documents) folder. GetFolderPath returns an empty string when a special folder is
        /// unavailable, which is why each step checks for whitespace.
        /// </summary>
        private string GetAutomationFolder(Regedit regedit)
        {
            string folder = regedit.GetValue(AutomationOutputFolderKey, string.Empty);
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }

            Logger.Info("Automation parameters loaded successfully");
            return folder;
        }

        /// <summary>
        /// Reads the key from the application configuration's appSettings. A missing key makes
        /// AppSettingsReader throw; the exception is traced and turned into an empty string, so
        /// callers test for empty instead of catching.
        /// </summary>
        private string GetRegistryPath(string key)
        {
            string registryPath;
            var appSettings = new AppSettingsReader();
            try
            {
                registryPath = appSettings.GetValue(key, typeof(string)).ToString();
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                registryPath = string.Empty;
            }

            return registryPath;
        }

        /// <summary>
        /// With no configured path nothing is loaded, so every property keeps its type default:
        /// null lists, Proxy and Accounts, and zero limits.
        /// </summary>
        private void GetSettingsFromRegistry()
        {
            string registryPath = GetRegistryPath(GeneralRegistryKey);
            if (string.IsNullOrEmpty(registryPath))
            {
                Logger.Info("registryPath is null");
            }
            else
            {
                Logger.Info("registryPath is {0}", registryPath);
                InitializeCommonSettings(registryPath);
                Accounts = CoreSettings.Instance.Accounts;
            }
        }

        /// <summary>
        /// Loaders run in this order inside one try block. If one throws, the exception is logged,
        /// the remaining loaders are skipped and their properties keep their defaults, while values
        /// set by earlier loaders stay. LoadOptionsParameters must run before
        /// InitializeSavedFolders, which trims the folder list to the MaxSavedFolders value that
        /// LoadOptionsParameters sets.
        /// </summary>
        private void InitializeCommonSettings(string registryPath)
        {
            Logger.Info("Inititialize common settings");
            var regedit = new Regedit($@"{registryPath}\UserSettings", RegistryHive.CurrentUser);
            try
            {
                regedit.Open(false);
                Trace.WriteLine("Registry opened");
                SetLastUpdateCheck(regedit);
                LoadOptionsParameters(regedit);
                LoadLastSelectedFormat(regedit);
                LoadAutomationParameters(regedit);
                LoadHistorySettings(regedit);
                LoadPersistentListFilenames(regedit);
                LoadSelectedPlaylistQuality(regedit);
                Trace.WriteLine("Loading folders");
                InitializeSavedFolders(regedit.GetValue(LastSelectedFoldersKey, string.Empty));
                InitializeProxy(regedit);
                // The stored integer is cast straight to SiteID; YouTube is used only when the
                // value is absent.
                LastSelectedAccountType = (SiteID)regedit.GetValue(LastSelectedAccountTypeKey, (int)SiteID.YouTube);
                LoadQueuesParameters(regedit);
            }
            catch (Exception e)
            {
                Logger.ErrorException("Common setting initaliztion failed", e);
            }
            finally
            {
                regedit.Close();
            }
        }

        /// <summary>
        /// An empty or whitespace stored address is replaced by the localhost address. The port
        /// defaults to the localhost port only when the value is missing.
        /// </summary>
        private void InitializeProxy(Regedit regedit)
        {
            Trace.WriteLine("Loading proxy settings");
            ProxyEnabled = regedit.GetValue(ProxyEnabledKey, false);
            string proxyAddress = regedit.GetValue(ProxyAddressKey, Proxy.Localhost.Address);
            int proxyPort = regedit.GetValue(ProxyPortKey, Proxy.Localhost.Port);
            if (string.IsNullOrWhiteSpace(proxyAddress))
            {
                proxyAddress = Proxy.Localhost.Address;
            }

            bool proxyAuthorizationRequired = regedit.GetValue(ProxyAuthorizationRequiredKey, false);
            string proxyLogin = regedit.GetValue(ProxyLoginKey, string.Empty);
            byte[] passwordBytes = regedit.GetValue(ProxyPasswordKey, new byte[0]);
            string proxyPassword = string.Empty;
            // An empty byte array means no password was saved. Only non-empty data is passed to
            // DPAPI, which can only decrypt it for the same Windows user; for another user the
            // password stays empty and the loaders after this one still run.
            if (passwordBytes.Length > 0)
            {
                try
                {
                    proxyPassword = AccountProtectionExtensionsDPAPI.UnprotectByDPAPI(passwordBytes);
                }
                catch (Exception e)
                {
                    Logger.WarnException("Saved proxy password could not be read", e);
                }
            }

            Proxy = new Proxy(proxyAddress, proxyPort, proxyLogin, proxyPassword, proxyAuthorizationRequired);
            Logger.Info("Proxy parameters loaded successfully");
        }

        /// <summary>
        /// An empty stored string means no folders were saved, so the standard user folders are
        /// offered instead, keeping only those that exist on disk. GetFolderPath's empty result for
        /// a missing folder fails Directory.Exists and is dropped. This default list is not trimmed
        /// to MaxSavedFolders.
        /// </summary>
        private void InitializeSavedFolders(string allSavedFoldersIntoString)
        {
            if (string.IsNullOrEmpty(allSavedFoldersIntoString))
            {
                Logger.Info("Saved folders is empty. Loading standart folders");
                List<string> savedFolders = new List<string>
                    {
                        Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                    };
                LastSelectedFolders = savedFolders.Where(Directory.Exists).ToList();
            }
            else
            {
                // Each character that Path.GetInvalidPathChars reports is turned into a space
                // before splitting, so no returned name contains one.
                char[] invalidPathChars = Path.GetInvalidPathChars();
                StringBuilder folderNameBuilder = new StringBuilder(allSavedFoldersIntoString);
                foreach (char invalidPathChar in invalidPathChars)
                {
                    folderNameBuilder.Replace(invalidPathChar, ' ');
                }

                string[] separators = { SavedFoldersSeparator };
                List<string> savedFolders = folderNameBuilder.ToString().Split(separators, StringSplitOptions.RemoveEmptyEntries)
                                                 .ToList();

                // Keeps the first MaxSavedFolders entries: with MaxSavedFolders 5 and seven stored
                // names, RemoveRange(5, 2) drops the last two.
                if (savedFolders.Count > MaxSavedFolders)
                {
                    savedFolders.RemoveRange(MaxSavedFolders, savedFolders.Count - MaxSavedFolders);
                }

                LastSelectedFolders = savedFolders;
            }
        }

        /// <summary>
        /// Trims LastSelectedFolders itself rather than a copy, so after a save the in-memory list
        /// matches what was written. For example, folders A and B become A{separator}B{separator}.
        /// Invalid path characters are replaced after joining, the same way InitializeSavedFolders
        /// replaces them before splitting.
        /// </summary>
        private string JoinSavedFoldersNamesIntoOneString()
        {
            if (LastSelectedFolders.Count > MaxSavedFolders)
            {
                LastSelectedFolders.RemoveRange(MaxSavedFolders, LastSelectedFolders.Count - MaxSavedFolders);
            }

            StringBuilder folderNameBuilder = new StringBuilder();
            foreach (string folderName in LastSelectedFolders)
            {
                folderNameBuilder.Append(folderName);
                folderNameBuilder.Append(SavedFoldersSeparator);
            }

            char[] invalidPathChars = Path.GetInvalidPathChars();
            foreach (char invalidPathChar in invalidPathChars)
            {
                folderNameBuilder.Replace(invalidPathChar, ' ');
            }

            return folderNameBuilder.ToString();
        }

        /// <summary>
        /// The quality is stored as an integer enum value, and SaveAutomationParameters writes it
        /// back with the same cast.
        /// </summary>
        private void LoadAutomationParameters(Regedit regedit)
        {
            IsAutomationEnabled = regedit.GetValue(IsAutomationEnabledKey, false);
            // Defaults to HD when nothing is stored.
            AutomationQuality = (AutoQuality)regedit.GetValue(AutomationQualityKey, (int)AutoQuality.HD);
            AutomationOutputFolder = GetAutomationFolder(regedit);
            Logger.Info("Automation parameters loaded successfully");
        }

        /// <summary>
        /// Position and size are each stored as two integers separated by whitespace; for example,
        /// "120 -40" matches the regex and becomes Point(120, -40). An empty or unmatched value
        /// gives the not-stored markers instead. The layout is stored by enum name, and an empty
        /// name fails TryParse and becomes ListLayout.Unknown.
        /// </summary>
        private void LoadHistorySettings(Regedit regedit)
        {
            string formPositionValue = regedit.GetValue(HistoryFormPositionKey, "");
            Match m = Regex.Match(formPositionValue, @"(-?\d+)\s+(-?\d+)");
            if (m.Success)
            {
                HistoryFormPosition = new Point(double.Parse(m.Groups[1].Value), double.Parse(m.Groups[2].Value));
            }
            else
            {
                HistoryFormPosition = new Point(double.NegativeInfinity, double.NegativeInfinity);
            }

            formPositionValue = regedit.GetValue(HistoryFormSizeKey, "");
            m = Regex.Match(formPositionValue, @"(-?\d+)\s+(-?\d+)");
            if (m.Success)
            {
                HistoryFormSize = new Size(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
            }
            else
            {
                HistoryFormSize = System.Windows.Size.Empty;
            }

            ListLayout layout;
            if (Enum.TryParse(regedit.GetValue(HistoryListLayoutKey, ""), out layout))
            {
                HistoryListLayout = layout;
            }
            else
            {
                HistoryListLayout = ListLayout.Unknown;
            }

            HistoryFormMaximized = regedit.GetValue(HistoryFormMaximizedKey, false);
        }

        /// <summary>
        /// Uses 18 when nothing is stored; SaveLastSelectedFormat writes the value back under the
        /// same key.
        /// </summary>
        private void LoadLastSelectedFormat(Regedit regedit)
        {
            LastSelectedQuality = regedit.GetValue(LastSelectedVideoKey, 18);
            Logger.Info("Last selected video parameters loaded successfully");
        }

        /// <summary>
        /// MaxSavedFolders is read here because InitializeSavedFolders relies on it later.
        /// MaxSavedFolders and LastSelectedOptionsTab are saved directly by SaveCommonSettings, not
        /// by SaveOptionsParameters.
        /// </summary>
        private void LoadOptionsParameters(Regedit regedit)
        {
            HideToTray = regedit.GetValue(HideToTrayKey, false);
            ShowPopups = regedit.GetValue(ShowPopupsKey, true);
            MaxSavedFolders = regedit.GetValue(MaxSavedFoldersKey, 5);
            LastSelectedOptionsTab = regedit.GetValue(LastSelectedOptionsTabKey, 0);
            Logger.Info("Options parameters loaded successfully");
        }

        /// <summary>
        /// When no names are stored, the defaults point to two XML files in the Persistent folder
        /// under CoreSettings.DefaultFVDPath.
        /// </summary>
        private void LoadPersistentListFilenames(Regedit regedit)
        {
            DownloaderPersistentListFilename = regedit.GetValue(DownloaderPersistentListFilenameKey, DefaultDownloaderPersistentListFilename);
            MainPersistentListFilename = regedit.GetValue(MainPersistentListFilenameKey, DefaultMainPersistentListFilename);
        }

        /// <summary>
        /// Defaults when absent: speed and downloads 0, downloads per playlist 5, detections 8.
        /// </summary>
        private void LoadQueuesParameters(Regedit regedit)
        {
            MaxDownloadSpeed = regedit.GetValue(MaxDownloadSpeedKey, 0);
            MaxDownloads = regedit.GetValue(MaxDownloadsKey, 0);
            MaxDownloadsInPlaylist = regedit.GetValue(MaxDownloadsInPlaylistKey, 5);
            MaxDetects = regedit.GetValue(MaxDetectsKey, 8);
        }

        /// <summary>
        /// FromString turns the stored name back into a PlaylistQuality.
        /// SaveSelectedPlaylistQuality writes the matching GetName result, so the two must stay
        /// inverses of each other.
        /// </summary>
        private void LoadSelectedPlaylistQuality(Regedit regedit)
        {
            string name = regedit.GetValue(LastSelectedPlaylistQualityKey, "");
            LastSelectedPlaylistQuality = name.FromString();
        }

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// null check and the call cannot cause a null reference.
        /// </summary>
        private void OnSettingsSaved(EventArgs e)
        {
            SettingsSavedEventHandler handler = SettingsSaved;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void SaveAutomationParameters(Regedit regedit)
        {
            regedit.SetValue(IsAutomationEnabledKey, IsAutomationEnabled);
            regedit.SetValue(AutomationQualityKey, (int)AutomationQuality);
            regedit.SetValue(AutomationOutputFolderKey, AutomationOutputFolder);
            Logger.Info("Automation parameters saved successfully");
        }

        /// <summary>
        /// Writes every value in one try block and returns false if any write throws. Values
        /// written before the failure stay in the registry, so a failed save can leave a mix of new
        /// and old values.
        /// </summary>
        private bool SaveCommonSettings(string generalPathKey)
        {
            string registryPath = $@"{GetRegistryPath(generalPathKey)}\UserSettings";
            var regedit = new Regedit(registryPath, RegistryHive.CurrentUser);
            try
            {
                regedit.Open(true);
                SaveOptionsParameters(regedit);
                SaveLastSelectedFormat(regedit);
                SaveAutomationParameters(regedit);
                SavePersistentListFilenames(regedit);
                SaveHistorySettings(regedit);
                SaveQueuesParameters(regedit);
                SaveSelectedPlaylistQuality(regedit);

                // Written with the invariant culture, and SetLastUpdateCheck parses it back with
                // the same culture.
                regedit.SetValue(LastUpdateCheckKey, LastUpdateCheck.ToString(CultureInfo.InvariantCulture));
                regedit.SetValue(MaxSavedFoldersKey, MaxSavedFolders);
                regedit.SetValue(LastSelectedOptionsTabKey, LastSelectedOptionsTab);
                regedit.SetValue(LastSelectedAccountTypeKey, (int)LastSelectedAccountType);
                // MaxSavedFolders is written first and the join trims LastSelectedFolders to it,
                // so the next load sees at most that many names.
                regedit.SetValue(LastSelectedFoldersKey, JoinSavedFoldersNamesIntoOneString());
                SaveProxy(regedit);

                return true;
            }
            catch (Exception e)
            {
                Logger.ErrorException("Failed to save common settings", e);
                return false;
            }
            finally
            {
                regedit.Close();
            }
        }

        /// <summary>
        /// Turns the NegativeInfinity position and Size.Empty markers into empty strings, so the
        /// next load recreates them. Coordinates are cast to int, so 120.7 is stored as 120 and
        /// loads back as 120.
        /// </summary>
        private void SaveHistorySettings(Regedit regedit)
        {
            if (HistoryFormPosition.X == double.NegativeInfinity || HistoryFormPosition.Y == double.NegativeInfinity)
            {
                regedit.SetValue(HistoryFormPositionKey, "");
            }
            else
            {
                regedit.SetValue(HistoryFormPositionKey, string.Format("{0} {1}", (int)HistoryFormPosition.X, (int)HistoryFormPosition.Y));
            }

            if (HistoryFormSize.Width == double.NegativeInfinity || HistoryFormSize.Height == double.NegativeInfinity)
            {
                regedit.SetValue(HistoryFormSizeKey, "");
            }
            else
            {
                regedit.SetValue(HistoryFormSizeKey, string.Format("{0} {1}", (int)HistoryFormSize.Width, (int)HistoryFormSize.Height));
            }

            if (HistoryListLayout == ListLayout.Unknown)
            {
                regedit.SetValue(HistoryListLayoutKey, "");
            }
            else
            {
                regedit.SetValue(HistoryListLayoutKey, HistoryListLayout.ToString());
            }

            regedit.SetValue(HistoryFormMaximizedKey, HistoryFormMaximized);
        }

        private void SaveLastSelectedFormat(Regedit regedit)
        {
            regedit.SetValue(LastSelectedVideoKey, LastSelectedQuality);
        }

        private void SaveOptionsParameters(Regedit regedit)
        {
            regedit.SetValue(HideToTrayKey, HideToTray);
            regedit.SetValue(ShowPopupsKey, ShowPopups);
            Logger.Info("Options parameters saved successfully");
        }

        private void SavePersistentListFilenames(Regedit regedit)
        {
            regedit.SetValue(DownloaderPersistentListFilenameKey, DownloaderPersistentListFilename);
            regedit.SetValue(MainPersistentListFilenameKey, MainPersistentListFilename);
        }

        private void SaveProxy(Regedit regedit)
        {
            regedit.SetValue(ProxyEnabledKey, ProxyEnabled);
            regedit.SetValue(ProxyAddressKey, Proxy.Address);
            regedit.SetValue(ProxyPortKey, Proxy.Port);
            regedit.SetValue(ProxyAuthorizationRequiredKey, Proxy.AuthorizationRequired);
            regedit.SetValue(ProxyLoginKey, Proxy.Login);
            // The password is stored only as DPAPI-protected bytes, which InitializeProxy
            // unprotects on load.
            regedit.SetValue(ProxyPasswordKey, AccountProtectionExtensionsDPAPI.ProtectByDPAPI(Proxy.Password));
            Logger.Info("Proxy parameters saved successfully");
        }

        private void SaveQueuesParameters(Regedit regedit)
        {
            regedit.SetValue(MaxDownloadSpeedKey, MaxDownloadSpeed);
            regedit.SetValue(MaxDownloadsKey, MaxDownloads);
            regedit.SetValue(MaxDownloadsInPlaylistKey, MaxDownloadsInPlaylist);
            regedit.SetValue(MaxDetectsKey, MaxDetects);
        }

        private void SaveSelectedPlaylistQuality(Regedit regedit)
        {
            string value = LastSelectedPlaylistQuality.GetName();
            regedit.SetValue(LastSelectedPlaylistQualityKey, value);
        }

        /// <summary>
        /// A missing value defaults to today's date, and a value that fails to parse with the
        /// invariant culture also falls back to today, so LastUpdateCheck is set on every call.
        /// </summary>
        private void SetLastUpdateCheck(Regedit regedit)
        {
            DateTime date;
            if (DateTime.TryParse(
                regedit.GetValue(LastUpdateCheckKey, DateTime.Today.ToString()),
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out date))
                LastUpdateCheck = date;
            else LastUpdateCheck = DateTime.Today;
        }
    }
}
