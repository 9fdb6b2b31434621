using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using VideoDownloader.Model.Enums;
using VideoDownloader.Model.TaskManagers;
using VideoDownloader.Model.Tasks;

namespace VideoDownloader.TaskManagers
{
    /// <summary>
    /// The top queue: the list's downloads in their order. At most MaxDownloadsString downloads run at
    /// once, the waiting ones going on in queue order as slots free up, and MaxSpeedString (KB/s) is
    /// shared out evenly among the running ones.
    /// </summary>
    public class DownloadManager : IHierarchicalQueueN
    {
        private static readonly DownloadManager s_instance = new DownloadManager();

        private readonly object m_lock = new object();
        private readonly List<IQueueItem> m_items = new List<IQueueItem>();
        /// <summary>
        /// The preset choices. A value set or typed that is not among them is added in order by
        /// GetList.
        /// </summary>
        private readonly DynamicSpeedLimitList m_speedList = new DynamicSpeedLimitList("KB/s", 25, 50, 100, 200, 500, 1000);
        private readonly DynamicSpeedLimitList m_countList = new DynamicSpeedLimitList(null, 1, 2, 3, 4, 5, 10);
        private string m_maxDownloadsString = DynamicSpeedLimitList.Unlimited;
        private string m_maxSpeedString = DynamicSpeedLimitList.Unlimited;
        private int m_updates;
        private int m_speedShare;

        private DownloadManager()
        {
        }

        public static DownloadManager Instance
        {
            get { return s_instance; }
        }

        public event DynamicSpeedLimitList.CollectionChangedEventHandler DownloadsCountCollectionChanged
        {
            add { m_countList.CollectionChanged += value; }
            remove { m_countList.CollectionChanged -= value; }
        }

        public event DynamicSpeedLimitList.CollectionChangedEventHandler SpeedCollectionChanged
        {
            add { m_speedList.CollectionChanged += value; }
            remove { m_speedList.CollectionChanged -= value; }
        }

        /// <summary>An item moved to the given place in the queue.</summary>
        public event Action<IQueueItem, int> ItemMoved;

        /// <summary>"Unlimited" or a number, e.g. "2".</summary>
        public string MaxDownloadsString
        {
            get { return m_maxDownloadsString; }
            set
            {
                // The value is normalised before it is stored. For example, "3" stays "3", text
                // without leading digits becomes "Unlimited", and the speed setter turns "100"
                // into "100 KB/s".
                m_maxDownloadsString = m_countList.Format(DynamicSpeedLimitList.Parse(value));
                UpdateQueue();
            }
        }

        /// <summary>"Unlimited" or KB/s, e.g. "100 KB/s".</summary>
        public string MaxSpeedString
        {
            get { return m_maxSpeedString; }
            set
            {
                m_maxSpeedString = m_speedList.Format(DynamicSpeedLimitList.Parse(value));
                UpdateQueue();
            }
        }

        public ObservableCollection<string> GetDownloadsCountList()
        {
            // Puts the current limit into the choices if it is missing, so the combo box can show
            // it.
            return m_countList.GetList(m_maxDownloadsString);
        }

        public ObservableCollection<string> GetSpeedList()
        {
            return m_speedList.Items;
        }

        public ObservableCollection<string> GetSpeedList(string value)
        {
            return m_speedList.GetList(value);
        }

        public bool IsMaxDownloadsLimited()
        {
            // Parse gives 0 for "Unlimited", so only a positive number counts as a limit.
            return DynamicSpeedLimitList.Parse(m_maxDownloadsString) > 0;
        }

        public bool IsMaxSpeedLimited()
        {
            return DynamicSpeedLimitList.Parse(m_maxSpeedString) > 0;
        }

        /// <summary>
        /// Puts an item at the end of the queue; it runs when it waits and a slot is free.
        /// </summary>
        public void Add(IQueueItem item)
        {
            lock (m_lock)
            {
                // A second Add of the same item is ignored, so its events are never subscribed
                // twice.
                if (m_items.Contains(item))
                {
                    return;
                }
                m_items.Add(item);
            }
            // Subscribed outside the lock, because these events call UpdateQueue, which takes the
            // lock in Schedule.
            item.QueueItemReadyToStart += ItemQueueChanged;
            item.QueueItemCompleted += ItemQueueChanged;
            UpdateQueue();
        }

        public void Remove(IQueueItem item)
        {
            lock (m_lock)
            {
                // An item that is not in the queue is left alone, so its handlers are not touched.
                if (!m_items.Remove(item))
                {
                    return;
                }
            }
            item.QueueItemReadyToStart -= ItemQueueChanged;
            item.QueueItemCompleted -= ItemQueueChanged;
            UpdateQueue();
        }

        public void MoveTop(IQueueItem item)
        {
            Move(item, (index, count) => 0);
        }

