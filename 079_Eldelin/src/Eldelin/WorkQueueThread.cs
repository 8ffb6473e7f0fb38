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
		readonly Queue<Action> _high = new Queue<Action>();
		readonly Queue<Action> _normal = new Queue<Action>();
		readonly string _name;
		Thread _thread;
		bool _stopped;

		public event Action<T> ProcessRequest;

		public WorkQueueThread() : this("workqueue") { }

		public WorkQueueThread(string name) {
			_name = name;
		}

		/// <summary>Requests still waiting, not counting the one in hand.</summary>
		public int Count {
			get { lock(_lock) return _high.Count + _normal.Count; }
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
			_Enqueue(_normal, () => ProcessRequest?.Invoke(request));
		}

		public void QueueRequestHigh(T request) {
			_Enqueue(_high, () => ProcessRequest?.Invoke(request));
		}

		public void Post(SendOrPostCallback cb) {
			_Enqueue(_normal, () => cb(null));
		}

		public void Flush() {
			lock(_lock) {
				_high.Clear();
				_normal.Clear();
			}
		}

		public void Stop() {
			lock(_lock) {
				_stopped = true;
				_high.Clear();
				_normal.Clear();
				_thread = null;
				Monitor.PulseAll(_lock);
			}
		}

		void _Enqueue(Queue<Action> q, Action work) {
			lock(_lock) {
				if(_stopped) return;
				q.Enqueue(work);
				Monitor.Pulse(_lock);
			}
		}

		void _Run() {
			while(true) {
				Action work;
				lock(_lock) {
					while(!_stopped && _high.Count == 0 && _normal.Count == 0)
						Monitor.Wait(_lock);
					if(_stopped) return;
					work = _high.Count != 0 ? _high.Dequeue() : _normal.Dequeue();
				}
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
