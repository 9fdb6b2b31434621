using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SmartDownloader.Extension.Protocols
{
	/// <summary>
	/// Read-only stream of an RTMP link: rtmpdump is started on the first Read and writes the
	/// stream to its stdout, which Read returns; its stderr is collected in RTMPDumpOutput.
	/// </summary>
	public class RtmpProtocolStream : Stream
	{
		private static readonly Regex ProgressRegex = new Regex(@"[\d.]+ kB / [\d.]+ sec");
		private readonly ProcessStartInfo m_startInfo;
		private readonly StringBuilder m_dumpOutput = new StringBuilder();
		private string m_lastProgress = "";
		private Process m_process;
		private Thread m_errorReader;
		private volatile bool m_progressIsStarted;
		private long m_position;

		public RtmpProtocolStream(QualityInfo info)
		{
			var args = new StringBuilder("-r " + Quote(info.m_url) + " -o -");
			RtmpConnectionInfo c = info.m_rtmpConnectionInfo;
			if (c != null) {
				if (!String.IsNullOrEmpty(c.app)) args.Append(" -a " + Quote(c.app));
				if (!String.IsNullOrEmpty(c.playpath)) args.Append(" -y " + Quote(c.playpath));
				if (!String.IsNullOrEmpty(c.pageUrl)) args.Append(" -p " + Quote(c.pageUrl));
				if (!String.IsNullOrEmpty(c.flashUrl)) args.Append(" -W " + Quote(c.flashUrl));
			}
			m_startInfo = new ProcessStartInfo("rtmpdump", args.ToString()) {
				UseShellExecute = false, CreateNoWindow = true,
				RedirectStandardOutput = true, RedirectStandardError = true
			};
		}

		/// <summary>True once rtmpdump reports progress, i.e. the connection is made and data flows;
		/// the stream's metadata is in RTMPDumpOutput by then.</summary>
		public bool ProgressIsStarted { get { return m_progressIsStarted; } }

		/// <summary>What rtmpdump wrote to stderr, its progress reports reduced to the latest one.</summary>
		public string RTMPDumpOutput {
			get { lock (m_dumpOutput) return m_dumpOutput.ToString() + m_lastProgress; }
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }

		/// <summary>Bytes read so far.</summary>
		public override long Position {
			get { return m_position; }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Returns 0 at the end of a complete stream; throws RtmpException, with rtmpdump's output,
		/// when rtmpdump ends with an error.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (m_process == null) {
				m_process = Process.Start(m_startInfo);
				m_errorReader = new Thread(ReadErrors) { IsBackground = true };
				m_errorReader.Start();
			}
			int read = m_process.StandardOutput.BaseStream.Read(buffer, offset, count);
			m_position += read;
			if (read == 0) {
				m_process.WaitForExit();
				m_errorReader.Join();
				if (m_process.ExitCode != 0)
					throw new RtmpException("rtmpdump exited with code " + m_process.ExitCode, RTMPDumpOutput);
			}
			return read;
		}

		private void ReadErrors()
		{
			var line = new StringBuilder();
			int ch;
			while ((ch = m_process.StandardError.Read()) != -1) {
				if (ch != '\r' && ch != '\n') {
					line.Append((char)ch);
					continue;
				}
				AddLine(line.ToString());
				line.Length = 0;
			}
			AddLine(line.ToString());
		}

		private void AddLine(string line)
		{
			if (line.Length == 0) return;
			lock (m_dumpOutput) {
				if (ProgressRegex.IsMatch(line)) m_lastProgress = line;
				else m_dumpOutput.AppendLine(line);
				if (m_lastProgress.Length != 0) m_progressIsStarted = true;
			}
		}

		private static string Quote(string s)
		{
			return "\"" + s.Replace("\"", "\\\"") + "\"";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_process != null) {
				try {
					if (!m_process.HasExited) m_process.Kill();
				}
				catch (InvalidOperationException) { }
				m_errorReader.Join();
				m_process.Dispose();
				m_process = null;
			}
			base.Dispose(disposing);
		}

		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
	}
}
