using System;
using System.Collections.Generic;

namespace VideoDownloader.Interface
{
	/// <summary>A playlist or a search result.</summary>
	[Serializable]
	public class ListVideoInfo : AbstractInfo
	{
		public List<SingleVideoInfo> m_videoInfo;

		public ListVideoInfo()
		{
			m_videoInfo = new List<SingleVideoInfo>();
		}

		public override bool CanHasManyDifferentVideos()
		{
			return true;
		}

		/// <summary>
		/// Copies every field into target; the video list is copied, its videos are shared.
		/// </summary>
		public void CopyTo(ListVideoInfo target)
		{
			CopyInfoTo(target);
			target.m_videoInfo = new List<SingleVideoInfo>(m_videoInfo);
		}
	}

	/// <summary>A list of playlists (a show's seasons).</summary>
	[Serializable]
	public class ListListVideoInfo : AbstractInfo
	{
		public List<ListVideoInfo> m_listInfo;

		public ListListVideoInfo()
		{
			m_listInfo = new List<ListVideoInfo>();
		}

		public override bool CanHasManyDifferentVideos()
		{
			return true;
		}
	}

	/// <summary>A user's channel: its uploads are held as one list.</summary>
	[Serializable]
	public class UserChannelInfo : AbstractInfo
	{
		public ListVideoInfo m_videoInfo;

		public UserChannelInfo()
		{
			m_videoInfo = new ListVideoInfo();
		}

		public override bool CanHasManyDifferentVideos()
		{
			return true;
		}
	}

	/// <summary>An episode split in parts, one SingleVideoInfo a part.</summary>
	[Serializable]
	public class FullEpisodeInfo : AbstractInfo
	{
		public List<SingleVideoInfo> m_videoInfo;

		public FullEpisodeInfo()
		{
			m_videoInfo = new List<SingleVideoInfo>();
		}

		public override bool CanHasManyDifferentVideos()
		{
			return true;
		}
	}
}
