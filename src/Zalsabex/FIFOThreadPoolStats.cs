/*
 * Accumulates per-item wait and processing times (count, sum, min, max) plus the last sampled
 * queue depth and thread counts, all updated under a private lock. The pool calls Update after
 * each item and calls the snapshot setters when stats are read. It then hands out a Clone, so
 * callers get a copy whose values later updates do not change.
 */
using System;

namespace Zalsabex;

public class FIFOThreadPoolStats
{
    private long _workitemsprocessed = 0;
    private double _totalproctime = 0;
    private double _maxproctime = 0;
    private double _totalwaittime = 0;
    private double _maxwaittime = 0;

    private readonly object _statslock = new object();
    public FIFOThreadPoolStats()
    {
    }

    public void Reset()
    {
        lock (_statslock)
        {
            _workitemsprocessed = 0;
            _totalproctime = 0;
            // Minimums restart at double.MaxValue so the first Update replaces them; until an
            // Update arrives, MinProcessingTime and MinWaitTime report double.MaxValue.
            _minproctime = double.MaxValue;
            _maxproctime = 0;
            _totalwaittime = 0;
            _minwaittime = double.MaxValue;
            _maxwaittime = 0;
            _queuedepth = 0;
            _busythreads = 0;
            _idlethreads = 0;
        }
    }

    public long WorkItemsProcessed { get { return _workitemsprocessed; } }
    public int QueueDepth { get { return _queuedepth; } }
    public int BusyThreadCount { get { return _busythreads; } }
    public int IdleThreadCount { get { return _idlethreads; } }
    /// <summary>
    /// Times are in milliseconds, as the pool passes them; with zero items processed the average is
    /// 0/0, which in double arithmetic is NaN rather than an exception.
    /// </summary>
    public double AverageProcessingTime { get { return _totalproctime / _workitemsprocessed; } }
    public double MaxProcessingTime { get { return _maxproctime; } }
    public double MinProcessingTime { get { return _minproctime; } }
    public double AverageWaitTime { get { return _totalwaittime / _workitemsprocessed; } }
    public double MaxWaitTime { get { return _maxwaittime; } }
    public double MinWaitTime { get { return _minwaittime; } }

    internal FIFOThreadPoolStats Clone()
    {
        lock (_statslock)
        {
            // MemberwiseClone copies every field, including the lock reference, so the copy shares
            // _statslock with the original.
            return (FIFOThreadPoolStats)MemberwiseClone();
        }
    }

    private int _queuedepth = 0, _busythreads = 0, _idlethreads = 0;
    private double _minproctime = double.MaxValue;
    private double _minwaittime = double.MaxValue;

    internal void UpdateThreadCounts(int busythreads, int idlethreads)
    {
        lock (_statslock)
        {
            _busythreads = busythreads;
            _idlethreads = idlethreads;
        }
    }

    internal void UpdateQueueDepth(int len)
    {
        lock (_statslock)
        {
            _queuedepth = len;
        }
    }
    /// <summary>
    /// Updates with wait 50 and then 10 give a count of 2, a total of 60, a min of 10, a max of 50
    /// and an AverageWaitTime of 30.
    /// </summary>
    internal void Update(double waittime, double proctime)
    {
        lock (_statslock)
        {
            _workitemsprocessed++;
            _totalwaittime += waittime;
            _totalproctime += proctime;
            _minwaittime = Math.Min(waittime, _minwaittime);
            _maxwaittime = Math.Max(waittime, _maxwaittime);
            _minproctime = Math.Min(proctime, _minproctime);
            _maxproctime = Math.Max(proctime, _maxproctime);
        }
    }
}
