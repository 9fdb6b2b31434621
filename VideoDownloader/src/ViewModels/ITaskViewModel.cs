/*
 * Contract for one download task in the UI: it joins the queue, state, playback, waiting, pause
 * and persistence roles of its base interfaces, and adds status flags, removal commands, site
 * details and the underlying task. It keeps a settable parent view model and takes a subscriber
 * through Subscribe.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using VideoDownloader.Model;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.Subtasks;
using VideoDownloader.Model.Tasks;
using VideoDownloader.Interface;
using VideoDownloader.Persistent;
using VideoDownloader.Common.ViewModels;

namespace VideoDownloader.ViewModels
{
    public interface ITaskViewModel : IQueueItem, IStatefulProcess, IPlayable, IWaitable,
    IMultipleActions, IQueueItemCompleted, IPersistable, IPausable
    {
        CoverType CoverType { get; set; }
        bool IsDownloading { get; }
        bool IsFailed { get; }
        bool IsFinished { get; }
        bool IsPaused { get; }
        bool IsSiteIconShowed { get; set; }
        bool IsWorking { get; }
        ViewModelBase Parent { get; set; }
        ICommand RemoveAllCommand { get; set; }
        ICommand RemoveCommand { get; set; }
        ICommand RemoveSelectedCommand { get; set; }
        SiteID SiteID { get; set; }
        /// <summary>
        /// Write-only: the limit can be set but not read back through this interface.
        /// </summary>
        int SpeedLimit { set; }
        ITask Task { get; }
        Bitmap TaskSite { get;  }
        string Title { get; }
        string URL { get; }
        void StartAndQueue();
        void Subscribe(ISubscriber mainViewModel);
    }
}
