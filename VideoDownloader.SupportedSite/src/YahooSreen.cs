/*
 * Reads a Yahoo Screen page and turns each embedded stream description into an RTMP download
 * entry. The page is fetched once into page.m_data, which supplies the h1 title and the first
 * thumbnail URL. Each {mime_type, path, duration, host, ...} JSON object becomes one QualityInfo.
 * Its address is the host, its playpath is the path, and it is downloaded single-threaded.
 */
using System;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using System.Text.RegularExpressions;
using VideoDownloader.GlobalSettings;

namespace VideoDownloader.SupportedSite
{
	public class YahooSreen : VideoDownloader.SupportedSite.AbstractSite
	{
		private readonly IHttpOperations _operations;

		public override VideoDownloader.Interface.SiteID SiteID
		{
			get
			{
				return SiteID.YahooSreen;
			}
		}

		public YahooSreen()
		{
			_operations = HTTPOperations.Instance;
		}

		protected override bool isSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page)
		{
			return true;
		}

	    private string GetTitle(PageData page)
	    {
	        var match = Regex.Match(page.m_data, "<h1 class=\"title\" itemprop=\"name\">(?<VideoTitle>[^<]*)</h1>");
	        // Returns an empty string rather than null when the heading is missing, so the
	        // caller's Uri.UnescapeDataString always receives a non-null value.
	        if(!match.Success) return string.Empty;
	        return match.Groups["VideoTitle"].Value;
	    }

        private string GetThumbnail(PageData page)
        {
            // Only the first URL in the thumbnails array is taken.
            var match = Regex.Match(page.m_data, "\"thumbnails\":\\[\\{\"url\":\"(?<VideoThumb>[^\"]*)\"");
            if(!match.Success) return string.Empty;
            return match.Groups["VideoThumb"].Value;
        }

	    protected override void ParseSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page, VideoDownloader.Interface.SingleVideoInfo singleVideoInfo)
		{
			page.m_data = _operations.RequestSource(page.m_url);
            singleVideoInfo.canUseFFMpegDetect = false; 
	        singleVideoInfo.m_siteID = SiteID.YahooSreen;
	        singleVideoInfo.m_title = Uri.UnescapeDataString(GetTitle(page));
	        singleVideoInfo.m_thumbnail = GetThumbnail(page);
	        singleVideoInfo.m_url = page.m_url;

		    // The keys must appear in exactly this order (mime_type, path, duration, host),
		    // followed by a comma and more fields before the closing brace. Objects in any other
		    // order are skipped.
		    var videoRegex = new Regex("\\{\"mime_type\":\"(?<VideoType>[^\"]*)\",\"path\":\"(?<VideoPath>[^\"]*)\",\"duration\":[^,]*,\"host\":\"(?<VideoHost>[^\"]*)\",[^}]*\\}");

		    for (var match = videoRegex.Match(page.m_data); match.Success; match = match.NextMatch())
		    {
                var quality = new QualityInfo(match.Groups["VideoHost"].Value);
		        quality.m_pageUrl = page.m_url;
		        quality.m_protocol = Protocol.RTMP;
		        quality.m_rtmpConnectionInfo.playpath = match.Groups["VideoPath"].Value;
		        // Only video/mp4 maps to MP4; every other mime type is treated as FLV.
		        quality.m_formatType = match.Groups["VideoType"].Value == "video/mp4" ? FormatType.MP4 : FormatType.FLV;
		        quality.m_useMultiThreadDownload = false;
                singleVideoInfo.AddVideoLinkInfo(quality);
		    }
		}
	}
}
