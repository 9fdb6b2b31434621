using System;

namespace VideoDownloader.Interface
{
	/// <summary>
	/// What a site parser found for one address: a single video or a list of them.
	/// </summary>
	[Serializable]
	public abstract class AbstractInfo
	{
		public string m_url;
		public string m_title;
		public string m_thumbnail;
		public string m_videoID;
		public string m_redirectUrl;
		public SiteID m_siteID;

		/// <summary>
		/// True for the kinds that hold several videos, which the user picks from.
		/// </summary>
		public virtual bool CanHasManyDifferentVideos()
		{
			return false;
		}

		protected void CopyInfoTo(AbstractInfo target)
		{
			target.m_url = m_url;
			target.m_title = m_title;
			target.m_thumbnail = m_thumbnail;
			target.m_videoID = m_videoID;
			target.m_redirectUrl = m_redirectUrl;
			target.m_siteID = m_siteID;
		}
	}
}
