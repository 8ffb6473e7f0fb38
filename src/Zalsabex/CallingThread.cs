/*
 * Records a thread's managed id and SynchronizationContext so that work can be sent back to it
 * later. It also creates one-shot and periodic timers whose callbacks are posted through that
 * context. With a context, Send and Post delegate to it; without one they fall back to
 * ThreadUtil's queue, so the work runs on whichever worker is free. Timers are rooted in a static
 * set under one lock and tracked per context in a weak table. CancelTimersForContext uses that
 * table to dispose a context's timers and refuse new ones. Equality and hashing use only the
 * thread id.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Zalsabex
{
    public class CallingThread : IEquatable<CallingThread>
    {
        private SynchronizationContext _cx;
        public SynchronizationContext SynchronizationContext => _cx;

        /// <summary>
        /// Each read builds a new instance from the current thread's context and id; two instances
        /// taken on the same thread compare equal.
        /// </summary>
        public static CallingThread Current => new CallingThread();

        private int _threadid;

        public CallingThread(SynchronizationContext cx, int threadid) 
        { 
            _cx=cx; 
            _threadid=threadid;
        }

        public override string ToString()
        {
            return "CallingThread[" + "threadid="+_threadid.ToString() + ",cx="+(_cx==null ? null : _cx.ToString()) + "]";
        }

        public CallingThread() : this(SynchronizationContext.Current, Environment.CurrentManagedThreadId)
        {
        }

        public void DoThreadPoolWorkLongRunning(Action<CallingThread> cb)
        {
            // The callback receives this instance so it can Post results back to the captured
            // thread; its exceptions are logged and go no further.
            ThreadUtil.QueueUserWorkItemLongRunning((o) =>
            {
                try 
                {
                    cb(this);
                }
                catch(Exception ex)
                {
                    Base.Log.WriteError("Error in thread pool work item: " + ex);
                }
            });
        }

        public void DoThreadPoolWork(Action<CallingThread> cb)
        {
            // Same as the long-running variant, but the item goes through ThreadUtil's capped
            // queue instead of getting its own thread.
            ThreadUtil.QueueUserWorkItem((o) =>
            {
                try 
                {
                    cb(this);
                }
                catch(Exception ex)
                {
                    Base.Log.WriteError("Error in thread pool work item: " + ex);
                }
            });
        }

        /// <summary>
        /// Run on the calling thread and wait until completion
        /// </summary>
        /// <param name="t"></param>
        public void Send(Action t, string name = null, string stacktrace = null)
        {
            // Without a context the action runs on a pool thread and this thread blocks until it
            // ends; if t throws, the exception is rethrown on this thread.
            if (_cx == null)
            {
                // The callback's finally always sets the event, and the event is disposed only
                // after WaitOne returns, so Set never hits a disposed event.
                using(var mre = new ManualResetEvent(false))
                {
                    Exception err = null;
                    ThreadUtil.QueueUserWorkItem((o) => 
                    {
                        try { t(); }
                        catch (Exception ex) { err = ex; }
                        finally { mre.Set(); }
                    }, name, stacktrace);
                    mre.WaitOne();
                    // ExceptionDispatchInfo rethrows the captured exception with its original
                    // stack trace kept.
                    if (err != null)
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(err).Throw();
                }
            }
            else
                _cx.Send((o) => t(), null);
        }

        /// <summary>
        /// Schedule to run on the calling thread without waiting
        /// </summary>
        /// <param name="t"></param>
        public void Post(Action t, string name = null, string stacktrace = null)
        {
            // Without a context the action goes to ThreadUtil's queue and runs on any free worker,
            // not on the thread that was captured.
            if (_cx == null)
            {
                ThreadUtil.QueueUserWorkItem((o) => t(), name, stacktrace);
            }
            else
                _cx.Post((o) => t(), null);
        }

        /// <summary>
        /// Run on the calling thread: at once when already on it, else scheduled without waiting
        /// </summary>
        public void Invoke(Action t, string name = null, string stacktrace = null)
        {
            // Compares thread ids, not contexts. On the captured thread the action runs inline
            // before Invoke returns; elsewhere it is posted and may run after Invoke returns.
            if (IsInvokeRequired)
                Post(t, name, stacktrace);
            else
                t();
        }

        public bool IsInvokeRequired => this._threadid != Environment.CurrentManagedThreadId;

        // timers
        private static object _roottimerlock = new();
        
        // Root ownership set for timers. Do not store per-Context references here;
        // Context can be unreachable while timers are still running.
        private static HashSet<ITimer> _roottimer = new HashSet<ITimer>();

        // Per-Context timer isolation
        // We track timers here for cleanup on context deactivation, but do not
        // root Context lifetimes through these maps.
        private static readonly ConditionalWeakTable<SynchronizationContext, _CxTimers> _timersbycx = new();
        /// <summary>
        /// Reverse map from each tracked timer to its context, so untracking finds the right Live
        /// set without scanning every context.
        /// </summary>
        private static readonly Dictionary<ITimer, SynchronizationContext> _cxbytimer = new();

        /// <summary>
        /// Per-context entry. Stopped is set by CancelTimersForContext and never cleared, and Live
        /// holds that context's timers that are not yet disposed.
        /// </summary>
        private sealed class _CxTimers
        {
            public bool Stopped;
            public readonly HashSet<ITimer> Live = new();
        }

        /// <summary>
        /// Caller must hold _roottimerlock. A timer made on a thread with no context is only
        /// rooted. If the context is stopped, the timer is unrooted and disposed, and callers
        /// detect this through _roottimer.Contains.
        /// </summary>
        private static void _Locked_TrackTimerForContext(SynchronizationContext cx, ITimer t)
        {
            if (cx == null) return;

            var pos = _timersbycx.GetOrCreateValue(cx);

            // If this context has been deactivated, do not keep/resurrect timers.
            if (pos.Stopped)
            {
                _roottimer.Remove(t);
                t.Dispose();
                return;
            }

            pos.Live.Add(t);
            _cxbytimer[t] = cx;
        }

        private static void _Locked_UntrackTimer(ITimer t)
        {
            // Timers that were never tracked, or were already untracked, return here, so
            // cancelling twice does nothing more on this path.
            var found = _cxbytimer.TryGetValue(t, out var cx);
            if (!found) return;

            _cxbytimer.Remove(t);
            if (_timersbycx.TryGetValue(cx, out var pos))
            {
                pos.Live.Remove(t);
            }
        }

        // Deactivate timer dispatch for a context.
        // Does not call Post();
        public static void CancelTimersForContext(SynchronizationContext cx)
        {
            if (cx == null) return;

            lock (_roottimerlock)
            {
                // GetOrCreateValue makes an entry if none exists, so a context cancelled before it
                // made any timer still refuses timers added later.
                var pos = _timersbycx.GetOrCreateValue(cx);
                pos.Stopped = true;

                foreach (var t in pos.Live)
                {
                    _roottimer.Remove(t);
                    _cxbytimer.Remove(t);
                    // Entries are removed from Live only after the loop by Clear, because changing
                    // a HashSet while enumerating it would throw.
                    t.Dispose();
                }
                pos.Live.Clear();
            }
        }

        public System.Threading.Timer AddOneShotTimer(TimeSpan ts, Action callback, string name = null)
        {
            // TotalMilliseconds is truncated to whole milliseconds, so for example 1.9 ms becomes
            // 1 ms.
            return AddOneShotTimer((long)ts.TotalMilliseconds, callback, name);
        }

        public System.Threading.Timer AddOneShotTimer(long ms, Action callback, string name = null)
        {
            // The cast holds because the factory always builds a System.Threading.Timer.
            return (System.Threading.Timer)_AddOneShotTimer(
                createDormant: fire => new System.Threading.Timer(fire, null, Timeout.Infinite, Timeout.Infinite),
                due: TimeSpan.FromMilliseconds(ms),
                callback: callback,
                name: name);
        }

        /// <summary>
        /// The timer comes from the given TimeProvider, so that provider's clock decides when it
        /// fires.
        /// </summary>
        public ITimer AddOneShotTimer(TimeProvider time, TimeSpan due, Action callback, string name = null)
        {
            return _AddOneShotTimer(
                createDormant: fire => time.CreateTimer(fire, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan),
                due: due,
                callback: callback,
                name: name);
        }

        private ITimer _AddOneShotTimer(
            Func<TimerCallback, ITimer> createDormant,
            TimeSpan due,
            Action callback,
            string name)
        {
            // The name and the debug-mode stack trace are captured now and attached to the posted
            // callback.
            name ??= "OneShotTimer";
            var stacktrace = ThreadUtil.GetStackTraceIfDebugMode();

            lock (_roottimerlock)
            {
                // The timer is created dormant with an infinite due time and armed only by Change
                // below, so t is assigned before the fire callback can read it.
                ITimer t = null;
                t = createDormant(_ =>
                {
                    // On firing, the timer unroots, untracks and disposes itself under the lock.
                    // It then posts the callback outside the lock, so user code never runs while
                    // holding _roottimerlock.
                    lock (_roottimerlock)
                    {
                        _roottimer.Remove(t);
                        _Locked_UntrackTimer(t);
                        t.Dispose();
                    }

                    Post(() => callback(), name, stacktrace);
                });

                _roottimer.Add(t);
                _Locked_TrackTimerForContext(_cx, t);
                // _Locked_TrackTimerForContext unroots and disposes the timer when the context is
                // stopped. This check skips arming in that case, and the disposed timer is still
                // returned.
                if (_roottimer.Contains(t))
                    t.Change(due, Timeout.InfiniteTimeSpan);

                return t;
            }
        }

        // OBSOLETE: dispose the timer instead
        public void CancelOneShotTimer(System.Threading.Timer t) => CancelTimer(t);

        /// <summary>
        /// Return true to stop the timer after this tick, or false to keep it running.
        /// </summary>
        public delegate bool PeriodicTimerCallback();

        public System.Threading.Timer AddPeriodicTimer(double ms, PeriodicTimerCallback callback, string name = null)
        {
            // Fractional milliseconds are truncated by the cast, so 2.7 gives a 2 ms period.
            return AddPeriodicTimer((long)ms, callback, name);
        }
        public System.Threading.Timer AddPeriodicTimer(TimeSpan ts, PeriodicTimerCallback callback, string name = null)
        {
            return AddPeriodicTimer((long)ts.TotalMilliseconds, callback, name);
        }

        public System.Threading.Timer AddPeriodicTimer(long ms, PeriodicTimerCallback callback, string name = null)
        {
            return (System.Threading.Timer)_AddPeriodicTimer(
                createDormant: tick => new System.Threading.Timer(tick, null, Timeout.Infinite, Timeout.Infinite),
                period: TimeSpan.FromMilliseconds(ms),
                callback: callback,
                name: name);
        }
        public ITimer AddPeriodicTimer(TimeProvider time, TimeSpan period, PeriodicTimerCallback callback, string name = null)
        {
            return _AddPeriodicTimer(
                createDormant: tick => time.CreateTimer(tick, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan),
                period: period,
                callback: callback,
                name: name);
        }
        private ITimer _AddPeriodicTimer(
            Func<TimerCallback, ITimer> createDormant,
            TimeSpan period,
            PeriodicTimerCallback callback,
            string name)
        {
            name ??= "PeriodicTimer";
            var stacktrace = ThreadUtil.GetStackTraceIfDebugMode();
            
            ITimer t = null;
            lock (_roottimerlock)
            {
                // Every tick posts a new callback through Post, whether or not the previous tick's
                // callback has run yet.
                t = createDormant(_ =>
                {
                    Post(() =>
                    {
                        var unregister = false;
                        try
                        {
                            unregister = callback();
                        }
                        finally
                        {
                            // In a finally block, so a throwing callback leaves unregister false:
                            // the timer keeps running and the exception continues on the posting
                            // path.
                            if (unregister)
                            {
                                lock (_roottimerlock)
                                {
                                    _roottimer.Remove(t);
                                    _Locked_UntrackTimer(t);
                                    t.Dispose();
                                }
                            }
                        }
                    }, name, stacktrace);
                });

                _roottimer.Add(t);
                _Locked_TrackTimerForContext(_cx, t);
                // The period is used as both first due time and repeat interval, so 500 ms fires
                // at 500 ms and then every 500 ms.
                if (_roottimer.Contains(t))
                    t.Change(period, period);

                return t;
            }
        }

        /// <summary>
        /// Static and works on any ITimer, tracked or not; a null timer is ignored.
        /// </summary>
        public static void CancelTimer(ITimer t)
        {
            if (t == null) return;

            lock (_roottimerlock)
            {
                _roottimer.Remove(t);
                _Locked_UntrackTimer(t);
                t.Dispose();
            }
        }

        /// <summary>
        /// Holds at most one timer and cancels the previous one whenever it is replaced or cleared.
        /// After DisposeAndCancel, no further timer is stored.
        /// </summary>
        public sealed class TimerOwner
        {
            private readonly object _lock = new();
            private ITimer _timer;
            private volatile bool _disposed;

            public bool IsDisposed => _disposed;

            /// <summary>
            /// Stores the new timer only if this owner has not been disposed.
            /// If the owner is disposed, the newly created timer is not stored.
            /// </summary>
            public bool TrySetTimer(Func<ITimer> create)
            {
                if (create == null) throw new ArgumentNullException(nameof(create));

                ITimer old;
                lock (_lock)
                {
                    // The disposed check and the create call share the owner lock, so
                    // DisposeAndCancel cannot slip between them. When disposed, create is never
                    // called, so no timer is built.
                    if (_disposed)
                        return false;

                    old = _timer;
                    _timer = create();
                }

                // The replaced timer is cancelled after the owner lock is released; on the first
                // set old is null, which CancelTimer ignores.
                CancelTimer(old);
                return true;
            }

            public void Cancel()
            {
                ITimer old;
                lock (_lock)
                {
                    old = _timer;
                    _timer = null;
                }

                CancelTimer(old);
            }

            public void DisposeAndCancel()
            {
                ITimer old;
                lock (_lock)
                {
                    // Set under the lock so it is ordered against TrySetTimer; the field is
                    // volatile so IsDisposed can be read without locking.
                    _disposed = true;
                    old = _timer;
                    _timer = null;
                }

                CancelTimer(old);
            }
        }

        // Values - value/value type comparison

        public bool Equals(CallingThread other)
        {
            // Only thread ids are compared, so instances captured on the same thread under
            // different contexts are equal.
            return _threadid == other._threadid;
        }

        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                // Any non-null object that is not a CallingThread throws instead of returning
                // false; a null argument goes to object.Equals, which returns false.
                if (obj is CallingThread == false)
                    throw new InvalidCastException("Argument is not a CallingThread object");

                return this.Equals(obj as CallingThread);
            }
            else
                return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            // The hash is the thread id, which matches Equals.
            return _threadid;
        }

        public static bool operator ==(CallingThread a, CallingThread b)
        {
            // The reference check comes first, so two nulls are equal. A single null gives false
            // before Equals, which would dereference its argument.
            if ((object)a == (object)b) return true;
            if ((object)a == null || (object)b == null) return false;
            return a.Equals(b);
        }

        public static bool operator !=(CallingThread a, CallingThread b)
        {
            return !(a == b);
        }

    }
}
