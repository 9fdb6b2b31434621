using System;
using System.IO;
using System.Xml.Serialization;
using VideoDownloader.Common;
using VideoDownloader.Common.Tools;
using VideoDownloader.Settings;

namespace VideoDownloader.Services
{
    /// <summary>
    /// Keeps the playlist id to output folder map in an XML file in the playlists history folder.
    /// </summary>
    public class PlaylistXmlReader : IPlaylistXmlReader
    {
        private static readonly string PlaylistsFilename = Path.Combine(UserSettings.DefaultPlaylistsHistoryPath, "Playlists.xml");

        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));

        public void AddPlaylistToPlaylistDictionary(string id, string outputDirectory)
        {
            SerializableDictionary<string, string> playlists = GetPlaylistDictionary();
            playlists[id] = outputDirectory;
            FilenameTools.EnsureFolder(PlaylistsFilename);
            using (Stream stream = File.Create(PlaylistsFilename))
            {
                _serializer.Serialize(stream, playlists);
            }
        }

        /// <summary>
        /// Empty when nothing was saved yet or the file cannot be read.
        /// </summary>
        public SerializableDictionary<string, string> GetPlaylistDictionary()
        {
            try
            {
                using (Stream stream = File.OpenRead(PlaylistsFilename))
                {
                    return (SerializableDictionary<string, string>)_serializer.Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return new SerializableDictionary<string, string>();
            }
        }
    }
}
