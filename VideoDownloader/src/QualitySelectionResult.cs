/*
 * Pairs a selection result with a cover bitmap. Copying the struct copies both references, so the
 * copies share one bitmap.
 */
using VideoDownloader.Model;
using System.Drawing;

namespace VideoDownloader
{
    public struct QualitySelectionResult
    {
        public AbstractSelectionResult Result; 

        public Bitmap Cover;

        public QualitySelectionResult(AbstractSelectionResult result, Bitmap cover)
        {
            Result = result;
            Cover = cover;
        }
    }
}
