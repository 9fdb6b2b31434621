using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VideoDownloader.SupportedSite.SitesCommon
{
    /// <summary>
    /// Patterns of the YouTube parser; each one's value is in group 1 unless said otherwise.
    /// </summary>
    public static class YoutubeRegexes
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>
        /// Link kinds, matched against the URL.
        /// </summary>
        public static class Is
        {
            /// <summary>The 11-character video id of a watch, embed, /v/ or youtu.be link.</summary>
            public static readonly Regex SingleVideo = new Regex(@"(?:youtube\.com/(?:watch\?(?:.*?&)?v=|embed/|v/)|youtu\.be/)(?!videoseries)([A-Za-z0-9_-]{11})", Options);

            /// <summary>The playlist id, two-letter type prefix included when it has one.</summary>
            public static readonly Regex Playlist = new Regex(@"youtube\.com/(?:playlist\?(?:.*?&)?list=|view_play_list\?(?:.*?&)?p=|p/)([A-Za-z0-9_-]+)", Options);

            /// <summary>The show name in group 1, or the user of a playlists page in group 2.</summary>
            public static readonly Regex Show = new Regex(@"youtube\.com/(?:show/([A-Za-z0-9_-]+)|(?:user|channel)/([A-Za-z0-9_-]+)/playlists)", Options);

            /// <summary>The user, channel or artist id.</summary>
            public static readonly Regex UserChannel = new Regex(@"youtube\.com/(?:user|channel|artist)/([A-Za-z0-9_-]+)", Options);

            /// <summary>The query as it stands in the results URL, still escaped.</summary>
            public static readonly Regex SearchQuery = new Regex(@"youtube\.com/results\?(?:.*?&)?search_query=([^&#]+)", Options);

            /// <summary>"ytsearch[count|all]:query", the eight-letter prefix first.</summary>
            public static readonly Regex SearchQuerySpecConstruction = new Regex(@"^ytsearch(\d*|all):(.+)$", Options);
        }

        /// <summary>
        /// Fields of the get_video_info answer (form-encoded), and the format map of the watch page.
        /// </summary>
        public static class SingleVideoParse
        {
            public static readonly Regex Title = new Regex(@"(?:^|&)title=([^&]+)");
            public static readonly Regex Thumbnail = new Regex(@"(?:^|&)thumbnail_url=([^&]+)");
            public static readonly Regex Duration = new Regex(@"(?:^|&)length_seconds=(\d+)");
            public static readonly Regex FmtMapPage = new Regex(@"""url_encoded_fmt_stream_map"":\s*""([^""]*)""");
        }

        /// <summary>
        /// Fields of one gdata feed entry.
        /// </summary>
        public static class MainParse
        {
            public static readonly Regex Url = new Regex(@"<link rel=['""]alternate['""] type=['""]text/html['""] href=['""]([^'""&]+)");
            public static readonly Regex Title = new Regex(@"<title[^>]*>(.+?)</title>", Options);
            public static readonly Regex Thumbnail = new Regex(@"<media:thumbnail url=['""]([^'""]+)['""]");
            public static readonly Regex Duration = new Regex(@"<yt:duration seconds=['""](\d+)['""]");
            public static readonly Regex Date = new Regex(@"<published>(.+?)</published>");
            public static readonly Regex Description = new Regex(@"<media:description[^>]*>(.*?)</media:description>", Options);
            public static readonly Regex Views = new Regex(@"viewCount=['""](\d+)['""]");
        }

        /// <summary>
        /// Fields of one item of a playlist's HTML page.
        /// </summary>
        public static class HardParse
        {
            public static readonly Regex Url = new Regex(@"href=""(/watch\?v=[^""&]+)");
            public static readonly Regex Title = new Regex(@"<span class=""title[^""]*""[^>]*>\s*(.+?)\s*</span>", Options);
            public static readonly Regex Thumbnail = new Regex(@"<img[^>]+?(?:data-thumb|src)=""([^""]+)""");
            public static readonly Regex Duration = new Regex(@"<span class=""video-time"">\s*([\d:]+)\s*</span>");
            public static readonly Regex Date = new Regex(@"<span class=""video-date-added"">\s*(.+?)\s*</span>", Options);
            public static readonly Regex Description = new Regex(@"<div class=""video-description[^""]*"">\s*(.*?)\s*</div>", Options);
            public static readonly Regex Views = new Regex(@"<span class=""video-view-count"">\s*(.+?)\s*</span>", Options);
        }

        /// <summary>Page or feed titles, tried in order.</summary>
        public static readonly IEnumerable<Regex> TitleParsers = new[]
        {
            new Regex(@"<meta property=""og:title"" content=""(.+?)"""),
            new Regex(@"<title[^>]*>\s*(.+?)\s*</title>", Options)
        };

        /// <summary>Page or feed thumbnails, tried in order.</summary>
        public static readonly IEnumerable<Regex> ThumbnailParsers = new[]
        {
            new Regex(@"<meta property=""og:image"" content=""(.+?)"""),
            new Regex(@"<link itemprop=""thumbnailUrl"" href=""(.+?)"""),
            new Regex(@"<media:thumbnail url=['""]([^'""]+)['""]")
        };
    }
}
