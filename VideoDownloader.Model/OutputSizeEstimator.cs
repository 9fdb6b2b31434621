using System.Linq;
using VideoDownloader.Model.Parsing;

namespace VideoDownloader.Model
{
    /// <summary>Estimates how many bytes a download of the given links writes.</summary>
    public class OutputSizeEstimator
    {
        public double VideoSize(Link[] links)
        {
            return links.Sum(link => (double)link.Size);
        }
    }
}
