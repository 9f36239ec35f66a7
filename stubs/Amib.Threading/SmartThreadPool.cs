// Stand-in for the SmartThreadPool package (namespace Amib.Threading), which no registry serves.
// It holds only the members the helper calls: a pool of worker threads with a thread cap, work
// items with results, and work groups that limit how many of their items run at once.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
    public delegate object WorkItemCallback(object state);

    public interface IWorkItemResult
    {
        /// <summary>Waits for the item; throws when it was cancelled or its callback threw.</summary>
        object GetResult();
    }

    public interface IWorkItemsGroup
    {
        int Concurrency { get; set; }
        IWorkItemResult QueueWorkItem(WorkItemCallback callback, object state);
        void WaitForIdle();
        /// <summary>Drops the items that have not started yet.</summary>
        void Cancel();
    }

    public class STPStartInfo
    {
        public bool StartSuspended { get; set; }
        public int MaxWorkerThreads { get; set; } = 25;
        /// <summary>
        /// This stub never reads MinWorkerThreads and starts threads only as items arrive, unlike
        /// SmartThreadPool, which keeps at least that many workers started.
        /// </summary>
        public int MinWorkerThreads { get; set; }
    }

    public class SmartThreadPool
    {
        internal readonly object Sync = new object();
        private readonly LinkedList<WorkItem> queue = new LinkedList<WorkItem>();
        private int threads;
        private int busy;
        private bool started;
        private int maxThreads;

        public SmartThreadPool() : this(new STPStartInfo())
        {
        }

        public SmartThreadPool(STPStartInfo info)
        {
            maxThreads = Math.Max(1, info.MaxWorkerThreads);
            started = !info.StartSuspended;
        }

        public int MaxThreads
        {
            get { return maxThreads; }
            set { lock (Sync) { maxThreads = Math.Max(1, value); Pump(); } }
        }

        public void Start()
        {
            lock (Sync) { started = true; Pump(); }
        }

        public IWorkItemResult QueueWorkItem(WorkItemCallback callback, object state)
        {
            WorkItem item = new WorkItem(callback, state, null);
            lock (Sync) { Enqueue(item); }
            return item;
        }

        public IWorkItemsGroup CreateWorkItemsGroup(int concurrency)
        {
            return new WorkItemsGroup(this, concurrency);
        }

        /// <summary>True when nothing is queued or running before the timeout (ms) ends.</summary>
        public bool WaitForIdle(int millisecondsTimeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(millisecondsTimeout);
            lock (Sync)
            {
                while (queue.Count > 0 || busy > 0)
                {
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0 || !Monitor.Wait(Sync, left))
                    {
                        return queue.Count == 0 && busy == 0;
                    }
                }
                return true;
            }
        }

        /// <summary>Drops every queued item; abortExecution also aborts the running ones.</summary>
        public void Cancel(bool abortExecution)
        {
            lock (Sync)
            {
                DropQueued(null);
                if (abortExecution)
                {
                    foreach (WorkItem item in running)
                    {
                        item.Thread.Abort();
                    }
                }
                Monitor.PulseAll(Sync);
            }
        }

        private readonly List<WorkItem> running = new List<WorkItem>();

        /// <summary>Cancels the queued items of one group, or all of them for null.</summary>
        internal void DropQueued(WorkItemsGroup group)
        {
            List<WorkItem> dropped = new List<WorkItem>();
            foreach (WorkItem item in queue)
            {
                if (group == null || item.Group == group)
                {
                    dropped.Add(item);
                }
            }
            foreach (WorkItem item in dropped)
            {
                queue.Remove(item);
                item.Finish(null, null, true);
                if (item.Group != null)
                {
                    item.Group.Done();
                }
            }
            Monitor.PulseAll(Sync);
        }

        internal void Enqueue(WorkItem item)
        {
            queue.AddLast(item);
            Pump();
        }

        private void Pump()
        {
            while (started && threads - busy < queue.Count && threads < maxThreads)
            {
                threads++;
                new Thread(Work) { IsBackground = true, Name = "SmartThreadPool" }.Start();
            }
        }

        private void Work()
        {
            while (true)
            {
                WorkItem item;
                lock (Sync)
                {
                    // A worker here exits as soon as the queue is empty, unlike SmartThreadPool,
                    // where an idle thread waits for new work until IdleTimeout (60 seconds by
                    // default) runs out.
                    if (queue.Count == 0 || threads > maxThreads)
                    {
                        threads--;
                        Monitor.PulseAll(Sync);
                        return;
                    }
                    item = queue.First.Value;
                    queue.RemoveFirst();
                    item.Thread = Thread.CurrentThread;
                    running.Add(item);
                    busy++;
                }
                object result = null;
                Exception error = null;
                try
                {
                    result = item.Callback(item.State);
                }
                catch (ThreadAbortException e)
                {
                    error = e;
                    Thread.ResetAbort();
                }
                catch (Exception e)
                {
                    error = e;
                }
                lock (Sync)
                {
                    busy--;
                    running.Remove(item);
                    item.Finish(result, error, false);
                    if (item.Group != null)
                    {
                        item.Group.Done();
                    }
                    Monitor.PulseAll(Sync);
                }
            }
        }
    }

    internal class WorkItem : IWorkItemResult
    {
        internal readonly WorkItemCallback Callback;
        internal readonly object State;
        internal readonly WorkItemsGroup Group;
        internal Thread Thread;
        private readonly ManualResetEvent finished = new ManualResetEvent(false);
        private object result;
        private Exception error;
        private bool cancelled;

        internal WorkItem(WorkItemCallback callback, object state, WorkItemsGroup group)
        {
            Callback = callback;
            State = state;
            Group = group;
        }

        internal void Finish(object value, Exception e, bool cancel)
        {
            result = value;
            error = e;
            cancelled = cancel;
            finished.Set();
        }

        public object GetResult()
        {
            finished.WaitOne();
            // In this stub, a cancelled item throws InvalidOperationException, and a failed one
            // throws InvalidOperationException wrapping the callback's exception; SmartThreadPool
            // throws WorkItemCancelException and WorkItemResultException instead.
            if (cancelled)
            {
                throw new InvalidOperationException("The work item was cancelled.");
            }
            if (error != null)
            {
                throw new InvalidOperationException("The work item failed.", error);
            }
            return result;
        }
    }

    internal class WorkItemsGroup : IWorkItemsGroup
    {
        private readonly SmartThreadPool pool;
        private readonly LinkedList<WorkItem> waiting = new LinkedList<WorkItem>();
        private int concurrency;
        private int inPool;

        internal WorkItemsGroup(SmartThreadPool pool, int concurrency)
        {
            this.pool = pool;
            this.concurrency = Math.Max(1, concurrency);
        }

        public int Concurrency
        {
            get { return concurrency; }
            set { lock (pool.Sync) { concurrency = Math.Max(1, value); Pump(); } }
        }

        public IWorkItemResult QueueWorkItem(WorkItemCallback callback, object state)
        {
            WorkItem item = new WorkItem(callback, state, this);
            lock (pool.Sync)
            {
                waiting.AddLast(item);
                Pump();
            }
            return item;
        }

        public void WaitForIdle()
        {
            lock (pool.Sync)
            {
                while (waiting.Count > 0 || inPool > 0)
                {
                    Monitor.Wait(pool.Sync);
                }
            }
        }

        public void Cancel()
        {
            lock (pool.Sync)
            {
                foreach (WorkItem item in waiting)
                {
                    item.Finish(null, null, true);
                }
                waiting.Clear();
                pool.DropQueued(this);
            }
        }

        internal void Done()
        {
            inPool--;
            Pump();
        }

        private void Pump()
        {
            while (inPool < concurrency && waiting.Count > 0)
            {
                WorkItem item = waiting.First.Value;
                waiting.RemoveFirst();
                inPool++;
                pool.Enqueue(item);
            }
        }
    }
}
