// Stand-in for Windows Forms (not shipped by .NET on Linux): the synchronization context of a
// UI thread. Posted work is queued to the thread's message loop, which Application.Run pumps.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Forms
{
    public sealed class WindowsFormsSynchronizationContext : SynchronizationContext
    {
        [ThreadStatic]
        private static WindowsFormsSynchronizationContext _threadContext;

        private readonly BlockingCollection<(SendOrPostCallback Callback, object State, ManualResetEventSlim Done)> _queue = new();
        private readonly Thread _thread;
        private bool _exitRequested;

        private WindowsFormsSynchronizationContext(Thread thread)
        {
            _thread = thread;
        }

        /// <summary>
        /// The context of the calling thread, installed as its SynchronizationContext on first use
        /// unless the thread already has another one.
        /// </summary>
        internal static WindowsFormsSynchronizationContext InstallIfNeeded()
        {
            if (_threadContext is null)
            {
                _threadContext = new WindowsFormsSynchronizationContext(Thread.CurrentThread);
                if (Current is null or WindowsFormsSynchronizationContext)
                {
                    SetSynchronizationContext(_threadContext);
                }
                Application.Register(_threadContext);
            }
            return _threadContext;
        }

        internal bool IsOwnThread => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Add((d, state, null));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsOwnThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            _queue.Add((d, state, done));
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Ends the loop at its next turn; work posted before then still runs.
        /// </summary>
        internal void RequestExit()
        {
            _exitRequested = true;
            _queue.Add((null, null, null));
        }

        /// <summary>
        /// Runs posted work on this thread until RequestExit. An exception from a posted callback
        /// goes to Application.ThreadException when it has a handler, else it ends the loop.
        /// </summary>
        internal void RunLoop()
        {
            _exitRequested = false;
            while (!_exitRequested)
            {
                var item = _queue.Take();
                if (item.Callback is null)
                {
                    continue;
                }
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e) when (Application.OnThreadException(e))
                {
                }
                finally
                {
                    item.Done?.Set();
                }
            }
        }
    }
}
