/*
 * Runs request work on the FIFOThreadPool base and gives each Enqueue call its own
 * SynchronizationContext. Work posted through that context goes back into the same per-request
 * queue and runs one item at a time. The request's context is installed as current while its work
 * runs and restored afterwards. Exceptions from the work are routed to UnhandledRequestException,
 * or to the log when nothing is subscribed.
 */
namespace Zalsabex
{
    // thread pool to manage single-threaded environments like unix terminfo
    public class RequestProcessorThreadPool<REQUEST> : FIFOThreadPool
     {
        public event Action<REQUEST,Exception> UnhandledRequestException;

        /// <summary>
        /// Exceptions thrown by a subscriber are logged here rather than passed back to the pool
        /// thread.
        /// </summary>
        protected virtual void OnUnhandledRequestException(REQUEST r,Exception e)
        {
            try
            {
                if (UnhandledRequestException != null)
                    UnhandledRequestException(r,e);
                else
                    Base.Log.WriteError("Unhandled request ({0}) exception in RequestProcessorThreadPool {1}", new object[] { r,e });
            }
            catch(Exception ex)
            {
                Base.Log.WriteError("Exception in unhandled request ({0}) exception handler: {1}", new object[] { r, ex });
            }
        }

        public RequestProcessorThreadPool(int nthreads) : base(nthreads)
        {
        }

        public void Enqueue(REQUEST request, Action work)
        {
            // Each call makes a new _Request; it gets more work only through Post from code
            // running under its context.
            var requestqueue = new _Request(this, request);
            requestqueue.Enqueue(work);
        }
        private sealed class _Request : SynchronizationContext
        {
            private readonly RequestProcessorThreadPool<REQUEST> _pool;
            private readonly REQUEST _request;
            private readonly Queue<Action> _work = new Queue<Action>();
            private bool _inprogress = false;

            public _Request(RequestProcessorThreadPool<REQUEST> pool, REQUEST request)
            {
                _pool = pool;
                _request = request;
            }

            public void Enqueue(Action work)
            {
                lock (_pool._lock)
                {
                    _work.Enqueue(work);
                    // Each enqueue schedules another _DoWork. Extra runs find the queue empty or
                    // busy and return. For example, two posts schedule two runs, and if the first
                    // drains both items, the second returns at once.
                    _pool.Enqueue(_DoWork); // no harm in queueing things up multiple times
                }
            }

            private void _DoWork()
            {
                while (true)
                {
                    Action work;
                    lock (_pool._lock)
                    {
                        // _inprogress keeps one request's work sequential: a second _DoWork on
                        // another thread returns while one is running, and the running loop picks
                        // up whatever was added.
                        if (_inprogress) return;
                        if (_work.Count == 0) return;
                        else work = _work.Dequeue();

                        _inprogress = true;
                    }
                    // The pool thread's previous context is saved so it does not keep this
                    // request's context after the work ends.
                    var old = Current;
                    SynchronizationContext.SetSynchronizationContext(this);
                    try
                    {
                        work();
                    }
                    catch(Exception ex)
                    {
                        _pool.OnUnhandledRequestException(_request,ex);
                    }
                    // Restored after the catch, so a throwing work item still gets its context
                    // reset before the loop continues.
                    SynchronizationContext.SetSynchronizationContext(old);
                    lock (_pool._lock)
                    {
                        _inprogress = false;
                    }
                }
            }

            /// <summary>
            /// Copies return this same instance, so every Post lands in this request's queue.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;

            public override void Post(SendOrPostCallback d, object state)
            {
                Enqueue(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                // Only asynchronous Post is offered; synchronous dispatch throws
                // InvalidOperationException.
                throw new InvalidOperationException("send not supported on RequestProcessorThreadPool");
            }
        }
    }
}
