using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VideoDownloader.Tests
{
    /// <summary>
    /// Stands in for a video site's RTMP server, for rtmpdump on 127.0.0.1: answers connect, createStream
    /// and play, sends onMetaData whose videocodecid is the played stream's name (rtmp://host:port/app/7
    /// gives 7), then 40 KB of video, and closes. One connection at a time.
    /// </summary>
    public sealed class RtmpStandIn : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);

        public RtmpStandIn()
        {
            m_listener.Start();
            // Stop in Dispose makes AcceptTcpClient throw, and the empty catch then ends the
            // thread.
            new Thread(() => { try { while (true) using (var c = m_listener.AcceptTcpClient()) Serve(c); } catch { } }) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

        private static void Serve(TcpClient c)
        {
            var s = c.GetStream();
            try {
                // The handshake is read as C0 plus C1 (1 + 1536 bytes). The reply is S0 = 3, a
                // zero S1, and S2 echoing C1 without its version byte. C2 is then read and
                // discarded.
                byte[] c1 = Read(s, 1537);
                s.WriteByte(3);
                s.Write(new byte[1536], 0, 1536);
                s.Write(c1, 1, 1536);
                Read(s, 1536);
                // Send writes every message as one chunk, so none may pass this 4096. The largest,
                // a video message, is 5 + 4000 = 4005 bytes.
                Send(s, 2, 1, 0, 0, new byte[] { 0, 0, 16, 0 });                    // chunk size 4096
                int chunkSize = 128;
                var lengths = new Dictionary<int, int>();
                var types = new Dictionary<int, int>();
                var bodies = new Dictionary<int, MemoryStream>();
                while (true) {
                    // Only one-byte basic headers are handled: fmt in the top two bits and csid in
                    // the low six. At end of stream ReadByte gives -1, checked before use.
                    int b = s.ReadByte(), fmt = b >> 6, csid = b & 63;
                    if (b < 0) return;
                    // fmt 0 and 1 headers carry the message length in bytes 3-5 and the type in
                    // byte 6. fmt 2 and 3 reuse the last length and type seen on that csid.
                    byte[] h = Read(s, fmt == 0 ? 11 : fmt == 1 ? 7 : fmt == 2 ? 3 : 0);
                    if (fmt <= 1) { lengths[csid] = (h[3] << 16) | (h[4] << 8) | h[5]; types[csid] = h[6]; }
                    if (!bodies.ContainsKey(csid)) bodies[csid] = new MemoryStream();
                    var body = bodies[csid];
                    // A chunk holds at most the client's chunk size, or whatever is left of the
                    // message.
                    byte[] part = Read(s, Math.Min(chunkSize, lengths[csid] - (int)body.Length));
                    body.Write(part, 0, part.Length);
                    if (body.Length < lengths[csid]) continue;
                    bodies.Remove(csid);
                    byte[] m = body.ToArray();
                    // Type 1 is the client's Set Chunk Size, which governs how its later chunks
                    // are split.
                    if (types[csid] == 1) chunkSize = (m[0] << 24) | (m[1] << 16) | (m[2] << 8) | m[3];
                    if (types[csid] != 20) continue;
                    // m[0] is the AMF0 string marker, and m[1..2] is the big-endian name length.
                    // The 9-byte transaction number follows the name.
                    string name = Encoding.ASCII.GetString(m, 3, (m[1] << 8) | m[2]);
                    byte[] txn = new byte[9];
                    Array.Copy(m, 3 + name.Length, txn, 0, 9);
                    if (name == "connect") Send(s, 3, 20, 0, 0, Amf("_result"), txn, new byte[] { 5 }, Obj("code", Amf("NetConnection.Connect.Success")));
                    if (name == "createStream") Send(s, 3, 20, 0, 0, Amf("_result"), txn, new byte[] { 5 }, Amf(1.0));
                    if (name != "play") continue;
                    // The stream name follows the command name, transaction and null.
                    string stream = Encoding.ASCII.GetString(m, 3 + name.Length + 9 + 1 + 3, (m[3 + name.Length + 11] << 8) | m[3 + name.Length + 12]);
                    Send(s, 5, 20, 1, 0, Amf("onStatus"), Amf(0.0), new byte[] { 5 }, Obj("code", Amf("NetStream.Play.Start")));
                    // The stream name must parse as a number.
                    Send(s, 5, 18, 1, 0, Amf("onMetaData"), Obj("videocodecid", Amf(double.Parse(stream))));
                    // 40 KB of video, 40 ms apart (rtmpdump holds its output back until a time is past 0), less
                    // than a pipe holds: rtmpdump writes it all and ends its log.
                    for (int i = 0; i < 10; i++) Send(s, 6, 9, 1, 40 * i, new byte[] { 0x17, 1, 0, 0, 0 }, new byte[4000]);
                    // Half-close so rtmpdump sees the end. Then read until it closes its side
                    // before the client is disposed.
                    c.Client.Shutdown(SocketShutdown.Send);
                    while (s.Read(m, 0, m.Length) > 0) { }
                    return;
                }
            }
            catch (IOException) { }
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, hence the loop. A return of 0 means the
        /// peer closed, and Serve catches the IOException.
        /// </summary>
        private static byte[] Read(Stream s, int count)
        {
            var buffer = new byte[count];
            for (int got = 0, n; got < count; got += n)
                if ((n = s.Read(buffer, got, count - got)) == 0) throw new IOException("closed");
            return buffer;
        }

        /// <summary>
        /// Writes a fmt 0 header: csid byte, 3-byte timestamp, 3-byte length, type, and the message
        /// stream id little-endian (only its low byte set).
        /// </summary>
        private static void Send(Stream s, int csid, int type, int streamId, int time, params byte[][] parts)
        {
            int n = 0;
            foreach (var p in parts) n += p.Length;
            var message = new MemoryStream();
            message.Write(new byte[] { (byte)csid, (byte)(time >> 16), (byte)(time >> 8), (byte)time, (byte)(n >> 16), (byte)(n >> 8), (byte)n, (byte)type, (byte)streamId, 0, 0, 0 }, 0, 12);
            foreach (var p in parts) message.Write(p, 0, p.Length);
            s.Write(message.ToArray(), 0, (int)message.Length);
        }

        /// <summary>
        /// An AMF0 string: marker 2, a 16-bit big-endian length, then the ASCII bytes.
        /// </summary>
        private static byte[] Amf(string value)
        {
            var b = Encoding.ASCII.GetBytes(value);
            var r = new byte[3 + b.Length];
            r[0] = 2; r[1] = (byte)(b.Length >> 8); r[2] = (byte)b.Length;
            b.CopyTo(r, 3);
            return r;
        }

        /// <summary>
        /// An AMF0 number: marker 0 and a big-endian double. The reversal assumes BitConverter
        /// gives little-endian bytes.
        /// </summary>
        private static byte[] Amf(double value)
        {
            var b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            var r = new byte[9];
            b.CopyTo(r, 1);
            return r;
        }

        /// <summary>An AMF0 object of one property.</summary>
        private static byte[] Obj(string key, byte[] value)
        {
            var k = Amf(key);
            var r = new MemoryStream();
            r.WriteByte(3);
            // Keys in an object carry no string marker, so byte 0 of the encoded key is skipped.
            r.Write(k, 1, k.Length - 1);
            r.Write(value, 0, value.Length);
            // An empty key followed by the object-end marker 9 closes the object.
            r.Write(new byte[] { 0, 0, 9 }, 0, 3);
            return r.ToArray();
        }

        public void Dispose()
        {
            m_listener.Stop();
        }
    }
}