        public void MoveUp(IQueueItem item)
        {
            Move(item, (index, count) => index - 1);
        }

        public void MoveDown(IQueueItem item)
        {
            Move(item, (index, count) => index + 1);
        }

        public void MoveBottom(IQueueItem item)
        {
            Move(item, (index, count) => count - 1);
        }

        public bool MoveTopCanExecute(IQueueItem item)
        {
            // IndexOf gives -1 for an item that is not queued, so that item cannot move.
            return IndexOf(item) > 0;
        }

        public bool MoveUpCanExecute(IQueueItem item)
        {
            return IndexOf(item) > 0;
        }

        public bool MoveDownCanExecute(IQueueItem item)
        {
            lock (m_lock)
            {
                int index = m_items.IndexOf(item);
                return index >= 0 && index < m_items.Count - 1;
            }
        }

        public bool MoveBottomCanExecute(IQueueItem item)
        {
            return MoveDownCanExecute(item);
        }

        /// <summary>
        /// Lets waiting items go on, in queue order, while slots are free. Never blocks: a call that
        /// comes while another thread is at it makes that thread go round once more.
        /// </summary>
        public void UpdateQueue()
        {
            // A nonzero count before the increment means another thread is inside the loop. That
            // thread's decrement will then not reach 0, so it runs Schedule once more for this
            // call.
            if (Interlocked.Increment(ref m_updates) != 1)
            {
                return;
            }
            while (true)
            {
                Schedule();
                if (Interlocked.Decrement(ref m_updates) == 0)
                {
                    return;
                }
                // Any number of calls during one Schedule collapse into one more round. For
                // example, with the count at 3, the decrement gives 2, the count is reset to 1,
                // and exactly one more pass runs.
                Interlocked.Exchange(ref m_updates, 1);
            }
        }

        private void Schedule()
        {
            List<IQueueItem> items;
            lock (m_lock)
            {
                // A snapshot is taken so that Continue and SpeedLimit run outside the lock. Items
                // whose events call Add, Remove or UpdateQueue then find the lock free.
                items = new List<IQueueItem>(m_items);
            }

            int maxDownloads = DynamicSpeedLimitList.Parse(m_maxDownloadsString);
            // "Unlimited" gives int.MaxValue free slots. With a limit of 3 and 2 tasks running, 1
            // slot is free.
            int free = maxDownloads > 0 ? maxDownloads - RunningCount(items) : int.MaxValue;
            foreach (IQueueItem item in items)
            {
                if (free <= 0)
                {
                    break;
                }
                // Working items are offered slots too, since a playlist may start more of its
                // videos. Continue returns how many it started, and 0 when there is nothing to
                // start.
                if (item.State == State.Waiting || item.State == State.Working)
                {
                    free -= item.Continue(free);
                }
            }

            int maxSpeed = DynamicSpeedLimitList.Parse(m_maxSpeedString);
            // A limited speed is split evenly and never drops to 0, because 0 stands for no limit.
            // For example, 100 KB/s over 3 running gives 33, over 0 running gives 100, and 2 KB/s
            // over 3 running gives 1.
            int share = maxSpeed > 0 ? Math.Max(1, maxSpeed / Math.Max(1, RunningCount(items))) : 0;
            // A limit is pushed on every pass, because the running set changes. A share of 0 is
            // pushed only once, when the limit is lifted.
            if (share > 0 || share != m_speedShare)
            {
                m_speedShare = share;
                foreach (IQueueItem item in items)
                {
                    item.SpeedLimit = share;
                }
            }
        }

        private static int RunningCount(IEnumerable<IQueueItem> items)
        {
            // Counts running downloads, not items: a working playlist adds each of its working
            // subtasks.
            return items.Where(i => i.State == State.Working).Sum(i => i.WorkingTasksCount);
        }

        private void ItemQueueChanged(object sender, EventArgs e)
        {
            UpdateQueue();
        }

        private int IndexOf(IQueueItem item)
        {
            lock (m_lock)
            {
                return m_items.IndexOf(item);
            }
        }

        private void Move(IQueueItem item, Func<int, int, int> target)
        {
            int to;
            lock (m_lock)
            {
                int from = m_items.IndexOf(item);
                if (from < 0)
                {
                    return;
                }
                // The target is clamped to the list. MoveUp at the top gives -1, which clamps to
                // 0, so nothing moves and no event is raised.
                to = Math.Max(0, Math.Min(m_items.Count - 1, target(from, m_items.Count)));
                if (to == from)
                {
                    return;
                }
                m_items.RemoveAt(from);
                m_items.Insert(to, item);
            }

            // Raised outside the lock with the final index.
            var handler = ItemMoved;
            if (handler != null)
            {
                handler(item, to);
            }
            UpdateQueue();
        }
    }
}
