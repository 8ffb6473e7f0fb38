using System;
using System.Collections.Generic;
using System.Threading;

namespace Eldelin {
	/// <summary>
	/// A thread of its own that hands each queued request to ProcessRequest, one at a time, high
	/// priority requests ahead of the normal ones and each kind in the order it came. Post runs a
	/// callback on the same thread, in the normal order. Flush drops what is still waiting; Stop
	/// drops it too and ends the thread after the request in hand.
	/// </summary>
	public class WorkQueueThread<T> {
		readonly object _lock = new object();
		readonly WorkQueue<Action> _queue = new WorkQueue<Action>();
		readonly string _name;
		Thread _thread;
		volatile bool _stopped;

		public event Action<T> ProcessRequest;

		public WorkQueueThread() : this("workqueue") { }

		public WorkQueueThread(string name) {
			_name = name;
		}

		/// <summary>Requests still waiting, not counting the one in hand.</summary>
		public int Count {
			get { return _queue.Count; }
		}

		public void Start() {
			lock(_lock) {
				if(_thread != null) return;
				_stopped = false;
				_thread = new Thread(_Run) { Name = _name, IsBackground = true };
				_thread.Start();
			}
		}

		public void QueueRequest(T request) {
			if(!_stopped) _queue.Enqueue(() => ProcessRequest?.Invoke(request));
		}

		public void QueueRequestHigh(T request) {
			if(!_stopped) _queue.EnqueueHigh(() => ProcessRequest?.Invoke(request));
		}

		public void Post(SendOrPostCallback cb) {
			if(!_stopped) _queue.Enqueue(() => cb(null));
		}

		public void Flush() {
			_queue.Clear();
		}

		public void Stop() {
			lock(_lock) {
				_stopped = true;
				_queue.Clear();
				_thread = null;
				_queue.EnqueueHigh(() => { }); // wakes the thread so it sees the stop
			}
		}

		void _Run() {
			while(true) {
				_queue.Dequeue(out Action work);
				if(_stopped) return;
				try {
					work();
				}
				catch(Exception ex) {
					Debug.WriteWarning("[" + _name + "] " + ex);
				}
			}
		}
	}
}
