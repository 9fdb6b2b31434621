namespace VideoDownloader.Model.Enums
{
    /// <summary>
    /// Where a task or subtask is in its life: built, queued, running, paused, failed or done.
    /// </summary>
    public enum State
    {
        Initialized,
        Waiting,
        Working,
        Paused,
        Error,
        Finished
    }

    public static class StateExtensions
    {
        /// <summary>
        /// Not yet started: built, or waiting in the queue for a free download slot.
        /// </summary>
        public static bool IsQueued(this State state)
        {
            return state == State.Initialized || state == State.Waiting;
        }

        public static bool IsFinished(this State state)
        {
            return state == State.Finished;
        }
    }
}
