using VideoDownloader.Interface;
using VideoDownloader.SupportedSite;

namespace VideoDownloader.HtmlParser
{
    /// <summary>
    /// Reads a saved playlist file with UrlFile; url is the address the file came from.
    /// </summary>
    class FileParser : ISiteParser
    {
        private readonly string _url;
        private readonly string _filename;
        private UrlFile _site;

        public FileParser(string url, string filename)
        {
            _url = url;
            _filename = filename;
        }

        public uint Error { get; private set; }

        public string ErrorMessage { get; private set; }

        public SiteID SiteID
        {
            get { return _site == null ? SiteID.Unknown : _site.SiteID; }
        }

        public void GenerateSite()
        {
            // Must run before ParseSite, which uses _site without a null check.
            _site = new UrlFile();
        }

        public AbstractInfo ParseSite(uint error, string errorMessage)
        {
            AbstractInfo info;
            Error = _site.Parse(_filename, out info);
            // The error passed in is always replaced by the parse result. The caller's message is
            // kept only when parsing succeeds.
            ErrorMessage = Error == 0 ? errorMessage : "The file " + _filename + " could not be read";
            return info;
        }

        public string Path()
        {
            return _filename;
        }
    }
}
