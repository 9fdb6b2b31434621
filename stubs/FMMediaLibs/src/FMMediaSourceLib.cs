// Stand-in: interop declaration of the maker's native COM media source library (FMMediaSourceLib),
// which no file of the project defines. Only the members the detector calls are declared.
// COM cannot activate on Linux: Activator.CreateInstance of the CLSID type throws here, so the
// FFMpeg detect route and its preview stop at activation. The real interfaces' IIDs are in no
// file, so these are plain interfaces; a Windows build needs the maker's interop assemblies.

namespace FMMediaSourceLib
{
	/// <summary>
	/// A media file opened for reading, activated by CLSID D277BB23-C17D-49C3-9991-052911DBF47A.
	/// </summary>
	public interface MediaSourceFile
	{
		/// <summary>0 when the file was opened and its streams recognised.</summary>
		int Open(string fileName);

		void Close();

		/// <summary>Length of the opened media in seconds.</summary>
		double Duration { get; }

		int VideoWidth { get; }

		int VideoHeight { get; }

		double VideoFrameRate { get; }

		/// <summary>The codec's FFmpeg name (h264, mpeg4, flv1, ...), empty without a video stream.</summary>
		string VideoCodec { get; }

		int AudioChannels { get; }

		int AudioSampleRate { get; }

		/// <summary>The codec's FFmpeg name (mp3, aac, ...), empty without an audio stream.</summary>
		string AudioCodec { get; }
	}
}
