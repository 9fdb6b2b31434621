using System;
using System.Collections.Generic;

namespace VideoDownloader.Interface
{
	[Serializable]
	public class SingleVideoInfo : AbstractInfo
	{
		/// <summary>Length in seconds.</summary>
		public long m_duration;
		public DateTime m_date;
		public string m_description;
		public int m_views;
		/// <summary>Cleared by sites whose links the FFMpeg probe cannot read.</summary>
		public bool canUseFFMpegDetect = true;

		public SingleVideoInfo()
		{
			VideoLink = new List<QualityInfo>();
		}

		public List<QualityInfo> VideoLink { get; set; }
		public List<string> Keywords { get; set; }
		public bool IsCopyrightVideo { get; set; }
		public System.Drawing.Bitmap PreviewBitmap { get; set; }

		public void AddVideoLinkInfo(QualityInfo info)
		{
			VideoLink.Add(info);
		}

		/// <summary>
		/// Copies every field into target; the link list is copied, its links are shared.
		/// </summary>
		public void CopyTo(SingleVideoInfo target)
		{
			CopyInfoTo(target);
			target.m_duration = m_duration;
			target.m_date = m_date;
			target.m_description = m_description;
			target.m_views = m_views;
			target.canUseFFMpegDetect = canUseFFMpegDetect;
			target.VideoLink = new List<QualityInfo>(VideoLink);
			target.Keywords = Keywords == null ? null : new List<string>(Keywords);
			target.IsCopyrightVideo = IsCopyrightVideo;
			target.PreviewBitmap = PreviewBitmap;
		}
	}
}
