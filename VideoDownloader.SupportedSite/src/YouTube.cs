/*
 * Turns YouTube URLs into video metadata and download links for the site framework. The isXxx
 * overrides classify a page by its URL alone, and the matching ParseXxx override fills the info
 * object passed to it. Playlists, channels and searches become gdata feed URLs that the private
 * Parse walks 50 entries per request, while album playlists are scraped from page HTML by
 * HardParse. A single video is read in two steps: the get_video_info page gives the title,
 * thumbnail, duration and keywords, then the watch page's format map is split into per-itag stream
 * URLs. Most failures are reported through the inherited m_code, but a missing format map throws
 * ParserException.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using VideoDownloader.GlobalSettings;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using VideoDownloader.SupportedSite.SitesCommon;
using VideoDownloader.SupportedSite.SitesCommon.EventHandling;

namespace VideoDownloader.SupportedSite
{
    public class YouTube : AbstractSite
    {
        public readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serves every RequestSource call in this class; the parameterless constructor takes the
        /// HTTPOperations singleton, and the other accepts any IHttpOperations in its place.
        /// </summary>
        private readonly IHttpOperations _operations;

        public override SiteID SiteID { get { return SiteID.YouTube; }}

        public YouTube()
        {
            _operations = HTTPOperations.Instance;
        }

        public YouTube(IHttpOperations operations)
        {
            _operations = operations;
        }

        /// <summary>
        /// Appends info only when no equal item is already present (by VideoInfo's Equals) and the
        /// list holds fewer than limit items. This drops duplicates across feed pages and keeps the
        /// list at or below limit.
        /// </summary>
        private static void AddInfo(ref List<VideoInfo> videos, VideoInfo info, int limit = 100000)
        {
            if(!videos.Contains(info) && videos.Count < limit) videos.Add(info);
        }

        /// <summary>
        /// An entry is kept only if fallback host, itag, quality, type and url are all non-empty;
        /// Sig is not checked because GetYoutubeEntries has already appended it to Url when
        /// present.
        /// </summary>
        private static bool CheckEntry(YouTubeEntry entry)
        {
            if(string.IsNullOrEmpty(entry.FallbackHost) ||
               string.IsNullOrEmpty(entry.Itag) ||
               string.IsNullOrEmpty(entry.Quality) ||
               string.IsNullOrEmpty(entry.Type)
               ) return false;
            
            if(string.IsNullOrEmpty(entry.Url)) return false;

            return true;
        }

        /// <summary>
        /// Replaces page.m_url with the youtube.com host plus the href of the page's canonical
        /// link, so ParseUserChannel's artist-URL test can match; without a canonical link the URL
        /// stays unchanged.
        /// </summary>
        private void CreateArtistChannel(ref PageData page)
        {
            var match = Regex.Match(page.m_data, @"<link rel=""canonical"" href=""(.+?)"">");
            if (match.Success)
                page.m_url = "http://www.youtube.com" + match.Groups[1];
        }

        private static string GetClipsPlaylistBaseUrl(string playlistId)
        {
            // Drops the two-character type prefix that ParsePlaylist switched on, so CLabc gives
            // seasons/abc/clips?v=2; the existing ?v=2 makes Parse append its paging with &.
            return "https://gdata.youtube.com/feeds/api/seasons/" + playlistId.Substring(2) + "/clips?v=2";
        }

        private static string GetEpisodesPlaylistBaseUrl(string playlistId)
        {
            return "https://gdata.youtube.com/feeds/api/seasons/" + playlistId.Substring(2) + "/episodes?v=2";
        }

        private static string GetFavoritesPlaylistBaseUrl(PageData page)
        {
            // The user id is the last space-separated word of the meta description capture;
            // without that meta tag the capture is empty, and so is the id.
            string[] descriptionSplit = Regex.Match(page.m_data, "<meta name=\"description\"(.+?)\">").Groups[1].ToString().Split(' ');
            string id = descriptionSplit[descriptionSplit.Length - 1];
            return "http://gdata.youtube.com/feeds/api/users/" + id + "/favorites";
        }
        
        /// <summary>
        /// Parses RSS document for keywords
        /// </summary>
        /// <param name="rssDoc">rss content</param>
        /// <returns>list of keywords</returns>
        private List<string> GetKeywordsFromRss(string rssDoc)
        {
            List<string> keywordsList = new List<string>();

            // The value runs from keywords= to the next & or the end of the text, and it is
            // decoded in place by HexOperations before splitting.
            Match match = Regex.Match(rssDoc, @"keywords=(.+?)($|&)");

            if (match.Success)
            {
                string keywords = match.Groups[1].Value;

                HexOperations.fromUTF8toString(keywords, ref keywords);

                // With no keywords= parameter the method returns an empty list, never null; Split
                // keeps empty items, so a trailing comma yields an empty keyword.
                keywordsList = keywords.Split(',').ToList();
            }

            return keywordsList;
        }

        private static string GetOtherPlaylistBaseUrl(string playlistId)
        {
            // Used for ids with an unrecognised prefix: the whole id is kept and PL is put in
            // front, so an id abc becomes playlists/PLabc.
            return "http://gdata.youtube.com/feeds/api/playlists/PL" + playlistId;
        }

        /// <summary>
        /// Returns the first FmtMapPage capture of the watch page, URL-unescaped; empty source or
        /// no match both give an empty string, which ParseSingleVideo treats as a private video.
        /// </summary>
        private static string GetPageFmtMap(string pageSource)
        {
            if (string.IsNullOrEmpty(pageSource)) return string.Empty;

            Match fmtMapMatch = YoutubeRegexes.SingleVideoParse.FmtMapPage.Match(pageSource);

            return Uri.UnescapeDataString(fmtMapMatch.Groups[1].ToString());
        }

        private static string GetStandardPlaylistBaseUrl(string playlistId)
        {
            // Used for PL, SP, EC and FL ids, which go into the playlists feed unchanged.
            return "http://gdata.youtube.com/feeds/api/playlists/" + playlistId;
        }

        private static string GetThumbnailFromData(string data)
        {
            Match match = null;

            // The ThumbnailParsers patterns are tried in order and the first one that matches
            // wins, so their order sets priority.
            foreach (Regex regex in YoutubeRegexes.ThumbnailParsers)
            {
                match = regex.Match(data);
                if (match.Success) break;
            }

            // No pattern matching gives no thumbnail.
            if (match == null || !match.Success) return "";

            string thumbnail = match.Groups[1].ToString();

            return thumbnail.Contains("http") ? thumbnail : "http:" + thumbnail;
        }

        private string GetTitleFromClipOrEpisodePage(string data)
        {
            // Title for CL and EL playlists from the first epic-nav-item-heading h2, matched
            // across line breaks; blank data or no match gives empty, and Parse then takes the
            // feed title instead.
            if (string.IsNullOrWhiteSpace(data)) return string.Empty;

            Match match = Regex.Match(data, @"<h2 class=""epic-nav-item-heading"">(.+?)</h2>",
                                                RegexOptions.Singleline);

            return !match.Success ? string.Empty : match.Groups[1].Value;
        }

        private static string GetTitleFromData(string data)
        {
            // Same first-match order as the thumbnail lookup; an empty TitleParsers list leaves
            // match null, and that case also returns an empty string.
            Match match = null;

            foreach (Regex regex in YoutubeRegexes.TitleParsers)
            {
                match = regex.Match(data);
                if (match.Success) break;
            }

            if (match == null) return "";

            return !match.Success ? "" : match.Groups[1].ToString();
        }

        private static string GetUploadsPlaylistBaseUrl(PageData page)
        {
            // The user name is read from a /user/ link inside the page header h1; if either match
            // fails the user id is empty.
            string yourVideoPage = Regex.Match(page.m_data, @"<h1 class=""branded-page-header-title"">(.+?)</h1>",
                                    RegexOptions.Singleline).Groups[1].ToString();
            string userId = Regex.Match(yourVideoPage, @"/user/([A-Za-z0-9_-]+)").Groups[1].ToString();


            return "http://gdata.youtube.com/feeds/api/users/" + userId + "/uploads";
        }

        private static VideoInfo GetVideoInfoFromEntry(string entry)
        {

            // Builds one VideoInfo from the text of a single feed entry using the MainParse regex
            // for each field; Parse then drops entries lacking a title, URL or duration.
            return new VideoInfo(entry,
                                    YoutubeRegexes.MainParse.Url,
                                    YoutubeRegexes.MainParse.Title,
                                    YoutubeRegexes.MainParse.Thumbnail,
                                    YoutubeRegexes.MainParse.Duration,
                                    YoutubeRegexes.MainParse.Date,
                                    YoutubeRegexes.MainParse.Description,
                                    YoutubeRegexes.MainParse.Views);
        }
        
        private static List<YouTubeEntry> GetYoutubeEntries(string fmtMap)
        {
            List<YouTubeEntry> youtubeEntries = new List<YouTubeEntry>();

            // Codec attributes of the form +codecs="..." are removed before the comma split, so a
            // comma inside those quotes cannot cut a format in two.
            string preparedMap = Regex.Replace(fmtMap, @"\+codecs="".*?""", "");

            foreach (string entry in preparedMap.Split(',').ToList())
            {
                YouTubeEntry youTubeEntry = new YouTubeEntry();

                foreach (string keyToValuePair in Regex.Split(entry, @"\\u0026"))
                {
                    // -----here we pick next params from entry----
                    //                                            |
                    // entry content like this: itag=35&url=url2  |
                    //                                            |
                    string[] keyPair = new Regex("=").Split(keyToValuePair, 2); //<------------------
                    string key = keyPair[0];
                    switch (key)
                    {
                        case "itag":
                            youTubeEntry.Itag = keyPair[1];
                            break;

                        case "url":
                            youTubeEntry.Url = keyPair[1];
                            break;

                        case "quality":
                            youTubeEntry.Quality = keyPair[1];
                            break;

                        // A sig value is used as given, while an s value is passed through
                        // WebSignatureDecipher first; both end up in Sig, and a later pair
                        // overwrites an earlier one.
                        case "sig":
                            youTubeEntry.Sig = keyPair[1];
                            break;

                        case "s":
                            youTubeEntry.Sig = WebSignatureDecipher.Decipher(keyPair[1]);
                            break;

                        case "fallback_host":
                            youTubeEntry.FallbackHost = keyPair[1];
                            break;

                        case "type":
                            youTubeEntry.Type = keyPair[1];
                            break;

                        default:
                            break;
                    }
                }


                // The signature is added as an extra query parameter only when one was found: url
                // U with sig S becomes U&signature=S.
                youTubeEntry.Url = youTubeEntry.Url + (string.IsNullOrEmpty(youTubeEntry.Sig) ? "" : "&signature=" + youTubeEntry.Sig);

                //check if entry contains enough needed data
                if (!CheckEntry(youTubeEntry)) continue;

                youtubeEntries.Add(youTubeEntry);
            }

            return youtubeEntries;
        }

        /// <summary>
        /// Scrapes the already-fetched playlist HTML instead of a feed, used for AL ids. Each
        /// playlist-video-item li is parsed with the HardParse regex set, and the list title and
        /// thumbnail come from the page itself rather than from a feed.
        /// </summary>
        private void HardParse(ListVideoInfo playListInfo, PageData page, ref string title)
        {
            List<VideoInfo> videos = new List<VideoInfo>();

            MatchCollection itemsMatches = Regex.Matches(page.m_data,
                                                         @"<li class=""playlist-video-item([\s\S]+?)</li>");

            foreach (Match match in itemsMatches)
            {
                VideoInfo info = new VideoInfo(match.Groups[1].ToString(),
                                               YoutubeRegexes.HardParse.Url,
                                               YoutubeRegexes.HardParse.Title,
                                               YoutubeRegexes.HardParse.Thumbnail,
                                               YoutubeRegexes.HardParse.Duration,
                                               YoutubeRegexes.HardParse.Date,
                                               YoutubeRegexes.HardParse.Description,
                                               YoutubeRegexes.HardParse.Views);

                // The same minimum as the feed path: a null title, an empty URL or a zero duration
                // drops the item.
                if (info.Title == null ||
                    string.IsNullOrEmpty(info.Url) ||
                    info.Duration == 0) continue;

                AddInfo(ref videos, info, 100000);
            }

            SetListVideoInfo(ref playListInfo, videos);

            playListInfo.m_title = GetTitleFromData(page.m_data);
            playListInfo.m_thumbnail = GetThumbnailFromData(page.m_data);
        }

        /// <summary>
        /// Each classifier tests only page.m_url against its YoutubeRegexes.Is pattern, so the page
        /// body need not be fetched yet; the Show pattern is reused by ParseListOfPlaylists to read
        /// the id.
        /// </summary>
        protected override bool isListPlaylist(PageData page)
        {
            return YoutubeRegexes.Is.Show.Match(page.m_url).Success;
        }

        protected override bool isPlaylist(PageData page)
        {
            return YoutubeRegexes.Is.Playlist.Match(page.m_url).Success;
        }

        protected override bool isSearchQuery(PageData page)
        {
            return YoutubeRegexes.Is.SearchQuery.Match(page.m_url).Success;
        }

        protected override bool isSearchQuerySpecConstruction(PageData page)
        {
            return YoutubeRegexes.Is.SearchQuerySpecConstruction.Match(page.m_url).Success;
        }

        protected override bool isSingleVideo(PageData page)
        {
            return YoutubeRegexes.Is.SingleVideo.Match(page.m_url).Success;
        }

        protected override bool isUserChannel(PageData page)
        {
            return YoutubeRegexes.Is.UserChannel.Match(page.m_url).Success;
        }

        /// <summary>
        /// Ignores url and logs in with the stored YouTube LoginInfo through a new
        /// YoutubeLoginService and the HTTPOperations singleton, not _operations; LoginInfoExists
        /// reports whether that stored entry is present.
        /// </summary>
        public override bool Login(string url)
        {
            LoginInfo info = HttpGen.Instance().GlobalInfo.Logins[(uint)SiteID.YouTube];
            
            var loginService = new YoutubeLoginService();
            
            return loginService.Login(info, HTTPOperations.Instance);
        }

        public override bool LoginInfoExists()
        {
            return HttpGen.Instance().GlobalInfo.Logins.ContainsKey((uint)SiteID.YouTube);
        }
        
        /// <summary>
        /// Pages through a gdata feed 50 entries per request until a page has no entries or the
        /// next start index would exceed limit. The title is filled from the first fetched page
        /// only when the caller's title is empty, and the kept videos are appended to listVideoInfo
        /// once at the end.
        /// </summary>
        private void Parse(ListVideoInfo listVideoInfo, string baseGdataUrl, ref string title, int limit = 100000)
        {
            List<VideoInfo> videos = new List<VideoInfo>();
            
            const int maxResults = 50;
            // start-index is 1-based, so requests use 1, 51, 101 and so on. With limit 120 the
            // loop asks for 1, 51 and 101, stops before 151, and AddInfo trims the result to 120.
            for (var startIndex = 0; startIndex*maxResults + 1 <= limit; startIndex++)
            {
                int requestStartIndex = startIndex*maxResults + 1;

                // Uses & when the base URL already has a query string, as the clips, episodes and
                // search URLs do, and ? otherwise.
                string gdataUrl = baseGdataUrl +
                                      (baseGdataUrl.Contains('?') ? "&" : "?") +
                                      "max-results=" + maxResults + "&start-index=" + requestStartIndex;

                string pageSource = _operations.RequestSource(gdataUrl, null, null);
                
                if (string.IsNullOrEmpty(title)) title = GetTitleFromData(pageSource);

                // Singleline lets . cross newlines so a multi-line entry is captured whole,
                // attributes of the opening tag included.
                MatchCollection entriesMatches = Regex.Matches(pageSource, @"<entry(.+?)</entry>", RegexOptions.Singleline);

                // A page without entries marks the end of the feed, so short feeds need fewer
                // requests than limit allows.
                if (entriesMatches.Count == 0) break;

                foreach (Match match in entriesMatches)
                {
                    VideoInfo info = GetVideoInfoFromEntry(match.Groups[1].ToString());

                    // if minimal necessary data is missing - skip the video
                    if (info.Title == null || string.IsNullOrEmpty(info.Url) || info.Duration == 0) continue;

                    AddInfo(ref videos, info, limit);                 
                }   
            }

            SetListVideoInfo(ref listVideoInfo, videos);
        }

        /// <summary>
        /// Gathers the videos of every playlist on the artist's videos grid: each
        /// channels-content-item li yields a data-context-item-id, which becomes a playlist URL
        /// parsed by ParsePlaylist into a fresh ListVideoInfo, and its videos are appended to the
        /// channel's list. Each playlist costs its own page and feed requests.
        /// </summary>
        private void ParseArtistChannel(PageData page, UserChannelInfo channelInfo)
        {
            // The artist path is group 1 of the UserChannel pattern applied to page.m_url, which
            // CreateArtistChannel may already have rewritten.
            string artistPath = YoutubeRegexes.Is.UserChannel.Match(page.m_url).Groups[1].ToString();
            string url = "http://www.youtube.com/artist/" + artistPath + "/videos?flow=grid&view=5";

            string pageSource = _operations.RequestSource(url, null, null);

            MatchCollection playlistsMatches = Regex.Matches(pageSource,
                                                             @"<li class=""channels-content-item[^""]*?"">([\s\S]+?)</li>");

            foreach (Match match in playlistsMatches)
            {
                string dataContextIdAttribute = Regex.Match(match.Groups[1].Value,
                                                            @"<div[\s\S]+?data-context-item-id=""(.+?)""").Groups[1].
                                                      Value;
                string playlistUrl = "http://www.youtube.com/playlist?list=" + dataContextIdAttribute;

                ListVideoInfo videos = new ListVideoInfo();
                PageData artistPlaylist = new PageData {m_url = playlistUrl};

                ParsePlaylist(artistPlaylist, videos);

                foreach (var video in videos.m_videoInfo)
                {
                    channelInfo.m_videoInfo.m_videoInfo.Add(video);
                }
            }

            channelInfo.m_title = GetTitleFromData(page.m_data);
        }

        /// <summary>
        /// Fetches the show page and expands each linked playlist into its own ListVideoInfo. Two
        /// layouts are handled: channels-content-item entries carry a data-context-item-id that
        /// becomes a playlist?list= URL, and when none exist the playlist-metadata blocks are
        /// searched for an href that is appended to the youtube.com host. In both branches an item
        /// without the expected attribute is skipped.
        /// </summary>
        protected override void ParseListOfPlaylists(PageData page, ListListVideoInfo listListVideoInfo)
        {
            page.m_data = _operations.RequestSource(page.m_url, null, null);

            MatchCollection matches = Regex.Matches(page.m_data, @"<li class=""channels-content-item([\s\S]+?)</li>");
            if(matches.Count > 0)
            {
                foreach (var match in matches)
                {
                    Match playlistMatch = Regex.Match(match.ToString(), @"data-context-item-id=""(.+?)""");
                    if(!playlistMatch.Success) continue;

                    string playlistUrl = "http://www.youtube.com/playlist?list=" + playlistMatch.Groups[1];

                    ListVideoInfo newInfo = new ListVideoInfo();
                    PageData subpage = new PageData {m_url = playlistUrl};
                    ParsePlaylist(subpage, newInfo);

                    listListVideoInfo.m_listInfo.Add(newInfo);
                }
            }
            else
            {
                matches = Regex.Matches(page.m_data, @"<div class=""playlist-metadata"">([\s\S]+?)</div>");
                foreach (var match in matches)
                {
                    Match playlistMatch = Regex.Match(match.ToString(), @"href=""(.+?)""");
                    if(!playlistMatch.Success) continue;

                    string playlistUrl = "http://www.youtube.com" + playlistMatch.Groups[1];

                    ListVideoInfo newInfo = new ListVideoInfo();
                    PageData subpage = new PageData { m_url = playlistUrl };
                    ParsePlaylist(subpage, newInfo);

                    listListVideoInfo.m_listInfo.Add(newInfo);
                }
            }

            listListVideoInfo.m_url = page.m_url;
            listListVideoInfo.m_title = GetTitleFromData(page.m_data);
            listListVideoInfo.m_thumbnail = GetThumbnailFromData(page.m_data);
            // The Show pattern has two alternative id captures; group 2 is used only when group 1
            // is empty.
            listListVideoInfo.m_videoID = YoutubeRegexes.Is.Show.Match(page.m_url).Groups[1].Value;
            if (string.IsNullOrEmpty(listListVideoInfo.m_videoID))
            {
                listListVideoInfo.m_videoID = YoutubeRegexes.Is.Show.Match(page.m_url).Groups[2].Value;
            }
        }

        /// <summary>
        /// Fetches the playlist page, then chooses a source by the first two characters of the list
        /// id: UU reads the uploads feed of the user named in the page header, CL and EL read the
        /// season clips or episodes feed, PL, SP, EC and FL use the id unchanged, AL scrapes the
        /// page HTML, and any other prefix gets PL prepended.
        /// </summary>
        protected override void ParsePlaylist(PageData page, ListVideoInfo playListInfo)
        {
            page.m_data = _operations.RequestSource(page.m_url, null, null);
            
            string playlistId = YoutubeRegexes.Is.Playlist.Match(page.m_url).Groups[1].Value;
            // Substring(0, 2) requires a list id of at least two characters.
            string playlistIdType = playlistId.Substring(0, 2);
            switch (playlistIdType)
            {
                case "UU":
                    string uploadsBaseUrl = GetUploadsPlaylistBaseUrl(page);
                    Parse(playListInfo, uploadsBaseUrl, ref playListInfo.m_title);
                    break;

                case "CL":
                    // The page title is set before Parse, so Parse keeps it and falls back to the
                    // feed title only when this returned empty.
                    playListInfo.m_title = GetTitleFromClipOrEpisodePage(page.m_data);
                    string clipsBaseUrl = GetClipsPlaylistBaseUrl(playlistId);
                    Parse(playListInfo, clipsBaseUrl, ref playListInfo.m_title);
                    break;

                case "EL":
                    playListInfo.m_title = GetTitleFromClipOrEpisodePage(page.m_data);
                    string episodesBaseUrl = GetEpisodesPlaylistBaseUrl(playlistId);
                    Parse(playListInfo, episodesBaseUrl, ref playListInfo.m_title);
                    break;

                case "PL":
                case "SP":
                case "EC":
                case "FL":
                    string standardPlaylistBaseUrl = GetStandardPlaylistBaseUrl(playlistId);
                    Parse(playListInfo, standardPlaylistBaseUrl, ref playListInfo.m_title);
                    break;
                case "AL":
                    HardParse(playListInfo, page, ref playListInfo.m_title);                    
                    break;
                default:
                    string otherBaseUrl = GetOtherPlaylistBaseUrl(playlistId);
                   Parse(playListInfo, otherBaseUrl, ref playListInfo.m_title);
                    break;
            }

            // The URL and id are set after every branch; m_videoID keeps the full id, including
            // its prefix.
            playListInfo.m_url = page.m_url;
            playListInfo.m_videoID = playlistId;
        }
        
        protected override void ParseSearchQuery(PageData page, ListVideoInfo searchQueryInfo)
        {
            // The query is group 1 of the SearchQuery URL pattern, used as it appears in the URL
            // without further escaping, and the count defaults to all.
            string query = YoutubeRegexes.Is.SearchQuery.Match(page.m_url).Groups[1].ToString();

            ParseSearchQueryCommon(searchQueryInfo, query);
        }

        /// <summary>
        /// Maps searchCount to a result limit for Parse: all in any case keeps 1000, null or empty
        /// gives 1, a positive number below 1000 is used as is, and larger numbers stay at 1000.
        /// Zero or a negative number sets m_code to 67 and the search still runs with 1000. For
        /// example, 25 gives one request of 50 entries, which AddInfo trims to 25.
        /// </summary>
        private void ParseSearchQueryCommon(ListVideoInfo searchQueryInfo, string query, string searchCount = "all")
        {
            string url = "http://gdata.youtube.com/feeds/api/videos?q=" + query;

            const int maxResults = 1000;
            int limit = maxResults;

            if (string.IsNullOrEmpty(searchCount)) limit = 1;
            else if (searchCount.ToLower() != "all")
            {
                // A count that is not a number makes Convert.ToInt32 throw FormatException.
                int specifiedCount = Convert.ToInt32(searchCount);
                if (specifiedCount <= 0) m_code = 67;
                else if (specifiedCount < maxResults) limit = specifiedCount;
            }

            Parse(searchQueryInfo, url, ref searchQueryInfo.m_title, limit);

            searchQueryInfo.m_videoID = query;
        }

        protected override void ParseSearchQuerySpecConstruction(PageData page, ListVideoInfo searchQueryInfo)
        {
            // The URL is read as prefix+count:query; the first eight characters of the part before
            // the first colon are dropped to leave the count, and only the text between the first
            // and second colon becomes the query.
            string[] parts = page.m_url.Split(':');

            string searchCount = parts[0].Remove(0, 8);
            // EscapeDataString makes the query URL-safe, so with an eight-character prefix P,
            // P25:cats dogs gives count 25 and query cats%20dogs.
            string query = Uri.EscapeDataString(parts[1]);

            ParseSearchQueryCommon(searchQueryInfo, query, searchCount);
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            UpdateUrl(ref page);
            
            string id = YoutubeRegexes.Is.SingleVideo.Match(page.m_url).Groups[1].Value;
            string videosInfoURL;
            string infoPage;

            try
            {
                videosInfoURL = "http://www.youtube.com/get_video_info?video_id=" + id + "&hl=en&gl=US&ptk=vevo&el=detailpage";
                infoPage = _operations.RequestSource(videosInfoURL, null, null);
                
                // errorcode=150 is reported as private and errorcode=100 as not existing; both
                // return before any field of singleVideoInfo is written.
                if (infoPage.Contains("errorcode=150"))
                {
                    m_code = (uint) SiteParserErrors.VideoIsPrivate;
                    return;
                }
                if (infoPage.Contains("errorcode=100"))
                {
                    m_code = (uint) SiteParserErrors.VideoNotExists;
                    return;
                }
            }
            catch(WebException e)
            {
                // Only a WebException from the info request is handled here; ProcessError sets
                // m_code from the response body.
                ProcessError(e);
                return;
            }

            // An empty info page ends the parse as a missing video, like an unreadable one.
            if (string.IsNullOrEmpty(infoPage))
            {
                m_code = (uint) SiteParserErrors.VideoNotExists;
                return;
            }
            
            if (infoPage.Contains("ptk=vevo") ||
                infoPage.Contains("ad_host_tier="))
            {
                singleVideoInfo.IsCopyrightVideo = true;
            }

            // Null regexes for URL, date, description and views leave those fields to VideoInfo;
            // only title, thumbnail and duration are copied out below.
            VideoInfo info =
                new VideoInfo(infoPage,
                              null,
                              YoutubeRegexes.SingleVideoParse.Title,
                              YoutubeRegexes.SingleVideoParse.Thumbnail,
                              YoutubeRegexes.SingleVideoParse.Duration,
                              null, null, null);

            singleVideoInfo.m_title = info.Title;
            singleVideoInfo.m_thumbnail = info.ThumbnailUrl;
            singleVideoInfo.m_duration = info.Duration;
            singleVideoInfo.Keywords = GetKeywordsFromRss(infoPage);

            // A second request for the watch page itself, possibly at the URL resolved by
            // UpdateUrl; a WebException here is not caught by this method.
            page.m_data = _operations.RequestSource(page.m_url, null, null);
            string fmtMap = GetPageFmtMap(page.m_data);
            // An empty map is also reported as a private video, but here by throwing instead of
            // setting m_code.
            if (string.IsNullOrEmpty(fmtMap))
            {
                throw new ParserException { Error = (uint)SiteParserErrors.VideoIsPrivate };
            }
            List<YouTubeEntry> entries = GetYoutubeEntries(fmtMap);
            // Each kept entry becomes one QualityInfo with its itag as a numeric id, and
            // YoutubeQualityAssigner.Assign receives it with that id already set; a non-numeric
            // itag makes Convert.ToInt32 throw.
            entries.ForEach(o =>    
                {
                    QualityInfo quality = new QualityInfo(o.Url);

                    quality.m_qualityID = Convert.ToInt32(o.Itag);

                    YoutubeQualityAssigner.Assign(quality);
                    
                    singleVideoInfo.AddVideoLinkInfo(quality);
                });
        }

        /// <summary>
        /// Fetches the channel page, ending with PARSE_FAILED on a WebException, then reads either
        /// the user's uploads feed or, for artist URLs, the artist's playlists. Thumbnail, URL and
        /// id are set in both cases, and m_videoID keeps the id taken from the URL before any
        /// rewrite.
        /// </summary>
        protected override void ParseUserChannel(PageData page, UserChannelInfo channelInfo)
        {
            try
            {
                page.m_data = _operations.RequestSource(page.m_url, null, null);
            }
            catch (WebException)
            {
                m_code = ERROR_CODE.PARSE_FAILED;
                return;
            }

            string channelId = YoutubeRegexes.Is.UserChannel.Match(page.m_url).Groups[1].ToString();
            // Substring(0, 2) requires an id of at least two characters; ids starting with HC have
            // their URL replaced by the page's canonical link.
            if (channelId.Substring(0, 2) == "HC") CreateArtistChannel(ref page);

            // The test runs on page.m_url after CreateArtistChannel may have changed it, so an HC
            // channel whose canonical link is an artist path takes the artist branch.
            if(!Regex.Match(page.m_url, @"(?:https?://)?(?:\w+\.)?youtube\.com/artist/([A-Za-z0-9_-]+)", RegexOptions.Singleline).Success)
            {
                string uploadsChannelPlaylistBaseUrl = "http://gdata.youtube.com/feeds/api/users/" +
                                                       channelId + "/uploads";
                // channelInfo.m_title is passed by ref, so Parse fills it from the feed only when
                // it is still empty.
                Parse(channelInfo.m_videoInfo, uploadsChannelPlaylistBaseUrl, ref channelInfo.m_title);
            }
            else
            {
                ParseArtistChannel(page, channelInfo);
            }


            channelInfo.m_thumbnail = GetThumbnailFromData(page.m_data);
            channelInfo.m_url = page.m_url;
            channelInfo.m_videoID = channelId;
        }

        /// <summary>
        /// Reads the error response body. The text "This video is private." gives
        /// VideoIsPrivateLogined when a YouTube login is stored and VideoIsPrivate otherwise, and
        /// any other body gives VideoNotExists; the using blocks dispose both the response and its
        /// stream.
        /// </summary>
        private void ProcessError(WebException e)
        {
            using(WebResponse response = e.Response)
            using(Stream responseBody = response.GetResponseStream())
            {
                var bodyReader = new StreamReader(responseBody);
                string bodyText = bodyReader.ReadToEnd();
                bool isAnyLoginExists = HttpGen.Instance().GlobalInfo.Logins.ContainsKey((uint)SiteID.YouTube);

                if (bodyText.Contains("This video is private."))
                {
                    m_code = isAnyLoginExists ? (uint)SiteParserErrors.VideoIsPrivateLogined : (uint)SiteParserErrors.VideoIsPrivate;
                }
                else
                {
                    m_code = (uint) SiteParserErrors.VideoNotExists;
                }
            }
        }

        /// <summary>
        /// Appends one SingleVideoInfo per video, copying its fields and stamping this site's
        /// SiteID; entries already in listVideoInfo are kept.
        /// </summary>
        private void SetListVideoInfo(ref ListVideoInfo listVideoInfo, IEnumerable<VideoInfo> videos)
        {
            listVideoInfo.m_videoInfo.AddRange(videos.Select(video => new SingleVideoInfo
                {
                    m_url = video.Url, 
                    m_title = video.Title, 
                    m_thumbnail = video.ThumbnailUrl, 
                    m_duration = video.Duration, 
                    m_date = video.Date, 
                    m_description = video.Description, 
                    m_views = video.Views, 
                    m_siteID = SiteID
                }));
        }

        private static void UpdateUrl(ref PageData page)
        {
            if (page.m_url.Contains("http://youtu.be"))
            {
                HttpWebRequest request = HttpGen.Instance().CreateRequest(page.m_url);
                
                using(HttpWebResponse resp = HttpGen.Instance().GetResponse(request))
                {
                    page.m_url = resp.ResponseUri.ToString();
                }
                
            }
        }

        #region Nested type: YouTubeEntry

        /// <summary>
        /// One stream format from the format map, filled by GetYoutubeEntries; Url already carries
        /// the signature parameter when Sig was found, and CheckEntry decides whether the entry is
        /// kept.
        /// </summary>
        public class YouTubeEntry
        {
            public string Url;
            public string Quality;
            public string FallbackHost;
            public string Type;
            public string Itag;
            public string Sig;
        }

        #endregion

        
    }
}
