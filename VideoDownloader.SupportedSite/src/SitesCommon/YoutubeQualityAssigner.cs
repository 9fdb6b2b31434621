using System.Collections.Generic;
using VideoDownloader.Interface;

namespace VideoDownloader.SupportedSite.SitesCommon
{
    /// <summary>
    /// Sets a YouTube link's container and picture size from its itag (m_qualityID). WebM and 3GP
    /// streams have no FormatType and stay Unknown; an unknown itag leaves the link as it is.
    /// </summary>
    public static class YoutubeQualityAssigner
    {
        private static readonly Dictionary<int, int[]> _sizes = new Dictionary<int, int[]>
        {
            { 5, new[] { 400, 240 } }, { 6, new[] { 480, 270 } }, { 34, new[] { 640, 360 } }, { 35, new[] { 854, 480 } },
            { 18, new[] { 640, 360 } }, { 22, new[] { 1280, 720 } }, { 37, new[] { 1920, 1080 } }, { 38, new[] { 4096, 3072 } },
            { 17, new[] { 176, 144 } }, { 36, new[] { 320, 240 } },
            { 43, new[] { 640, 360 } }, { 44, new[] { 854, 480 } }, { 45, new[] { 1280, 720 } }, { 46, new[] { 1920, 1080 } }
        };

        public static void Assign(QualityInfo quality)
        {
            int[] size;
            if (!_sizes.TryGetValue(quality.m_qualityID, out size)) return;

            quality.m_video.Width = size[0];
            quality.m_video.Height = size[1];

            switch (quality.m_qualityID)
            {
                case 5:
                case 6:
                case 34:
                case 35:
                    quality.m_formatType = FormatType.FLV;
                    quality.m_video.CodecID = quality.m_qualityID < 34 ? CodecID.FLV1 : CodecID.H264;
                    break;
                case 18:
                case 22:
                case 37:
                case 38:
                    quality.m_formatType = FormatType.MP4;
                    quality.m_video.CodecID = CodecID.H264;
                    break;
            }
        }
    }
}
