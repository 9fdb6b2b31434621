namespace VideoDownloader.Tools
{
    /// <summary>
    /// The messages sent through Mediator&lt;ViewModelMessage&gt;.
    /// </summary>
    public enum ViewModelMessage
    {
        AccountCreation,
        AccountDataEntered,
        AccountDataNotEntered,
        AccountViewClose,
        ActivateMainWindow,
        AddAccountCancelled,
        AddAccoutConfirmed,
        BurnDownloadedFiles,
        CapsChanged,
        ClearMultiTasksListBoxSelection,
        ClearSelection,
        CloseDropOut,
        CloseOptionsDropOut,
        ClosePersistentDownloadsInfoDropOut,
        DropOutHasShown,
        EditAccountClosed,
        EditAccountConfirmed,
        EditAccountDownload,
        FrameworkMessage,
        LoginApplied,
        LoginCanceled,
        NewAccountSubmit,
        SelectionCleared,
        SendAutomationViewModel,
        SendCollapsePanelViewModel,
        SettingsTabSelectionChanged,
        TakeExcerpt,
        TriggerAutomation,
        ViewLoaded
    }
}
