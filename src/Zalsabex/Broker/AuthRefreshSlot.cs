/*
 * Serializes credential renewals: Join shares the running renewal, while Forced either starts one
 * or attaches to a single queued follow-up. When the running task completes, _Finished promotes
 * the queued follow-up to running and starts its delegate on the thread pool outside _lock. All
 * fields are read and written under _lock.
 */
using System;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.Broker
{
    // At most one renewal is in flight, and a forced one waits its turn rather
    // than being discarded.
    internal sealed class AuthRefreshSlot
    {
	readonly object _lock = new object();

	Task<Result> _running;
	bool _runningforced;
	bool _runningwasdue;

	// One coalesced follow-up for every forced renewal requested while one is running.
	TaskCompletionSource<Result> _queued;
	Func<Task<Result>> _queuedstart;
	Func<bool> _queuedisdue;

	public Task<Result> Join(Func<Task<Result>> start)
	{
	    lock (_lock)
	    {
		if (_running == null)
		    return _Run(start, false, false);

		// A plain join during a forced renewal that was not already due gets an immediate Success
		// rather than waiting for it.
		if (_runningforced && !_runningwasdue)
		    return Task.FromResult<Result>(Status.Success);

		return _running;
	    }
	}

	public Task<Result> Forced(Func<Task<Result>> start, Func<bool> isdue)
	{
	    lock (_lock)
	    {
		if (_running == null) return _Run(start, true, isdue());

		// Only the first forced caller's start and isdue are kept; later forced callers share the
		// same queued task.
		if (_queued == null)
		{
		    _queued = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
		    _queuedstart = start;
		    _queuedisdue = isdue;
		}
		return _queued.Task;
	    }
	}

	Task<Result> _Run(Func<Task<Result>> start, bool forced, bool wasdue)
	{
	    var task = start();
	    _running = task;
	    _runningforced = forced;
	    _runningwasdue = wasdue;

	    task.ContinueWith(_ => _Finished(task), TaskContinuationOptions.ExecuteSynchronously);
	    return task;
	}

	void _Finished(Task<Result> task)
	{
	    Func<Task<Result>> chained;
	    TaskCompletionSource<Result> follow;

	    lock (_lock)
	    {
		// A completion for a task that is no longer the running one changes nothing.
		if (!ReferenceEquals(_running, task)) return;
		_running = null;

		if (_queued == null) return;

		chained = _queuedstart;
		follow = _queued;
		// The queued task counts as running before its delegate starts, so calls in between join
		// it; isdue is evaluated at this handover.
		_running = follow.Task;
		_runningforced = true;
		_runningwasdue = _queuedisdue();
		_queued = null;
		_queuedstart = null;
		_queuedisdue = null;
	    }

	    // The follow-up is started outside the lock.
	    follow.Task.ContinueWith(_ => _Finished(follow.Task), TaskContinuationOptions.ExecuteSynchronously);

	    Task.Run(() =>
	    {
		Task<Result> next;
		try { next = chained(); }
		catch (Exception e) { follow.SetException(e); return; }

		next.ContinueWith(t =>
		{
		    // Copies the chained task's fault, cancellation or result into the queued source,
		    // which is what its waiters observe.
		    if (t.IsFaulted) follow.SetException(t.Exception.InnerExceptions);
		    else if (t.IsCanceled) follow.SetCanceled();
		    else follow.SetResult(t.Result);
		}, TaskContinuationOptions.ExecuteSynchronously);
	    });
	}
    }
}
