using System;
using VideoDownloader.Interface;

namespace VideoDownloader.Model
{
    /// <summary>
    /// The container a download is written as. A single video keeps its source format.
    /// </summary>
    [Serializable]
    public class OutputType
    {
        public static readonly OutputType FLV = new OutputType("FLV", ".flv");
        public static readonly OutputType MP4 = new OutputType("MP4", ".mp4");
        public static readonly OutputType MPEG = new OutputType("MPEG", ".mpg");

        private readonly string _extension;

        private OutputType(string name, string extension)
        {
            Name = name;
            _extension = extension;
        }

        public string Name { get; private set; }

        /// <summary>An unknown format is written as FLV, the format most of the sites serve.</summary>
        public static OutputType FromVideoFormat(FormatType format)
        {
            switch (format)
            {
                case FormatType.MP4:
                    return MP4;
                case FormatType.MPEG:
                    return MPEG;
                default:
                    return FLV;
            }
        }

        public string GetFileExtension()
        {
            return _extension;
        }

        public override bool Equals(object obj)
        {
            var other = obj as OutputType;
            return other != null && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
