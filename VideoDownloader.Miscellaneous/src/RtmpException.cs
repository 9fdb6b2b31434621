/*
 * An IOException that also carries the text output of an rtmpdump run, which callers read back
 * through RtmpDumpOutput.
 */
using System.IO;

namespace VideoDownloader.Miscellaneous
{
    public class RtmpException : IOException
    {
        #region Fields
        private string _rtmpDumpOutput;
        #endregion //Fields

        #region Properties

        public string RtmpDumpOutput
        {
            get { return _rtmpDumpOutput; }
        }
        #endregion //Properties


        public RtmpException() 
        {
            // Constructors that take no output store an empty string. RtmpDumpOutput is therefore
            // null only when null is passed to the two-argument constructor.
            _rtmpDumpOutput = "";    
        }

        public RtmpException(string message) : base(message) 
        {
            _rtmpDumpOutput = "";
        }

        public RtmpException(string message, string rtmpDumpOutput)
            : base(message)
        {
        	_rtmpDumpOutput = rtmpDumpOutput;
        }
    }
}
