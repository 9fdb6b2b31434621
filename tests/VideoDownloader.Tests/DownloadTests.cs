using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VideoDownloader.Interface;
using VideoDownloader.Model;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.Errors;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Model.Subtasks;
using VideoDownloader.Model.TaskParameter;
using VideoDownloader.Model.Tasks;
using VideoDownloader.TaskManagers;
using Xunit;

namespace VideoDownloader.Tests
{
    [Collection("web")]
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// Bounds both WaitUntilDone and the wait for the first progress. After 20 s the state
        /// asserts see whatever state the task has reached.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        private readonly WebStandInFixture m_web;
        /// <summary>
        /// xunit builds a new instance for each test, so every test gets its own empty folder.
        /// Dispose deletes it.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "DownloadTests-" + Guid.NewGuid().ToString("N"));
        private readonly List<ITask> m_queued = new List<ITask>();

        public DownloadTests(WebStandInFixture web)
        {
            m_web = web;
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            // DownloadManager.Instance is shared by all tests. The limits one test sets
            // (MaxSpeedString "64", MaxDownloadsString "1") must be reset, or the next test would
            // run slowed or one at a time.
            DownloadManager.Instance.MaxDownloadsString = DynamicSpeedLimitList.Unlimited;
            DownloadManager.Instance.MaxSpeedString = DynamicSpeedLimitList.Unlimited;
            foreach (ITask task in m_queued)
            {
                task.Stop();
                DownloadManager.Instance.Remove(task);
            }
            // The folder is deleted only after its tasks have been stopped and removed from the
            // manager.
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void TaskDownloadsTheLinkToItsOutputFile()
        {
            byte[] data = Bytes(100000, 7);
            m_web.Put("http://cdn.vimeo.com/v/1.flv", data);
            ITask task = CreateTask("http://cdn.vimeo.com/v/1.flv", "one.flv");
            var progress = new List<double>();
            task.ProgressChanged += (s, e) => progress.Add(e.Progress);

            Queue(task);

            Assert.Equal(State.Finished, WaitUntilDone(task));
            Assert.Equal(data, File.ReadAllBytes(task.Info.OutputName));
            Assert.Equal(100, progress.Last());
            Assert.Equal(data.Length, task.Size);
            // After finishing, the data is only in OutputName: the temp file is gone.
            Assert.False(File.Exists(task.TempPathes[0]));
        }

        [Fact]
        public void PauseThenResumeContinuesTheTempFile()
        {
            const int length = 256 * 1024;
            m_web.Put("http://cdn.vimeo.com/v/2.flv", Bytes(length, 1));
            ITask task = CreateTask("http://cdn.vimeo.com/v/2.flv", "two.flv");
            // The speed limit keeps the 256 KiB download from finishing before Pause is called.
            DownloadManager.Instance.MaxSpeedString = "64";
            var started = new ManualResetEventSlim();
            // Set on the first progress that has bytes behind it, so the pause falls after some
            // data was written.
            task.ProgressChanged += (s, e) => { if (task.Processed > 0) started.Set(); };

            Queue(task);
            Assert.True(started.Wait(Timeout));
            task.Pause();
            Assert.Equal(State.Paused, task.State);

            // What the server now sends differs, so the output shows which bytes came from the temp file.
            m_web.Put("http://cdn.vimeo.com/v/2.flv", Bytes(length, 2));
            DownloadManager.Instance.MaxSpeedString = DynamicSpeedLimitList.Unlimited;
            task.Resume();

            Assert.Equal(State.Finished, WaitUntilDone(task));
            byte[] output = File.ReadAllBytes(task.Info.OutputName);
            // The server switched from bytes of 1 to bytes of 2 during the pause. The index of the
            // first 2 is therefore the count of bytes kept from the temp file. A value between 1
            // and length - 1 shows that both parts were used, so the task resumed rather than
            // started over.
            int kept = Array.IndexOf(output, (byte)2);
            Assert.Equal(length, output.Length);
            Assert.InRange(kept, 1, length - 1);
            Assert.True(output.Take(kept).All(b => b == 1) && output.Skip(kept).All(b => b == 2));
        }

        [Fact]
        public void MissingLinkEndsInError()
        {
            m_web.PutStatus("http://cdn.vimeo.com/v/gone.flv", "404");
            ITask task = CreateTask("http://cdn.vimeo.com/v/gone.flv", "gone.flv");

            Queue(task);

            Assert.Equal(State.Error, WaitUntilDone(task));
            Assert.Equal(ErrorMessageCategory.LinkNotFound, task.Error.GetMessageCategory());
            Assert.False(File.Exists(task.Info.OutputName));
        }

        [Fact]
        public void WithOneDownloadAllowedTheSecondWaitsForTheFirst()
        {
            m_web.Put("http://cdn.vimeo.com/v/3.flv", Bytes(96 * 1024, 3));
            m_web.Put("http://cdn.vimeo.com/v/4.flv", Bytes(1000, 4));
            ITask first = CreateTask("http://cdn.vimeo.com/v/3.flv", "three.flv");
            ITask second = CreateTask("http://cdn.vimeo.com/v/4.flv", "four.flv");
            // The limit keeps the first task working while the second is queued. With
            // MaxDownloadsString "1", the second has to wait.
            first.SpeedLimit = 64;
            var events = new List<string>();
            first.StateChanged += (s, e) => { lock (events) events.Add("first " + e.State); };
            second.StateChanged += (s, e) => { lock (events) events.Add("second " + e.State); };
            DownloadManager.Instance.MaxDownloadsString = "1";

            Queue(first);
            Queue(second);
            Assert.Equal(State.Waiting, second.State);

            Assert.Equal(State.Finished, WaitUntilDone(second));
            Assert.Equal(State.Finished, first.State);
            lock (events)
            {
                Assert.True(events.IndexOf("first Finished") < events.IndexOf("second Working"));
            }
        }

        [Fact]
        public void PlaylistDownloadsItsVideosAndCountsTheFailedOne()
        {
            m_web.Put("http://cdn.vimeo.com/p/a.flv", Bytes(5000, 5));
            m_web.Put("http://cdn.vimeo.com/p/b.flv", Bytes(6000, 6));
            m_web.PutStatus("http://cdn.vimeo.com/p/c.flv", "404");
            var map = new Dictionary<SingleVideoInfo, QualityInfo>();
            foreach (string name in new[] { "a", "b", "c" })
            {
                map.Add(new SingleVideoInfo { m_url = "http://vimeo.com/" + name, m_title = "Video " + name, m_siteID = SiteID.Vimeo },
                    new QualityInfo("http://cdn.vimeo.com/p/" + name + ".flv") { m_formatType = FormatType.FLV });
            }
            var info = new TaskInfo("http://vimeo.com/album/1", "Album", TimeSpan.Zero, m_folder, OutputType.FLV, SiteID.Vimeo);
            var task = (PlaylistTask)TaskFactory.CreateTask(new PlaylistTaskParameters(info, map), DownloadManager.Instance);
            // Two of the three videos may download at once.
            task.MaxDownloads = 2;

            Queue(task);

            Assert.Equal(State.Finished, WaitUntilDone(task));
            // Video c answers 404: it counts as failed, while the playlist itself still ends
            // Finished.
            Assert.Equal(2, task.GetCompletedTasksCount());
            Assert.Equal(1, task.GetFailedTasksCount());
            // The output name is the video's title plus the extension of its link's format.
            Assert.Equal(Bytes(6000, 6), File.ReadAllBytes(Path.Combine(m_folder, "Video b.flv")));
        }

        [Fact]
        public void PlaylistVideosWithoutLinksAreOpenedAndTakeTheLinkOfThePreset()
        {
            // The server picks a file by host, path and exact query. The program's get_video_info
            // request must carry these parameters in this order, or it gets 404.
            m_web.Put("http://www.youtube.com/get_video_info?video_id=plvideo0001&hl=en&gl=US&ptk=vevo&el=detailpage",
                "status=ok&title=A&length_seconds=10");
            const string format = @"itag={0}\u0026url=http%3A%2F%2Fr1.example%2Fpl%3Fid%3D{0}\u0026quality=q\u0026fallback_host=f\u0026type=video%2Fmp4";
            m_web.Put("http://www.youtube.com/watch?v=plvideo0001", @"<script>{""url_encoded_fmt_stream_map"": """ +
                string.Format(format, 22) + "," + string.Format(format, 18) + @"""}</script>");
            m_web.Put("http://www.youtube.com/get_video_info?video_id=plvideo0002&hl=en&gl=US&ptk=vevo&el=detailpage",
                "status=fail&errorcode=100");
            m_web.Put("http://r1.example/pl?id=22", Bytes(3000, 7));
            m_web.Put("http://r1.example/pl?id=18", Bytes(2000, 3));
            var map = new Dictionary<SingleVideoInfo, QualityInfo>();
            foreach (string id in new[] { "plvideo0001", "plvideo0002" })
            {
                map.Add(new SingleVideoInfo { m_url = "http://www.youtube.com/watch?v=" + id, m_title = id, m_siteID = SiteID.YouTube }, null);
            }
            var info = new TaskInfo("http://www.youtube.com/playlist?list=PL1", "List", TimeSpan.Zero, m_folder, OutputType.FLV, SiteID.YouTube);
            var task = (PlaylistTask)TaskFactory.CreateTask(new PlaylistTaskParameters(info, map) { Quality = PlaylistQuality.DVD },
                DownloadManager.Instance);

            Queue(task);

            // The second was removed: its open fails.
            Assert.Equal(State.Finished, WaitUntilDone(task));
            Assert.Equal(1, task.GetCompletedTasksCount());
            // The playlist's Error keeps the LinkNotFound of the video that was removed.
            Assert.Equal(ErrorMessageCategory.LinkNotFound, task.Error.GetMessageCategory());
            Assert.Equal(Bytes(2000, 3), File.ReadAllBytes(Path.Combine(m_folder, "plvideo0001.mp4")));
        }

        private ITask CreateTask(string link, string fileName)
        {
            var video = new SingleVideoInfo { m_url = "http://vimeo.com/1", m_title = fileName, m_siteID = SiteID.Vimeo };
            var result = new VideoSelectionResult(video, new Link(new QualityInfo(link), TimeSpan.FromSeconds(10)),
                Path.Combine(m_folder, fileName), OutputType.FLV, TimeSpan.FromSeconds(10), PersistentParameters.NotPersistent);
            return TaskFactory.CreateTask(TaskParametersFactory.FromVideoSelectionResult(result, new TaskInfo(result)),
                DownloadManager.Instance);
        }

        /// <summary>As the list does it: into the manager's queue, then started and set waiting.</summary>
        private void Queue(ITask task)
        {
            m_queued.Add(task);
            DownloadManager.Instance.Add(task);
            task.Start(null);
            task.Wait();
        }

        private static State WaitUntilDone(ISubtask task)
        {
            // The handler is attached before the state is read. A finish that happens between the
            // check and the wait still sets the event.
            var done = new ManualResetEventSlim();
            task.StateChanged += (s, e) => { if (e.State == State.Finished || e.State == State.Error) done.Set(); };
            if (task.State != State.Finished && task.State != State.Error)
            {
                done.Wait(Timeout);
            }
            return task.State;
        }

        private static byte[] Bytes(int length, byte value)
        {
            // Every byte has the same value, so a file's content shows which Put it came from.
            return Enumerable.Repeat(value, length).ToArray();
        }
    }
}
