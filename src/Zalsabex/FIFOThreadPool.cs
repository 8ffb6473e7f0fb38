/*
 * Runs queued Action delegates on a fixed set of dedicated threads in the order they were
 * enqueued, and records how long each one waited and ran. Enqueue adds a work item under _lock and
 * wakes one waiting worker. Each worker takes the oldest item, runs it outside the lock, sends
 * exceptions to OnUnhandledException and updates both stats objects. Each worker also installs a
 * SynchronizationContext that posts back into this pool, so continuations captured on a worker are
 * queued here as well. Dispose sets a flag, wakes all workers and joins them; items still queued
 * at that point are not run.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex;

public class FIFOThreadPool : IDisposable
{
    private readonly List<Thread> _threads = new List<Thread>();
    /// <summary>
    /// Guards _workitems and _isdisposed and is the monitor that workers wait on; being protected,
    /// subclasses can lock on it too.
    /// </summary>
    protected readonly object _lock = new object();
    private readonly Queue<_WorkItem> _workitems = new Queue<_WorkItem>();
    /// <summary>
    /// ResetStats can clear _stats, while _stats_alltime is never reset, so the two differ after
    /// the first reset.
    /// </summary>
    private readonly FIFOThreadPoolStats _stats = new FIFOThreadPoolStats();
    private readonly FIFOThreadPoolStats _stats_alltime = new FIFOThreadPoolStats();
    private readonly _Cx _cx;

    public FIFOThreadPool(int nthreads)
    {
        _cx = new(this);
        for (var i = 0; i < nthreads; i++)
        {
            var t = new Thread(_Thread);
            _threads.Add(t);
            t.Start();
        }
    }

    /// <summary>
    /// Queue depth and busy/idle counts are sampled only here, when a Stats property is read, not
    /// while work runs; idle is threads minus busy, e.g. 4 threads with 1 busy gives 3 idle.
    /// </summary>
    private void UpdateStats()
    {
        lock (_lock)
        {
            _stats.UpdateQueueDepth(_workitems.Count);
            _stats.UpdateThreadCounts(_busythreadcount, _threads.Count - _busythreadcount);

            _stats_alltime.UpdateQueueDepth(_workitems.Count);
            _stats_alltime.UpdateThreadCounts(_busythreadcount, _threads.Count - _busythreadcount);
        }
    }


    /// <summary>
    /// Workers change this with Interlocked outside _lock, so UpdateStats reads it as a
    /// point-in-time value.
    /// </summary>
    private int _busythreadcount = 0;

    public event Action<Exception> UnhandledException;

    public FIFOThreadPoolStats AllTimeStats
    {
        get
        {
            UpdateStats();
            return _stats_alltime.Clone();
        }
    }
    public FIFOThreadPoolStats Stats
    {
        get
        {
            UpdateStats();
            return _stats.Clone();
        }
    }

    /// <summary>
    /// Clears only the resettable stats; AllTimeStats keeps accumulating.
    /// </summary>
    public void ResetStats()
    {
        _stats.Reset();
    }

    public void Enqueue(Action work)
    {
        lock (_lock)
        {
            var wi = new _WorkItem() { EnqueueTime = DateTime.UtcNow, Action = work };
            _workitems.Enqueue(wi);
            // Pulse wakes a single waiting worker, which is enough because only one item was
            // added.
            Monitor.Pulse(_lock);
        }
    }

    protected bool _isdisposed = false;

    /// <summary>
    /// A second or later call returns at the flag check without joining.
    /// </summary>
    public virtual void Dispose()
    {
        lock (_lock)
        {
            if (_isdisposed) { return; }

            _isdisposed = true;
            // PulseAll lets every waiting worker recheck the flag and exit; Join then waits for
            // any item that is already running to finish.
            Monitor.PulseAll(_lock);
        }

        foreach (var t in _threads)
        {
            t.Join();
        }
    }

    /// <summary>
    /// If a handler is subscribed, only the handler receives the exception; otherwise it is logged.
    /// An exception thrown by the handler is logged instead of escaping and ending the worker
    /// thread.
    /// </summary>
    public virtual void OnUnhandledException(Exception e)
    {
        try
        {
            if (UnhandledException is not null)
            {
                UnhandledException(e);
                return;
            }

            Base.Log.WriteError("Unhandled exception in FIFOThreadPool: " + e);
        }
        catch (Exception ee)
        {
            Base.Log.WriteError("Exception in unhandled exception handler: " + ee);
        }
    }

    private void _Thread()
    {
        // Async continuations that capture the current context on this thread resume through
        // _Cx.Post, as new items at the back of this queue.
        SynchronizationContext.SetSynchronizationContext(_cx);

        while (true)
        {
            _WorkItem wi;
            lock (_lock)
            {
                while (true)
                {
                    // Checked before dequeuing, so once disposed a worker exits even if items
                    // remain queued.
                    if (_isdisposed) { return; }

                    if (_workitems.Count > 0)
                    {
                        wi = _workitems.Dequeue();
                        break;
                    }
                    // Wait releases _lock while blocked and takes it back on waking, so the loop
                    // rechecks both conditions.
                    Monitor.Wait(_lock);
                }
            }
            // An item enqueued at 10.000s, started at 10.050s and finished at 10.250s records a
            // wait of 50 ms and processing of 200 ms.
            var stime = DateTime.UtcNow;
            try
            {
                Interlocked.Increment(ref _busythreadcount);
                wi.Action();
            }
            catch (Exception e)
            {
                OnUnhandledException(e);
            }
            finally
            {
                Interlocked.Decrement(ref _busythreadcount);
                var etime = DateTime.UtcNow;
                // Recorded in finally, so items that throw still count in both stats.
                _stats.Update((stime - wi.EnqueueTime).TotalMilliseconds, (etime - stime).TotalMilliseconds);
                _stats_alltime.Update((stime - wi.EnqueueTime).TotalMilliseconds, (etime - stime).TotalMilliseconds);
            }
        }
    }

    sealed class _Cx : SynchronizationContext
    {
        private readonly FIFOThreadPool _pool;

        public _Cx(FIFOThreadPool pool)
        {
            _pool = pool;
        }

        /// <summary>
        /// Returns the same instance, since it holds only the pool reference.
        /// </summary>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _pool.Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // Synchronous dispatch is not offered, so any caller of Send gets this exception.
            throw new InvalidOperationException("send not supported on FIFOThreadPool");
        }
    }

    /// <summary>
    /// EnqueueTime is taken in UTC, like stime and etime, so the wait time is computed on one
    /// clock.
    /// </summary>
    struct _WorkItem
    {
        public DateTime EnqueueTime;
        public Action Action;
    }
}
