/*
 * Runs a probe for each quality link of one video on thread-pool workers and merges the results
 * into the shared SingleVideoInfo. Open sets a counter to the link count, and each finished probe
 * decrements it under m_lock. isCompleted becomes true when the counter reaches zero. Dead links
 * are removed, live links get default stream values, and the first preview available is kept.
 */
using System;
using System.Threading;
using VideoDownloader.Interface;
using VideoDownloader.GlobalSettings;

namespace VideoDownloader.Detector
{
	public class Detector : IDetector
	{
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
		public uint Error { get { return 0; } }
		public bool isCompleted { get { return m_needProcess == 0; } }
		private object m_lock = new object();
		private SingleVideoInfo m_videoInfo;
		private int m_needProcess = -1;

		public Detector()
		{
		}

		public bool Open(SingleVideoInfo info, DetectMode level)
		{
			// The counter is set before any work is queued, because workers may decrement it right
			// away.
			m_needProcess = info.VideoLink.Count;
			m_videoInfo = info;
			DetectorHelper.AssignProtocol(m_videoInfo);
			// With a proxy configured, FFMpeg probing is replaced by plain requests.
			if (HttpGen.Instance().UseProxy && level==DetectMode.FFMpeg)
				level = DetectMode.Normal;
			if (level == DetectMode.Normal || level == DetectMode.FFMpeg) ProcessDetect(info, level);
			else if (level == DetectMode.Auto) {
				AutoDetectHelper.Detect(info, out level);
				// Auto resolves to a concrete mode and reopens, which resets the counter and
				// reassigns protocols.
				Open(info, level);
			}else if(level == DetectMode.NotNeeded) {
				m_needProcess = 0;
			}
			return true;
		}		

		private void ProcessDetect(SingleVideoInfo info, DetectMode level)
		{
			// Iterates over a copy, because finished workers remove dead links from VideoLink
			// while this loop may still be running.
			foreach (QualityInfo item in info.VideoLink.ToArray()) {

				// RTMP links always take the normal probe, whatever the level.
				if (level == DetectMode.Normal || item.m_protocol == Protocol.RTMP) {
					ThreadPool.QueueUserWorkItem((o) => { ProcessDetectResult(DetectorHelper.ProcessNormalDetect(item)); });
					continue;
				}
				
				// Each FFMpeg probe gets its own media source object, created here on the calling
				// thread and handed to its worker.
				FMMediaSourceLib.MediaSourceFile mSource = (FMMediaSourceLib.MediaSourceFile)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("D277BB23-C17D-49C3-9991-052911DBF47A")));	
				ThreadPool.QueueUserWorkItem((o) => { ProcessDetectResult(DetectorHelper.ProcessFFMpegDetect(item, mSource)); });
			}
		}

		private void ProcessDetectResult(DetectorHelper.DetectResult r)
		{
			lock (m_lock) {
				if (!r.isAlive) m_videoInfo.VideoLink.Remove(r.QualityInfo);
				else {
					if (m_videoInfo.m_duration == 0) m_videoInfo.m_duration = r.duration;
					// Missing stream values are filled with defaults: 25 fps, 44100 Hz and two
					// channels.
					if (r.QualityInfo.m_video.FrameRate == 0) r.QualityInfo.m_video.FrameRate = 25;
					if (r.QualityInfo.m_audio.SampleRate == 0) r.QualityInfo.m_audio.SampleRate = 44100;
					if (r.QualityInfo.m_audio.Channels == 0) r.QualityInfo.m_audio.Channels = 2;
					// The first probe preview wins. Without one, the thumbnail address is fetched,
					// until a preview is stored.
					if (m_videoInfo.PreviewBitmap == null && r.preview != null) m_videoInfo.PreviewBitmap = r.preview;
					else if (m_videoInfo.PreviewBitmap == null && !String.IsNullOrEmpty(m_videoInfo.m_thumbnail))
						m_videoInfo.PreviewBitmap = ProcessPreview(m_videoInfo.m_thumbnail, r.QualityInfo);
				}
				// Decremented for dead and live results alike, so the count reaches zero once
				// every queued probe has reported.
				--m_needProcess;
			}
		}		

		/// <summary>
		/// Requests the thumbnail address first without cookies, then with the link's cookies.
		/// Returns null when both requests fail or when the body can't be read as an image.
		/// </summary>
		private static System.Drawing.Bitmap ProcessPreview(string url, QualityInfo qInfo)
		{
			System.Net.HttpWebResponse res = null;
			try {
				var req = HttpGen.Instance().CreateRequest(url);
				res = HttpGen.Instance().GetResponse(req);
			}
			catch(Exception ex) {
				Logger.WarnException("Getting responce without cookie failed", ex);
			}

			if (res == null) {
				try {
					var req = HttpGen.Instance().CreateRequest(url, SerializeableCookie.Convert(qInfo.m_cookie));
					res = HttpGen.Instance().GetResponse(req);
				}
				catch (Exception ex) {
					Logger.WarnException("Getting responce with cookie failed too", ex);
					return null;
				}
			}

			System.Drawing.Bitmap bmp = null;
			try {
				using (var s = res.GetResponseStream())
					bmp = new System.Drawing.Bitmap(s);
			}
			catch (Exception ex) { Logger.WarnException("Preview building failed", ex); }
			return bmp;
		}
	}
}
