/*
 * Chooses a probe mode for a video from its site id and, for a few sites, from whether the
 * redirect address mentions youtube or rutube. FFMpeg is assigned first and is also the fallback,
 * so the out value is always set. Detector calls this only for DetectMode.Auto and then reopens
 * with the mode chosen here.
 */
using VideoDownloader.Interface;

namespace VideoDownloader.Detector
{
	internal static class AutoDetectHelper
	{
		internal static void Detect(SingleVideoInfo vInfo, out DetectMode mode)
		{
			mode = DetectMode.FFMpeg;
			SiteID siteId = vInfo.m_siteID;
			// This relies on enum order: only ids at or below Globotv reach the switch. Above that
			// value, only Auengate and Movshare get their own modes.
			if (siteId <= SiteID.Globotv) {
				switch (siteId) {
				case SiteID.Badongo:
					mode = DetectMode.Normal;
					return;
				case SiteID.Gamefm:
				case SiteID.nnm_club:
				case SiteID.Pixovo:
					// These break out to the FFMpeg assignment at the end.
					break;
				case SiteID.CollegeHumor:
				case SiteID.Privatevideotube:
				case SiteID.Videoholding:
					// A redirect to youtube is probed with a plain request. A null redirect counts
					// as no match.
					if (vInfo.m_redirectUrl != null && vInfo.m_redirectUrl.Contains("youtube")) {
						mode = DetectMode.Normal;
						return;
					}
					mode = DetectMode.FFMpeg;
					return;
				default:
					switch (siteId) {
					case SiteID.Birdysex:
						mode = DetectMode.Normal;
						return;
					case SiteID.Camcapture:
						mode = DetectMode.Normal;
						return;
					case SiteID.Drtvstreaming:
						mode = DetectMode.Normal;
						return;
					case SiteID.Videonest:
						if (vInfo.m_redirectUrl != null && vInfo.m_redirectUrl.Contains("youtube")) {
							mode = DetectMode.Normal;
							return;
						}
						mode = DetectMode.FFMpeg;
						return;
					case SiteID.singles8:
						if (vInfo.m_redirectUrl != null && vInfo.m_redirectUrl.Contains("youtube")) {
							mode = DetectMode.Normal;
							return;
						}
						mode = DetectMode.FFMpeg;
						return;
					case SiteID.Videovulture:
						mode = DetectMode.Normal;
						return;
					case SiteID.Vimeo:
						if (vInfo.m_redirectUrl != null && vInfo.m_redirectUrl.Contains("youtube")) {
							mode = DetectMode.Normal;
							return;
						}
						if (vInfo.m_redirectUrl != null && vInfo.m_redirectUrl.Contains("rutube")) {
							mode = DetectMode.Normal;
							return;
						}
						// With no youtube or rutube redirect, Vimeo uses FFMpeg only when the
						// video allows it.
						if (!vInfo.canUseFFMpegDetect) {
							mode = DetectMode.Normal;
							return;
						}
						mode = DetectMode.FFMpeg;
						return;
					case SiteID.redtube:
					case SiteID.youtube:
						mode = DetectMode.Normal;
						return;
					}
					break;
				}
			} else if (siteId == SiteID.Auengate) {
				mode = DetectMode.Normal;
				return;
			} else if (siteId == SiteID.Movshare) {
				// NotNeeded makes Detector report itself complete without probing.
				mode = DetectMode.NotNeeded;
				return;
			}
			mode = DetectMode.FFMpeg;
		}
	}
}
