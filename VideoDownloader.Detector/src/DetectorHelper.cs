/*
 * Probes one quality link and reports whether it is reachable, along with whatever size, duration,
 * codec and preview data could be learned, in a DetectResult that Detector merges. Plain HTTP
 * links get one request to read their length. RTMP links are read until rtmpdump starts, and its
 * text output is then parsed. The FFMpeg path downloads the start of the file to a temp file and
 * opens it with a media source object. The static Lock runs FFMpeg and RTMP probes one at a time
 * across worker threads, while HTTP requests are not serialized.
 */
using System;
using System.Drawing;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using VideoDownloader.GlobalSettings;
using FMMediaFormatsLib;
using System.Runtime.InteropServices;

namespace VideoDownloader.Detector
{
	public static partial class DetectorHelper
	{
		/// <summary>
		/// Holds one link's probe result. Detector removes the link when isAlive is false.
		/// Otherwise it copies duration and preview onto the video where those are still unset.
		/// </summary>
		internal class DetectResult
		{
			internal bool isAlive;
			internal QualityInfo QualityInfo;
			internal Int64 duration;
			internal Bitmap preview;
		}

		private static readonly object Lock = new object();
		
		public static void AssignProtocol(SingleVideoInfo vInfo)
		{
			foreach (QualityInfo qInfo in vInfo.VideoLink)
				AssignProtocol(ref qInfo.m_protocol, qInfo.m_url);
		}

		public static void AssignProtocol(ref Protocol protocol, string url)
		{
			if (System.Text.RegularExpressions.Regex.Match(url, "^http://").Success)
				protocol = Protocol.Http;
			else if (System.Text.RegularExpressions.Regex.Match(url, @"^rtmp.?://").Success)
				protocol = Protocol.RTMP;
		}

		private static Double ExtractDouble(string output, string pattern)
		{
			// Returns group 1 of the first match. With no match the group is empty, Convert
			// throws, and the result is 0, as it is for any unparsable value.
			var m = System.Text.RegularExpressions.Regex.Match(output, pattern);
			Double value;
			try {
				value = Convert.ToDouble(m.Groups[1].ToString(), System.Globalization.CultureInfo.InvariantCulture);
			}
			catch { value = 0.0; }
			return value;
		}

		private static Int32 ExtractInt(string output, string pattern)
		{
			// Works like ExtractDouble for integers. A value too large for Int32 also yields 0.
			var m = System.Text.RegularExpressions.Regex.Match(output, pattern);
			int value;
			try {
				value = Convert.ToInt32(m.Groups[1].ToString(), System.Globalization.CultureInfo.InvariantCulture);
			}
			catch { value = 0; }
			return value;
		}


		private static System.IO.Stream GetResponseStream(DetectResult r)
		{
			var req = HttpGen.Instance().CreateRequest(r.QualityInfo.m_url, SerializeableCookie.Convert(r.QualityInfo.m_cookie));
			Misc.SetHeadersToWebRequest(req, r.QualityInfo.GetHeaders());
			var resp = HttpGen.Instance().GetResponse(req);
			// Records the link's size from Content-Length as a side effect of opening the stream.
			r.QualityInfo.m_size = resp.ContentLength;
			return resp.GetResponseStream();
		}

		internal static DetectResult ProcessFFMpegDetect(QualityInfo qInfo, FMMediaSourceLib.MediaSourceFile mSource)
		{
			lock (Lock) {
				DetectResult dRes = new DetectResult();
				dRes.QualityInfo = qInfo;
				dRes.isAlive = true;

				string tempFile = null;
				try {
					tempFile = System.IO.Path.GetTempFileName();
					using (System.IO.Stream respStream = GetResponseStream(dRes))
					using (System.IO.FileStream fs = new System.IO.FileStream(tempFile, System.IO.FileMode.Open, System.IO.FileAccess.Write)) {
						bool found = false;
						int totalRead = 0;
						// Downloading stops at 10 << 20 = 10,485,760 bytes, at end of stream, or
						// once the file opens with a usable video track and preview.
						while (!found && respStream.CanRead && fs.Position < (10 << 20)) {
							var buffer = new Byte[20 * 1024];
							var read = respStream.Read(buffer, 0, buffer.Length);
							if (read == 0) break;
							fs.Write(buffer, 0, read);
							totalRead += read;
							// No open is tried before 128 KB is on disk. With 20 KB chunks, the
							// first try comes after the seventh read (143,360 bytes), and then
							// after every read.
							if (totalRead < 128 * 1024) continue;
							found = mSource.Open(tempFile) == 0;
							if (!found) continue;
							ProcessOpen(mSource, dRes);							
							// A zero width or a failed preview counts as not found, so more data
							// is fetched and the open is retried.
							if (dRes.QualityInfo.m_video.Width == 0) found = false;
							try {
								ProcessPreview(mSource, dRes);
							}
							catch { found = false; }
						}
					}
				}
				catch {
					dRes.isAlive = false;
					return dRes;
				}
				finally {
					mSource.Close();
					if (tempFile != null) System.IO.File.Delete(tempFile);
				}
				return dRes;
			}
		}

