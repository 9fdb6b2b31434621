/*
 * Records a playlist id with its output directory and returns the stored dictionary.
 */
using VideoDownloader.Common;

namespace VideoDownloader.Services
{
    public interface IPlaylistXmlReader
    {
        void AddPlaylistToPlaylistDictionary(string id, string outputDirectory);
        SerializableDictionary<string, string> GetPlaylistDictionary();
    }
}
