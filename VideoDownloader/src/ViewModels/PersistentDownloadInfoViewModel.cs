/*
 * Display model for one saved download entry, holding its site icon, title and queue position. It
 * offers lazily built commands to open the entry's URL in the default browser and to remove the
 * entry from its owning collection. CreateViewModel turns the entry back into a live task view
 * model through the factory it was given.
 */
using System;
using System.Windows.Input;

using NLog;

using VideoDownloader.Common.ViewModels;
using VideoDownloader.Common.Commands;
using VideoDownloader.Persistent;
using VideoDownloader.ViewModels;
using Timer = System.Timers.Timer;

using System.Diagnostics;
using System.Windows;
using System.Drawing;

namespace VideoDownloader.ViewModels
{
    public class PersistentDownloadInfoViewModel
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IPersistentInfoCollection _persistentInfoCollection;
        private readonly Func<ITaskViewModel> _taskViewModelCreator;
        private readonly string _url;

        private DelegateCommand _openInBrowserCommand;
        private DelegateCommand _removeCommand;

        /// <summary>
        /// When no queue position is passed it defaults to -1. The factory delegate is stored, not
        /// called, until CreateViewModel.
        /// </summary>
        internal PersistentDownloadInfoViewModel(
            IPersistentInfoCollection persistentInfoCollection,
            Bitmap siteIcon,
            string title,
            string url,
            Func<ITaskViewModel> taskViewModelCreator,
            int queuePosition = -1)
        {
            this._persistentInfoCollection = persistentInfoCollection;
            this.SiteIcon = siteIcon;
            this.Title = title;
            this._url = url;
            this._taskViewModelCreator = taskViewModelCreator;
            this.QueuePosition = queuePosition;
        }
        public ICommand OpenInBrowserCommand
        {
            // Created on first access and reused afterwards.
            get { return this._openInBrowserCommand ?? (this._openInBrowserCommand = new DelegateCommand(this.OpenInBrowserExecute)); }
        }
        public int QueuePosition { get; private set; }

        public ICommand RemoveCommand
        {
            get { return this._removeCommand ?? (this._removeCommand = new DelegateCommand(this.RemoveExecute)); }
        }


        public Bitmap SiteIcon { get; private set; }
        /// <summary>
        /// Unlike the other properties, Task can be set from outside after construction.
        /// </summary>
        public IPersistentTask Task { get; set; }


        public string Title { get; private set; }
        public ITaskViewModel CreateViewModel()
        {
            // Calls the stored factory each time, so whether a new view model is returned depends
            // on that factory.
            return this._taskViewModelCreator();
        }
        private void OpenInBrowserExecute()
        {
            // A null, empty or whitespace URL is ignored.
            if (string.IsNullOrWhiteSpace(this._url))
            {
                return;
            }

            try
            {
                System.Diagnostics.Process.Start(this._url);
            }
            catch (Exception ex)
            {
                // A failure to launch the browser is logged at Info level and not rethrown.
                this._logger.InfoException("Openning url in browser failed.", ex);
            }
        }

        private void RemoveExecute()
        {
            // Asks the owning collection to remove this exact instance.
            this._persistentInfoCollection.Remove(this);
        }
    }
}
