using System;
using VideoDownloader.Interface;

namespace VideoDownloader.Detector
{
	public static partial class DetectorHelper
	{
		/// <summary>
		/// Reads the opened source's duration (seconds) and its video and audio formats into the
		/// result and its link. A codec name that is no CodecID leaves the link's codec as it was.
		/// </summary>
		private static void ProcessOpen(FMMediaSourceLib.MediaSourceFile mSource, DetectResult dRes)
		{
			QualityInfo l = dRes.QualityInfo;
			dRes.duration = Convert.ToInt64(mSource.Duration);
			l.m_video.Width = mSource.VideoWidth;
			l.m_video.Height = mSource.VideoHeight;
			l.m_video.FrameRate = mSource.VideoFrameRate;
			l.m_video.CodecBSTR = mSource.VideoCodec;
			CodecID codec;
			if (Enum.TryParse(mSource.VideoCodec, true, out codec)) l.m_video.CodecID = codec;
			l.m_audio.Channels = mSource.AudioChannels;
			l.m_audio.SampleRate = mSource.AudioSampleRate;
			l.m_audio.CodecBSTR = mSource.AudioCodec;
			if (Enum.TryParse(mSource.AudioCodec, true, out codec)) l.m_audio.CodecID = codec;
		}
	}
}
