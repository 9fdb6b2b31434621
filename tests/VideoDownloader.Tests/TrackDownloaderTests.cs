using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VideoDownloader.Interface;
using VideoDownloader.TrackDownloaderLib;
using Xunit;

namespace VideoDownloader.Tests
{
    public class TrackDownloaderTests
    {
        private static byte[] U32(params int[] values)
        {
            // Big-endian 32-bit words, from reversing BitConverter's little-endian bytes.
            return values.SelectMany(v => BitConverter.GetBytes(v).Reverse()).ToArray();
        }

        private static byte[] Box(string type, params byte[][] content)
        {
            var body = content.SelectMany(b => b).ToArray();
            // A box is a 4-byte size counting its own 8-byte header, a 4-character type, then the
            // body.
            return U32(8 + body.Length).Concat(Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        }

        // A trak with tkhd (version 0), hdlr and an stbl holding stsc, stsz and stco.
        private static byte[] Trak(int trackId, string handler, int[] stsc, int[] sizes, int[] offsets)
        {
            return Box("trak",
                Box("tkhd", U32(0, 0, 0, trackId), new byte[68]),
                Box("mdia",
                    Box("hdlr", U32(0, 0), Encoding.ASCII.GetBytes(handler), new byte[13]),
                    Box("minf", Box("stbl",
                        Box("stsc", U32(0, stsc.Length / 3), U32(stsc)),
                        Box("stsz", U32(0, 0, sizes.Length), U32(sizes)),
                        Box("stco", U32(0, offsets.Length), U32(offsets))))));
        }

        private static TrackDownloader WriteMp4(string path, params byte[][] traks)
        {
            File.WriteAllBytes(path, Box("moov", traks).Concat(new byte[600 * 1024]).ToArray());
            return new TrackDownloader(new QualityInfo(path), 2);
        }

        [Fact]
        public void OpenMapsTheAudioTrackChunks()
        {
            var path = Path.Combine(Path.GetTempPath(), "trackdownloader-" + Guid.NewGuid() + ".mp4");
            // A local folder whose name holds "http" and "www" is still a local file.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "http-www-" + Guid.NewGuid())).FullName;
            try
            {
                var video = Trak(1, "vide", new[] { 1, 1, 1 }, new[] { 999, 888 }, new[] { 100, 5000 });
                // Chunks 1-2 hold two samples each, chunk 3 one: 10+20, 30+40, 50.
                var audio = Trak(2, "soun", new[] { 1, 2, 1, 3, 1, 1 }, new[] { 10, 20, 30, 40, 50 }, new[] { 1000, 2000, 3000 });

                var downloader = WriteMp4(path, video, audio);
                Assert.True(downloader.Open());
                Assert.Equal(new List<int> { 1000, 2000, 3000 }, downloader.StartPosition);
                // 10 + 20 = 30, 30 + 40 = 70, and 50 alone.
                Assert.Equal(new List<int> { 30, 70, 50 }, downloader.ChunkSize);
                // 30 + 70 + 50 = 150.
                Assert.Equal(150, downloader.TotalSize);
                Assert.True(WriteMp4(Path.Combine(dir, "track.mp4"), video, audio).Open());

                // A file with no "soun" track does not open.
                Assert.False(WriteMp4(path, video).Open());
            }
            finally
            {
                File.Delete(path);
                Directory.Delete(dir, true);
            }
        }
    }
}
