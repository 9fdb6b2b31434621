using System;
using System.IO;
using System.Text;
using System.Threading;
using VideoDownloader.GlobalSettings;
using WebStandIn;
using Xunit;

namespace VideoDownloader.Tests
{
    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebStandInFixture>
    {
    }

    /// <summary>
    /// Runs the web stand-in (stubs/WebStandIn) over a temp folder on a free loopback port and points the
    /// program's proxy setting at it; Put and PutStatus lay out what a site answers for an absolute URL.
    /// </summary>
    public class WebStandInFixture : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "WebStandIn-" + Guid.NewGuid().ToString("N"));
        private readonly WebStandInServer m_server;

        public WebStandInFixture()
        {
            // Mono's synchronous HttpWebRequest finishes its work on pool threads, and the program blocks
            // pool threads on such requests (one per link while detecting); with the pool's default
            // minimum of one thread per core those requests wait for the pool to grow.
            int workers, ports;
            ThreadPool.GetMinThreads(out workers, out ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), ports);
            Directory.CreateDirectory(m_root);
            m_server = new WebStandInServer(m_root, 0);
            m_server.Start();
            GlobalSettings.GlobalSettings.Init(new GlobalInfo { m_proxy = "http://127.0.0.1:" + m_server.Port });
        }

        public void Put(string url, string content)
        {
            Put(url, Encoding.UTF8.GetBytes(content));
        }

        public void Put(string url, byte[] content)
        {
            File.WriteAllBytes(FileFor(url), content);
        }

        /// <summary>
        /// statusLine is e.g. "302 http://host/path" or "404".
        /// </summary>
        public void PutStatus(string url, string statusLine)
        {
            File.WriteAllText(FileFor(url) + ".status", statusLine);
        }

        private string FileFor(string url)
        {
            string file = WebStandInServer.FileFor(m_root, new Uri(url), true);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            return file;
        }

        public void Dispose()
        {
            m_server.Stop();
            Directory.Delete(m_root, true);
        }
    }
}
