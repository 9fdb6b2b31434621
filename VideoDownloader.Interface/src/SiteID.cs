namespace VideoDownloader.Interface
{
	/// <summary>
	/// Site identifiers. The detector switches on the ids up to 29 (Auengate and Movshare lie above),
	/// and VKontakte, VideoYandex and MySpace are also the keys of their saved logins.
	/// Several spellings of one site are aliases of the same value.
	/// </summary>
	public enum SiteID
	{
		None = 0,
		YouTube = 1,
		Youtube = YouTube,
		youtube = YouTube,
		Badongo = 2,
		Gamefm = 3,
		nnm_club = 4,
		Pixovo = 5,
		CollegeHumor = 6,
		Privatevideotube = 7,
		Videoholding = 8,
		Birdysex = 9,
		Camcapture = 10,
		Drtvstreaming = 11,
		Videonest = 12,
		singles8 = 13,
		Videovulture = 14,
		Vimeo = 15,
		redtube = 16,
		DailyMotion = 17,
		Break = 18,
		Vevo = 19,
		Veoh = 20,
		Saymove = 21,
		StupidVideos = 22,
		MyVideo = 23,
		Pideo = 24,
		YahooSreen = 25,
		MovieClips = 26,
		_56 = 27,
		RtlNow = 28,
		Globotv = 29,
		Auengate = 30,
		Movshare = 31,
		GoogleVideos = 32,
		UrlFile = 33,
		Howcast = 34,
		VKontakte = 35,
		Pandora = 36,
		YouKu = 37,
		VideoYandex = 38,
		YouTubeFollower = 39,
		LiveLeak = 40,
		MySpace = 41,
		Metacafe = 42,
		Facebook = 43,
		Ted = 44,
		Unknown = 255
	}
}
