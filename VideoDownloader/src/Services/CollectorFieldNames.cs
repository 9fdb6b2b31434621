/*
 * Holds the string names of collected fields as static readonly fields, each assigned once in the
 * static constructor before the class is first used.
 */
namespace VideoDownloader.Services
{
    public static class CollectorFieldNames
    {
        /// <summary>
        /// As static readonly rather than const fields, these values are read at run time, so code
        /// in other assemblies picks up changed strings without being recompiled.
        /// </summary>
        public static readonly string SessionID;
        public static readonly string ProgramName;
        public static readonly string Guid;
        public static readonly string ScreenResolution;
        public static readonly string ProgramVersion;
        public static readonly string OSVersion;
        public static readonly string Is64BitOS;
        public static readonly string IEVersion;
        public static readonly string FirefoxVersion;
        public static readonly string ChromeVersion;
        public static readonly string CPU_Name;
        public static readonly string TotalRAM;
        public static readonly string IsGenuineWindows;
        public static readonly string WindowsEdition;
        public static readonly string ProxyEnable;
        public static readonly string IsNewUser;
        public static readonly string DefaultQuality;
        public static readonly string SelectedQuality;
        public static readonly string QualityChanged;
        public static readonly string QualitiesCount;
        public static readonly string AvailableYoutubeQualities;
        public static readonly string VideosCount; 
        public static readonly string SelectedVideosCount; 
        public static readonly string DownloadedVideosCount;
        public static readonly string Url;
        public static readonly string SiteID;
        public static readonly string UrlType;
        public static readonly string ButtonType;
        public static readonly string VideoKeywords;
        public static readonly string SelectedAction;
        public static readonly string Duration;
        public static readonly string OneClickModeEnable;

        /// <summary>
        /// Most values equal their field names, but several differ, so refer to the field rather
        /// than typing the string.
        /// </summary>
        static CollectorFieldNames()
        {
            SessionID = "SessionID";
            ProgramName = "ProgramName";
            Guid = "Guid";
            ScreenResolution = "ScreenResolution";
            ProgramVersion = "ProgramVersion";
            // The value here is OperatingSystemVersion, which differs from the field name.
            OSVersion = "OperatingSystemVersion";
            Is64BitOS = "Is64BitOS";
            // IEVersion is stored under the longer value InternetExplorerVersion.
            IEVersion = "InternetExplorerVersion";
            FirefoxVersion = "FirefoxVersion";
            ChromeVersion = "ChromeVersion";
            // The underscore in CPU_Name does not appear in its value.
            CPU_Name = "CPUName";
            // The value uses the casing TotalRam, unlike the field TotalRAM.
            TotalRAM = "TotalRam";
            // IsGenuineWindows has the shorter value IsGenuine.
            IsGenuineWindows = "IsGenuine";
            WindowsEdition = "WindowsEdition";
            ProxyEnable = "ProxyEnable";
            IsNewUser = "IsNewUser";
            DefaultQuality = "DefaultQuality";
            SelectedQuality = "SelectedQuality";
            QualityChanged = "QualityChanged";
            QualitiesCount = "QualitiesCount";
            AvailableYoutubeQualities = "AvailableYoutubeQualities";
            VideosCount = "VideosCount"; 
            SelectedVideosCount = "SelectedVideosCount"; 
            DownloadedVideosCount = "DownloadedVideosCount";
            Url = "Url";
            SiteID = "SiteID";
            UrlType = "UrlType";
            ButtonType = "ButtonType";
            VideoKeywords = "VideoKeywords";
            SelectedAction = "SelectedAction";
            Duration = "Duration";
            OneClickModeEnable = "OneClickModeEnable";
        }
    }
}
