using System;
using System.ComponentModel;

namespace VideoDownloader.Model.Errors
{
    /// <summary>
    /// Why a task failed; the list shows the category's description.
    /// </summary>
    public interface IError
    {
        ErrorMessageCategory GetMessageCategory();
    }

    public enum ErrorMessageCategory
    {
        /// <summary>
        /// The list shows this text for the category, so each member needs its own Description.
        /// </summary>
        [Description("The video link is no longer available")]
        LinkNotFound,
        [Description("Network error")]
        Network,
        [Description("Cannot write the file")]
        Disk,
        [Description("Download failed")]
        Unknown
    }

    [Serializable]
    public class DownloadError : IError
    {
        private readonly ErrorMessageCategory m_category;

        public DownloadError(ErrorMessageCategory category, string message)
        {
            m_category = category;
            Message = message;
        }

        public string Message { get; private set; }

        public ErrorMessageCategory GetMessageCategory()
        {
            return m_category;
        }

        public override string ToString()
        {
            // Uses the member name, not its Description text, e.g. "Network: " followed by the
            // message.
            return m_category + ": " + Message;
        }
    }
}
