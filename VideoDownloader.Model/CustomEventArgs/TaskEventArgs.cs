using System;
using VideoDownloader.Model.Enums;

namespace VideoDownloader.Model.CustomEventArgs
{
    public delegate void ActionChangedEventHandler(object sender, TaskActionEventArgs e);

    public delegate void CompletedEventHandler(object sender, CompletedEventArgs e);

    public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);

    /// <summary>
    /// These queue events carry no data, so handlers identify the item by sender.
    /// </summary>
    public delegate void QueueItemCompletedEventHandler(object sender, EventArgs e);

    public delegate void QueueItemReadyToStartEventHandler(object sender, EventArgs e);

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs e);

    public class TaskActionEventArgs : EventArgs
    {
        public TaskActionEventArgs(TaskAction currentAction)
        {
            CurrentAction = currentAction;
        }

        public TaskAction CurrentAction { get; private set; }
    }

    /// <summary>
    /// Result is what the finished item hands on: the app's quality choice for a parsing item,
    /// null for a finished download.
    /// </summary>
    public class CompletedEventArgs : EventArgs
    {
        public CompletedEventArgs(object result)
        {
            Result = result;
        }

        /// <summary>
        /// The value is untyped, so handlers must know which kind of item finished before casting.
        /// A null means there is no result.
        /// </summary>
        public object Result { get; private set; }
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        /// <summary>Percent done, 0 to 100.</summary>
        public ProgressChangedEventArgs(double progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// Not clamped here, so values outside 0 to 100 pass through unchanged.
        /// </summary>
        public double Progress { get; private set; }
    }

    public class SizeChangedEventArgs : EventArgs
    {
        /// <summary>Size in bytes.</summary>
        public SizeChangedEventArgs(double size)
        {
            Size = size;
        }

        /// <summary>
        /// Bytes held as a double, so large sizes are not limited by int range.
        /// </summary>
        public double Size { get; private set; }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(State state)
        {
            State = state;
        }

        public State State { get; private set; }
    }
}