		internal static DetectResult ProcessNormalDetect(QualityInfo qInfo)
		{
			var dRes = new DetectResult() { isAlive = true, QualityInfo = qInfo };
			// An HTTP link is alive when a response arrives within the 30-second timeout. Links
			// with a protocol other than Http or RTMP are reported alive without any request.
			if (qInfo.m_protocol == Protocol.Http) {
				var oReq = HttpGen.Instance().CreateRequest(qInfo.m_url, SerializeableCookie.Convert(qInfo.m_cookie));
				oReq.Timeout = 30000;
				System.Net.HttpWebResponse webResponse = null;
				try {
					webResponse = HttpGen.Instance().GetResponse(oReq);
				}
				catch (Exception) { dRes.isAlive = false; }
				if (dRes.isAlive && webResponse != null)
					qInfo.m_size = webResponse.ContentLength;
				else dRes.isAlive = false;
				if (webResponse != null) webResponse.Close();
			}
			else if (qInfo.m_protocol == Protocol.RTMP) {
				ProcessRTMPDetect(qInfo, dRes);
			}
			return dRes;
		}

		private static void ProcessPreview(FMMediaSourceLib.MediaSourceFile mSource, DetectResult r)
		{
			FMMediaUtilsLib.ThumbnailSearch thumbSearch = (FMMediaUtilsLib.ThumbnailSearch)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("6D491EDD-AA0C-4AD5-B0DB-4084E0100D28")));
			thumbSearch.SetSource(mSource);
			thumbSearch.Search();
			FMTransformBaseLib.TransformResize resize = (FMTransformBaseLib.TransformResize)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("8F75E71D-6CE1-43E2-A8C2-2EF1A320955B")));
			FMTransformBaseLib.TransformRotate rotate = (FMTransformBaseLib.TransformRotate)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("1C8380DD-DB16-4944-8968-DD952037D4E1")));
			FMTransformBaseLib.TransformQueue queue = (FMTransformBaseLib.TransformQueue)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("EBDF4619-C280-497B-8365-D63AEDA9D37E")));			
			queue.Add(rotate);
			queue.Add(resize);
			

			// Polls every 100 ms until Progress reads -1, then reads the selected frame.
			while (thumbSearch.Progress != -1) {
				System.Threading.Thread.Sleep(100);
			}
			var md = thumbSearch.Read() as FMMediaFormatsLib.IMediaDataVideo;
			thumbSearch.Close();
			resize.SetPadColor(0, 0, 0);
			resize.SetCrop(100, 0, 0, 0, 0);
			resize.PixelFormat = 3;
			// The frame goes through resize directly, and the original frame is released once the
			// resized one has been taken.
			resize.PutData(md);
			var resized = resize.GetData() as FMMediaFormatsLib.IMediaDataVideo;
			System.Runtime.InteropServices.Marshal.ReleaseComObject(md);
			md = resized;
			// The line size of channel 0 serves as the bitmap stride for the 24-bit RGB data.
			var stride = md[0];
			Byte[] bytes = (Byte[])md.GetSafeArray();
			// A bitmap over unmanaged memory does not copy it, so the preview is a copy of that
			// bitmap and the block is freed.
			IntPtr barr = Marshal.AllocHGlobal(bytes.Length);
			Marshal.Copy(bytes, 0, barr, bytes.Length);
			using (var frame = new System.Drawing.Bitmap(md.Width, md.Height, stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, barr))
				r.preview = new System.Drawing.Bitmap(frame);
			Marshal.FreeHGlobal(barr);
		}

		private static void ProcessRTMPDetect(QualityInfo qInfo, DetectResult r)
		{
			lock (Lock) {
				var streamer = new VideoDownloader.SmartDownloader.Extension.Protocols.RtmpProtocolStream(qInfo);
				try {
					byte[] buffer = new byte[1024];
					// Reads 1 KB at a time, 100 ms apart, until the stream reports progress. A
					// read of 0 before that throws and marks the link dead.
					while (!streamer.ProgressIsStarted) {
						var read = streamer.Read(buffer, 0, 1024);
						if (read == 0) throw new Exception();
						System.Threading.Thread.Sleep(100);
					}
				}
				catch {
					r.isAlive = false;
				}
				finally {
					streamer.Close();
				}
				if (r.isAlive) {
					// Metadata comes from rtmpdump's text output, and any missing field parses to
					// 0. Detector later replaces a zero frame rate, sample rate or channel count
					// with defaults.
					String output = streamer.RTMPDumpOutput;

					qInfo.m_video.Height = ExtractInt(output, "height.+?(\\d+)");
					qInfo.m_video.Width = ExtractInt(output, "width.+?(\\d+)");
					var videoCodecId = ExtractInt(output, "videocodecid.+?(\\d+)");
					// FLV codec ids: 2 (Sorenson, FLV1) and 7 (AVC, H264) for video, 2 (MP3) and 10
					// (AAC) for audio; 4 is also read as H264, and any other value leaves the codec
					// unchanged.
					if (videoCodecId == 2) qInfo.m_video.CodecID = CodecID.FLV1;
					else if (videoCodecId == 4) qInfo.m_video.CodecID = CodecID.H264;
					else if (videoCodecId == 7) qInfo.m_video.CodecID = CodecID.H264;
					var audioCodecId = ExtractInt(output, "audiocodecid.+?(\\d+)");
					if (audioCodecId == 2) qInfo.m_audio.CodecID = CodecID.MP3;
					else if (audioCodecId == 10) qInfo.m_audio.CodecID = CodecID.AAC;
					// Only numbers containing a decimal point match these patterns.
					Double videoDataRate = ExtractDouble(output, "videodatarate.+?(\\d+?\\.\\d+)");
					Double audioDataRate = ExtractDouble(output, "audiodatarate.+?(\\d+?\\.\\d+)");
					Double duration = ExtractDouble(output, "duration.+?(\\d+?\\.\\d+)");
					// Convert.ToInt32 rounds to the nearest integer with ties to even, so 60.5
					// becomes 60.
					if (duration > 0) r.duration = Convert.ToInt32(duration);
					// Size estimate: rates of 800.0 and 128.0 with a duration of 60.0 give (928 /
					// 8) * 60 * 1024 = 7,127,040 bytes.
					Double avDataRate = (videoDataRate + audioDataRate) / 8;

					if (avDataRate > 0) qInfo.m_size = (Int64)(avDataRate * duration * 1024);
					qInfo.m_video.FrameRate = ExtractDouble(output, "videoframerate.+?(\\d+?\\.\\d+)");
					qInfo.m_audio.Channels = ExtractInt(output, "audiochannels.+?(\\d+)");
					if (qInfo.m_audio.Channels == 0) {
						var m = System.Text.RegularExpressions.Regex.Match(output, "stereo\\s+TRUE");
						qInfo.m_audio.Channels = m.Success ? 2 : 0;
					}
					qInfo.m_audio.SampleRate = ExtractInt(output, "audiosamplerate.+?(\\d+)");
				}
			}
		}
	}
}

namespace FMMediaFormatsLib
{
        /// <summary>
        /// Interop declaration for video frame data: width, height, a per-channel line size, and
        /// the pixels as a SAFEARRAY returned in a variant, which ProcessPreview casts to a byte
        /// array.
        /// </summary>
        [ComImport]
        [Guid("B444E952-E506-47EF-AF88-CAF57EF05BD8"), TypeIdentifier]
        public interface IMediaDataVideo : IMediaData
        {
            [DispId(100)]
            int Width
            {
                [DispId(100)]
                get;
            }
            
            [DispId(101)]
            int Height
            {
                [DispId(101)]
                get;
            }
            
            [DispId(105)]
            [System.Runtime.CompilerServices.IndexerName("LineSize")]
            int this[[In] int iChannel] { [DispId(105)] get; }
            
            [DispId(107)]
            [return: MarshalAs(UnmanagedType.Struct)]
            object GetSafeArray();
        }
}
