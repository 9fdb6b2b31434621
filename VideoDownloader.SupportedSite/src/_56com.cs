/*
 * Extracts 56.com video links through two requests. The first is the watch page, whose _oFlv_o
 * script object holds the video ID. The second is the site's JSON endpoint for that ID, which
 * holds the title and the rfiles list. ParseVideo chains these steps in order and adds one
 * QualityInfo per HTTP URL found, skipping m3u8 entries.
 */
using System;
using System.Collections.Generic;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using System.Text.RegularExpressions;

namespace VideoDownloader.SupportedSite
{
	public class _56com : VideoDownloader.SupportedSite.AbstractSite
	{
        public override VideoDownloader.Interface.SiteID SiteID
		{
            get
			{
                return SiteID._56;
			}
		}

        public _56com()
        {
        }

        private string GetJSON(string vid)
        {
            string url = @"http://vxml.56.com/json/" + vid + @"/?src=site";
            return HTTPOperations.Instance.RequestSource(url);
        }

        private string GetOFlv(string data)
        {
            // Captures the body between the braces of the _oFlv_o assignment. If it is absent the
            // capture is empty, which gives an empty vid and a request to /json//.
            return Regex.Match(data, @"var _oFlv_o = {(.+?)};", RegexOptions.Singleline).Groups[1].ToString();
        }

        private string GetTitle(string json)
        {
            // The title is captured only when the hd key follows it directly; any other field
            // order yields an empty title.
            return Regex.Match(json, @"""Subject"":""(.+?)"",""hd""", RegexOptions.Singleline).Groups[1].Value;
        }

        private List<string> GetUrls(string json)
        {
            string data = Regex.Match(json, @"""rfiles"":(.+?)}],", RegexOptions.Singleline).Groups[1].ToString();
            string[] pairs = data.Split(',');
            List<string> urls = new List<string>();
            foreach (var pair in pairs)
            {
                if (!pair.Contains("m3u8") && pair.Contains("http:"))
                {
                    urls.Add(pair.Replace(@"""url"":", "").Replace("\"", ""));
                }
            }
            return urls;
        }

        private string GetVid(string data)
        {
            string oFlv = GetOFlv(data);
            // The lazy capture stops at the first closing quote followed by a comma, giving the
            // first id value inside the object.
            return Regex.Match(oFlv, "\"id\":\"(.+?)\",", RegexOptions.Singleline).Groups[1].Value;
        }

		protected override bool isSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page)
		{
			return true;
		}

		protected override void ParseSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page, VideoDownloader.Interface.SingleVideoInfo singleVideoInfo)
		{
            page.m_data = HTTPOperations.Instance.RequestSource(page.m_url);
            ParseVideo(page.m_data, singleVideoInfo);
		}

        private void ParseVideo(string data, SingleVideoInfo singleVideoInfo)
        {
            string json = GetJSON(GetVid(data));
            singleVideoInfo.m_title = GetTitle(json);
            List<string> urls = GetUrls(json);
            urls.ForEach(q =>	{
                var quality = new QualityInfo(q);
                singleVideoInfo.AddVideoLinkInfo(quality);
  	            });
        }
	}
}
