/*
 * Gathers what a PlaylistSelectViewModel needs and builds it on request. The playlist reader and
 * user settings start with defaults. The With methods can replace those defaults before
 * CreatePlaylistSelectViewModel is called, and each returns the same instance so the calls can be
 * chained.
 */
using System.Collections.ObjectModel;
using VideoDownloader.Interface;
using VideoDownloader.Services;
using VideoDownloader.Settings;
using VideoDownloader.ViewModels;

namespace VideoDownloader.Facades
{
    public class PlaylistSelectViewModelFacade
    {
        private AbstractInfo _videoInfo;
        private IUserSettings _userSettings;
        private ObservableCollection<IQualitySelectComboboxItemViewModel> _qualities;
        private IPlaylistXmlReader _playlistXmlReader;

        public PlaylistSelectViewModelFacade(AbstractInfo videoInfo, ObservableCollection<IQualitySelectComboboxItemViewModel> qualities)
        {
            _videoInfo = videoInfo;
            _qualities = qualities;
            _playlistXmlReader = new PlaylistXmlReader();
            // The default settings are the shared UserSettings.Instance; WithUserSettings swaps in
            // any other IUserSettings.
            _userSettings = UserSettings.Instance;
        }

        public PlaylistSelectViewModel CreatePlaylistSelectViewModel()
        {
            return new PlaylistSelectViewModel(_videoInfo, _userSettings, _qualities, _playlistXmlReader);
        }

        /// <summary>
        /// Only view models created after this call see the new reader, because the field is read
        /// when Create runs.
        /// </summary>
        public PlaylistSelectViewModelFacade WithPlaylistXmlReader(IPlaylistXmlReader reader)
        {
            _playlistXmlReader = reader;
            return this;
        }

        public PlaylistSelectViewModelFacade WithUserSettings(IUserSettings settings)
        {
            _userSettings = settings;
            return this;
        }
    }
}
