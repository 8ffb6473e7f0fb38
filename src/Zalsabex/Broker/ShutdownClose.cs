namespace Zalsabex.Broker {

    /// <summary>
    /// Bounded synchronous close of an analytics session controller on shutdown. The close runs
    /// first; the final flush then gets at most a short grace before the caller moves on.
    ///
    /// <para>
    /// A slow or failed close or flush is tolerated and never throws: it is logged, and lost
    /// analytics is acceptable.
    /// </para>
    /// </summary>
    internal sealed class ShutdownClose {

        public static readonly System.TimeSpan FlushBound = System.TimeSpan.FromSeconds(3);

        private readonly System.Action _close;
        private readonly System.Func<System.Threading.Tasks.Task> _flush;
        private readonly System.TimeSpan _bound;
        /// <summary>
        /// This is set once, in the finally of the first Run, and never reset.
        /// </summary>
        private readonly System.Threading.ManualResetEventSlim _done = new System.Threading.ManualResetEventSlim();
        private int _ran;

        public ShutdownClose(System.Action close,
                             System.Func<System.Threading.Tasks.Task> flush,
                             System.TimeSpan? bound = null) {
            _close = close;
            _flush = flush;
            // A null bound falls back to FlushBound of 3 seconds. So with the default, one Run
            // call blocks for about the close time plus at most 3 s.
            _bound = bound ?? FlushBound;
        }

        /// <summary>
        /// Runs the close on this caller, then starts the flush on a thread-pool task and waits for it
        /// for at most the configured bound. A flush that outlives the bound simply continues in the
        /// background. Idempotent: a second call just waits.
        /// </summary>
        public void Run() {
            // Only the first caller runs the close and flush. A later caller waits on _done for at
            // most the same bound and returns once the first run has finished or given up.
            if (System.Threading.Interlocked.Exchange(ref _ran, 1) != 0) {
                _done.Wait(_bound);
                return;
            }

            try {
                try {
                    // The close runs before the flush starts, so the flush sees the state left by
                    // the close. A failed close is logged and the flush is still attempted.
                    _close();
                } catch (System.Exception e) {
                    Base.Log.WriteException("[analytics] shutdown close failed", e);
                }

                try {
                    // Waiting on the task rethrows a fault that happens within the bound, and it
                    // is logged below. After the bound, the flush keeps running unobserved and Run
                    // returns.
                    System.Threading.Tasks.Task.Run(_flush).Wait(_bound);
                } catch (System.Exception e) {
                    Base.Log.WriteException("[analytics] shutdown flush failed", e);
                }
            } finally {
                // Always release later callers so they do not each sit out the full bound.
                _done.Set();
            }
        }
    }
}
