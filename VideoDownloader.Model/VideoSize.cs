using System;

namespace VideoDownloader.Model
{
    /// <summary>Frame size of a video in pixels; Empty when unknown.</summary>
    [Serializable]
    public struct VideoSize : IEquatable<VideoSize>
    {
        /// <summary>
        /// Equal to default(VideoSize), so an unset field compares equal to Empty.
        /// </summary>
        public static readonly VideoSize Empty = new VideoSize(0, 0);

        public VideoSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool Equals(VideoSize other)
        {
            return Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is VideoSize && Equals((VideoSize)obj);
        }

        public override int GetHashCode()
        {
            // Equal sizes always give equal hashes. The 397 factor keeps 1x2 and 2x1 apart: 397 ^
            // 2 = 399, while 794 ^ 1 = 795.
            return (Width * 397) ^ Height;
        }

        public override string ToString()
        {
            // 1280 by 720 gives "1280x720".
            return Width + "x" + Height;
        }

        public static bool operator ==(VideoSize left, VideoSize right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(VideoSize left, VideoSize right)
        {
            return !left.Equals(right);
        }
    }
}
