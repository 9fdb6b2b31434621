/*
 * Collects the YouTube videos embedded in an arbitrary page: isSingleVideo fetches the page, takes
 * each YouTube embed or iframe address, parses it with the YouTube parser and gathers every
 * resulting video that has links into _playListInfo. The other overrides only read that field, so
 * isSingleVideo must run first. isPlaylist then answers true for two or more videos, and
 * ParsePlaylist or ParseSingleVideo copies the gathered data out. A page with no usable embeds is
 * neither a single video nor a playlist.
 */
using System;
using System.Collections.Generic;
using VideoDownloader.Interface;
using System.Text.RegularExpressions;
using VideoDownloader.Miscellaneous;


namespace VideoDownloader.SupportedSite
{
    public class YouTubeFollower : AbstractSite
    {
        private readonly IHttpOperations _operations;
        /// <summary>
        /// Filled by isSingleVideo and read by the other overrides; each isSingleVideo call creates
        /// a new list, so results from an earlier page do not carry over.
        /// </summary>
        private ListVideoInfo _playListInfo;

        public override SiteID SiteID
        {
            get
            {
                return SiteID.YouTubeFollower;
            }
        }

        public YouTubeFollower()
        {
            _operations = HTTPOperations.Instance;
        }

        /// <summary>
        /// The given operations serve the page request and are passed to every YouTube parser
        /// created for its links.
        /// </summary>
        public YouTubeFollower(IHttpOperations operations)
        {
            _operations = operations;
        }

        /// <summary>
        /// Flattens what the YouTube parser returns for each link: a single video, a list, a user
        /// channel's list or a list of lists all end as single entries, while other result types
        /// and null are skipped. Duplicates are kept, so the same embed twice counts as two videos.
        /// </summary>
        private void AddVideoInfoFromLinks(ListVideoInfo listVideoInfo, IEnumerable<string> links)
        {
            foreach (var link in links)
            {
                var info = GetInfoOfVideoFromYoutubeFollowSite(link);
                
                var videoInfo = info as SingleVideoInfo;
                if (videoInfo != null)
                {
                    AddVideoToList(listVideoInfo, videoInfo);
                }
                else if (info is ListVideoInfo)
                {
                    foreach (var singleVideoInfo in ((ListVideoInfo) info).m_videoInfo)
                    {
                        AddVideoToList(listVideoInfo, singleVideoInfo);
                    }
                }
                else if (info is UserChannelInfo)
                {
                    foreach (var singleVideoInfo in ((UserChannelInfo) info).m_videoInfo.m_videoInfo)
                    {
                        AddVideoToList(listVideoInfo, singleVideoInfo);
                    }
                }
                else if (info is ListListVideoInfo)
                {
                    foreach (var listInfo in((ListListVideoInfo) info).m_listInfo)
                    {
                        foreach (var singleVideoInfo in listInfo.m_videoInfo)
                        {
                            AddVideoToList(listVideoInfo, singleVideoInfo);
                        }
                    }
                }
            }
        }

        private static void AddVideoToList(ListVideoInfo listVideoInfo, SingleVideoInfo info)
        {
            if (info.VideoLink.Count != 0)
            {
                listVideoInfo.m_videoInfo.Add(info);
            }
        }

        private AbstractInfo GetInfoOfVideoFromYoutubeFollowSite(string url)
        {
            AbstractInfo info;

            var parser = new YouTube(_operations);
            parser.Parse(url, out info);

            return info;
        }

        private IEnumerable<string> GetUrlsFromMatches(MatchCollection matches)
        {
            List<string> urls = new List<string>();

            foreach (Match match in matches)
            {
                string url = match.Groups[1].ToString();

                if (string.IsNullOrEmpty(url))
                {
                    // Group 1 holds an embed address and group 2 an iframe address; only one is
                    // filled per match.
                    url = match.Groups[2].ToString();
                }

                Match singleVideoMatch = SitesCommon.YoutubeRegexes.Is.SingleVideo.Match(url);
                if (singleVideoMatch.Success)
                {
                    url = "http://www.youtube.com/watch?v=" + singleVideoMatch.Groups[1].Value;
                }

                urls.Add(url);
            }

            return urls;
        }

        protected override bool isPlaylist(PageData page)
        {
            return _playListInfo.m_videoInfo.Count > 1;
        }

        protected override bool isSingleVideo(PageData page)
        {
            _playListInfo = new ListVideoInfo();
            page.m_data = _operations.RequestSource(page.m_url);

            var matches = Regex.Matches(page.m_data, @"(?:<embed.*?src=""(http://www.youtube.com/.+?)""|<iframe.*?src=""(http://www.youtube.com/.+?)"")");
            var urls = GetUrlsFromMatches(matches);
            AddVideoInfoFromLinks(_playListInfo, urls);

            _playListInfo.m_title = Regex.Match(page.m_data, @"<title>(.+?)</title>").Groups[1].ToString();
            // The page title also serves as the list's id, and the list is marked with
            // SiteID.YouTube.
            _playListInfo.m_videoID = _playListInfo.m_title;
            _playListInfo.m_siteID = SiteID.YouTube;

            return _playListInfo.m_videoInfo.Count == 1;
        }

        protected override void ParsePlaylist(PageData page, ListVideoInfo playListInfo)
        {
            _playListInfo.CopyTo(playListInfo);
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            // Reached when isSingleVideo found exactly one video, so index 0 is that video.
            _playListInfo.m_videoInfo[0].CopyTo(singleVideoInfo);
        }
    }
}
