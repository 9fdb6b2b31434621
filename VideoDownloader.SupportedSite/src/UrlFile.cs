/*
 * Treats a local or UNC file path as a playlist source. The file is JSON deserialized into
 * FilePlaylistInfo, and each Entry becomes a SingleVideoInfo carrying its URL, title, thumbnail,
 * duration and views. ParsePlaylist first rejects paths that are neither drive-qualified nor UNC.
 * It then fills the list's title and videos and tags the list with the Youtube site ID; each entry
 * keeps this class's own ID.
 */
using System;
using System.Collections.Generic;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;

namespace VideoDownloader.SupportedSite
{
	public class UrlFile : VideoDownloader.SupportedSite.AbstractSite
	{
        public override VideoDownloader.Interface.SiteID SiteID
		{
            get
			{
                return SiteID.UrlFile;
			}
		}
        public UrlFile()
		{
		}

		/// <summary>
		/// Returns false only when the path starts with \\ or has ':' as its second character and
		/// DirectoryInfo accepts it; for example, C:\lists\a.json passes and a relative name fails.
		/// A one-character path makes Substring throw, and the catch turns that into true.
		/// </summary>
		bool IsIncorrectPath(string path)
		{
			bool ret;
			try {
				if ( path.Substring(0, 2) != @"\\" && path.Substring(1, 1) != ":")
					throw new Exception();
				DirectoryInfo info = new DirectoryInfo(path);
				ret = false;
			}
			catch (Exception ) {
				ret = true;
			}
			return ret;
		}

		protected override bool isPlaylist(VideoDownloader.SupportedSite.AbstractSite.PageData page)
		{
			return true;
		}

		/// <summary>
		/// The file is JSON whose property names match FilePlaylistInfo and Entry.
		/// </summary>
		void ParseData(string path, VideoDownloader.Interface.ListVideoInfo playListInfo)
		{
			// Json.NET fills FilePlaylistInfo and Entry by matching JSON keys to their property
			// names.
			var serializer = new Newtonsoft.Json.JsonSerializer();
			FilePlaylistInfo playlist;
			using (var reader = File.OpenText(path))
				playlist = (FilePlaylistInfo)serializer.Deserialize(reader, typeof(FilePlaylistInfo));
			playListInfo.m_title = playlist.Title;
			// SetVideoInfo returns a deferred Select that AddRange enumerates here. A file without
			// Entries leaves the list null, and Select then throws ArgumentNullException.
			playListInfo.m_videoInfo.AddRange(SetVideoInfo(playlist));
		}
		
		protected override void ParsePlaylist(VideoDownloader.SupportedSite.AbstractSite.PageData page, VideoDownloader.Interface.ListVideoInfo playListInfo)
		{
			if (IsIncorrectPath(page.m_url))
				return;
			ParseData(page.m_url, playListInfo);
			playListInfo.m_siteID = VideoDownloader.Interface.SiteID.Youtube;
		}

		private IEnumerable<SingleVideoInfo> SetVideoInfo(FilePlaylistInfo filePlaylistInfo)
		{
			// Each entry's m_siteID is this class's SiteID, not the Youtube ID that ParsePlaylist
			// puts on the list.
			return filePlaylistInfo.Entries.Select(entry =>
				    {
				    	var sv = new VideoDownloader.Interface.SingleVideoInfo();
				    	sv.m_url = entry.Url;
					    sv.m_title = entry.Title;
					    sv.m_thumbnail = entry.Thumbnail;
					    sv.m_duration = entry.Duration;
					    sv.m_views = entry.Views;
					    sv.m_siteID = SiteID;
					    return sv;
					});
		}

		/// <summary>
		/// The property names are the JSON keys each playlist entry uses: Duration, Thumbnail,
		/// Title, Url and Views.
		/// </summary>
		internal class Entry
		{
			long duration;
			string thumbnail;
			string title;
			string url;
			int views;

			public long Duration {
				get { return duration; }
				set { duration = value; }
			}

			public string Thumbnail {
				get { return thumbnail; }
				set { thumbnail = value; }
			}

			public string Title {
				get { return title; }
				set { title = value; }
			}

			public string Url {
				get { return url; }
				set { url = value; }
			}

			public int Views {
				get { return views; }
				set { views = value; }
			}
		}

		internal class FilePlaylistInfo
		{
			List<Entry> entries;
			string title;

			public List<Entry> Entries {
				get { return entries; }
				set { entries = value; }
			}

			public string Title {
				get { return title; }
				set { title = value; }
			}
		}

		internal class MainParseRegexes
		{
			/// <summary>
			/// Each pattern skips n-1 tab-terminated fields and captures the nth. For
			/// "u\tt\tth\t5\t", Url gives u, Title gives t, Thumbnail gives th and Duration gives
			/// 5.
			/// </summary>
			public static readonly Regex Url = new Regex(@"(.+?)\t");

			public static readonly Regex Title = new Regex(@".+?\t(.+?)\t");

			public static readonly Regex Thumbnail = new Regex(@".+?\t.+?\t(.+?)\t");
			
			public static readonly Regex Duration = new Regex(@".+?\t.+?\t.+?\t(.+?)\t");
			
			public static readonly Regex Date = new Regex(@"");

			public static readonly Regex Description = new Regex(@"");
			
			public static readonly Regex Views = new Regex(@"");
		}
	}
}
