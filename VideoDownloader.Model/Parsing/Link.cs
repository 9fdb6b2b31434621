using System;
using System.ComponentModel;
using VideoDownloader.Interface;

namespace VideoDownloader.Model.Parsing
{
    /// <summary>
    /// One downloadable quality of a video as the quality list shows it: the link found by the site
    /// parser plus the video's duration, which estimates the size when the server gave none.
    /// </summary>
    [Serializable]
    public class Link : INotifyPropertyChanged
    {
        [NonSerialized]
        private object _sizeBrush;

        public Link(QualityInfo downloadInfo, TimeSpan duration)
        {
            DownloadInfo = downloadInfo;
            Duration = duration;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public QualityInfo DownloadInfo { get; private set; }

        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Bytes: the detected size, else the stream bitrates (bits per second) times the duration,
        /// else 0.
        /// </summary>
        public long Size
        {
            get
            {
                if (DownloadInfo.m_size > 0)
                    return DownloadInfo.m_size;
                long bitrate = (long)DownloadInfo.m_video.Bitrate + DownloadInfo.m_audio.Bitrate;
                return Math.Max(0, (long)(bitrate * Duration.TotalSeconds / 8));
            }
        }

        /// <summary>
        /// The brush the quality list paints the size with. Typed object so this assembly stays free
        /// of WPF; the app sets a System.Windows.Media.Brush.
        /// </summary>
        public object SizeBrush
        {
            get { return _sizeBrush; }
            set
            {
                if (Equals(_sizeBrush, value))
                    return;
                _sizeBrush = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SizeBrush"));
            }
        }

        public VideoSize VideoSize
        {
            get { return new VideoSize(DownloadInfo.m_video.Width, DownloadInfo.m_video.Height); }
        }

        public FormatType VideoType
        {
            get { return DownloadInfo.m_formatType; }
        }

        /// <summary>The file extension with its dot, e.g. ".mp4".</summary>
        public string GetExtension()
        {
            return OutputType.FromVideoFormat(VideoType).GetFileExtension();
        }
    }
}
