/*
 * Resolves a Veoh video through its REST details XML. ParseSingleVideo first looks for the video
 * key in a watch= parameter. Failing that, it follows an HTTP redirect and retries watch= and
 * watch/, or falls back to a v-digit pattern in the original URL. In the details document, a
 * non-empty aowPermalink turns the video into a redirect. Otherwise the title, duration, thumbnail
 * and up to two MP4 links are filled in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using System.Text.RegularExpressions;

namespace VideoDownloader.SupportedSite
{
	public class Veoh : VideoDownloader.SupportedSite.AbstractSite
	{
        public override VideoDownloader.Interface.SiteID SiteID
		{
            get
			{
                return SiteID.Veoh;
			}
		}
        public Veoh()
		{
		}

		protected override bool isSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page)
		{
			return true;
		}

		protected override void ParseSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page, VideoDownloader.Interface.SingleVideoInfo singleVideoInfo)
		{
			// The URL is unescaped and written back to page.m_url before parsing, so
			// percent-encoded forms are matched as plain text.
			page.m_url = Uri.UnescapeDataString(page.m_url);
			string location = null;
			string videoKey = null;
			if (Misc.ParseVideoKey(page.m_url, "watch=", null, ref videoKey) == false) {
				HTTPOperations.Redirect(page.m_url, ref location);
				if (location == null || location.Equals("not redirected")) {
					// When there is no redirect (null or the literal "not redirected"), the key is
					// the first v plus digit plus alphanumerics in the URL; for example, .../v1abc
					// gives v1abc. No match leaves the key empty.
					Match m2 = Regex.Match(page.m_url, @"(v\d[a-zA-Z0-9]+)");
					videoKey = m2.Groups[1].ToString();
				} else {
					// The redirect target replaces page.m_url, so the key parsing below runs on
					// the resolved address.
					page.m_url = location;
					if (Misc.ParseVideoKey(page.m_url, "watch=", null, ref videoKey) == false) {
						if (Misc.ParseVideoKey(page.m_url, "watch/", null, ref videoKey) == false) {
							m_code = VideoDownloader.Interface.ERROR_CODE.NOT_SUPPORTED_URL;
							return;
						}
					}
				}
			}
			
			string detailsUrl = @"http://www.veoh.com/rest/video/" + videoKey + "/details";
			// Misc.ParseXml is asked for these six child values of the video element and stores
			// them in ht.
			List<string> keys = new List<string>(){
				"aowPermalink", "fullPreviewHashPath", "fullPreviewHashLowPath",
				"title", "length", "fullHighResImagePath"};
			Hashtable ht = new Hashtable();
			if(!Misc.ParseXml(detailsUrl, "video", keys, ref ht))
			{
				m_code = VideoDownloader.Interface.ERROR_CODE.NOT_SUPPORTED_URL;
			}
			else {
				if (((string)ht["aowPermalink"]) != "")
				{
					var permalink = (Convert.ToString(ht["aowPermalink"]));
					if (!string.IsNullOrEmpty(permalink))
					{
						singleVideoInfo.m_redirectUrl = permalink;
					}
					// Only reached when permalink is non-empty, so m_redirectUrl was just set. Youtube
					// targets are retried as a redirect, anything else moves on to the next
					// handler.
					if (singleVideoInfo.m_redirectUrl.Contains("youtube")){
						m_code = ERROR_CODE.RETRY_REDIRECT;
					}
					else {
						m_code = ERROR_CODE.TRY_NEXT_USER;
					}
				}
				else {
					// Convert.ToString turns a missing (null) entry into an empty string. length
					// goes through Misc.ParseSec before Convert.ToInt32, which throws if the
					// result is not an integer.
					singleVideoInfo.m_title = (Convert.ToString(ht["title"]));
					string tempDuration = Convert.ToString(ht["length"]);
					singleVideoInfo.m_thumbnail = Convert.ToString(ht["fullHighResImagePath"]);
					Misc.ParseSec(ref tempDuration);
					singleVideoInfo.m_duration = Convert.ToInt32(tempDuration);
					
					
					var qInfo = new QualityInfo(Convert.ToString(ht["fullPreviewHashPath"]));
					qInfo.m_formatType = FormatType.MP4;
					singleVideoInfo.AddVideoLinkInfo(qInfo);
					
					// The low-resolution path is added only when it differs from the high one, so
					// identical paths do not produce a duplicate link.
					var qInfo2 = new QualityInfo(Convert.ToString(ht["fullPreviewHashLowPath"]));
					if (!qInfo2.m_url.Equals(qInfo.m_url)) {
						qInfo2.m_formatType = FormatType.MP4;
						singleVideoInfo.AddVideoLinkInfo(qInfo2);
					}
				}
			}
		}
	}
}
