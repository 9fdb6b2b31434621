using VideoDownloader.Model.Subtasks;
using VideoDownloader.Model.TaskParameter;

namespace VideoDownloader.Model.Tasks
{
    /// <summary>
    /// A download the list shows: one video, or a playlist whose videos are its subtasks.
    /// </summary>
    public interface ITask : ISubtask
    {
        TaskParameters Parameters { get; }

        void Remove(ISubtask subtask);
    }
}
