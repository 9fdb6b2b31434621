using System;

namespace VideoDownloader.Model.Serialization
{
    /// <summary>
    /// The culture-neutral names a playlist quality is saved under (the localised display names are
    /// the app's PlaylistQualityExtension.GetName).
    /// </summary>
    public static class PlaylistQualityNames
    {
        public static string GetName(this PlaylistQuality quality)
        {
            return quality.ToString();
        }

        /// <summary>A missing or unknown name gives HD.</summary>
        public static PlaylistQuality FromString(this string name)
        {
            PlaylistQuality quality;
            return Enum.TryParse(name, out quality) && Enum.IsDefined(typeof(PlaylistQuality), quality) ? quality : PlaylistQuality.HD;
        }
    }
}
