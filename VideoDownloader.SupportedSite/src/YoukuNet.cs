/*
 * Builds per-segment download links for a Youku watch page and records them in a FullEpisodeInfo.
 * It takes the video id from the page URL, fetches the playlist JSON and reads it into the nested
 * data-contract types. From the JSON seed it derives a shuffled alphabet, turns the numeric
 * file-id lists into file ids, and formats one URL per segment for the flv and mp4 streams. Each
 * step leaves its result in an instance field for the next step, so the steps must run in order,
 * and each parse overwrites the previous one. ParseFullEpisode then builds one SingleVideoInfo per
 * segment, adds the quality entries, runs the detector on the first segment only and copies its
 * codec data to the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Threading;
using VideoDownloader.Detector;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;

namespace VideoDownloader.SupportedSite
{
    /// <summary>
    /// this class is for parsing html page from url like http://v.youku.com/v_show/id_XMTQ3MzUxNDc2.html
    /// </summary>
    public class YoukuNet : AbstractSite
    {
        /// <summary>
        /// 标准json对象
        /// </summary>
        [DataContract]
        private class YoukuJsonType
        {
            /// <summary>
            /// One entry of the playlist's "data" array; only the first entry (Data[0]) is ever
            /// read.
            /// </summary>
            [DataContract]
            public class DataElement
            {
                /// <summary>
                /// Per-format segment lists; a format is absent when its list is null.
                /// </summary>
                [DataContract]
                public class SegsElement
                {
                    /// <summary>
                    /// One segment: its key goes into the K query parameter of the segment URL, and
                    /// its seconds string is parsed as the segment duration.
                    /// </summary>
                    [DataContract]
                    public class SegElement
                    {
                        private string _k;

                        [DataMember(Name = "k")]
                        public string K
                        {
                            get { return _k; }
                            set { _k = value; }
                        }

                        private string _seconds;

                        [DataMember(Name = "seconds")]
                        public string Seconds
                        {
                            get { return _seconds; }
                            set { _seconds = value; }
                        }
                    }

                    private IList<SegElement> _flv;

                    [DataMember(Name = "flv")]
                    public IList<SegElement> Flv
                    {
                        get { return _flv; }
                        set { _flv = value; }
                    }

                    private IList<SegElement> _mp4;

                    [DataMember(Name = "mp4")]
                    public IList<SegElement> Mp4
                    {
                        get { return _mp4; }
                        set { _mp4 = value; }
                    }
                }

                /// <summary>
                /// Each format holds a single string of numeric indexes into the mixed alphabet,
                /// with a '*' after each index (for example "12*5*40*").
                /// </summary>
                [DataContract]
                public class StreamfileidsElement
                {
                    private string _flv;

                    [DataMember(Name = "flv")]
                    public string Flv
                    {
                        get { return _flv; }
                        set { _flv = value; }
                    }

                    private string _mp4;

                    [DataMember(Name = "mp4")]
                    public string Mp4
                    {
                        get { return _mp4; }
                        set { _mp4 = value; }
                    }
                }

                /// <summary>
                /// Whole-stream byte sizes as strings; each is parsed with long.Parse and given to
                /// every segment of that format.
                /// </summary>
                [DataContract]
                public class StreamsizesElement
                {
                    private string _flv;

                    [DataMember(Name = "flv")]
                    public string Flv
                    {
                        get { return _flv; }
                        set { _flv = value; }
                    }

                    private string _mp4;

                    [DataMember(Name = "mp4")]
                    public string Mp4
                    {
                        get { return _mp4; }
                        set { _mp4 = value; }
                    }
                }

                /// <summary>
                /// Numeric string that seeds the alphabet shuffle in CalcMixString.
                /// </summary>
                private string _seed;

                [DataMember(Name = "seed")]
                public string Seed
                {
                    get { return _seed; }
                    set { _seed = value; }
                }

                private SegsElement _segs;

                [DataMember(Name = "segs")]
                public SegsElement Segs
                {
                    get { return _segs; }
                    set { _segs = value; }
                }

                private StreamfileidsElement _streamfileids;

                [DataMember(Name = "streamfileids")]
                public StreamfileidsElement Streamfileids
                {
                    get { return _streamfileids; }
                    set { _streamfileids = value; }
                }

                private StreamsizesElement _streamsizes;

                [DataMember(Name = "streamsizes")]
                public StreamsizesElement Streamsizes
                {
                    get { return _streamsizes; }
                    set { _streamsizes = value; }
                }

                private string _title;

                [DataMember(Name = "title")]
                public string Title
                {
                    get { return _title; }
                    set { _title = value; }
                }
            }

            private IList<DataElement> _data;

            [DataMember(Name = "data")]
            public IList<DataElement> Data
            {
                get { return _data; }
                set { _data = value; }
            }

            /// <summary>
            /// Like every accessor below, this reads Data[0], so an empty data array throws and
            /// ParseFullEpisode turns the error into error code 68.
            /// </summary>
            public string Title()
            {
                return Data[0].Title;
            }

            /// <summary>
            /// Returns the flv indexes in slot 0 and the mp4 indexes in slot 1, which is the order
            /// CalcFileId and the URL builders expect.
            /// </summary>
            public string[][] GetFileIds()
            {
                string flvFileIds = Data[0].Streamfileids.Flv;
                string mp4FileIds = Data[0].Streamfileids.Mp4;
                // Dropping the last character removes the trailing '*', so "12*5*" splits into
                // {"12","5"} with no empty last item; a missing format gives an empty array.
                string[] mp4Links = (HasMp4Videos()) ? mp4FileIds.Substring(0, mp4FileIds.Length - 1).Split('*') : new string[0];
                string[] flvLinks = (HasFlvVideos()) ? flvFileIds.Substring(0, flvFileIds.Length - 1).Split('*') : new string[0];
                return new string[2][] { flvLinks, mp4Links };
            }

            public string FlvSize()
            {
                return Data[0].Streamsizes.Flv;
            }

            public string Mp4Size()
            {
                return Data[0].Streamsizes.Mp4;
            }

            public int FlvLinksLength()
            {
                return Data[0].Segs.Flv.Count;
            }

            public int Mp4LinksLength()
            {
                return Data[0].Segs.Mp4.Count;
            }

            public string Mp4Duration(int index)
            {
                return Data[0].Segs.Mp4[index].Seconds;
            }

            public string Mp4Key(int index)
            {
                return Data[0].Segs.Mp4[index].K;
            }

            public string FlvDuration(int index)
            {
                return Data[0].Segs.Flv[index].Seconds;
            }

            public string FlvKey(int index)
            {
                return Data[0].Segs.Flv[index].K;
            }

            /// <summary>
            /// Parsed on each call, so a non-numeric seed throws inside ExecuteParsingAlgorithm.
            /// </summary>
            public int Seed()
            {
                return int.Parse(Data[0].Seed);
            }

            /// <summary>
            /// A format counts as present only when both its file-id string and its segment list
            /// exist.
            /// </summary>
            public bool HasMp4Videos()
            {
                if (Data[0].Streamfileids.Mp4 == null)
                {
                    return false;
                }
                if (Data[0].Segs.Mp4 == null)
                {
                    return false;
                }
                return true;
            }

            public bool HasFlvVideos()
            {
                if (Data[0].Streamfileids.Flv == null)
                {
                    return false;
                }
                if (Data[0].Segs.Flv == null)
                {
                    return false;
                }
                return true;
            }
        }

        private AbstractSite.PageData _page;

        private FullEpisodeInfo _fullEpisodeInfo;

        private string _videoId;

        private YoukuJsonType _videoInfoJson;

        /// <summary>
        /// Index lists from GetFileIds: [0] is flv and [1] is mp4.
        /// </summary>
        private string[][] _fids;

        /// <summary>
        /// File ids built by CalcFileId, in the same flv/mp4 order as _fids.
        /// </summary>
        private string[] _fileids;

        /// <summary>
        /// The 68 alphabet characters in seed-dependent order, used to turn indexes into file-id
        /// characters.
        /// </summary>
        private string _mix;

        /// <summary>
        /// Session id: whole seconds since 1970 followed by a five-digit random number.
        /// </summary>
        private string _timer;

        private SingleVideoInfo[] _singleVideoInfos;

        private string[] _mp4Urls;

        private string[] _flvUrls;

        /// <summary>
        /// The dots are not escaped, and the greedy Id group runs up to the last ".html", so
        /// "id_abc.html" gives Id "abc".
        /// </summary>
        private readonly Regex _startUrlRegex = new Regex("http://v.youku.com/v_show/id_(?<Id>.+).html");

        private readonly Detector.Detector _detector = new Detector.Detector();

        public override SiteID SiteID
        {
            get { return SiteID.YouKu; }
        }

        /// <summary>
        /// Each index in _fids[m] picks one character of _mix, and the characters are joined in
        /// order. An index list of {"2","0"} gives _mix[2] + _mix[0]. A format with no indexes
        /// leaves its slot null.
        /// </summary>
        private void CalcFileId()
        {
            _fileids = new string[_fids.Length];
            for (int m = 0; m < _fileids.Length; m++)
            {
                for (int n = 0; n < _fids[m].Length; n++)
                {
                    // An index above 67, or one that is not a number, throws and ends the parse.
                    int index = int.Parse(_fids[m][n]);
                    _fileids[m] = _fileids[m] + _mix[index];
                }
            }
        }

        /// <summary>
        /// Builds _mix by drawing characters one at a time, without putting them back, from the
        /// 68-character alphabet. The draws are driven by a linear congruential sequence started
        /// from the JSON seed.
        /// </summary>
        private void CalcMixString()
        {
            string str = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ/\\:._-1234567890";
            int seed = _videoInfoJson.Seed();

            int length = str.Length;
            _mix = "";
            for (int i = 0; i < length; i++)
            {
                // Keeps seed within 0..65535 after each step; seed 1 becomes 1*211+30031 = 30242.
                seed = (seed * 211 + 30031) % 65536;
                // Scales seed into the number of characters still left. With 68 left,
                // 30242*68/65536 = 31, which is 'F'.
                int index = seed * str.Length / 65536;
                _mix = _mix + str[index];
                // Removing the drawn character makes the next draw come from one fewer, so every
                // character appears exactly once in _mix.
                str = str.Remove(index, 1);
            }
        }

        /// <summary>
        /// DateTime.Now is local time, so the seconds count includes the local UTC offset.
        /// </summary>
        private void CalcTimer()
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan timeSpan = DateTime.Now.Subtract(dateTime);
            int time = Convert.ToInt32(timeSpan.TotalSeconds);
            // Random.Next excludes its upper bound, so the suffix is 10000..19998 and always has
            // five digits.
            _timer = time.ToString() + new Random().Next(10000, 19999);
        }

        /// <summary>
        /// One URL per flv segment, built from file id slot 0; returns an empty array when flv is
        /// absent.
        /// </summary>
        private string[] CalcUrlFlv()
        {
            if (!_videoInfoJson.HasFlvVideos())
            {
                return new string[0];
            }
            int length = _videoInfoJson.FlvLinksLength();
            string[] flvUrls = new string[length];
            for (int i = 0; i < length; i++)
            {
                string k = _videoInfoJson.FlvKey(i);
                string url = GetMovieString(i);
                // Fills the GetMovieString template: the timer, the format name, the file id's
                // first 8 characters, the file id from character 10 onward, and the segment key.
                // Characters 8 and 9 are replaced by the segment's hex index.
                flvUrls[i] = string.Format(url, _timer, "flv", _fileids[0].Substring(0, 8), _fileids[0].Substring(10), k);
            }
            return flvUrls;
        }

        /// <summary>
        /// Same as CalcUrlFlv, but uses the mp4 segments and file id slot 1.
        /// </summary>
        private string[] CalcUrlMp4()
        {
            if (!_videoInfoJson.HasMp4Videos())
            {
                return new string[0];
            }
            int length = _videoInfoJson.Mp4LinksLength();
            string[] mp4Urls = new string[length];
            for (int i = 0; i < length; i++)
            {
                string k = _videoInfoJson.Mp4Key(i);
                string url = GetMovieString(i);
                mp4Urls[i] = string.Format(url, _timer, "mp4", _fileids[1].Substring(0, 8), _fileids[1].Substring(10), k);
            }
            return mp4Urls;
        }

        /// <summary>
        /// A URL that does not match throws ArgumentException, which ParseFullEpisode reports as
        /// error code 68.
        /// </summary>
        private void ConfirmVideoId(string url)
        {
            Match m = _startUrlRegex.Match(url);
            if (!m.Success)
            {
                throw new ArgumentException();
            }

            _videoId = m.Groups["Id"].Value;
        }

        /// <summary>
        /// Copies every video and audio codec field but leaves out size, URL and format, so each
        /// segment keeps its own link data.
        /// </summary>
        private void CopyQualityInfo(QualityInfo source, QualityInfo target)
        {
            target.m_video.AspectX = source.m_video.AspectX;
            target.m_video.AspectY = source.m_video.AspectY;
            target.m_video.Bitrate = source.m_video.Bitrate;
            target.m_video.CodecBSTR = source.m_video.CodecBSTR;
            target.m_video.CodecID = source.m_video.CodecID;
            target.m_video.CodecTag = source.m_video.CodecTag;
            target.m_video.FrameAspectX = source.m_video.FrameAspectX;
            target.m_video.FrameAspectY = source.m_video.FrameAspectY;
            target.m_video.FrameRate = source.m_video.FrameRate;
            target.m_video.Height = source.m_video.Height;
            target.m_video.IsUseExtraData = source.m_video.IsUseExtraData;
            target.m_video.PassCount = source.m_video.PassCount;
            target.m_video.PixelFormat = source.m_video.PixelFormat;
            target.m_video.TimeBaseDen = source.m_video.TimeBaseDen;
            target.m_video.TimeBaseNum = source.m_video.TimeBaseNum;
            target.m_video.Type = source.m_video.Type;
            target.m_video.Width = source.m_video.Width;
            target.m_audio.Bitrate = source.m_audio.Bitrate;
            target.m_audio.ChannelLayout = source.m_audio.ChannelLayout;
            target.m_audio.Channels = source.m_audio.Channels;
            target.m_audio.CodecBSTR = source.m_audio.CodecBSTR;
            target.m_audio.CodecID = source.m_audio.CodecID;
            target.m_audio.CodecTag = source.m_audio.CodecTag;
            target.m_audio.FrameSize = source.m_audio.FrameSize;
            target.m_audio.IsUseExtraData = source.m_audio.IsUseExtraData;
            target.m_audio.Language = source.m_audio.Language;
            target.m_audio.SampleFormat = source.m_audio.SampleFormat;
            target.m_audio.SampleRate = source.m_audio.SampleRate;
            target.m_audio.Type = source.m_audio.Type;
        }

        /// <summary>
        /// Must run after ExecuteParsingAlgorithm has sized _singleVideoInfos, and before any
        /// quality entry is added.
        /// </summary>
        private void CreateAllSingleVideoInfos()
        {
            // Durations come from the format with more segments, with ties going to FLV. That
            // format has as many segments as the array has slots, so indexing by i stays in range.
            FormatType type = _mp4Urls.Length > _flvUrls.Length ? FormatType.MP4 : FormatType.FLV;
            for (int i = 0; i < _singleVideoInfos.Length; i++)
            {
                _singleVideoInfos[i] = new SingleVideoInfo
                {
                    m_siteID = SiteID,
                    m_url = _page.m_url,
                    m_title = _videoInfoJson.Title() + (i + 1),
                    m_duration = long.Parse(type == FormatType.FLV ? _videoInfoJson.FlvDuration(i) : _videoInfoJson.Mp4Duration(i))
                };
            }
        }

        /// <summary>
        /// Runs the detector on the first segment only and waits, polling every 100 ms, until it
        /// reports completion. Its results are then reused for every other segment.
        /// </summary>
        private void Detect()
        {
            // Saves the sizes taken from streamsizes so that whatever the detector writes into
            // m_size is replaced afterwards, matched by position in VideoLink.
            long[] originSize = new long[_singleVideoInfos[0].VideoLink.Count];
            int number = 0;
            foreach (var qualityInfo in _singleVideoInfos[0].VideoLink)
            {
                originSize[number] = qualityInfo.m_size;
                ++number;
            }
            
            _detector.Open(_singleVideoInfos[0], DetectMode.Fast);
            while (!_detector.isCompleted)
            {
                Thread.Sleep(100);
            }
            
            number = 0;
            foreach (var qualityInfo in _singleVideoInfos[0].VideoLink)
            {
                qualityInfo.m_size = originSize[number];
                ++number;
            }

            // copy detected quality info to other SingleVideoInfo
            int i, j;
            SingleVideoInfo single;
            for (i = 1; i < _singleVideoInfos.Length; i++)
            {
                single = _singleVideoInfos[i];
                for (j = 0; j < single.VideoLink.Count; j++)
                {
                    // The first segment holds an entry of every format, so each entry copies the
                    // one of its own format.
                    CopyQualityInfo(_singleVideoInfos[0].VideoLink.Find(q => q.m_formatType == single.VideoLink[j].m_formatType), single.VideoLink[j]);
                }
            }
        }


        /// <summary>
        /// Order matters: the seed needs the JSON, file ids need _mix and _fids, and URLs need
        /// _timer and _fileids. Any exception thrown here is caught by ParseFullEpisode.
        /// </summary>
        private void ExecuteParsingAlgorithm()
        {
            ConfirmVideoId(_page.m_url);
            _videoInfoJson = GetJsonVideoInfo();
            _fids = _videoInfoJson.GetFileIds();

            CalcTimer();
            CalcMixString();
            CalcFileId();
            _mp4Urls = CalcUrlMp4();
            _flvUrls = CalcUrlFlv();

            _fullEpisodeInfo.m_title = _videoInfoJson.Title();
            // One slot per segment of the longer format; a segment past the shorter format's count
            // gets only one quality entry.
            _singleVideoInfos = new SingleVideoInfo[Math.Max(_mp4Urls.Length, _flvUrls.Length)];
        }

        private void FillFullEpisodeInfo()
        {
            foreach (SingleVideoInfo singleVideoInfo in _singleVideoInfos)
            {
                _fullEpisodeInfo.m_videoInfo.Add(singleVideoInfo);
            }
        }

        /// <summary>
        /// Adds one QualityInfo to segment j for URL j, with the same whole-stream size on each
        /// segment and multithreaded download turned off.
        /// </summary>
        private void FillSingleVideoInfoWithQualityInfos(long size, FormatType type, string[] urls, int qualityId)
        {
            for (int j = 0; j < urls.Length; j++)
            {
                QualityInfo qualityInfo = new QualityInfo(urls[j])
                {
                    m_useMultiThreadDownload = false,
                    m_siteID = SiteID,
                    m_formatType = type,
                    m_size = size,
                    m_qualityID = qualityId
                };
                _singleVideoInfos[j].AddVideoLinkInfo(qualityInfo);
            }
        }

        /// <summary>
        /// Requests the playlist URL and deserializes the response body directly into
        /// YoukuJsonType; network and parse errors are left to the caller.
        /// </summary>
        private YoukuJsonType GetJsonVideoInfo()
        {
            YoukuJsonType result;
            string jsonVideoInfoUrl = GetJsonVideoInfoUrl();
            DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(YoukuJsonType));
            using (WebResponse webResponse = WebRequest.Create(jsonVideoInfoUrl).GetResponse())
            {
                using (Stream responseStream = webResponse.GetResponseStream())
                {
                    result = (YoukuJsonType)dataContractJsonSerializer.ReadObject(responseStream);
                }
            }
            return result;
        }

        private string GetJsonVideoInfoUrl()
        {
            return "http://v.youku.com/player/getPlayList/VideoIDS/" + _videoId;
        }

        /// <summary>
        /// Only the segment index is filled in here, and the {0}-{4} placeholders stay for
        /// string.Format in CalcUrl*. For index 11 the sid gets the suffix "11", and "0B" is placed
        /// inside the file id.
        /// </summary>
        private string GetMovieString(int index)
        {
            return "http://f.youku.com/player/getFlvPath/sid/{0}" + string.Format("{0:d2}", index)
                + "/st/{1}/fileid/{2}" + string.Format("{0:X2}", index) + "{3}?K={4}";
        }

        /// <summary>
        /// Every page is treated as a full episode, so ParseFullEpisode handles all Youku pages.
        /// </summary>
        protected override bool isFullEpisode(AbstractSite.PageData page)
        {
            return true;
        }

        /// <summary>
        /// Only the URL, JSON and id steps are inside the try block, so a failure there sets m_code
        /// to 68 and adds nothing to the episode. Errors in the later steps reach the caller.
        /// </summary>
        protected override void ParseFullEpisode(AbstractSite.PageData page, FullEpisodeInfo fullEpisodeInfo)
        {
            _page = page;
            _fullEpisodeInfo = fullEpisodeInfo;
            try
            {
                ExecuteParsingAlgorithm();
            }
            catch (Exception)
            {
                m_code = 68u;
                return;
            }

            // The mp4 entries are added before the flv entries, so in each segment that has both
            // formats, mp4 (quality 1) comes before flv (quality 0).
            CreateAllSingleVideoInfos();
            if (_videoInfoJson.HasMp4Videos())
            {
                FillSingleVideoInfoWithQualityInfos(long.Parse(_videoInfoJson.Mp4Size()), FormatType.MP4, _mp4Urls, 1);
            }
            if (_videoInfoJson.HasFlvVideos())
            {
                FillSingleVideoInfoWithQualityInfos(long.Parse(_videoInfoJson.FlvSize()), FormatType.FLV, _flvUrls, 0);
            }
            // Runs once every segment has its links, because the detector reads the first
            // segment's VideoLink and Detect copies its results to the other segments.
            Detect();
            FillFullEpisodeInfo();
        }
    }
}
