using System.Collections.Generic;
using System.Linq;
using VideoDownloader.Model.Download;
using VideoDownloader.Model.Parsing;

namespace VideoDownloader.Model.Automation
{
    /// <summary>
    /// Picks, without asking, the link a one-click download takes from an opened media file, and the
    /// file it is written to: the video's title in the automation folder.
    /// </summary>
    public class AutomationQualitySelector
    {
        public AutomationQualitySelector(MediaFile mediaFile, AutomationParameters parameters)
        {
            SelectedLink = SelectLink(mediaFile.Links, GetMaxHeight(parameters.Quality));
            SelectedType = SelectedLink == null ? OutputType.FLV : OutputType.FromVideoFormat(SelectedLink.VideoType);
            string name = string.IsNullOrWhiteSpace(mediaFile.Title) ? "Untitled" : mediaFile.Title;
            SelectedPath = DownloadFiles.OutputFileName(parameters.OutputFolder, name, SelectedType.GetFileExtension());
        }

        public Link SelectedLink { get; private set; }

        public string SelectedPath { get; private set; }

        public OutputType SelectedType { get; private set; }

        /// <summary>
        /// Links are ranked by frame height, then size. A preset takes the best link no taller than
        /// its height, or the smallest link when all are taller; links of unknown height count as
        /// fitting. A playlist's videos take theirs by the same rule.
        /// </summary>
        public static Link SelectLink(IEnumerable<Link> links, int maxHeight)
        {
            var ranked = links.OrderByDescending(l => l.VideoSize.Height).ThenByDescending(l => l.Size).ToList();
            if (ranked.Count == 0)
                return null;
            return ranked.FirstOrDefault(l => l.VideoSize.Height <= maxHeight) ?? ranked.Last();
        }

        private static int GetMaxHeight(AutoQuality quality)
        {
            switch (quality)
            {
                case AutoQuality.HD:
                    return 720;
                case AutoQuality.DVD:
                    return 480;
                case AutoQuality.TV:
                    return 360;
                case AutoQuality.Mobile:
                    return 240;
                default:
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// The largest frame height a playlist preset allows, as its PresetSizeUpTo text shows it.
        /// </summary>
        public static int GetMaxHeight(PlaylistQuality quality)
        {
            switch (quality)
            {
                case PlaylistQuality.Full:
                    return 1080;
                case PlaylistQuality.HD:
                    return 720;
                case PlaylistQuality.DVD:
                    return 480;
                case PlaylistQuality.TV:
                    return 360;
                default:
                    return 240;
            }
        }
    }
}
