/*
 * Holds metadata for one video: URL, title, thumbnail, duration in seconds, date, description and
 * view count. It is filled either from explicit values or by running caller-supplied regular
 * expressions over a source string. The regex constructor calls one extraction method per non-null
 * pattern. Each method takes capture group 1 of the first match, normalizes it and stores it in
 * its backing field. Apart from the description, a field keeps its previous value when its pattern
 * does not match. Identity is by URL alone, so Equals and GetHashCode read only the URL field.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace VideoDownloader.Miscellaneous
{
    public class VideoInfo
    {
        private string _url;
        private string _title;
        private string _thumbnailUrl;
        /// <summary>
        /// Duration in whole seconds, whether given directly or computed by DurationFromStr.
        /// </summary>
        private long   _duration;
        private DateTime _date;
        private string _description;
        /// <summary>
        /// Set from the popularity argument or by PopularityFromStr.
        /// </summary>
        private int _views;

        #region Properties

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public long Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public string ThumbnailUrl
        {
            get { return _thumbnailUrl; }
            set { _thumbnailUrl = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public int Views
        {
            get { return _views; }
            set { _views = value; }
        }


        #endregion

        /// <summary>
        /// Each check compares against the parameter's default, which equals the field's own
        /// default, so an omitted argument simply leaves that field at its default; for example, a
        /// null url keeps Url null.
        /// </summary>
        public VideoInfo(string url = null, string title = null, string thumbnailUrl = null, long duration = 0, DateTime date = default(DateTime), string description = null, int popularity = 0)
        {
            if (url != null) _url = url;
            if (title != null) _title = title;
            if (thumbnailUrl != null) _thumbnailUrl = thumbnailUrl;
            if (duration != 0) _duration = duration;
            if (date > DateTime.MinValue) _date = date;
            if (description != null) _description = description;
            if (popularity != 0) _views = popularity;
        }

        /// <summary>
        /// Creates a new instance of VideoInfo from a source string
        /// and Regex objects for each field
        /// </summary>
        /// <param name="source"> The string from which to extract all of the fields </param>
        /// <param name="urlMatch"> The Regex object that matches the url information </param>
        /// <param name="titleMatch"> The Regex object that matches the title information </param>
        /// <param name="thumbnailMatch"> The Regex object that matches the thumbnail Url information </param>
        /// <param name="durationMatch"> The Regex object that matches the duration information </param>
        /// <param name="dateMatch"> The Regex object that matches the date information </param>
        /// <param name="descriptionMatch"> The Regex object that matches the description information </param>
        /// <param name="popularityMatch"> The Regex object that matches the view count information </param>
        public VideoInfo(string source, Regex urlMatch = null, Regex titleMatch = null, Regex thumbnailMatch = null,
                                        Regex durationMatch = null, Regex dateMatch = null,
                                        Regex descriptionMatch = null, Regex popularityMatch = null)
        {
            // Each extractor reads only source and writes only its own field, so the order of
            // these calls does not change the result.
            if (urlMatch != null) UrlFromStr(source, urlMatch);
            if (titleMatch != null) TitleFromStr(source, titleMatch);
            if (thumbnailMatch != null) ThumbnailFromStr(source, thumbnailMatch);
            if (durationMatch != null) DurationFromStr(source, durationMatch);
            if (dateMatch != null) DateFromStr(source, dateMatch);
            if (descriptionMatch != null) DescriptionFromStr(source, descriptionMatch);
            if (popularityMatch != null) PopularityFromStr(source, popularityMatch);
        }

        /// <summary>
        /// Two infos are the same video when their URLs are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as VideoInfo;
            // Two infos whose URLs are both null also count as equal.
            return other != null && other._url == _url;
        }

        public override int GetHashCode()
        {
            // A null URL hashes to 0, consistent with Equals treating null URLs as equal.
            return _url == null ? 0 : _url.GetHashCode();
        }

        public void DateFromStr(string source, Regex dateMatch)
        {
            if (dateMatch == null) throw new ArgumentException();
            var match = dateMatch.Match(source);
            if (match.Success)
            {
                try
                {
                    // Capture group 1 must hold the date text; if it cannot be parsed, the
                    // exception is swallowed and the previous date is kept.
                    _date = DateTime.Parse(match.Groups[1].Value);
                }
                catch {}
            }
        }

        public void DescriptionFromStr(string source, Regex descriptionMatch)
        {
            if (descriptionMatch == null) throw new ArgumentException();
            var match = descriptionMatch.Match(source);
            // Unlike the other extractors, a failed match overwrites the description with an empty
            // string instead of leaving it unchanged.
            _description = (match.Success) ? match.Groups[1].Value : "";
        }

        public void DurationFromStr(string source, Regex durationMatch)
        {
            if (durationMatch == null) throw new ArgumentException();
            var match = durationMatch.Match(source);
            var durationString = "";
            if (match.Success)
            {
                durationString = match.Groups[1].Value;
                // Text containing a colon is read as a clock time, anything else as a plain number
                // of seconds; for example, "245" gives 245.
                _duration = (durationString.Contains(':')) ? GetDurationFromTimeSpanString(durationString) : Convert.ToInt32(durationString);
            }
        }

        private long GetDurationFromTimeSpanString(string duration)
        {
            // Seven or more characters are taken as hours:minutes:seconds; for example, "1:02:03"
            // gives 3723.
            if (duration.Length >= 7)
                return Convert.ToInt64(TimeSpan.Parse(duration).TotalSeconds);

            if (duration.Length < 7)
            {
                // Shorter text is treated as minutes:seconds, so a zero hours field is prepended:
                // "4:05" becomes "0:4:05", which gives 245.
                var ts = TimeSpan.Parse("0:" + duration);
                return Convert.ToInt64(ts.TotalSeconds);
            }
            
            return 0;
        }

        private void PopularityFromStr(string source, Regex popularityMatch)
        {
            if (popularityMatch == null) throw new ArgumentException();
            var match = popularityMatch.Match(source);
            if (match.Success)
            {
                var temp = match.Groups[1].Value;
                // Thousands separators: no-break space, comma or period.
                temp = Regex.Replace(temp, "[\u00A0,.]", "");
                // After separators are stripped, "1.234.567 views" becomes "1234567 views", and
                // the first digit run, 1234567, is stored.
                var match2 = Regex.Match(temp, @"([0-9]+)");
                if (match2.Success)
                {
                    _views = Convert.ToInt32(match2.Groups[1].Value);
                }
            }
        }

        public void ThumbnailFromStr(string source, Regex thumbnailMatch)
        {
            if (thumbnailMatch == null) throw new ArgumentException();
            var match = thumbnailMatch.Match(source);
            if (match.Success)
            {
                var temp = Uri.UnescapeDataString(match.Groups[1].ToString());
                _thumbnailUrl = temp.StartsWith("http:") || temp.StartsWith("https:") ? temp : "http:" + temp;
            }
        }

        public void TitleFromStr(string source, Regex titleMatch)
        {
            if (titleMatch == null) throw new ArgumentException();
            var match = titleMatch.Match(source);
            
            if (match.Success)
            {
                var temp = match.Groups[1].ToString();
                // The by-ref call can replace temp before HTML entities such as &amp; are decoded.
                HexOperations.fromUTF8toString(temp, ref temp);
                temp = WebUtility.HtmlDecode(temp);
                _title = temp;
            }
        }

        public void UrlFromStr(string source, Regex urlMatch)
        {
            if (urlMatch == null) throw new ArgumentException();
            var match = urlMatch.Match(source);
            if (match.Success)
            {
                var temp = match.Groups[1].ToString();
                if (!temp.Contains("youtube.com"))
                {
                    temp = "www.youtube.com" + temp;
                }
                _url = temp;
            }
        }
    }
}
