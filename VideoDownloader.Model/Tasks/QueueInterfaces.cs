using VideoDownloader.Model.CustomEventArgs;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.Errors;

namespace VideoDownloader.Model.Tasks
{
    /// <summary>
    /// Has a state, and tells when it changes and when the work is done.
    /// </summary>
    public interface IStatefulProcess
    {
        State State { get; }
        IError Error { get; }
        event StateChangedEventHandler StateChanged;
        event CompletedEventHandler Completed;
    }

    public interface IPlayable
    {
        void Start(object parameters);
        void Stop();
        void Restart();
    }

    public interface IPausable
    {
        void Pause();
        void Resume();
    }

    /// <summary>
    /// Wait enters the Waiting state: the item stands in its queue until the queue lets it go on.
    /// </summary>
    public interface IWaitable
    {
        void Wait();
    }

    public interface IMultipleActions
    {
        TaskAction CurrentAction { get; }
        event ActionChangedEventHandler ActionChanged;
    }

    public interface IQueueItemCompleted
    {
        event QueueItemCompletedEventHandler QueueItemCompleted;
    }

    /// <summary>
    /// An item of a download queue. Continue(count) lets up to count of its waiting downloads start and
    /// returns how many did; WorkingTasksCount is how many download slots it takes while Working.
    /// </summary>
    public interface IQueueItem : IStatefulProcess, IQueueItemCompleted
    {
        int WorkingTasksCount { get; }

        /// <summary>KB/s for each running download of the item, 0 for no limit.</summary>
        int SpeedLimit { set; }

        int Continue(int count);

        event QueueItemReadyToStartEventHandler QueueItemReadyToStart;
    }
}
