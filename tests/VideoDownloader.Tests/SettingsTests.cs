using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using VideoDownloader.Interface;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Model.Serialization;
using Xunit;

namespace VideoDownloader.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own key, which Dispose
        /// deletes.
        /// </summary>
        private readonly string m_path = @"Software\VideoDownloaderTests\" + Guid.NewGuid().ToString("N");

        [Fact]
        public void RegeditReadsBackEachKindOfValueAfterClose()
        {
            var regedit = new Regedit(m_path + @"\UserSettings", RegistryHive.CurrentUser);
            regedit.Open(true);
            regedit.SetValue("Folder", @"C:\Videos");
            regedit.SetValue("MaxDownloads", 3);
            regedit.SetValue("HideToTray", true);
            regedit.SetValue("ProxyPassword", new byte[] { 1, 2, 3 });
            // Closing and reopening through a new instance makes the reads come from the registry
            // rather than from the open key.
            regedit.Close();

            var reread = new Regedit(m_path + @"\UserSettings", RegistryHive.CurrentUser);
            reread.Open(false);
            Assert.Equal(@"C:\Videos", reread.GetValue("Folder", string.Empty));
            Assert.Equal(3, reread.GetValue("MaxDownloads", 0));
            Assert.True(reread.GetValue("HideToTray", false));
            Assert.Equal(new byte[] { 1, 2, 3 }, reread.GetValue("ProxyPassword", new byte[0]));
            // A missing name yields the default passed in.
            Assert.Equal(5, reread.GetValue("Missing", 5));
            reread.Close();
        }

        [Fact]
        public void SavedAccountsComeBackWithTheirPasswordsStoredProtected()
        {
            var settings = new CoreSettings(m_path);
            settings.Accounts.Add(new Account("user", "secret-word", SiteID.YouTube));
            Assert.True(settings.Save());

            var reloaded = new CoreSettings(m_path);
            // This relies on Account comparing by value.
            Assert.Equal(new[] { new Account("user", "secret-word", SiteID.YouTube) }, reloaded.Accounts);

            var regedit = new Regedit(m_path + @"\CoreSettings", RegistryHive.CurrentUser);
            regedit.Open(false);
            byte[] stored = regedit.GetValue("Account0Password", new byte[0]);
            regedit.Close();
            Assert.NotEmpty(stored);
            // The stored bytes must not show the password as either UTF-8 or UTF-16 text.
            Assert.DoesNotContain("secret-word", Encoding.UTF8.GetString(stored));
            Assert.DoesNotContain("secret-word", Encoding.Unicode.GetString(stored));
        }

        public void Dispose()
        {
            // false: no exception if the test never created the key.
            Registry.CurrentUser.DeleteSubKeyTree(m_path, false);
        }
    }
}
