namespace VideoDownloader.Tools
{
    /// <summary>
    /// The messages sent through Mediator&lt;ViewModelMessage&gt;.
    /// </summary>
    public enum ViewModelMessage
    {
        /// <summary>
        /// Values are numbered implicitly from zero in declaration order, so inserting a member
        /// shifts the numeric value of every later one.
        /// </summary>
        AccountCreation,
        AccountDataEntered,
        AccountDataNotEntered,
        AccountViewClose,
        ActivateMainWindow,
        BurnDownloadedFiles,
        CapsChanged,
        ClearSelection,
        CloseDropOut,
        ClosePersistentDownloadsInfoDropOut,
        DropOutHasShown,
        EditAccountDownload,
        FrameworkMessage,
        LoginApplied,
        LoginCanceled,
        SendAutomationViewModel,
        SendCollapsePanelViewModel,
        SettingsTabSelectionChanged,
        TakeExcerpt,
        TriggerAutomation,
        ViewLoaded
    }
}
