using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using NLog;
using VideoDownloader.Common.Commands;
using VideoDownloader.Interface;
using VideoDownloader.Model;
using VideoDownloader.Model.Automation;
using VideoDownloader.Model.Download;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Model.TaskParameter;
using VideoDownloader.Services;
using VideoDownloader.Settings;
using Localization = VideoDownloader.Resources.Resources;

namespace VideoDownloader.ViewModels
{
    /// <summary>
    /// Dialog model for downloading a playlist or channel: which of its videos, in which size
    /// preset and into which folder. Videos already in the folder this playlist went to last time
    /// are listed apart and left unchecked.
    /// </summary>
    public class PlaylistSelectViewModel : BaseQualitySelectViewModel
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly AbstractInfo _playlistInfo;
        private readonly IPlaylistXmlReader _playlistXmlReader;
        private IQualitySelectComboboxItemViewModel _selectedQuality;
        private DelegateCommand<string> _sortEarlyDownloadedVideosCommand;
        private DelegateCommand<string> _sortVideosCommand;

        public PlaylistSelectViewModel(AbstractInfo playlistInfo, IUserSettings settings,
            ObservableCollection<IQualitySelectComboboxItemViewModel> qualities, IPlaylistXmlReader playlistXmlReader)
            : base(settings)
        {
            _playlistInfo = playlistInfo;
            _playlistXmlReader = playlistXmlReader;
            // A null or empty title falls back to the Untitled resource, and the output name is
            // built from that same title.
            Title = string.IsNullOrEmpty(playlistInfo.m_title) ? Localization.Untitled : playlistInfo.m_title;
            SetOutputName(Title);
            Qualities = qualities;
            // Picks the preset used last time if it is still offered, else the first one. It is
            // null only when qualities is empty, and then ChooseLink gives no links.
            _selectedQuality = qualities.FirstOrDefault(item => item.Quality == settings.LastSelectedPlaylistQuality) ??
                               qualities.FirstOrDefault();
            // The collections and the preset must exist before FillVideoLists, because the Checked
            // handler it attaches reads both.
            Videos = new ObservableCollection<SingleVideoInfoWithBoolProperty>();
            EarlyDownloadedVideos = new ObservableCollection<SingleVideoInfoWithBoolProperty>();
            FillVideoLists();
            InitializeOutputFiles();
            SetLastAction();
        }

        public ObservableCollection<SingleVideoInfoWithBoolProperty> EarlyDownloadedVideos { get; private set; }

        public bool IsAllChecked
        {
            // An empty Videos reads as not all checked. EarlyDownloadedVideos is never counted
            // here, and the setter never touches it.
            get { return Videos.Count > 0 && Videos.All(video => video.Checked); }
            set
            {
                foreach (var video in Videos)
                {
                    video.Checked = value;
                }
            }
        }

        public ObservableCollection<IQualitySelectComboboxItemViewModel> Qualities { get; private set; }

        public IQualitySelectComboboxItemViewModel SelectedQuality
        {
            get { return _selectedQuality; }
            set
            {
                // A null value is ignored, so a cleared combobox keeps the last preset.
                // Re-selecting the same preset recomputes nothing.
                if (_selectedQuality == value || value == null)
                {
                    return;
                }

                // The field is set first because FillSizes and UpdateEstimatedVideoSize both read
                // SelectedQuality.
                _selectedQuality = value;
                FillSizes();
                UpdateEstimatedVideoSize();
                OnPropertyChanged("SelectedQuality");
            }
        }

        public ICommand SortEarlyDownloadedVideosCommand
        {
            get
            {
                return _sortEarlyDownloadedVideosCommand ??
                       (_sortEarlyDownloadedVideosCommand = new DelegateCommand<string>(order => Sort(EarlyDownloadedVideos, order)));
            }
        }

        /// <summary>
        /// Takes the order as its parameter: Date (newest first), Name, Duration or Popularity (most
        /// viewed first).
        /// </summary>
        public ICommand SortVideosCommand
        {
            get { return _sortVideosCommand ?? (_sortVideosCommand = new DelegateCommand<string>(order => Sort(Videos, order))); }
        }

