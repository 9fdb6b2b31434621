using System.IO;
using System.Linq;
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
            SelectedLink = SelectLink(mediaFile, parameters.Quality);
            SelectedType = SelectedLink == null ? OutputType.FLV : OutputType.FromVideoFormat(SelectedLink.VideoType);
            string name = string.IsNullOrWhiteSpace(mediaFile.Title) ? "Untitled" : mediaFile.Title;
            name = Path.GetInvalidFileNameChars().Aggregate(name, (current, c) => current.Replace(c, '_'));
            SelectedPath = Path.Combine(parameters.OutputFolder ?? string.Empty, name + SelectedType.GetFileExtension());
        }

        public Link SelectedLink { get; private set; }

        public string SelectedPath { get; private set; }

        public OutputType SelectedType { get; private set; }

        /// <summary>
        /// Links are ranked by frame height, then size. A preset takes the best link no taller than
        /// its height, or the smallest link when all are taller; links of unknown height count as
        /// fitting.
        /// </summary>
        private static Link SelectLink(MediaFile mediaFile, AutoQuality quality)
        {
            var ranked = mediaFile.Links.OrderByDescending(l => l.VideoSize.Height).ThenByDescending(l => l.Size).ToList();
            if (ranked.Count == 0)
                return null;
            int maxHeight = GetMaxHeight(quality);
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
    }
}
