using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;

namespace VideoDownloader.Common
{
    /// <summary>
    /// Main window placement between runs, kept in an XML file in the user's local application
    /// data, in a folder named after the program assembly. It is read on first use; MainView
    /// updates it as the window moves and resizes and saves it when the window closes.
    /// </summary>
    public class ApplicationSettings
    {
        private static ApplicationSettings _instance;

        public static Assembly ProgramAssembly { get; set; }

        public static ApplicationSettings Instance
        {
            get { return _instance ?? (_instance = Load()); }
        }

        public bool IsMaximized { get; set; }

        public Point MainViewPosition { get; set; }

        public Size MainViewSize { get; set; }

        private static string SettingsPath
        {
            get
            {
                string programName = (ProgramAssembly ?? Assembly.GetEntryAssembly()).GetName().Name;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    programName, "ApplicationSettings.xml");
            }
        }

        private static ApplicationSettings Load()
        {
            try
            {
                using (Stream stream = File.OpenRead(SettingsPath))
                {
                    return (ApplicationSettings)new XmlSerializer(typeof(ApplicationSettings)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                // No file yet, or an unreadable one: the window starts with its defaults.
                return new ApplicationSettings();
            }
        }

        public void Save()
        {
            try
            {
                string path = SettingsPath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (Stream stream = File.Create(path))
                {
                    new XmlSerializer(typeof(ApplicationSettings)).Serialize(stream, this);
                }
            }
            catch (Exception)
            {
                // A failed write keeps the placement saved last time.
            }
        }
    }
}
