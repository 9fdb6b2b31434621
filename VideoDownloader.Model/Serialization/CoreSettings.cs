using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Microsoft.Win32;
using NLog;
using VideoDownloader.Interface;
using VideoDownloader.Model.Parsing;

namespace VideoDownloader.Model.Serialization
{
    /// <summary>
    /// Settings the download core keeps besides the user's options: the saved site accounts, under
    /// HKCU\&lt;App.config GeneralRegistryPath&gt;\CoreSettings, with each password protected by DPAPI.
    /// </summary>
    public class CoreSettings
    {
        private const string GeneralRegistryKey = "GeneralRegistryPath";
        private const string AccountsCountKey = "AccountsCount";

        /// <summary>The folder for persistent tasks and the playlists history.</summary>
        public static readonly string DefaultFVDPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VideoDownloader");

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Built once, on first use of Instance. Lazy's default mode runs the constructor only once
        /// even when threads race.
        /// </summary>
        private static readonly Lazy<CoreSettings> _instance = new Lazy<CoreSettings>(() => new CoreSettings(GetRegistryPath()));

        private readonly string _registryPath;

        /// <summary>Loads the accounts kept under registryPath\CoreSettings.</summary>
        public CoreSettings(string registryPath)
        {
            // E.g. a configured "Software\VideoDownloader" gives
            // "Software\VideoDownloader\CoreSettings".
            _registryPath = $@"{registryPath}\CoreSettings";
            Accounts = new List<Account>();
            LoadAccounts();
        }

        public static CoreSettings Instance
        {
            get { return _instance.Value; }
        }

        public List<Account> Accounts { get; private set; }

        public bool Save()
        {
            var regedit = new Regedit(_registryPath, RegistryHive.CurrentUser);
            try
            {
                regedit.Open(true);
                // Layout: AccountsCount, then Account{i}Login, Account{i}Site and
                // Account{i}Password (DPAPI bytes) for i from 0. Entries past a shorter new count
                // stay but are never read.
                regedit.SetValue(AccountsCountKey, Accounts.Count);
                for (int i = 0; i < Accounts.Count; i++)
                {
                    regedit.SetValue("Account" + i + "Login", Accounts[i].Login);
                    regedit.SetValue("Account" + i + "Site", (int)Accounts[i].Site);
                    regedit.SetValue("Account" + i + "Password", Accounts[i].Password.ProtectByDPAPI());
                }

                // A failure returns false rather than throwing. Values written before it stay in
                // the registry.
                return true;
            }
            catch (Exception e)
            {
                _logger.ErrorException("Failed to save core settings", e);
                return false;
            }
            finally
            {
                // Closed whether or not writing failed.
                regedit.Close();
            }
        }

        /// <summary>An account whose password cannot be decrypted (another user's data) is skipped.</summary>
        private void LoadAccounts()
        {
            var regedit = new Regedit(_registryPath, RegistryHive.CurrentUser);
            try
            {
                // Read-only: a missing key is not created, the count reads as 0, and no accounts
                // load.
                regedit.Open(false);
                int count = regedit.GetValue(AccountsCountKey, 0);
                for (int i = 0; i < count; i++)
                {
                    // Each account has its own try, so one unreadable entry skips only itself.
                    try
                    {
                        // Decrypted first, so a password that fails adds nothing for this index.
                        string password = regedit.GetValue("Account" + i + "Password", new byte[0]).UnprotectByDPAPI();
                        Accounts.Add(new Account(
                            regedit.GetValue("Account" + i + "Login", string.Empty),
                            password,
                            (SiteID)regedit.GetValue("Account" + i + "Site", 0)));
                    }
                    catch (Exception e)
                    {
                        _logger.WarnException("Saved account " + i + " could not be read", e);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.ErrorException("Failed to load core settings", e);
            }
            finally
            {
                regedit.Close();
            }
        }

        private static string GetRegistryPath()
        {
            try
            {
                return new AppSettingsReader().GetValue(GeneralRegistryKey, typeof(string)).ToString();
            }
            catch (Exception e)
            {
                _logger.Warn("No registry path configured: {0}", e.Message);
                // The failure is logged as a warning and never thrown.
                return string.Empty;
            }
        }
    }
}