        public ObservableCollection<SingleVideoInfoWithBoolProperty> Videos { get; private set; }

        private string PlaylistId
        {
            // This key is used both to read the earlier folder and to store the new one, so both
            // sides must use the same rule. It is the video ID, else the URL, else an empty
            // string.
            get { return (string.IsNullOrEmpty(_playlistInfo.m_videoID) ? _playlistInfo.m_url : _playlistInfo.m_videoID) ?? string.Empty; }
        }

        public override bool IsSingleVideo()
        {
            return false;
        }

        protected override bool DownloadCanExecute()
        {
            return CheckedVideos().Any();
        }

        /// <summary>
        /// Builds the playlist task's parameters from the checked videos with their link in the
        /// chosen preset (none for a video the list gave without links: its task opens it and takes
        /// the preset's link then), remembers the preset, the folder and where this playlist went,
        /// and closes.
        /// </summary>
        protected override void DownloadExecute()
        {
            var videoQualityInfoMap = new Dictionary<SingleVideoInfo, QualityInfo>();
            foreach (var video in CheckedVideos())
            {
                // The indexer lets a video that equals one already added replace it instead of
                // throwing. The value is null for a video without links.
                videoQualityInfoMap[video.Info] = ChooseQuality(video.Info);
            }

            // Nothing checked: the dialog stays open and nothing is saved.
            if (videoQualityInfoMap.Count == 0)
            {
                return;
            }

            string folder = OutputFile.FilePath;
            // Without a known link, the presets' format (MP4).
            QualityInfo known = videoQualityInfoMap.Values.FirstOrDefault(quality => quality != null);
            var info = new TaskInfo(_playlistInfo.m_url, Title,
                TimeSpan.FromSeconds(videoQualityInfoMap.Keys.Sum(video => video.m_duration)), folder,
                known == null ? OutputType.MP4 : OutputType.FromVideoFormat(known.m_formatType), _playlistInfo.m_siteID);
            var result = new PlaylistSelectionResult(
                new PlaylistTaskParameters(info, videoQualityInfoMap) { Quality = SelectedQuality.Quality });

            // The preset is remembered before the dictionary write. A failed write is only logged
            // and does not stop the download.
            Settings.LastSelectedPlaylistQuality = SelectedQuality.Quality;
            try
            {
                _playlistXmlReader.AddPlaylistToPlaylistDictionary(PlaylistId, folder);
            }
            catch (Exception e)
            {
                _logger.WarnException("Playlist folder not remembered", e);
            }

            SaveTypeAndFolders();
            SetViewClosedByRequest();
            RequestClose.Execute(result);
        }

        protected override void FillSizes()
        {
            // Both lists get sizes, so an already downloaded video shows one too. A video without
            // a link shows 0.
            foreach (var video in Videos.Concat(EarlyDownloadedVideos))
            {
                Link link = ChooseLink(video.Info);
                video.Size = link == null ? 0 : link.Size;
            }
        }

        protected override bool IsNothingSelected()
        {
            return !CheckedVideos().Any();
        }

        protected override void UpdateBrushes()
        {
        }

        protected override void UpdateCollection()
        {
        }

        protected override void UpdateEstimatedVideoSize()
        {
            // Videos without a link add nothing to the estimate.
            EstimatedVideoSize = new OutputSizeEstimator().VideoSize(
                CheckedVideos().Select(video => ChooseLink(video.Info)).Where(link => link != null).ToArray());
        }

        /// <summary>
        /// The videos of each kind of list a site parser returns.
        /// </summary>
        private static IEnumerable<SingleVideoInfo> GetVideos(AbstractInfo info)
        {
            // The check order decides the list for a type that matches more than one of these. A
            // single video becomes a one-item list, and anything else gives empty lists.
            if (info is ListVideoInfo)
            {
                return ((ListVideoInfo)info).m_videoInfo;
            }

            if (info is UserChannelInfo)
            {
                return ((UserChannelInfo)info).m_videoInfo.m_videoInfo;
            }

            if (info is FullEpisodeInfo)
            {
                return ((FullEpisodeInfo)info).m_videoInfo;
            }

            if (info is ListListVideoInfo)
            {
                // The sublists' videos are joined in sublist order.
                return ((ListListVideoInfo)info).m_listInfo.SelectMany(list => list.m_videoInfo);
            }

            return info is SingleVideoInfo ? new[] { (SingleVideoInfo)info } : new SingleVideoInfo[0];
        }

