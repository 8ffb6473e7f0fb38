using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.Media.FTMSIB
{
/// <summary>
/// Runs a task inline when the external lock is free right now, otherwise hands it to one
/// background thread, so the caller never blocks on that lock.
/// </summary>
public class InterlockHelper
{
	public delegate void Task();
	public InterlockHelper()
	{
		_thread = new Thread(_ThreadProc);
		_thread.Start();
	}

	public void Dispose()
	{
		_exitRequested = true;
		_ev.Set();
		_thread.Join();
	}

	// Not thread safe. Dispose() should be called only after all Execute() are completed
	public void Execute(object externalSync, Task task)
	{
		bool sync_acquired = false;

		if(externalSync != null) {
			try {
				// TryEnter does not wait; if the lock is held, the task goes to the background
				// queue and runs there without the external lock.
				Monitor.TryEnter(externalSync, ref sync_acquired);
				if(sync_acquired) {
					task();
				}
			} finally {
				if(sync_acquired) {
					Monitor.Exit(externalSync);
				}				
			}
		}
		if(!sync_acquired) {
			lock(_sync) {
				_taskList.Add(task);
			}
			// Signalled outside the list lock; the worker drains the whole list per wake-up, so
			// one set covers several tasks.
			_ev.Set();
		}
	}

	private void _ThreadProc()
	{
		while(!_exitRequested) {
			// wait for an event if no tasks to be done are present
			if(!_ev.WaitOne(200)) {
				continue;
			}

			// Tasks run in FIFO order, one at a time; tasks still queued at exit are dropped.
			while(!_exitRequested) {
				Task t = null;
				lock(_sync) {
					if(_taskList.Count > 0) {
						t = _taskList[0];
						_taskList.RemoveAt(0);
					}
				}
				if(t == null) {
					break; // break off from while loop
				} else {
					t();
				}
			}
		}
	}


	private Thread _thread;
	private volatile bool _exitRequested;
	private List<Task> _taskList = new List<Task>();
	private object _sync = new object();
	private AutoResetEvent _ev = new AutoResetEvent(false);
}
}
