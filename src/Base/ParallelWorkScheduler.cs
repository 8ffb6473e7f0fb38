using System;
using System.Collections.Generic;
using System.Threading;

namespace Base;

/// <summary>
/// Runs queued work on the thread pool, at most a fixed number of items at a time, in the order
/// they were queued. An item that throws is logged and the next one runs.
/// </summary>
public class ParallelWorkScheduler
{
    readonly object _lock = new object();
    readonly Queue<Action> _queue = new Queue<Action>();
    readonly int _maxparallel;
    int _running;

    public ParallelWorkScheduler(int maxparallel)
    {
        _maxparallel = Math.Max(1, maxparallel);
    }

    public void Enqueue(Action work)
    {
        lock (_lock)
        {
            _queue.Enqueue(work);
            if (_running >= _maxparallel)
                return;
            _running++;
        }
        ThreadPool.QueueUserWorkItem(_ => Drain());
    }

    void Drain()
    {
        while (true)
        {
            Action work;
            lock (_lock)
            {
                if (_queue.Count == 0)
                {
                    _running--;
                    return;
                }
                work = _queue.Dequeue();
            }
            try
            {
                work();
            }
            catch (Exception e)
            {
                Log.WriteWarning("[parallelworkscheduler] work failed: {0}", e);
            }
        }
    }
}
