namespace VideoDownloader.Model
{
    /// <summary>The size presets a playlist is downloaded in, largest first.</summary>
    public enum PlaylistQuality
    {
        Full,
        HD,
        DVD,
        TV,
        Mobile
    }

    /// <summary>Where an item's cover comes from.</summary>
    public enum CoverType
    {
        Internal,
        ICO,
        SiteIcon
    }
}
