namespace VideoDownloader.Interface
{
	/// <summary>
	/// Checks a video's links in the background; isCompleted turns true when every link is done.
	/// </summary>
	public interface IDetector
	{
		uint Error { get; }
		bool isCompleted { get; }
		bool Open(SingleVideoInfo info, DetectMode level);
	}
}
