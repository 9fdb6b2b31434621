namespace VideoDownloader.Model.TaskManagers
{
    /// <summary>
    /// A queue node: the download manager, or a playlist over its videos. Its items call UpdateQueue
    /// when one enters Waiting or leaves Working, and the node lets waiting items go on up to its limit.
    /// </summary>
    public interface IHierarchicalQueueN
    {
        void UpdateQueue();
    }
}
