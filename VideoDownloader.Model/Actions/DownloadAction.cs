using System;
using System.IO;
using System.Net;
using System.Threading;
using NLog;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using VideoDownloader.Model.Download;
using VideoDownloader.Model.Errors;
using VideoDownloader.SmartDownloader;

namespace VideoDownloader.Model.Actions
{
    /// <summary>
    /// One run of a download on its own thread: the link's bytes into the temp file, then the temp file
    /// to the output name. Finished tells the outcome (a null error for success); a cancelled run ends
    /// without it.
    /// </summary>
    public class DownloadAction
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly LinkDownloader m_downloader;
        private readonly string m_tempPath;
        private readonly string m_outputName;
        private readonly bool m_fromStart;
        private readonly DownloadAction m_previous;
        private readonly Thread m_thread;

        /// <summary>
        /// previous, a cancelled run on the same temp file, is waited for before this one writes.
        /// </summary>
        public DownloadAction(QualityInfo link, string tempPath, string outputName, bool fromStart, int speedLimit,
            DownloadAction previous)
        {
            m_tempPath = tempPath;
            m_outputName = outputName;
            m_fromStart = fromStart;
            m_previous = previous;
            m_downloader = new LinkDownloader(link, tempPath) { SpeedLimit = speedLimit };
            // A background thread does not keep the process alive, so a download still running at
            // exit is abandoned.
            m_thread = new Thread(Run) { IsBackground = true, Name = "Download " + link.m_url };
        }

        public event Action<DownloadAction, IError> Finished;

        public LinkDownloader Downloader
        {
            get { return m_downloader; }
        }

        public void Start()
        {
            m_thread.Start();
        }

        public void Cancel()
        {
            m_downloader.Cancel();
        }

        private void Run()
        {
            IError error = null;
            try
            {
                if (m_previous != null)
                {
                    // Both runs use the same temp file, so this one waits until the earlier thread
                    // has fully ended before it writes.
                    m_previous.m_thread.Join();
                }
                // A cancel that comes before this point, or Download returning false, ends the run
                // without raising Finished.
                if (m_downloader.IsCancelled || !m_downloader.Download(m_fromStart))
                {
                    return;
                }
                DownloadFiles.MoveToOutput(m_tempPath, m_outputName);
            }
            catch (Exception ex)
            {
                // Any exception raised after a cancel ends the run silently, the same as a normal
                // cancel.
                if (m_downloader.IsCancelled)
                {
                    return;
                }
                _logger.WarnException("Download failed: " + m_outputName, ex);
                error = ToError(ex);
            }

            // Finished is raised on the download thread. The local copy keeps an unsubscribe after
            // the null check from causing a null call.
            var handler = Finished;
            if (handler != null)
            {
                handler(this, error);
            }
        }

        private static IError ToError(Exception ex)
        {
            var webException = ex as WebException;
            if (webException != null)
            {
                var response = webException.Response as HttpWebResponse;
                if (response != null)
                {
                    // Closing the response releases its connection. 401, 403, 404 and 410 mean the
                    // link was refused or is gone. Other statuses, and failures with no response,
                    // count as network errors.
                    response.Close();
                    int status = (int)response.StatusCode;
                    if (status == 401 || status == 403 || status == 404 || status == 410)
                    {
                        return new DownloadError(ErrorMessageCategory.LinkNotFound, ex.Message);
                    }
                }
                return new DownloadError(ErrorMessageCategory.Network, ex.Message);
            }
            if (ex is RtmpException)
            {
                return new DownloadError(ErrorMessageCategory.Network, ex.Message);
            }
            if (ex is IOException || ex is UnauthorizedAccessException)
            {
                return new DownloadError(ErrorMessageCategory.Disk, ex.Message);
            }
            return new DownloadError(ErrorMessageCategory.Unknown, ex.Message);
        }
    }
}
