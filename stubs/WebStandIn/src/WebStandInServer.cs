// Stand-in for the video sites' web servers (they can't be reached from here). The program reaches it
// through its own proxy setting, GlobalInfo.m_proxy = "http://127.0.0.1:<port>", so requests arrive in
// proxy form ("GET http://www.youtube.com/get_video_info?video_id=x HTTP/1.1"); an origin-form request
// ("GET /path HTTP/1.1") takes its host from the Host header. It answers GET, HEAD and POST (the body is
// read and ignored); CONNECT (https) and other methods get 501: no TLS here.
//
// It serves only the files in its root folder, laid out by host and path:
//   <root>/<host><path><query>   e.g. <root>/www.youtube.com/get_video_info?video_id=x
//   <root>/<host><path>          the bare path, used when no file carries the query
// <host> is lower case without port; <path> and <query> are System.Uri's AbsolutePath and Query (escaped as
// Uri escapes them, '?' kept, a '/' in the query makes subfolders; names fit Linux, not Windows). A path
// ending with '/' maps to a file named "index" (http://host/ is <root>/host/index).
// A sidecar "<file>.status" holds "<code> [<Location>]", e.g. "302 http://host/path" or "404": that status
// is sent instead of 200, with Location when given and, for codes of 400 and up, the file's bytes as body
// when the file exists. No file and no sidecar: 404.
// Content-Type goes by the path's extension, Content-Length always, Range "bytes=a-" / "bytes=a-b" gives
// 206 with Content-Range (416 past the end). Every answer says "Connection: close" (and
// "Proxy-Connection: close") and closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace WebStandIn
{
    public class WebStandInServer
    {
        private readonly string m_root;
        private int m_port;
        private TcpListener m_listener;
        private Thread m_acceptThread;

        /// <summary>
        /// Port 0 takes a free port; Port tells which after Start.
        /// </summary>
        public WebStandInServer(string rootFolder, int port)
        {
            m_root = Path.GetFullPath(rootFolder);
            m_port = port;
        }

        public int Port
        {
            get { return m_port; }
        }

        public void Start()
        {
            m_listener = new TcpListener(IPAddress.Loopback, m_port);
            m_listener.Start();
            m_port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            m_acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "WebStandIn" };
            m_acceptThread.Start();
        }

        public void Stop()
        {
            if (m_listener == null)
                return;
            m_listener.Stop();
            m_acceptThread.Join();
            m_listener = null;
        }

        /// <summary>
        /// The file that stands for a URL under root, with or without its query (see the top of this file).
        /// </summary>
        public static string FileFor(string root, Uri uri, bool withQuery)
        {
            string path = uri.AbsolutePath.EndsWith("/") ? uri.AbsolutePath + "index" : uri.AbsolutePath;
            return Path.Combine(root, uri.Host.ToLowerInvariant()) + path + (withQuery ? uri.Query : "");
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // Stop closed the listener
                }
                // Each connection has its own thread: the program blocks pool threads on its requests,
                // so answers queued on the pool would wait for the pool to grow.
                new Thread(Serve) { IsBackground = true, Name = "WebStandIn client" }.Start(client);
            }
        }

        private void Serve(object state)
        {
            using (var client = (TcpClient)state)
            {
                try
                {
                    client.ReceiveTimeout = 30000;
                    client.SendTimeout = 30000;
                    NetworkStream net = client.GetStream();
                    Answer(new BufferedStream(net), net);
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("WebStandIn: " + ex.Message);
                }
            }
        }

        private void Answer(Stream input, Stream output)
        {
            List<string> head = ReadHead(input);
            if (head == null)
                return;
            string[] requestLine = head[0].Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < head.Count; ++i)
            {
                int colon = head[i].IndexOf(':');
                if (colon > 0)
                    headers[head[i].Substring(0, colon).Trim()] = head[i].Substring(colon + 1).Trim();
            }

            string method = requestLine[0].ToUpperInvariant();
            if (requestLine.Length < 3 || (method != "GET" && method != "HEAD" && method != "POST"))
            {
                WriteHead(output, 501, 0, null, null);
                return;
            }
            if (method == "POST")
                SkipBody(input, output, headers);

            string target = requestLine[1];
            string host;
            Uri uri;
            if (target.StartsWith("/") && headers.TryGetValue("Host", out host))
                target = "http://" + host + target;
            if (!Uri.TryCreate(target, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                WriteHead(output, 400, 0, null, null);
                return;
            }

            string file = FileFor(m_root, uri, true);
            if (!File.Exists(file) && !File.Exists(file + ".status"))
                file = FileFor(m_root, uri, false);
            if (!Path.GetFullPath(file).StartsWith(m_root + Path.DirectorySeparatorChar))
                file = null;
            bool exists = file != null && File.Exists(file);
            int status = exists ? 200 : 404;
            string location = null;
            if (file != null && File.Exists(file + ".status"))
            {
                string[] statusLine = File.ReadAllText(file + ".status").Trim().Split(new[] { ' ' }, 2);
                status = int.Parse(statusLine[0]);
                location = statusLine.Length > 1 ? statusLine[1].Trim() : null;
            }

            var extra = new List<string>();
            if (location != null)
                extra.Add("Location: " + location);
            if ((status != 200 && status < 400) || !exists)
            {
                WriteHead(output, status, 0, null, extra);
                return;
            }

            using (var body = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                long length = body.Length, start = 0, end = length - 1;
                string range;
                Match m;
                if (status == 200 && headers.TryGetValue("Range", out range) &&
                    (m = Regex.Match(range, @"^bytes=(\d+)-(\d*)$")).Success)
                {
                    start = long.Parse(m.Groups[1].Value);
                    if (m.Groups[2].Value.Length > 0)
                        end = Math.Min(long.Parse(m.Groups[2].Value), length - 1);
                    if (start > end)
                    {
                        extra.Add("Content-Range: bytes */" + length);
                        WriteHead(output, 416, 0, null, extra);
                        return;
                    }
                    status = 206;
                    extra.Add("Content-Range: bytes " + start + "-" + end + "/" + length);
                }
                else if (status == 200)
                {
                    extra.Add("Accept-Ranges: bytes");
                }

                WriteHead(output, status, end - start + 1, ContentType(uri.AbsolutePath), extra);
                if (method == "HEAD")
                    return;
                body.Seek(start, SeekOrigin.Begin);
                var buffer = new byte[65536];
                for (long left = end - start + 1; left > 0;)
                {
                    int n = body.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                    if (n <= 0)
                        break;
                    output.Write(buffer, 0, n);
                    left -= n;
                }
            }
        }

        /// <summary>
        /// Reads the request line and headers up to the empty line; null when the client closes first.
        /// </summary>
        private static List<string> ReadHead(Stream input)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            for (int total = 0; total < 65536; ++total)
            {
                int b = input.ReadByte();
                if (b < 0)
                    return null;
                if (b != '\n')
                {
                    line.Append((char)b);
                    continue;
                }
                string text = line.ToString().TrimEnd('\r');
                line.Clear();
                if (text.Length > 0)
                    lines.Add(text);
                else if (lines.Count > 0)
                    return lines;
            }
            return null;
        }

        private static void SkipBody(Stream input, Stream output, Dictionary<string, string> headers)
        {
            string value;
            if (headers.TryGetValue("Expect", out value) && value.StartsWith("100"))
            {
                byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                output.Write(go, 0, go.Length);
            }
            if (!headers.TryGetValue("Content-Length", out value))
                return;
            var buffer = new byte[8192];
            for (long left = long.Parse(value); left > 0;)
            {
                int n = input.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                if (n <= 0)
                    break;
                left -= n;
            }
        }

        private static void WriteHead(Stream output, int status, long length, string contentType, List<string> extra)
        {
            // "NotFound" -> "Not Found"
            string reason = Regex.Replace(((HttpStatusCode)status).ToString(), "(?<=[a-z])(?=[A-Z])", " ");
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(status).Append(' ').Append(reason).Append("\r\n");
            if (contentType != null)
                head.Append("Content-Type: ").Append(contentType).Append("\r\n");
            head.Append("Content-Length: ").Append(length).Append("\r\n");
            if (extra != null)
                foreach (string header in extra)
                    head.Append(header).Append("\r\n");
            // Mono keeps a proxied connection open unless Proxy-Connection says close.
            head.Append("Connection: close\r\nProxy-Connection: close\r\n\r\n");
            byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
            output.Write(bytes, 0, bytes.Length);
        }

        private static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".html":
                case ".htm":
                    return "text/html";
                case ".xml":
                    return "text/xml";
                case ".json":
                    return "application/json";
                case ".mp4":
                    return "video/mp4";
                case ".flv":
                    return "video/x-flv";
                case ".txt":
                    return "text/plain";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
