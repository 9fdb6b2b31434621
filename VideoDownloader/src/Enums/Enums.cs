namespace VideoDownloader.Enums
{
    using System.ComponentModel;

    using VideoDownloader.Model;

    /// <summary>
    /// Values that represent popup message type
    /// </summary>
    public enum PopupMessageType
    {
        /// <summary>
        /// Each value maps to a localized popup header through its resource key.
        /// </summary>
        [LocalizableDescription("PopupHeaderDownloadCompleted")]
        TaskCompleted,

        [LocalizableDescription("PopupHeaderDownloadError")]
        DownloadError,

        [LocalizableDescription("PopupHeaderConversionError")]
        ConversionError,

        [LocalizableDescription("PopupHeaderAllDownloadsCompleted")]
        AllCompleted
    }
}

namespace VideoDownloader.Enums
{
    /// <summary>
    /// Values that represent view model lock state
    /// </summary>
    public enum LockViewModelState
    {
        /// <summary>
        /// Whether a view model should be locked or unlocked.
        /// </summary>
        Lock,
        Unlock
    }

    /// <summary>
    /// Values that represent parsing state
    /// </summary>
    public enum ParsingState
    {
        /// <summary>
        /// Stages of detecting downloadable video on a page, plus the ways detection can end.
        /// </summary>
        Opening,
        StartingDetection,
        Detecting,
        Error,
        CaptureError,
        Completed,
        Stopped
    }

    /// <summary>
    /// Values that represent checking free space result
    /// </summary>
    public enum FreeSpaceCheckingResult
    {
        /// <summary>
        /// Which location lacks space: the output folder or the temporary folder.
        /// </summary>
        EnoughFreeSpace,
        NoFreeSpaceOnOutputPath,
        NoFreeSpaceOnTempPath
    }
}

namespace VideoDownloader.Enums
{
    using System.ComponentModel;

    using VideoDownloader.Model;

    /// <summary>
    /// Values that represent collection items age class
    /// </summary>
    public enum AgeClass
    {
        [LocalizableDescription("AgeClassToday")]
        Today,

        [LocalizableDescription("AgeClassYesterday")]
        Yesterday,

        /// <summary>
        /// This value also has a fixed English Description next to the localized one.
        /// </summary>
        [Description("This Week")]
        [LocalizableDescription("AgeClassThisWeek")]
        ThisWeek,

        [LocalizableDescription("AgeClassThisMonth")]
        ThisMonth,

        [LocalizableDescription("AgeClassBeforeThisMonth")]
        BeforeThisMonth,

        /// <summary>
        /// Used when the item's age cannot be placed in any of the classes above.
        /// </summary>
        Unknown
    }
}
