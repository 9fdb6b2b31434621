namespace VideoDownloader.CustomControls
{
    /// <summary>
    /// Values that represent how a popup message disappears.
    /// </summary>
    public enum AnimationType
    {
        Fade,
        Slide
    }
}
