/*
 * Reads a Google Video page and resolves it to one direct video link. detectOtherVideo may first
 * rewrite the URL to its last docid, and it runs first because both the page request and the docid
 * lookup read page.m_url. The fetched HTML gives the title, thumbnail and duration. page.m_data is
 * then replaced by the docinfo response for that docid, which should hold a videoUrl. A missing
 * videoUrl sets PARSE_FAILED; otherwise one QualityInfo is added.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using VideoDownloader.Miscellaneous;
using VideoDownloader.Interface;
using System.Net;

namespace VideoDownloader.SupportedSite
{
    public class GoogleVideo : AbstractSite
    {
        public override SiteID SiteID
        {
            get
            {
                return SiteID.GoogleVideos;
            }
        }

        public GoogleVideo()
            : base()
        { }

        /// <summary>
        /// Scans character by character for the "id=video-duration&gt;" marker, takes the text up
        /// to the next "&amp;nbsp;", and splits it at colons from the right. For "1:02:03" the last
        /// colon is at 4, so sec is "03"; the one before is at 1, so min is "02" and hour is "1",
        /// giving 3723. A missing marker or an unparsable number makes Substring or Convert throw,
        /// and the catch returns -1.
        /// </summary>
        private int calcDuration(string htmlDoc)
        {
            int result;
            try
            {
                string strResult = null;

                int i = 0;
                while (!htmlDoc.Substring(i, "id=video-duration>".Length).Equals("id=video-duration>")) { i++; }
                i += "id=video-duration>".Length; int j = i;
                while (!htmlDoc.Substring(j, "&nbsp;".Length).Equals("&nbsp;")) { j++; }
                strResult = htmlDoc.Substring(i, j - i);

                //Work around [60 -> 00] and 50 mins vid show for some reason
                int hour = 0; int min = 0; int sec = 0;
                int hLen = strResult.Length - ":".Length; int mLen = 0;
                // Walks left to the last colon; reaching 0 means no colon was found, and the whole
                // string is read as seconds.
                while (!strResult.Substring(hLen, ":".Length).Equals(":") && hLen != 0) { hLen--; }

                sec = hLen==0?Convert.ToInt32(strResult):Convert.ToInt32(strResult.Substring(hLen+1));

                if (hLen != 0)
                {
                    mLen = hLen-1;
                    while (!strResult.Substring(mLen, ":".Length).Equals(":") && mLen != 0) { mLen--; }
                    
                    min = mLen==0?Convert.ToInt32(strResult.Substring(0, hLen)):Convert.ToInt32(strResult.Substring(mLen+1, hLen-mLen-1));
                    
                    if (mLen != 0) hour = Convert.ToInt32(strResult.Substring(0, mLen));
                }

                result = hour*3600 + min*60 + sec;
            }
            catch { result = -1; }
            return result;
        }

        /// <summary>
        /// For a URL with several "docid=" pairs, keeps what precedes the first one and only the
        /// last non-empty docid value: "x?hl=en&amp;docid=1&amp;docid=2" gives "x?hl=en&amp;docid=2".
        /// Returns false and leaves url unchanged otherwise.
        /// </summary>
        private bool detectOtherVideo(ref string url)
        {
            if (string.IsNullOrEmpty(url)) return false;

            try
            {
                char nameValueSeparator = '=';
                string requestParameterName = "docid";

                if (url.Contains(requestParameterName + nameValueSeparator))
                {
                    char[] charSeparator = new char[] { nameValueSeparator };
                    // Every piece after the first starts with a value, so a piece is a docid value
                    // when the piece before it ends with "docid".
                    string[] split = url.Split(charSeparator);

                    int length = split.Length;
                    if (2 < length)
                    {
                        // Scanning from the end picks the last non-empty docid value. A checked
                        // piece shorter than "docid" makes Substring throw, and the catch returns
                        // false.
                        for (int i = length-1; 0 <= i; i--)
                        {
                            if ((0 < i) && (!string.IsNullOrEmpty(split[i])) && (split[i-1].Substring(split[i-1].Length-requestParameterName.Length).Equals(requestParameterName)))
                            {
                                // Everything from the first "docid=" onward is replaced. For
                                // example, "x?hl=en&docid=5" also returns true with the same text,
                                // because its second '=' passes the length test.
                                url = String.Format("{0}{1}={2}", url.Remove(url.IndexOf(requestParameterName + nameValueSeparator)), requestParameterName, split[i]);
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch { return false; }
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            string url = page.m_url;
            if (detectOtherVideo(ref url))
                page.m_url = url;

            page.m_data = HTTPOperations.Instance.RequestSource(page.m_url);

            //Grab Title
            string title = WebUtility.HtmlDecode(
                Regex.Match(page.m_data, @"[<]title[>](.*)[<][\/]title[>]").Groups[1].Value);

            // The regex dot stops at line breaks, so a title spread over several lines leaves the
            // regex result empty and this fallback reads between the tags instead.
            if (string.IsNullOrEmpty(title))
                Misc.GetHtmlElement(page.m_data, "<title>", "</title>", ref title);

            if (!string.IsNullOrEmpty(title))
                singleVideoInfo.m_title = title;

            //Grab thumbnail URL
            string thumbURL = Uri.UnescapeDataString(Regex.Match
                (page.m_data, @"googleplayer\.swf.*thumbnailUrl[\\]x3d(http[^\\]*)").Groups[1].Value);
            // thumbURL is the text after a literal \x3d that follows googleplayer.swf, up to the
            // next backslash, URL-unescaped; with no match it is empty and m_thumbnail is left as
            // it was.
            if (!string.IsNullOrEmpty(thumbURL))
                singleVideoInfo.m_thumbnail = thumbURL;

            //Grab duration
            int duration = -1;
            // calcDuration returns -1 on failure, so m_duration changes only when a duration was
            // parsed.
            if (0 <= (duration = calcDuration(page.m_data)))
                singleVideoInfo.m_duration = duration;

            
            // RightToLeft returns the last docid in the URL, the same one detectOtherVideo keeps;
            // only digits and hyphens are taken.
            Match match = Regex.Match(page.m_url, "docid=([-0-9]+)", RegexOptions.RightToLeft);
            string id = match.Groups[1].ToString(); 
            string url_ = "http://video.google.com//docinfo?{\"docid\":\""+id+"\",\"source\":1,\"autoplay\":true,\"hl\":\"ru\",\"title_len\":128,\"desc_len\":1024}";
            page.m_data = HTTPOperations.Instance.RequestSource(url_);
            match = Regex.Match(page.m_data, "videoUrl=(.*?)\\\\u0026");
            url_ = Uri.UnescapeDataString(match.Groups[1].ToString());
            if (string.IsNullOrEmpty(url_))
            {
                m_code = ERROR_CODE.PARSE_FAILED;
                return;
            }

            singleVideoInfo.AddVideoLinkInfo(new QualityInfo(url_));
            
        }
    }
}
