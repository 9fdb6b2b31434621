using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using VideoDownloader.GlobalSettings;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using VideoDownloader.SmartDownloader.Extension.Protocols;

namespace VideoDownloader.SmartDownloader
{
    /// <summary>
    /// Moves the bytes of one link into a temp file: HTTP through HttpGen with the link's headers and
    /// cookies, continuing a temp file already there with a Range request; RTMP through rtmpdump, from
    /// the start. SpeedLimit (KB/s, 0 for none) may change while it runs; Cancel stops it from any thread.
    /// </summary>
    public class LinkDownloader
    {
        private const int BUFFER_SIZE = 16384;
        private const int PROGRESS_INTERVAL_MS = 100;
        private const int SPEED_INTERVAL_MS = 500;

        private readonly QualityInfo m_link;
        private readonly string m_tempPath;
        private readonly object m_sourceLock = new object();
        private volatile bool m_cancelled;
        private volatile int m_speedLimit;
        private IDisposable m_source;
        private long m_size = -1;
        private long m_processed;
        private double m_speed;

        public LinkDownloader(QualityInfo link, string tempPath)
        {
            m_link = link;
            m_tempPath = tempPath;
        }

        /// <summary>Raised from the downloading thread as bytes arrive, and once at the end.</summary>
        public event EventHandler ProgressChanged;

        /// <summary>Raised when the answer tells the full size.</summary>
        public event EventHandler SizeKnown;

        public bool IsCancelled
        {
            get { return m_cancelled; }
        }

        /// <summary>Bytes in the temp file so far.</summary>
        public long Processed
        {
            get { return Interlocked.Read(ref m_processed); }
        }

        /// <summary>Full size in bytes, -1 while unknown.</summary>
        public long Size
        {
            get { return Interlocked.Read(ref m_size); }
        }

        /// <summary>KB/s over the last half second.</summary>
        public double Speed
        {
            get { return m_speed; }
        }

        public int SpeedLimit
        {
            get { return m_speedLimit; }
            set { m_speedLimit = value; }
        }

        public void Cancel()
        {
            m_cancelled = true;
            lock (m_sourceLock)
            {
                if (m_source != null)
                {
                    m_source.Dispose();
                }
            }
        }

        /// <summary>
        /// Blocks until the link is in the temp file (true) or Cancel was called (false). fromStart drops
        /// a kept temp file. A failed request throws its WebException (or RtmpException); a connection
        /// that ends before Content-Length throws WebException too.
        /// </summary>
        public bool Download(bool fromStart)
        {
            long offset = !fromStart && File.Exists(m_tempPath) ? new FileInfo(m_tempPath).Length : 0;
            try
            {
                Interlocked.Exchange(ref m_processed, offset);
                Stream source = m_link.m_protocol == Protocol.RTMP ? OpenRtmp(ref offset) : OpenHttp(ref offset);
                if (source != null)
                {
                    using (source)
                    using (var file = new FileStream(m_tempPath, offset == 0 ? FileMode.Create : FileMode.Append,
                        FileAccess.Write, FileShare.Read))
                    {
                        Interlocked.Exchange(ref m_processed, offset);
                        Copy(source, file);
                    }
                }
            }
            catch (Exception)
            {
                if (m_cancelled)
                {
                    return false;
                }
                throw;
            }
            finally
            {
                SetSource(null);
            }

            if (m_cancelled)
            {
                return false;
            }
            if (Size >= 0 && Processed < Size)
            {
                throw new WebException("The connection closed after " + Processed + " of " + Size + " bytes",
                    WebExceptionStatus.ConnectionClosed);
            }
            SetSize(Processed);
            OnProgressChanged();
            return true;
        }

        private Stream OpenHttp(ref long offset)
        {
            HttpWebRequest request = HttpGen.Instance().CreateRequest(m_link.m_url, SerializeableCookie.Convert(m_link.m_cookie));
            Misc.SetHeadersToWebRequest(request, m_link.GetHeaders());
            request.ReadWriteTimeout = 30000;
            if (offset > 0)
            {
                request.AddRange(offset);
            }
            SetSource(new RequestAborter(request));

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                var failed = ex.Response as HttpWebResponse;
                if (offset > 0 && failed != null && failed.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                {
                    // The kept temp file already holds every byte.
                    failed.Close();
                    return null;
                }
                throw;
            }

            if (offset > 0 && response.StatusCode != HttpStatusCode.PartialContent)
            {
                // The server ignored the range and sends the whole file.
                offset = 0;
            }
            if (response.ContentLength >= 0)
            {
                SetSize(offset + response.ContentLength);
            }
            Stream stream = response.GetResponseStream();
            SetSource(stream);
            return stream;
        }

        private Stream OpenRtmp(ref long offset)
        {
            offset = 0;
            var stream = new RtmpProtocolStream(m_link);
            SetSource(stream);
            return stream;
        }

        private void Copy(Stream source, Stream file)
        {
            var buffer = new byte[BUFFER_SIZE];
            var limitWatch = Stopwatch.StartNew();
            var progressWatch = Stopwatch.StartNew();
            var speedWatch = Stopwatch.StartNew();
            long limitBytes = 0;
            long speedBytes = 0;
            int limit = m_speedLimit;
            int read;

            while (!m_cancelled && (read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                file.Write(buffer, 0, read);
                Interlocked.Add(ref m_processed, read);
                speedBytes += read;

                if (speedWatch.ElapsedMilliseconds >= SPEED_INTERVAL_MS)
                {
                    m_speed = speedBytes / 1024.0 / speedWatch.Elapsed.TotalSeconds;
                    speedBytes = 0;
                    speedWatch.Restart();
                }
                if (progressWatch.ElapsedMilliseconds >= PROGRESS_INTERVAL_MS)
                {
                    progressWatch.Restart();
                    OnProgressChanged();
                }

                if (limit != m_speedLimit)
                {
                    limit = m_speedLimit;
                    limitBytes = 0;
                    limitWatch.Restart();
                }
                limitBytes += read;
                if (limit > 0)
                {
                    Throttle(limitBytes * 1000.0 / (limit * 1024.0) - limitWatch.ElapsedMilliseconds);
                }
            }
            m_speed = 0;
        }

        /// <summary>
        /// Sleeps the time the transfer is ahead of its limit, in short steps so Cancel and a new limit
        /// are seen.
        /// </summary>
        private void Throttle(double aheadMs)
        {
            int limit = m_speedLimit;
            var watch = Stopwatch.StartNew();
            while (!m_cancelled && limit == m_speedLimit && watch.ElapsedMilliseconds < aheadMs)
            {
                Thread.Sleep((int)Math.Min(50, aheadMs - watch.ElapsedMilliseconds) + 1);
            }
        }

        private void SetSize(long size)
        {
            if (Interlocked.Exchange(ref m_size, size) != size)
            {
                var handler = SizeKnown;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        private void SetSource(IDisposable source)
        {
            lock (m_sourceLock)
            {
                m_source = source;
                if (m_cancelled && source != null)
                {
                    source.Dispose();
                }
            }
        }

        private void OnProgressChanged()
        {
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Lets Cancel abort a request that waits for its answer.</summary>
        private class RequestAborter : IDisposable
        {
            private readonly HttpWebRequest m_request;

            public RequestAborter(HttpWebRequest request)
            {
                m_request = request;
            }

            public void Dispose()
            {
                m_request.Abort();
            }
        }
    }
}
