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
			QualityInfo qInfo = dRes.QualityInfo;
			dRes.duration = Convert.ToInt64(mSource.Duration);
			qInfo.m_video.Width = mSource.VideoWidth;
			qInfo.m_video.Height = mSource.VideoHeight;
			qInfo.m_video.FrameRate = mSource.VideoFrameRate;
			qInfo.m_video.CodecBSTR = mSource.VideoCodec;
			CodecID codec;
			if (Enum.TryParse(mSource.VideoCodec, true, out codec)) qInfo.m_video.CodecID = codec;
			qInfo.m_audio.Channels = mSource.AudioChannels;
			qInfo.m_audio.SampleRate = mSource.AudioSampleRate;
			qInfo.m_audio.CodecBSTR = mSource.AudioCodec;
			if (Enum.TryParse(mSource.AudioCodec, true, out codec)) qInfo.m_audio.CodecID = codec;
		}
	}
}
