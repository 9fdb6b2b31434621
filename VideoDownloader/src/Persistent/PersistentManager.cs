/*
 * Keeps an in-memory list of IPersistentTask entries and stores it in a single file with
 * BinaryFormatter. Callers add entries with AddTask, and SaveState then replaces the file.
 * LoadState swaps the whole list for the file's contents, but only when the file exists and
 * deserializes without error. ClearAllFiles removes every file in the persistent folder and leaves
 * the in-memory list alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using NLog;
using VideoDownloader.Common.Tools;
using VideoDownloader.Settings;
using VideoDownloader.Tools;

namespace VideoDownloader.Persistent
{
    public class PersistentManager
    {
        private List<IPersistentTask> _persistentTasks;
        private readonly string _persistentListFilename;
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This returns the live list, not a copy. After a successful LoadState it is a different
        /// object, so an earlier reference no longer tracks the manager.
        /// </summary>
        public IList<IPersistentTask> Tasks
        {
            get { return _persistentTasks; }


        }

        public PersistentManager(string persistentListFilename)
        {
            _persistentTasks = new List<IPersistentTask>();
            _persistentListFilename = persistentListFilename;
        }


        public void AddTask(IPersistentTask task)
        {
            _persistentTasks.Add(task);
        }

        public void ClearAllFiles()
        {
            // The folder is created first so that GetFiles does not throw on a missing directory.
            // Each file is then passed to FileOperations.RemoveFile with 500.
            if (!Directory.Exists(UserSettings.DefaultPersistentPath))
            {
                Directory.CreateDirectory(UserSettings.DefaultPersistentPath);
            }

            String[] files = Directory.GetFiles(UserSettings.DefaultPersistentPath);

            for (int i = 0; i < files.Length; i++)
            {
                FileOperations.RemoveFile(files[i], 500);
            }
        }

        /// <summary>
        /// A missing file, or any error while reading or deserializing, leaves the current list
        /// untouched and is only logged.
        /// </summary>
        public void LoadState()
        {
            BinaryFormatter bf = new BinaryFormatter();
            if (!File.Exists(_persistentListFilename))
            {
                _logger.Warn("MainPertsistentList file not found");
                return;
            }

            try
            {
                using (Stream stream = File.Open(_persistentListFilename, FileMode.Open))
                {
                    _persistentTasks = (List<IPersistentTask>)bf.Deserialize(stream);
                }

                _logger.Info("Deserialization completed.");
            }
            catch (Exception)
            {
                _logger.Warn("Deserialization failed. MainPersistentList isn't loaded");
            }
        }

        public void SaveState()
        {
            // The old file is deleted before writing, so if saving then fails the previous state
            // is lost too. A failed delete is only logged, and writing is still attempted.
            if (File.Exists(_persistentListFilename))
            {
                try
                {
                    File.Delete(_persistentListFilename);
                    _logger.Info("Old MainPersistent file removed");
                }
                catch (Exception e)
                {
                    _logger.WarnException("MainPersistent file hasn't been removed", e);
                }
            }

            FilenameTools.EnsureFolder(UserSettings.DefaultFVDPath);
            FilenameTools.EnsureFolder(UserSettings.DefaultPersistentPath);
            FilenameTools.EnsureFolder(_persistentListFilename);

            // Any exception while opening the file or serializing the list is logged and
            // swallowed, so callers get no signal that saving failed.
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                using (Stream stream = File.Open(_persistentListFilename, FileMode.Create))
                {
                    bf.Serialize(stream, _persistentTasks);
                }

                _logger.Info("Task state saved");
            }
            catch (Exception e)
            {
                _logger.WarnException("Cannot save task state", e);
            }
        }
    }
}
