using System;
using VideoDownloader.Interface;
using VideoDownloader.Model.Parsing;
using VideoDownloader.Model.TaskParameter;

namespace VideoDownloader.Model
{
    /// <summary>
    /// The choice made for one video: which link to fetch, where to write it and in what format.
    /// </summary>
    [Serializable]
    public class VideoSelectionResult : AbstractSelectionResult
    {
        /// <summary>
        /// Every property is set only here; the object is Serializable, so all its fields must be
        /// serializable too.
        /// </summary>
        public VideoSelectionResult(AbstractInfo videoInfo, Link link, string outputPath, OutputType outputType,
            TimeSpan duration, PersistentParameters persistentParameters)
        {
            VideoInfo = videoInfo;
            Link = link;
            OutputPath = outputPath;
            OutputType = outputType;
            Duration = duration;
            PersistentParameters = persistentParameters;
        }

        /// <summary>
        /// Read as given; nothing here checks for null.
        /// </summary>
        public AbstractInfo VideoInfo { get; private set; }

        public Link Link { get; private set; }

        public string OutputPath { get; private set; }

        public OutputType OutputType { get; private set; }

        public TimeSpan Duration { get; private set; }

        public PersistentParameters PersistentParameters { get; private set; }
    }
}
