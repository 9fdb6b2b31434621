namespace VideoDownloader.Interface
{
	public enum FormatType
	{
		Unknown,
		FLV,
		MP4,
		MPEG
	}

	public enum CodecID
	{
		Unknown,
		FLV1,
		H264,
		MPEG4,
		AAC,
		MP3
	}

	public enum Protocol
	{
		Unknown,
		HTTP,
		Http = HTTP,
		RTMP
	}

	/// <summary>
	/// How the detector checks a video's links. Auto picks one of the others from the site.
	/// </summary>
	public enum DetectMode
	{
		Auto,
		Normal,
		/// <summary>A quick check: the plain response check of Normal.</summary>
		Fast = Normal,
		FFMpeg,
		NotNeeded
	}

	/// <summary>
	/// Result codes a site parser reports besides the per-site literals (66 to 76).
	/// </summary>
	public static class ERROR_CODE
	{
		public const uint PRIVATE_VIDEO = 60;
		public const uint NOT_SUPPORTED_URL = 62;
		public const uint TRY_NEXT_USER = 64;
		/// <summary>Parsing stopped on an unexpected error (Howcast reports it for any exception).</summary>
		public const uint PARSE_FAILED = 66;
		/// <summary>The info's m_redirectUrl holds a page to parse instead.</summary>
		public const uint RETRY_REDIRECT = 74;
		/// <summary>No site handles the address.</summary>
		public const uint UNSUPPORTED_SITE = 100;
		/// <summary>A failed parse whose cause was this computer's connection, its proxy, or the site not answering.</summary>
		public const uint NO_INTERNET_CONNECTION = 102;
		public const uint PROXY_ERROR = 104;
		public const uint SITE_NOT_RESPONDING = 106;
	}

	public static class SupportedSiteError
	{
		/// <summary>The video is a YouTube embed: m_redirectUrl is to be followed as RETRY_REDIRECT.</summary>
		public const uint DAILYMOTION_USE_YOUTUBE = ERROR_CODE.RETRY_REDIRECT;
		public const uint DAILYMOTION_DONT_HAVE_ID = 80;
		public const uint MOVIECLIPS_CANT_FIND_URL = 82;
		public const uint MOVIECLIPS_NOT_AVAIL_COUNTRY = 84;
		public const uint PARSERORG_NOT_FIND_OBJECTVIDEO = 86;
	}
}
