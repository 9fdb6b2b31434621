/*
 * Maps a Vevo page to a YouTube redirect. The last URL segment is sent as the isrc to Vevo's
 * AuthenticateVideo service. Known error phrases in the reply set PRIVATE_VIDEO or
 * NOT_SUPPORTED_URL. Otherwise the first quoted "id" value in the decoded reply becomes the
 * YouTube video ID.
 */
using System;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using System.Text.RegularExpressions;
using System.Net;

namespace VideoDownloader.SupportedSite
{
	public class Vevo : VideoDownloader.SupportedSite.AbstractSite
	{
        public override VideoDownloader.Interface.SiteID SiteID
		{
            get
			{
                return VideoDownloader.Interface.SiteID.Vevo;
			}
		}
        public Vevo()
		{
		}

		protected override bool isSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page)
		{
			return true;
		}

		protected override void ParseSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page, VideoDownloader.Interface.SingleVideoInfo singleVideoInfo)
		{
			string videoId = null;
			// Takes everything after the last slash, so .../artist/song/ABC123 gives ABC123. A
			// trailing slash makes the match fail and leaves videoId null, which string.Format
			// writes as empty.
			Match m = Regex.Match(page.m_url, @"([^\/]+)$");
			if (m.Success)
			{
				videoId = m.Groups[1].ToString();
			}
			
			
			var url = string.Format("http://videoplayer.vevo.com//VideoService/AuthenticateVideo?authToken=123456&isrc={0}&domain={1}", videoId, Uri.EscapeDataString(page.m_url));
			page.m_data = HTTPOperations.Instance.RequestSource(url);
			if (page.m_data.Contains("video is not available")) {
				m_code = VideoDownloader.Interface.ERROR_CODE.PRIVATE_VIDEO;
			}
			else if (page.m_data.Contains("video does not exist")) {
				m_code = VideoDownloader.Interface.ERROR_CODE.NOT_SUPPORTED_URL;
			}
			else {
			    // HTML entities are decoded first and percent-escapes second, so the id regex sees
			    // plain quotes.
			    page.m_data = System.Net.WebUtility.HtmlDecode(page.m_data);
				page.m_data = Uri.UnescapeDataString(page.m_data);
				string youtubeId = null;
				m = Regex.Match(page.m_data, "\"id\"\\s*:\\s*\"(.*?)\"");
        		if (m.Success)
        		{
        			youtubeId = m.Groups[1].ToString();
        		}
        		
	            // RETRY_REDIRECT is set even when no id matched; the watch URL then ends in v=.
	            m_code = ERROR_CODE.RETRY_REDIRECT;
        		singleVideoInfo.m_redirectUrl = string.Format("http://www.youtube.com/watch?v={0}", youtubeId);
			}
		}
	}
}
