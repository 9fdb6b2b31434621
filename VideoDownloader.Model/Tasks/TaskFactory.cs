using VideoDownloader.Model.Exceptions;
using VideoDownloader.Model.TaskManagers;
using VideoDownloader.Model.TaskParameter;

namespace VideoDownloader.Model.Tasks
{
    public static class TaskFactory
    {
        /// <summary>
        /// A PlaylistTask for playlist parameters, else the download of the one video; queue is the node
        /// the task asks for download slots (the download manager).
        /// </summary>
        public static ITask CreateTask(TaskParameters parameters, IHierarchicalQueueN queue)
        {
            if (parameters == null)
            {
                throw new FactoryException("No task parameters");
            }
            var playlistParameters = parameters as PlaylistTaskParameters;
            if (playlistParameters != null)
            {
                return new PlaylistTask(playlistParameters, queue);
            }
            return new DownloadTask(parameters, queue);
        }
    }
}