        private IEnumerable<SingleVideoInfoWithBoolProperty> CheckedVideos()
        {
            return Videos.Concat(EarlyDownloadedVideos).Where(video => video.Checked);
        }

        /// <summary>
        /// The video's link in the preset, by the rule a playlist task takes it with; null for a
        /// video without links.
        /// </summary>
        private Link ChooseLink(SingleVideoInfo video)
        {
            if (video.VideoLink == null || SelectedQuality == null)
            {
                return null;
            }

            return AutomationQualitySelector.SelectLink(video.VideoLink.Select(quality => new Link(quality,
                TimeSpan.FromSeconds(video.m_duration))), AutomationQualitySelector.GetMaxHeight(SelectedQuality.Quality));
        }

        private QualityInfo ChooseQuality(SingleVideoInfo video)
        {
            Link link = ChooseLink(video);
            return link == null ? null : link.DownloadInfo;
        }

        private void FillVideoLists()
        {
            string earlierFolder;
            // For a playlist not seen before, earlierFolder stays null. Every video then lands in
            // Videos, checked.
            _playlistXmlReader.GetPlaylistDictionary().TryGetValue(PlaylistId, out earlierFolder);
            foreach (SingleVideoInfo info in GetVideos(_playlistInfo))
            {
                var video = new SingleVideoInfoWithBoolProperty(info);
                video.PropertyChanged += VideoPropertyChanged;
                string downloadedFile = FindDownloadedFile(earlierFolder, info);
                if (downloadedFile != null)
                {
                    video.OutputPath = downloadedFile;
                    EarlyDownloadedVideos.Add(video);
                }
                else
                {
                    // New videos start checked. Already downloaded ones stay unchecked unless the
                    // user picks them.
                    video.Checked = true;
                    Videos.Add(video);
                }
            }
        }

        /// <summary>
        /// The file a video was written to in the playlist's earlier folder, under the name the
        /// playlist download gives it, whatever its extension; null when there is none.
        /// </summary>
        private static string FindDownloadedFile(string folder, SingleVideoInfo info)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return null;
            }

            // The extension is replaced by ".*", so a file with any extension matches. Only the
            // name part is used, since GetFiles takes the folder separately.
            string pattern = Path.GetFileName(DownloadFiles.OutputFileName(folder, info.m_title, ".*"));
            // If several files match, the first one GetFiles returns is used.
            return Directory.GetFiles(folder, pattern).FirstOrDefault();
        }

        private static void Sort(ObservableCollection<SingleVideoInfoWithBoolProperty> videos, string order)
        {
            List<SingleVideoInfoWithBoolProperty> sorted;
            switch (order)
            {
                case "Date":
                    sorted = videos.OrderByDescending(video => video.CreationDate).ToList();
                    break;
                case "Duration":
                    sorted = videos.OrderBy(video => video.DurationTimeSpan).ToList();
                    break;
                case "Popularity":
                    sorted = videos.OrderByDescending(video => video.Views).ToList();
                    break;
                // "Name", null and any unknown order all sort by name, ignoring case in the
                // current culture.
                default:
                    sorted = videos.OrderBy(video => video.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
                    break;
            }

            // Items are moved in place, so bindings keep the same objects. Before step i,
            // positions 0 to i-1 already hold sorted[0..i-1], so IndexOf finds sorted[i] at i or
            // later.
            for (int i = 0; i < sorted.Count; i++)
            {
                videos.Move(videos.IndexOf(sorted[i]), i);
            }
        }

        private void VideoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Checked changes the estimate and the select-all box.
            if (e.PropertyName != "Checked")
            {
                return;
            }

            UpdateEstimatedVideoSize();
            OnPropertyChanged("IsAllChecked");
        }
    }
}
