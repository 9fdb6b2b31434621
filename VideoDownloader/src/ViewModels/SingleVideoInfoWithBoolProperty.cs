/*
 * Wraps a SingleVideoInfo for display in a list. It exposes the video's fields read-only and adds
 * a checkbox state and a size value, both of which raise change notifications. It also offers a
 * command that shows the downloaded file in Windows Explorer. OutputPath is write-only and is read
 * only by that command, so the command does nothing until a path has been set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using VideoDownloader.Common.Commands;
using VideoDownloader.Common.ViewModels;
using VideoDownloader.Interface;

namespace VideoDownloader.ViewModels
{
    public class SingleVideoInfoWithBoolProperty : ViewModelBase
    {
        private readonly SingleVideoInfo _info;
        private bool _checked;
        private double _size;
        private ICommand _showDownloadedItemInFolder;
        private string _outputPath;

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                {
                    return;
                }
                _checked = value;
                // Notification is raised only on an actual change, so rebinding the same value
                // does not trigger listeners.
                OnPropertyChanged("Checked");
            }
        }

        public DateTime CreationDate
        {
            get
            {
                return _info.m_date;
            }
        }

        public TimeSpan DurationTimeSpan
        {
            get
            {
                // The stored duration is taken as seconds: 90 gives 00:01:30.
                return TimeSpan.FromSeconds(_info.m_duration);
            }
        }

        public SingleVideoInfo Info
        {
            get
            {
                return _info;
            }
        }

        public string Name
        {
            get { return _info.m_title; }
        }

        public string OutputPath
        {
            set { _outputPath = value; }
        }

        public ICommand ShowDownloadedItemInFolder
        {
            get
            {
                // Created on first access and reused afterwards, so bindings always get the same
                // command instance.
                return _showDownloadedItemInFolder ??
                       (_showDownloadedItemInFolder = new DelegateCommand(ShowDownloadedItemInFolderExecute));
            }
        }

        public double Size
        {
            get { return _size; }
            set
            {
                // Exact double comparison; any different value, however close, counts as a change
                // and notifies.
                if (_size == value)
                {
                    return;
                }
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        public string Tooltip
        {
            get
            {
                return _info.m_description;
            }
        }

        public string Url
        {
            get
            {
                return _info.m_url;
            }
        }

        public int Views
        {
            get
            {
                return Info.m_views;
            }
        }

        public SingleVideoInfoWithBoolProperty(SingleVideoInfo info)
        {
            _info = info;
            _outputPath = string.Empty;
        }

        private void ShowDownloadedItemInFolderExecute()
        {
            string path;
            if (File.Exists(_outputPath))
            {
                // The /select switch opens the containing folder with the file highlighted; the
                // full path is quoted so that spaces in it survive as one argument.
                path = "/select, \"" + Path.GetFullPath(_outputPath) + "\"";
            }
            else
            {
                // When the file is absent, Explorer opens its folder instead; nothing happens if
                // no path was set yet or that folder does not exist.
                if (string.IsNullOrEmpty(_outputPath))
                {
                    return;
                }
                string folder = Path.GetDirectoryName(_outputPath);
                if (folder != null && !Directory.Exists(folder))
                {
                    return;
                }
                path = folder;
            }

            // Explorer receives either the /select argument or the bare folder path built above.
            Process.Start("explorer.exe", path);
        }
    }
}
