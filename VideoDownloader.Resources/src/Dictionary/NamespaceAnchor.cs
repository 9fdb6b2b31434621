namespace VideoDownloader.Resources.Dictionary
{
    /// <summary>
    /// Makes the namespace exist for the files that import it (ParsingViewModel); it has no members.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
