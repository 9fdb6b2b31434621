/*
 * Resolves a Break video page into downloadable links or a YouTube redirect. ParseSingleVideo
 * fetches the page into page.m_data. The title, thumbnail and YouTube helpers all read that same
 * text, so the fetch has to come first. If the page's meta content points at an embedded YouTube
 * ID, the result becomes a redirect and no links are collected. Otherwise GetVideoUrlList derives
 * an embed ID, loads the embed page and pairs each mp4 or flv URI with that page's AuthToken. Each
 * resulting URL becomes one QualityInfo.
 */
using System;
using System.Collections.Generic;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using System.Text.RegularExpressions;

namespace VideoDownloader.SupportedSite
{
	public class Break : VideoDownloader.SupportedSite.AbstractSite
	{
        /// <summary>
        /// Set from the shared HTTPOperations instance in the constructor. Only GetVideoUrlList
        /// uses it; ParseSingleVideo calls HTTPOperations.Instance directly.
        /// </summary>
        private readonly IHttpOperations _operations;

		public override VideoDownloader.Interface.SiteID SiteID
		{
			get
			{
				return VideoDownloader.Interface.SiteID.Break;
			}
		}

		public Break()
        {
            _operations = HTTPOperations.Instance;
        }

	    private string GetThumbnail(PageData page)
	    {
            string ret = String.Empty;
            Misc.GetHtmlElement(page.m_data,
                "name=\"embed_video_thumb_url\" content=\"",
                "\">", ref ret);

            return ret;
	    }

	    private string GetTitle(PageData page)
	    {
            string ret = String.Empty;
            Misc.GetHtmlElement(page.m_data,
                "name=\"embed_video_title\" content=\"",
                "\">", ref ret);

            return ret;
	    }

	    private List<string> GetVideoUrlList(PageData page)
	    {
	        var retlist = new List<string>();

            string embedVideoUrl = String.Empty;
	        Misc.GetHtmlElement(page.m_data,
	            "name=\"embed_video_url\" content=\"",
	            "\">", ref embedVideoUrl);

            // With no embed URL on the page, the empty list makes ParseSingleVideo add no links.
            if (String.IsNullOrEmpty(embedVideoUrl)) return retlist;

            Match idMatch = Regex.Match(embedVideoUrl, "http://[^/]*/embed/(?<VideoId>.*)");
            if (!idMatch.Success)
            {
                idMatch = Regex.Match(embedVideoUrl, "http://embed\\.[^/]*/(?<VideoId>.*)");
                if(!idMatch.Success)
                {
                    return retlist;
                }
            }

            var id = idMatch.Groups["VideoId"].Value;

            var embedPage = _operations.RequestSource("http://www.break.com/embed/" + id);
            idMatch = Regex.Match(embedPage, "\"AuthToken\": \"(?<AuthToken>[^\"]*)\"");
            // Without an AuthToken there is nothing to append to the URIs, so an empty list is
            // returned.
            if (!idMatch.Success) return retlist;

            var authToken = idMatch.Groups["AuthToken"].Value;

            var uriRegex = new Regex("\"uri\": \"(?<VideoUrl>[^\"]*)\"");
            idMatch = uriRegex.Match(embedPage);
            while (idMatch.Success)
            {
                // Only URIs ending in mp4 or flv are kept. The token becomes the whole query
                // string, so .../clip.mp4 becomes .../clip.mp4?<token>.
                if (!(idMatch.Groups["VideoUrl"].Value.EndsWith("mp4") || idMatch.Groups["VideoUrl"].Value.EndsWith("flv")))
                {
                    idMatch = idMatch.NextMatch();
                    continue;
                }
                retlist.Add(idMatch.Groups["VideoUrl"].Value + "?" + authToken);
                idMatch = idMatch.NextMatch();
            }
            return retlist;
	    }

        protected override bool isSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page)
		{
			return true;
		}

	    private bool IsYoutube(PageData page, SingleVideoInfo singleVideoInfo)
	    {
	        var match = Regex.Match(page.m_data, "content=\"http://embed\\.break\\.com/[^/]*/youtubeid/(?<YoutubeId>[^\"]*)\"");
	        if(!match.Success) return false;

	        // The Group is concatenated as its captured value. RETRY_REDIRECT in m_code reports
	        // the YouTube watch URL as a redirect instead of collecting links here.
	        singleVideoInfo.m_redirectUrl = "http://www.youtube.com/watch?v=" + match.Groups["YoutubeId"];
            m_code = ERROR_CODE.RETRY_REDIRECT;
	        return true;
	    }

	    protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
		{
            // The page is fetched again here, overwriting any m_data already present; every helper
            // below reads this text.
            page.m_data = HTTPOperations.Instance.RequestSource(page.m_url);
		    singleVideoInfo.m_title = GetTitle(page);
		    singleVideoInfo.m_thumbnail = GetThumbnail(page);

		    if (IsYoutube(page, singleVideoInfo)) return;

            var urls = GetVideoUrlList(page);

		    foreach (var u in urls)
		    {
		        var quality = new QualityInfo(u);
		        // ".mp4?" matches only mp4 links because GetVideoUrlList puts the "?" right after
		        // the extension. flv links get no format assignment here.
		        if(u.Contains(".mp4?")) quality.m_formatType = FormatType.MP4;
		        singleVideoInfo.AddVideoLinkInfo(quality);
		    }
		}
	}
}
