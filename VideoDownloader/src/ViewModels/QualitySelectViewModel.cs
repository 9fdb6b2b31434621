/*
 * Backs the dialog for choosing one download quality among the links offered for a video or a
 * collection. The constructor sorts the links largest first and restores the quality picked last
 * time from user settings, falling back to the first link. It then derives the size estimate,
 * output names and highlighting from that choice. Each later change of SelectedLink re-runs those
 * updates. On download the choice becomes a VideoSelectionResult and is checked for free space;
 * only with enough space are the settings saved and the dialog closed with that result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using NLog;
using VideoDownloader.Common.Mediator;
using VideoDownloader.Common.Tools;
using VideoDownloader.Enums;
using VideoDownloader.Interface;
using VideoDownloader.Model;
using VideoDownloader.Model.Parsing;
using TaskParameter = VideoDownloader.Model.TaskParameter;
using VideoDownloader.Resources;
using VideoDownloader.Services;
using VideoDownloader.Settings;
using VideoDownloader.Tools;

namespace VideoDownloader.ViewModels
{
    public class QualitySelectViewModel : BaseQualitySelectViewModel
    {
        #region fields

        private static readonly Logger _logger;
        private readonly bool _isSingleVideo;
        private readonly AbstractInfo _videoInfo;
        private TimeSpan _duration;
        private Link _selectedLink;
        private readonly Brush _grayBrush = Brushes.Gray;
        private readonly Brush _redBrush = new SolidColorBrush(Color.FromRgb(190, 40, 5));
        private double _firstColumnWidth;
        private bool _showVideoSize;

        #endregion

        #region constructor

        static QualitySelectViewModel()
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        public QualitySelectViewModel(AbstractInfo videoInfo,
            List<Link> links, TimeSpan duration)
            : base(UserSettings.Instance)
        {
            _videoInfo = videoInfo;
            // True only when the info is a SingleVideoInfo; UpdateExtension reads it, so output
            // extensions follow the chosen link only for a single video.
            _isSingleVideo = _videoInfo is SingleVideoInfo;

            // A null or empty title falls back to the Untitled resource, and the same text seeds
            // the output name.
            Title = string.IsNullOrEmpty(videoInfo.m_title) ? Resources.Resources.Untitled : videoInfo.m_title;
            SetOutputName(Title);
            _duration = duration;

            // The width arrives from FrameworkMessage mediator messages as an object and is
            // unboxed to double, so the payload has to be a boxed double for the cast to succeed.
            Mediator<ViewModelMessage>.Instance.Register(width => FirstColumnWidth = (double)width, ViewModelMessage.FrameworkMessage);

            // Order matters: OriginalLinks must be filled before SetLastSelectedLink searches it.
            // Setting SelectedLink there already runs the extension, size and brush updates. The
            // following size update returns early when there are no links.
            InitializeOriginalLinks(links);
            InitializeOutputFiles();
            SetLastSelectedLink();
            UpdateEstimatedVideoSize();
            SetLastAction();
        }

        #endregion

        #region properties

        public string Duration
        {
            get { return _duration.ToString(); }
        }

        public double FirstColumnWidth
        {
            get { return _firstColumnWidth; }
            set
            {
                if (_firstColumnWidth == value)
                {
                    return;
                }

                _firstColumnWidth = value;
                OnPropertyChanged("FirstColumnWidth");
            }
        }

        public ObservableCollection<Link> OriginalLinks { get; private set; }

        public VideoSelectionResult Result { get; private set; }

        public Link SelectedLink
        {
            get { return _selectedLink; }
            set
            {
                // Assigning null still raises the notification but skips the updates, because
                // UpdateExtension and UpdateBrushes dereference SelectedLink.
                if (_selectedLink == value)
                {
                    return;
                }

                _selectedLink = value;

                if (value != null)
                {
                    UpdateExtension();
                    UpdateEstimatedVideoSize();
                    UpdateBrushes();
                }

                OnPropertyChanged("SelectedLink");
            }
        }

        public bool ShowVideoSize
        {
            get { return _showVideoSize; }
            set
            {
                if (_showVideoSize == value)
                {
                    return;
                }

                _showVideoSize = value;
                OnPropertyChanged("ShowVideoSize");
            }
        }

        #endregion

        #region overridden

        protected override bool DownloadCanExecute()
        {
            return true;
        }

        protected override void DownloadExecute()
        {
            OutputType outputType = GetOutputType();
            string outputPath = FilenameTools.AddIndexToExistingFile(OutputFile.FilePath);
            // Result is built before the check because the checker is constructed from it. It is
            // cleared only when construction throws; after a low-space outcome it stays set while
            // the dialog remains open.
            Result = new VideoSelectionResult(_videoInfo, SelectedLink, outputPath, outputType, _duration,
                TaskParameter.PersistentParameters.NotPersistent);

            // If the checker cannot be built, the reason is shown, the choice is dropped and the
            // dialog stays open.
            FreeSpaceChecker checker;
            try
            {
                checker = new FreeSpaceChecker(Result, SelectedLink);
            }
            catch (Exception ex)
            {
                _logger.WarnException("Argument exception", ex);
                Result = null;
                DravotoDialog.Show("Invalid output path", ex.Message);
                return;
            }

            FreeSpaceCheckingResult result = checker.Check();

            // Only EnoughFreeSpace saves settings and closes the dialog. The two low-space
            // outcomes show a message and leave the dialog open, and any other value does nothing.
            switch (result)
            {
                case FreeSpaceCheckingResult.EnoughFreeSpace:
                    {
                        // Settings are written before RequestClose, so they are stored by the time
                        // the caller receives the result.
                        SaveTypeAndFolders();
                        SaveSelectedQuality();
                        SetViewClosedByRequest();
                        RequestClose.Execute(Result);
                        break;
                    }
                case FreeSpaceCheckingResult.NoFreeSpaceOnOutputPath:
                    {
                        DravotoMessager.ShowMessageNoFreeSpaceOnOutputPath();
                        break;
                    }
                case FreeSpaceCheckingResult.NoFreeSpaceOnTempPath:
                    {
                        DravotoMessager.ShowMessageNoFreeSpaceOnTempPath();
                        break;
                    }
            }
        }

        protected override void FillSizes()
        {
        }

        protected override string GetExtensionForDialog()
        {
            return SelectedLink.GetExtension();
        }

        private OutputType GetOutputType()
        {
            return OutputType.FromVideoFormat(_selectedLink.VideoType);
        }

        private void InitializeOriginalLinks(List<Link> links)
        {
            OriginalLinks = new ObservableCollection<Link>();
            // True when at least one link carries a non-empty VideoSize; an empty list gives
            // false.
            ShowVideoSize = links.Any(link => link.VideoSize != VideoSize.Empty);

            // Sorts the caller's list in place, descending by Size because the comparison is
            // reversed: sizes 10, 30, 20 become 30, 20, 10.
            links.Sort((first, second) => second.Size.CompareTo(first.Size));

            foreach (Link link in links)
            {
                OriginalLinks.Add(link);
            }
        }

        protected override bool IsNothingSelected()
        {
            return SelectedLink == null;
        }

        public override bool IsSingleVideo()
        {
            return _isSingleVideo;
        }

        private void SaveSelectedQuality()
        {
            UserSettings.Instance.LastSelectedQuality = SelectedLink.DownloadInfo.m_qualityID;
        }

        private void SetLastSelectedLink()
        {
            int lastSelectedQuality = UserSettings.Instance.LastSelectedQuality;
            // Matches on quality ID, and Find returns the first match in sorted order when IDs
            // repeat. With no match the largest link is chosen, and with no links SelectedLink
            // stays null.
            Link lastSelectedLink = OriginalLinks.ToList().Find(link => link.DownloadInfo.m_qualityID == lastSelectedQuality);
            if (lastSelectedLink != null)
            {
                SelectedLink = lastSelectedLink;
            }
            else
                if (OriginalLinks.Count > 0)
                {
                    SelectedLink = OriginalLinks.First();
                }
        }

        protected override void UpdateBrushes()
        {
            // Every link is grayed first, so only the selected one ends up red; SelectedLink must
            // not be null here.
            foreach (var link in OriginalLinks)
            {
                link.SizeBrush = _grayBrush;
            }

            SelectedLink.SizeBrush = _redBrush;
        }

        protected override void UpdateCollection()
        {
        }

        protected sealed override void UpdateEstimatedVideoSize()
        {
            if (SelectedLink == null)
                return;

            var estimator = new OutputSizeEstimator();
            // The estimator works on a sequence, so the single chosen link is wrapped in a
            // one-element array.
            EstimatedVideoSize = estimator.VideoSize(new[] {SelectedLink});
        }

        protected override void UpdateExtension()
        {
            // For collections the output names keep their extension regardless of the chosen link.
            if (!_isSingleVideo)
                return;

            ChangeOutputNames(SelectedLink.GetExtension());
        }

        #endregion
    }
}
