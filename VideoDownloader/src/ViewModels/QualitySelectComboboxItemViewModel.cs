using System.Windows.Media.Imaging;
using VideoDownloader.Common.ViewModels;
using VideoDownloader.Model;

namespace VideoDownloader.ViewModels
{
    /// <summary>
    /// Represents a single quality element in combobox. 
    /// </summary>
    public class QualitySelectComboboxItemViewModel : ViewModelBase, IQualitySelectComboboxItemViewModel
    {
        #region Private Fields

        /// <summary>
        /// Playlist quality.
        /// </summary>
        private readonly PlaylistQuality _quality;

        private string _bottomProps;

        private BitmapImage _image;

        private string _name;

        private string _topProps;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the QualitySelectComboboxItemViewModel class.</summary>
        /// <param name="quality">Playlist quality</param>
        public QualitySelectComboboxItemViewModel(PlaylistQuality quality)
        {
            // The quality is fixed for the item's whole life. The display texts below are read
            // from it only once, so later changes to the quality do not appear unless these
            // properties are set again.
            _quality = quality;

            Image = quality.GetImage();
            Name = quality.GetName();
            TopProps = quality.GetFormat();
            BottomProps = quality.GetVideoSize();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets bottom properties of quality, for example mp3 file size. 
        /// </summary>
        public string BottomProps
        {
            get { return _bottomProps; }
            set
            {
                // Strings are compared by value, so assigning the same text raises no change
                // notification.
                if (_bottomProps == value) return;
                _bottomProps = value;
                OnPropertyChanged("BottomProps");
            }
        }

        /// <summary>
        /// Gets or sets image of quality, for example format icon.
        /// </summary>
        public BitmapImage Image
        {
            get { return _image; }
            set
            {
                // Images are compared by instance, so an equal but separate BitmapImage still
                // raises a change.
                if (ReferenceEquals(_image, value)) return;
                _image = value;
                OnPropertyChanged("Image");
            }
        }

        /// <summary>
        /// Gets or sets name of quality.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets playlist quality.
        /// </summary>
        public PlaylistQuality Quality
        {
            // Returns the same instance given to the constructor, so a selected item maps straight
            // back to its quality.
            get { return _quality; }
        }

        /// <summary>
        /// Gets or sets top properties of quality, for example mp4 SD format.
        /// </summary>
        public string TopProps
        {
            get { return _topProps; }
            set
            {
                if (_topProps == value) return;
                _topProps = value;
                OnPropertyChanged("TopProps");
            }
        }

        #endregion
    }
}
