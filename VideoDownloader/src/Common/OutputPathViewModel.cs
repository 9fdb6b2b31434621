using System.IO;
using VideoDownloader.Common.ViewModels;

namespace VideoDownloader.Common
{
    /// <summary>
    /// One output choice: a folder and the file name to write into it.
    /// </summary>
    public class OutputPathViewModel : ViewModelBase
    {
        private string _fileName;

        public OutputPathViewModel(string fileName, string directory)
        {
            // Nulls become empty strings so Path.Combine in FilePath never receives null.
            _fileName = fileName ?? string.Empty;
            Directory = directory ?? string.Empty;
        }

        public string Directory { get; private set; }

        public string DisplayFilePath
        {
            get { return FilePath; }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName == value)
                {
                    return;
                }

                _fileName = value ?? string.Empty;
                OnPropertyChanged("FileName");
                // FilePath and DisplayFilePath are derived from the name, so bindings to them are
                // notified too.
                OnPropertyChanged("FilePath");
                OnPropertyChanged("DisplayFilePath");
            }
        }

        public string FilePath
        {
            // For example, C:\Videos and a.mp4 give C:\Videos\a.mp4. An empty directory gives just
            // the name.
            get { return Path.Combine(Directory, _fileName); }
        }
    }
}
