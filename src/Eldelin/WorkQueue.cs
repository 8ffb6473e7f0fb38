using System.Collections.Generic;
using System.Threading;

namespace Eldelin {
	/// <summary>
	/// The blocking queue behind the event loops: any thread enqueues, the loop's thread dequeues
	/// and waits while it is empty. High-priority items go ahead of the normal ones, each kind in
	/// the order it came.
	/// </summary>
	public class WorkQueue<T> {
		readonly object _lock = new object();
		readonly Queue<T> _high = new Queue<T>();
		readonly Queue<T> _normal = new Queue<T>();

		public void Enqueue(T item) {
			lock(_lock) {
				_normal.Enqueue(item);
				Monitor.Pulse(_lock);
			}
		}

		public void EnqueueHigh(T item) {
			lock(_lock) {
				_high.Enqueue(item);
				Monitor.Pulse(_lock);
			}
		}

		/// <summary>Items still waiting.</summary>
		public int Count {
			get { lock(_lock) return _high.Count + _normal.Count; }
		}

		/// <summary>Drops every item still waiting.</summary>
		public void Clear() {
			lock(_lock) {
				_high.Clear();
				_normal.Clear();
			}
		}

		/// <summary>Takes the next item, waiting until there is one.</summary>
		public void Dequeue(out T item) {
			lock(_lock) {
				while(_high.Count == 0 && _normal.Count == 0)
					Monitor.Wait(_lock);
				item = _high.Count != 0 ? _high.Dequeue() : _normal.Dequeue();
			}
		}
	}
}
