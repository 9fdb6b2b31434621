using System.Runtime.Serialization;

namespace VideoDownloader.SupportedSite.SitesCommon
{
    /// <summary>
    /// One video link the remote parsing service (IServiceLogic.GetQualityInfo) answers for a page.
    /// </summary>
    [DataContract(Namespace = "http://CaptureLibServiceLogic")]
    public class HttpVideoInfo
    {
        [DataMember]
        public string Url { get; set; }
    }
}
