using System;
using System.Collections.Generic;
using System.Net;

namespace VideoDownloader.Interface
{
	/// <summary>
	/// One downloadable link of a video: address, format, size and how to fetch it.
	/// </summary>
	[Serializable]
	public class QualityInfo
	{
		public string m_url;
		public string m_pageUrl;
		public SiteID m_siteID;
		public FormatType m_formatType;
		public Protocol m_protocol;
		/// <summary>Size in bytes, -1 when the server did not tell.</summary>
		public long m_size;
		/// <summary>The site's own quality number (YouTube's itag).</summary>
		public int m_qualityID;
		public bool m_useMultiThreadDownload = true;
		public FormatCodecVideoAdapter m_video;
		public FormatCodecAudioAdapter m_audio;
		/// <summary>Extra request headers the link needs.</summary>
		public WebHeaderCollection m_headers;
		public List<SerializeableCookie> m_cookie;
		public RtmpConnectionInfo m_rtmpConnectionInfo;

		public QualityInfo(string url)
		{
			m_url = url;
			m_video = new FormatCodecVideoAdapter();
			m_audio = new FormatCodecAudioAdapter();
			m_headers = new WebHeaderCollection();
			m_rtmpConnectionInfo = new RtmpConnectionInfo();
		}

		public WebHeaderCollection GetHeaders()
		{
			if (m_headers == null) m_headers = new WebHeaderCollection();
			return m_headers;
		}
	}

	[Serializable]
	public class RtmpConnectionInfo
	{
		public string playpath;
		public string pageUrl;
		public string app;
		public string flashUrl;
	}

	/// <summary>Video stream format of a link.</summary>
	[Serializable]
	public class FormatCodecVideoAdapter
	{
		public int Type { get; set; }
		public CodecID CodecID { get; set; }
		public string CodecBSTR { get; set; }
		public int CodecTag { get; set; }
		public int Bitrate { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public int AspectX { get; set; }
		public int AspectY { get; set; }
		public int FrameAspectX { get; set; }
		public int FrameAspectY { get; set; }
		public double FrameRate { get; set; }
		public int TimeBaseNum { get; set; }
		public int TimeBaseDen { get; set; }
		public int PixelFormat { get; set; }
		public int PassCount { get; set; }
		public bool IsUseExtraData { get; set; }
	}

	/// <summary>Audio stream format of a link.</summary>
	[Serializable]
	public class FormatCodecAudioAdapter
	{
		public int Type { get; set; }
		public CodecID CodecID { get; set; }
		public string CodecBSTR { get; set; }
		public int CodecTag { get; set; }
		public int Bitrate { get; set; }
		public int Channels { get; set; }
		public long ChannelLayout { get; set; }
		public int SampleRate { get; set; }
		public int SampleFormat { get; set; }
		public int FrameSize { get; set; }
		public string Language { get; set; }
		public bool IsUseExtraData { get; set; }
	}

	/// <summary>A cookie a link needs, kept in a form the info types can be saved with.</summary>
	[Serializable]
	public class SerializeableCookie
	{
		public string Name;
		public string Value;
		public string Path;
		public string Domain;

		/// <summary>Never null: no cookies give an empty collection.</summary>
		public static CookieCollection Convert(IEnumerable<SerializeableCookie> cookies)
		{
			var collection = new CookieCollection();
			if (cookies == null) return collection;
			foreach (var c in cookies)
				collection.Add(new Cookie(c.Name, c.Value, c.Path ?? "/", c.Domain));
			return collection;
		}
	}
}
