using System;
using System.Text.RegularExpressions;
using System.Xml;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite
{
	/// <summary>
	/// Reads Howcast's XML API instead of the HTML page: /videos/{id}.xml for a video and
	/// /playlists/{id}.xml for a playlist.
	/// </summary>
	public class Howcast: AbstractSite
	{
        private static string videoIdExtractPattern;
        private static string playlistIdExtractPattern;
        private static string howcastBaseUrl;
        private static string howcastApiUrl;
        private static string videoPath;
        private static string videoUrlPath;
        private static string titlePath;
        private static string thumbUrlPath;
        private static string videoWidthPath;
        private static string videoHeightPath;
        private static string videoDurationPath;
        private static string playlistVideosPath;
        private static string playlistThumbUrlPath;
        private static string playlistTitlePath;

        public override SiteID SiteID
        {
            get
            {
                return SiteID.Howcast;
            }
        }

	    /// <summary>
	    /// The element paths are XPath expressions relative to the node passed to GetElementData.
	    /// "videos/video" selects every video child of the playlist root.
	    /// </summary>
	    static Howcast()
	    {
	        videoIdExtractPattern = @"^(?:http://)?(?:www\.)?howcast\.com/videos/([0-9]+)-.*";
	        playlistIdExtractPattern = @"^(?:http://)?(?:www\.)?howcast\.com/playlists/([0-9]+)-.*";

	        howcastBaseUrl = @"http://howcast.com";
            howcastApiUrl = @"http://api.howcast.com";

            videoPath = @"video";
            videoUrlPath = @"filename";
            titlePath = @"title";
            thumbUrlPath = @"thumbnail-url";
            videoWidthPath = @"width";
            videoHeightPath = @"height";
            videoDurationPath = @"duration";

            playlistVideosPath = @"videos/video";
	        playlistThumbUrlPath = @"playlist-thumbnail-url";
	        playlistTitlePath = @"title";
	    }

		public Howcast()
		{
		}

        /// <summary>
        /// Thrown and caught only inside the Parse* methods here. Its code ends up in m_code, and
        /// it never reaches AbstractSite.Parse.
        /// </summary>
        internal class ParseException :  System.ApplicationException
        {
            private uint _errorCode;
            public uint ErrorCode
            {
                get { return _errorCode; }
            }

            public ParseException(uint errorCode)
            {
                _errorCode = errorCode;
            }
        }

        protected override bool isPlaylist(PageData page)
	    {
            if (Regex.Match(page.m_url, playlistIdExtractPattern).Success)
            {
                return true;
            }

            return false;
        }

        protected override bool isSingleVideo(PageData page)
        {
            if (Regex.Match(page.m_url, videoIdExtractPattern).Success)
            {
                return true;
            }

            return false;
        }

        private void FillSingleVideoInfo(string pageUrl, XmlNode videoInfoNode, SingleVideoInfo videoInfo, bool videoUrlIsAbsolute = false)
        {
            string videoUrl = GetElementData(videoInfoNode, videoUrlPath);
            string thumbUrl = GetElementData(videoInfoNode, thumbUrlPath);
            string title = GetElementData(videoInfoNode, titlePath);
            string durationStr = GetElementData(videoInfoNode, videoDurationPath);
            string widthStr = GetElementData(videoInfoNode, videoWidthPath);
            string heightStr = GetElementData(videoInfoNode, videoHeightPath);

            // A missing filename element fails the whole video. The other fields may stay null.
            if (string.IsNullOrEmpty(videoUrl))
            {
                throw new ParseException(ERROR_CODE.PARSE_FAILED);
            }

            if (!videoUrlIsAbsolute)
            {
                videoUrl = howcastBaseUrl + @"/" + videoUrl.TrimStart(new[] {'\\', '/'});
            }

            videoInfo.m_siteID = SiteID;
            videoInfo.m_url = pageUrl;
            videoInfo.m_title = title;
            videoInfo.m_thumbnail = thumbUrl;
            // A missing or non-numeric duration throws here. The callers' catch(Exception) turns
            // that into PARSE_FAILED.
            videoInfo.m_duration = long.Parse(durationStr);

            QualityInfo qualityInfo = new QualityInfo(videoUrl);
            qualityInfo.m_pageUrl = videoInfo.m_url;
            qualityInfo.m_siteID = videoInfo.m_siteID;
            qualityInfo.m_protocol = Protocol.HTTP;
            qualityInfo.m_formatType = FormatType.FLV;

            videoInfo.AddVideoLinkInfo(qualityInfo);            
        }

        private static string GetElementData(XmlNode node, string path)
        {
            // Returns the first matching child, or null when there is none. The text comes from
            // InnerText, so nested markup is flattened.
            XmlNode elementNode = node.SelectSingleNode(path);

            if (elementNode == null)
            {
                return null;
            }

            return elementNode.InnerText;
        }

	    protected override void ParsePlaylist(PageData page, ListVideoInfo playListInfo)
	    {
	        try
	        {
	            Match matchId = Regex.Match(page.m_url, playlistIdExtractPattern);

                if (!matchId.Success || matchId.Groups.Count != 2)
                {
                    throw new ParseException(67);
                }

                string playlistId = matchId.Groups[1].Value;
                string playlistApiUrl = string.Format(@"{0}/playlists/{1}.xml", howcastApiUrl, playlistId);

                string playlistApiData = HTTPOperations.Instance.RequestSource(playlistApiUrl);

                // A null response is reported as PARSE_FAILED before any XML is loaded.
                if (playlistApiData == null)
                {
                    throw new ParseException(ERROR_CODE.PARSE_FAILED);
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(playlistApiData);

                string playlistThumbUrl = GetElementData(xmlDoc.DocumentElement, playlistThumbUrlPath);
                string playlistTitle = GetElementData(xmlDoc.DocumentElement, playlistTitlePath);

                playListInfo.m_title = playlistTitle;
                playListInfo.m_thumbnail = playlistThumbUrl;

                foreach (XmlNode videoNode in xmlDoc.DocumentElement.SelectNodes(playlistVideosPath))
                {
                    SingleVideoInfo videoInfo = new SingleVideoInfo();
                    // Playlist filenames are taken as absolute. Every entry gets the playlist page
                    // URL as its m_url. One bad entry stops the loop, leaving the entries added so
                    // far in the list.
                    FillSingleVideoInfo(page.m_url, videoNode, videoInfo, true);

                    playListInfo.m_videoInfo.Add(videoInfo);
                }

                playListInfo.m_siteID = SiteID;
                playListInfo.m_url = page.m_url;
            }
	        catch (ParseException exception)
	        {
	            m_code = exception.ErrorCode;
	        }
	        catch (Exception)
	        {
                m_code = ERROR_CODE.PARSE_FAILED;
	        }
	    }

	    protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            try
            {
                Match matchId = Regex.Match(page.m_url, videoIdExtractPattern);

                if (!matchId.Success || matchId.Groups.Count != 2)
                {
                    throw new ParseException(67);
                }

                string videoId = matchId.Groups[1].Value;
                string videoApiUrl = string.Format(@"{0}/videos/{1}.xml", howcastApiUrl, videoId);

                string videoApiData = HTTPOperations.Instance.RequestSource(videoApiUrl);

                if (videoApiData == null)
                {
                    throw new ParseException(ERROR_CODE.PARSE_FAILED);
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(videoApiData);

                XmlNode videoNode = xmlDoc.DocumentElement.SelectSingleNode(videoPath);
                
                if (videoNode == null)
                {
                    throw new ParseException(ERROR_CODE.PARSE_FAILED);
                }

                FillSingleVideoInfo(page.m_url, videoNode, singleVideoInfo);
            }
            catch (ParseException exception)
            {
                m_code = exception.ErrorCode;
            }
            catch (Exception)
            {
                m_code = ERROR_CODE.PARSE_FAILED;
            }
        }
    }
}
