/*
 * Runs queued callbacks under a SynchronizationContext built around each instance, in three forms.
 * EventLoop runs them on whatever thread calls Start. ThreadPoolSynchronizationContext runs them
 * one at a time on pool threads. SynchronizationContextThread owns a dedicated background thread
 * and adds entry/exit hooks, an EnqueueHigh path and slow-operation tracing. Each class pairs a
 * work queue with a lock-guarded shutdown flag and a record of callers blocked in Send; Stop sets
 * the flag, releases those callers and cancels CallingThread timers for the context. Callback
 * exceptions are unwrapped from TargetInvocationException and logged, never returned to the caller
 * of Send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Reflection;

using Base;
using Zalsabex;
using Zalsabex;

namespace Eldelin {
	/// <summary>
	/// Start blocks the calling thread in a dispatch loop until Stop is called from elsewhere or
	/// from inside a callback.
	/// </summary>
	public class EventLoop : ISendPost {
		private readonly SynchronizationContext _mycx;
		private bool _shutdown = false;

		/// <summary>
		/// The callback is queued before any loop runs, so it executes once Start begins
		/// dispatching.
		/// </summary>
		public EventLoop(Action postme) : this() {
			Post(postme);
		}

		// queue of events pending procssing
		WorkQueue<SendOrPostWrapper> _q = new WorkQueue<SendOrPostWrapper>();
		object _lock = new object();
		/// <summary>
		/// Wait handles of Send callers still blocked; Stop sets every one so those callers return
		/// even if their item is never dispatched.
		/// </summary>
		List<ManualResetEvent> _pendingsends = new List<ManualResetEvent>();

		public EventLoop() {
			_mycx = new QuameRio.ISendPostSynchronizationContext(this);
		}

		public void Start() {
			// Installed for the whole loop so callbacks see this context as Current; the finally
			// resets it to null rather than restoring any earlier context.
			SynchronizationContext.SetSynchronizationContext(_mycx);

			try {
				while(true) {
					if(_shutdown) return;
					SendOrPostWrapper ret;
					_q.Dequeue(out ret);
					// Checked again after Dequeue returns because Stop may have set the flag
					// meanwhile; the dequeued item is then dropped instead of run.
					if(_shutdown) return;

					_Dispatch(ref ret);
				}
			} finally {
				SynchronizationContext.SetSynchronizationContext(null);
			}
		}

		public SynchronizationContext SynchronizationContext { get { return _mycx; } }

		void _Dispatch(ref SendOrPostWrapper ret) {
			try {
				try {
					ret.Callback(ret.State);
				} finally {
					// Set in a finally so a blocked Send caller is released even when the callback
					// throws; the exception is then caught below and only logged.
					if(ret.Event != null) ret.Event.Set();
				}
			} catch(Exception e) {
				if(e is TargetInvocationException && e.InnerException != null)
					e = e.InnerException;
				Log.WriteException("eventloop", e);
			}
		}

		public void Stop() {
			bool shutdown;
			lock(_lock) {
				// True only for the first Stop call, so repeated calls neither re-release waiters
				// nor post another wake-up item.
				shutdown = !_shutdown;
				if(shutdown) { 
					_shutdown = true;
					foreach(ManualResetEvent evt in _pendingsends) evt.Set();
				}
			}
			CallingThread.CancelTimersForContext(_mycx);
			// An empty item makes the loop return from Dequeue and see the shutdown flag.
			if(shutdown) Post(delegate { });
		}

		public void Post(SendOrPostCallback callback, object state) {
			if(callback == null) throw new ArgumentNullException("callback");
			_q.Enqueue(new SendOrPostWrapper() { Callback = callback, State = state });
		}

		public void Send(SendOrPostCallback callback, object state) {
			if(callback == null) throw new ArgumentNullException("callback");

			SendOrPostWrapper wrapper = new SendOrPostWrapper {
				Event = new ManualResetEvent(false),
				Callback = callback,
				State = state,
			};

			lock(_lock) {
				// After Stop, Send returns at once without running the callback.
				if(_shutdown) return;
				_pendingsends.Add(wrapper.Event);
			}

			_q.Enqueue(wrapper);
			// Released either by _Dispatch after the callback or by Stop.
			wrapper.Event.WaitOne();

			lock(_lock) {
				_pendingsends.Remove(wrapper.Event);
			}
		}

		public void Post(Action handler) { Post(delegate { handler(); }, null); }
		public void Send(Action handler) { Send(delegate { handler(); }, null); }

		/// <summary>
		/// Event is null for posted items, so _Dispatch has nothing to signal for them.
		/// </summary>
		struct SendOrPostWrapper {
			public object State;
			public SendOrPostCallback Callback;
			public ManualResetEvent Event;
		}
	}

	/// <summary>
	/// Runs at most one callback at a time, in queue order, on pool threads: _isdoingwork marks a
	/// callback in flight, and each finished callback dispatches the next under _lock.
	/// </summary>
	public class ThreadPoolSynchronizationContext : ISendPost {
		private readonly SynchronizationContext _mycx;
		private volatile bool _shutdown = false;
		private bool _isrunning = false;
		private bool _isdoingwork = false;

		public void Post(Action handler) { Post(delegate { handler(); }, null); }
		public void Send(Action handler) { Send(delegate { handler(); }, null); }

		object _lock = new object();
		Queue<_WorkItem> _q = new Queue<_WorkItem>();
		List<_WorkItem> _pendingsends = new List<_WorkItem>();
		public ThreadPoolSynchronizationContext() {
			_mycx = new QuameRio.ISendPostSynchronizationContext(this);
		}

		/// <summary>
		/// Only records the running state; a second Start or a Start after Stop throws.
		/// </summary>
		public void Start() {
			lock(_lock) {
				if(_shutdown) throw new InvalidOperationException();
				if(_isrunning) throw new InvalidOperationException();
				_isrunning = true;
			}
		}

		public SynchronizationContext SynchronizationContext { get { return _mycx; } }

		/// <summary>
		/// Unlike EventLoop, the pool thread's previous context is restored after the callback.
		/// Then, under _lock, the in-flight mark is cleared, the item is marked done, waiting
		/// senders are woken and the next queued item is dispatched.
		/// </summary>
		void _Dispatch(_WorkItem ret) {
			ThreadUtil.QueueUserWorkItem(delegate {
				try {
					SynchronizationContext orig = SynchronizationContext.Current;
					SynchronizationContext.SetSynchronizationContext(_mycx);
					try {
						ret.Callback(ret.State);
					} finally {
						SynchronizationContext.SetSynchronizationContext(orig);

						lock(_lock) {
							_isdoingwork = false;
							ret.IsDone = true;
							Monitor.PulseAll(_lock);
							_SpinLoop();
						}
					}
				} catch(Exception e) {
					if(e is TargetInvocationException && e.InnerException != null)
						e = e.InnerException;
					Log.WriteException("threadpoolsynchronizationcontext", e);
				}
			});
		}

		public void Stop() {
			lock(_lock) {
				if(!_shutdown) {
					_shutdown = true;
					foreach(_WorkItem evt in _pendingsends) {
						evt.IsDone = true;
					}
					Monitor.PulseAll(_lock);
				}
			}
			CallingThread.CancelTimersForContext(_mycx);
		}

		/// <summary>
		/// Returns once Stop has run; Monitor.Wait releases _lock while blocked so Stop can take
		/// it.
		/// </summary>
		public void Join() {
			lock(_lock) {
				while(!_shutdown)
					Monitor.Wait(_lock);
			}
		}

		/// <summary>
		/// Called with _lock held; it dispatches nothing while stopped, while the queue is empty or
		/// while another callback is in flight.
		/// </summary>
		private void _SpinLoop() {
			lock(_lock) {
				if(_shutdown) return;
				if(_q.Count==0) return;
				if(_isdoingwork) return;

				_isdoingwork = true;
				_WorkItem ret = _q.Dequeue();
				_Dispatch(ret);
			}
		}

		/// <summary>
		/// If a callback is already in flight, this item is picked up when that callback finishes.
		/// </summary>
		public void Post(SendOrPostCallback callback, object state) {
			if(callback == null) throw new ArgumentNullException("callback");
			lock(_lock) {
				_q.Enqueue(new _WorkItem { Callback = callback, State = state });
				_SpinLoop();
			}
		}

		public void Send(SendOrPostCallback callback, object state) {
			if(callback == null) throw new ArgumentNullException("callback");

			_WorkItem wrapper = new _WorkItem {
				Callback = callback,
				State = state,
			};

			lock(_lock) {
				if(_shutdown) return;
				_pendingsends.Add(wrapper);
				_q.Enqueue(wrapper);
				_SpinLoop();
				// PulseAll wakes every waiting sender, so each re-checks its own item. Example:
				// Send A and Send B; A runs while B waits; A's completion wakes both, B sees
				// IsDone false and waits again until its own dispatch completes.
				while(!wrapper.IsDone) // caution: spurious wakeups are a bad thing and will cause the callback to return before it's completed
					Monitor.Wait(_lock);
				_pendingsends.Remove(wrapper);
			}
		}

		/// <summary>
		/// A class rather than a struct so the sender and the pool thread share one IsDone flag.
		/// </summary>
		class _WorkItem {
			public object State;
			public SendOrPostCallback Callback;
			public volatile bool IsDone;
		}
	}

	public class SynchronizationContextThread : ISendPost, ISendPostHigh {
		Thread _t;
		private readonly SynchronizationContext _mycx;
		private bool _shutdown = false;

		// queue of events pending procssing
		WorkQueue<SendOrPostWrapper> _q = new WorkQueue<SendOrPostWrapper>();
		ManualResetEvent _ended = new ManualResetEvent(false);
		object _lock = new object();
		List<ManualResetEvent> _pendingsends = new List<ManualResetEvent>();

		public SynchronizationContextThread(string name) {
			// Background thread with a 256 KB stack, so it does not keep the process alive.
			_t = new Thread(_Go, 256 * 1024);
			_t.Name = name;
			_t.IsBackground = true;
			_mycx = new ISendPostHighSynchronizationContext(this);
		}

		/// <summary>
		/// Throws with a critical log entry when called from any thread other than the owned one.
		/// </summary>
		public void Check() {
			if(Environment.CurrentManagedThreadId != _t.ManagedThreadId) {
				Debug.WriteCritical("thread check() failed for " + _t.Name + " from " + Utils.ThreadInfo + " at " + Environment.StackTrace);
				throw new InvalidOperationException("thread check() failed for " + _t.Name);
			}
		}

		public event Action BeforeEntry, Entry, Exit, AfterExit;

		public int ManagedThreadId { get { return _t.ManagedThreadId; } }

		public SynchronizationContextThread() : this("SynchronizationContextThread") {
		}

		public void Start() {
			_t.Start();
		}

		public SynchronizationContext SynchronizationContext { get { return _mycx; } }

		/// <summary>
		/// Same loop as EventLoop; _ended is set when it exits and Join waits on it.
		/// </summary>
		private void _Go() {
			SynchronizationContext.SetSynchronizationContext(_mycx);

			while(true) {
				if(_shutdown) break;
				SendOrPostWrapper ret;
				_q.Dequeue(out ret);
				if(_shutdown) break;

				_Dispatch(ref ret);
			}

			_ended.Set();
		}

		/// <summary>
		/// Each hook catches and logs its own exceptions so a failing handler does not skip the
		/// callback or the release of a Send caller.
		/// </summary>
		protected virtual void OnBeforeEntry() {
			try {
				Action evt = BeforeEntry;
				if(evt != null) evt();
			} catch(Exception e) {
				Log.WriteException("scx: in OnBeforeEntry", e);
			}
		}

		protected virtual void OnAfterExit() {
			try {
				Action evt = AfterExit;
				if(evt != null) evt();
			} catch(Exception e) {
				Log.WriteException("scx: in OnAfterExit", e);
			}
		}

		protected virtual void OnEntry() {
			try {
				Action evt = Entry;
				if(evt != null) evt();
			} catch(Exception e) {
				Log.WriteException("scx: in OnEntry", e);
			}
		}

		protected virtual void OnExit() {
			try {
				Action evt = Exit;
				if(evt != null) evt();
			} catch(Exception e) {
				Log.WriteException("scx: in OnExit", e);
			}
		}

		void _Dispatch(ref SendOrPostWrapper ret) {
			try {
				try {
					// Timing spans from before BeforeEntry through Exit. Example: threshold 50 and
					// an 80 ms callback give a warning with the stack captured when the item was
					// queued.
					Stopwatch sw = Stopwatch.StartNew();

					OnBeforeEntry();
					try {
						OnEntry();
						ret.Callback(ret.State);
					} finally {
						OnExit();
						sw.Stop();
						if(TraceSlowOperationsThreshold.HasValue) {
							if(sw.ElapsedMilliseconds > TraceSlowOperationsThreshold.Value) {
								Debug.WriteWarning("[scx:{0}] Operation took {1}ms{2}", _t.Name,
									sw.ElapsedMilliseconds, ret.StackTrace == null ? "" : ":\n" + ret.StackTrace);
							}
						}
					}
				} finally {
					OnAfterExit();
					// Set after AfterExit, so Send callers return only once every hook has run.
					if(ret.Event != null) ret.Event.Set();
				}
			} catch(Exception e) {
				if(e is TargetInvocationException && e.InnerException != null)
					e = e.InnerException;
				Log.WriteException("scx", e);
			}
		}

		public void Stop() {
			bool shutdown;
			lock(_lock) {
				shutdown = !_shutdown;
				if(shutdown) { 
					_shutdown = true;
					foreach(ManualResetEvent evt in _pendingsends) evt.Set();
				}
			}
			CallingThread.CancelTimersForContext(_mycx);
			// Enqueued directly because Post returns early once _shutdown is set.
			if(shutdown) _q.Enqueue(new SendOrPostWrapper() { Callback = delegate { } });
		}

		public void Join() {
			// Waits at most 1000 ms for the loop to end.
			_ended.WaitOne(1000, false);
		}

		/// <summary>
		/// Null disables tracing; when set, every Post and Send captures Environment.StackTrace for
		/// the slow-operation warning.
		/// </summary>
		public int? TraceSlowOperationsThreshold { get; set; }

		public void PostHigh(SendOrPostCallback callback, object state) {
			// Items posted after Stop are dropped without error.
			if(_shutdown) return;
			string stk = TraceSlowOperationsThreshold.HasValue ? Environment.StackTrace : null;
			if(callback == null) throw new ArgumentNullException("callback");
			_q.EnqueueHigh(new SendOrPostWrapper() {
				Callback = callback,
				State = state,
				StackTrace = stk
			});
		}
		public void Post(SendOrPostCallback callback, object state) {
			if(_shutdown) return;
			string stk = TraceSlowOperationsThreshold.HasValue ? Environment.StackTrace : null;
			if(callback == null) throw new ArgumentNullException("callback");
			_q.Enqueue(new SendOrPostWrapper() {
				Callback = callback,
				State = state,
				StackTrace = stk
			});
		}

		public void SendHigh(SendOrPostCallback callback, object state) {
			if(_shutdown) return;
			string stk = TraceSlowOperationsThreshold.HasValue ? Environment.StackTrace : null;
			if(callback == null) throw new ArgumentNullException("callback");

			SendOrPostWrapper wrapper = new SendOrPostWrapper {
				Event = new ManualResetEvent(false),
				Callback = callback,
				State = state,
				StackTrace = stk,
			};

			lock(_lock) {
				if(_shutdown) return;
				_pendingsends.Add(wrapper.Event);
			}

			_q.EnqueueHigh(wrapper);
			wrapper.Event.WaitOne();

			lock(_lock) {
				_pendingsends.Remove(wrapper.Event);
			}
		}

		public void Send(SendOrPostCallback callback, object state) {
			if(_shutdown) return;
			string stk = TraceSlowOperationsThreshold.HasValue ? Environment.StackTrace : null;
			if(callback == null) throw new ArgumentNullException("callback");

			SendOrPostWrapper wrapper = new SendOrPostWrapper {
				Event = new ManualResetEvent(false),
				Callback = callback,
				State = state,
				StackTrace = stk,
			};

			lock(_lock) {
				if(_shutdown) return;
				_pendingsends.Add(wrapper.Event);
			}

			_q.Enqueue(wrapper);
			wrapper.Event.WaitOne();

			lock(_lock) {
				_pendingsends.Remove(wrapper.Event);
			}
		}

		public void PostHigh(Action handler) { PostHigh(delegate { handler(); }, null); }
		public void Post(Action handler) { Post(delegate { handler(); }, null); }

		public void SendHigh(Action handler) { SendHigh(delegate { handler(); }, null); }
		public void Send(Action handler) { Send(delegate { handler(); }, null); }

		/// <summary>
		/// Runs the handler via Send, captures its exception in the closure and rethrows it on the
		/// calling thread wrapped with the thread's name; after Stop it returns without running.
		/// </summary>
		public void SendSafe(Action handler) {
			if(_shutdown) return;

			Exception ex = null;
			Send(delegate {
				try {
					handler();
				} catch(Exception e) {
					ex = e;
				}
			});
			if(ex != null)
				throw new SynchronizationContextThreadException("In " + (_t.Name ?? "SynchronizationContextThread"), ex);
		}

		/// <summary>
		/// Returns default(T) when stopped, or if Send returns without running the handler.
		/// </summary>
		public T SendSafe<T>(Func<T> handler) {
			if(_shutdown) return default(T);

			Exception ex = null;
			T ret = default(T);
			Send(delegate {
				try {
					ret = handler();
				} catch(Exception e) {
					ex = e;
				}
			});
			if(ex != null)
				throw new SynchronizationContextThreadException("In " + (_t.Name ?? "SynchronizationContextThread"), ex);
			return ret;
		}

		public void Post(Action<CallingThread> handler) {
			// Captured on the caller's thread at post time and handed to the handler when it runs
			// on this thread.
			var cx = CallingThread.Current;
			Post(delegate { handler(cx); }, null);
		}

		struct SendOrPostWrapper {
			public object State;
			public SendOrPostCallback Callback;
			public ManualResetEvent Event;
			public string StackTrace;
		}
	}

	/// <summary>
	/// Carries the handler's original exception as InnerException from SendSafe.
	/// </summary>
	public class SynchronizationContextThreadException : Exception {
		public SynchronizationContextThreadException() { }
		public SynchronizationContextThreadException(string msg) : base(msg) { }
		public SynchronizationContextThreadException(string msg, Exception inner) : base(msg, inner) { }
	}
}
