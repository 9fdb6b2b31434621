/*
 * Checks a Pideo page's video-info block and, when it mentions one of several other video hosts,
 * reports the block's first link as a redirect. Nothing else is extracted, so other pages yield no
 * links.
 */
using System;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using System.Text.RegularExpressions;

namespace VideoDownloader.SupportedSite
{
	public class Pideo : VideoDownloader.SupportedSite.AbstractSite
	{
        public override VideoDownloader.Interface.SiteID SiteID
		{
            get
			{
                return SiteID.Pideo;
			}
		}
        public Pideo()
		{
		}

		string GetUrl(string infoTag)
		{
			// Returns the first anchor's href in the block, or an empty string when the block has
			// no anchor.
			Match m = Regex.Match(infoTag, "<a href=\"(.+?)\"", RegexOptions.Singleline);
			return m.Groups[1].Value;
		}

		protected override bool isSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page)
		{
			return true;
		}

        protected override void ParseSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page, VideoDownloader.Interface.SingleVideoInfo singleVideoInfo)
		{
			page.m_data = HTTPOperations.Instance.RequestSource(page.m_url);
			
			Match m1 = Regex.Match(page.m_data, "<div id=\"video-info\">(.+?)</div>", RegexOptions.Singleline);
			string infoTag = m1.Groups[1].Value; 

			// Without a video-info block the method returns with no links and leaves m_code
			// untouched.
			if (m1.Success == false)
				return;

			// The hosts are matched as substrings anywhere in the block, not only in the href, and
			// any one of them triggers the redirect.
			if (infoTag.Contains("nicovideo") || 
			    infoTag.Contains("youtube.com") ||
			    infoTag.Contains("pandora.tv") ||
			    infoTag.Contains("youku.com") || 
			    infoTag.Contains("dailymotion") || 
			    infoTag.Contains("say-move.org") || 
				infoTag.Contains("56.com")) {
				singleVideoInfo.m_redirectUrl = GetUrl(infoTag);
				m_code = VideoDownloader.Interface.ERROR_CODE.RETRY_REDIRECT;
				return;
			}
		}
	}
}
