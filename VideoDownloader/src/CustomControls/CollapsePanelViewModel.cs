/*
 * A view model for a panel where the user picks a speed limit and a download count limit. Each
 * choice is written into the DownloadManager singleton, which also supplies the option lists and
 * reports whether each limit is active. The label and visibility properties read the manager on
 * every get. When the manager reports that either option collection changed, every dependent
 * property is announced again so bound controls refresh.
 */
using VideoDownloader.Common.ViewModels;
using System.Collections.ObjectModel;
using VideoDownloader.TaskManagers;
using VideoDownloader.Services;
using VideoDownloader.Resources;

namespace VideoDownloader.CustomControls
{
    public class CollapsePanelViewModel : ViewModelBase
    {
        private ObservableCollection<string> _speedLimitItemSource;
        private ObservableCollection<string> _downloadLimitItemSource;
        /// <summary>
        /// Holds the chosen count limit as a string. It starts null, so the constructor's first
        /// assignment gets past the equality check unless the manager's value is itself null.
        /// </summary>
        private string _currentCountLimit;

        public string SelectedCount
        {
            get
            {
                return _currentCountLimit;
            }
            set
            {
                if (_currentCountLimit == value || value == null)
                    return;
                _currentCountLimit = value;
                // The list is fetched again before the new value is written to the manager. The
                // label and unlimited flag are then announced again, because both derive from the
                // manager.
                DownloadLimitItemSource = DownloadManager.Instance.GetDownloadsCountList();
                DownloadManager.Instance.MaxDownloadsString = _currentCountLimit;
                OnPropertyChanged("SelectedItemValueCountLimit");
                OnPropertyChanged("IsDownloadsCountUnlimited");
            }
        }

        public string SelectedSpeed
        {
            get
            {
                // There is no backing field here; the manager's string is the only store, so the
                // getter always shows its current value.
                return DownloadManager.Instance.MaxSpeedString;
            }
            set
            {
                if (DownloadManager.Instance.MaxSpeedString == value || value == null)
                    return;
                DownloadManager.Instance.MaxSpeedString = value;
                // Unlike the count list, the speed list is built from the value just chosen.
                SpeedLimitItemSource = DownloadManager.Instance.GetSpeedList(value);
                OnPropertyChanged("SelectedItemValueSpeedLimit");
                OnPropertyChanged("IsSpeedUnlimited");
            }
        }

        public ObservableCollection<string> DownloadLimitItemSource
        {
            get
            {
                return _downloadLimitItemSource;
            }
            set
            {
                if (_downloadLimitItemSource == value)
                    return;

                _downloadLimitItemSource = value;
                OnPropertyChanged("DownloadLimitItemSource");
            }
        }

        public ObservableCollection<string> SpeedLimitItemSource
        {
            get
            {
                return _speedLimitItemSource;
            }
            set
            {
                if (_speedLimitItemSource == value)
                    return;

                _speedLimitItemSource = value;
                OnPropertyChanged("SpeedLimitItemSource");
            }
        }

        public string SelectedItemValueCountLimit
        {
            get
            {
                if (!DownloadManager.Instance.IsMaxDownloadsLimited())
                {
                    return SelectedCount;
                }
                else
                {
                    // This compares strings, so only exactly "1" takes the singular; "3" gives "3
                    // " followed by the plural word.
                    if (DownloadManager.Instance.MaxDownloadsString == "1")
                    {
                        return DownloadManager.Instance.MaxDownloadsString + " " + Resources.Resources.Video;
                    }
                    else
                    {
                        return DownloadManager.Instance.MaxDownloadsString + " " + Resources.Resources.Videos;
                    }
                }
            }
        }

        /// <summary>
        /// The red indicator follows the speed limit and the green one follows the download count
        /// limit.
        /// </summary>
        public bool RedSquareVisible
        {
            get
            {
                return DownloadManager.Instance.IsMaxSpeedLimited();
            }
        }
        public bool GreenSquareVisible
        {
            get
            {
                return DownloadManager.Instance.IsMaxDownloadsLimited();
            }
        }

        public bool IsSpeedUnlimited
        {
            get
            {
                return !DownloadManager.Instance.IsMaxSpeedLimited();
            }
        }

        public bool IsDownloadsCountUnlimited
        {
            get
            {
                return !DownloadManager.Instance.IsMaxDownloadsLimited();
            }
        }

        public CollapsePanelViewModel()
        {
            // SelectedSpeed receives the manager's own value, so its setter stops at the equality
            // check and builds no list. That is why SpeedLimitItemSource is fetched separately
            // below.
            SelectedSpeed = DownloadManager.Instance.MaxSpeedString;
            // SelectedCount does pass its check here because the field starts null. It fetches
            // DownloadLimitItemSource and writes the same value back to the manager.
            SelectedCount = DownloadManager.Instance.MaxDownloadsString;

            DownloadManager.Instance.SpeedCollectionChanged +=new DynamicSpeedLimitList.CollectionChangedEventHandler(CollectionChanged);
            DownloadManager.Instance.DownloadsCountCollectionChanged += new DynamicSpeedLimitList.CollectionChangedEventHandler(CollectionChanged);

            SpeedLimitItemSource = DownloadManager.Instance.GetSpeedList();
        }

        /// <summary>
        /// Only change notifications are raised again; the two item-source properties return their
        /// cached fields, while the other properties query the manager afresh.
        /// </summary>
        void CollectionChanged()
        {
            OnPropertyChanged("SpeedLimitItemSource");
            OnPropertyChanged("DownloadLimitItemSource");
            OnPropertyChanged("SelectedItemValueSpeedLimit");
            OnPropertyChanged("SelectedItemValueCountLimit");
            OnPropertyChanged("SelectedSpeed");
            OnPropertyChanged("SelectedCount");
            OnPropertyChanged("IsSpeedUnlimited");
            OnPropertyChanged("IsDownloadsCountUnlimited");
        }

    }
}
