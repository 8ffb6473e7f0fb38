/*
 * Runs callbacks on a capped set of background worker threads that share one FIFO queue guarded by
 * a single lock. QueueUserWorkItem enqueues an item and pulses the lock. It starts a new worker
 * only when no worker is idle and fewer than MaxThreads exist. Workers wait on the lock, dequeue
 * an item, run its callback outside the lock, and exit after 10 seconds with nothing queued. In
 * debug mode each item records a stack trace and sits in an in-progress list while it runs, which
 * DumpDebugStats prints with wait and run times. Long-running items skip the queue and get a
 * dedicated thread each.
 */
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Process-wide infrastructure for managing threads and thread pool.
/// 
/// This is generally better than the built-in thread pool because it allows
/// debugging cases when the thread pool is starved or deadlocked, providing
/// facilities to identify where each worker thread 
/// </summary>
public static class ThreadUtil
{
    /// <summary>
    /// Single monitor for the queue, both thread counters, the in-progress list and debug-mode
    /// switching; workers Monitor.Wait on it and producers Monitor.Pulse it.
    /// </summary>
    static object __lock = new object();
    static Queue<_WorkItem> __work = new Queue<_WorkItem>();

    /// <summary>
    /// Counts workers currently blocked in Monitor.Wait; QueueUserWorkItem reads it to decide
    /// whether a new thread is needed.
    /// </summary>
    static int __idlethreadcount = 0;
    /// <summary>
    /// Counts live queue workers; raised before a worker starts and lowered by the worker itself
    /// when it retires on idle timeout.
    /// </summary>
    static int __threadcount = 0;

    static bool __debugmode = false;
    public static bool DebugMode
    {
        get => __debugmode;
        set
        {
            try
            {
                lock (__lock)
                {
                    // Setting the value it already has returns early, so the banner is logged only
                    // on a real change.
                    if (__debugmode == value) return;
                    __debugmode = value;
                    if (__debugmode == true) Locked_StartDebugMode();
                    else Locked_EndDebugMode();
                }
            }
            catch(Exception e)
            {
                // Any exception from the switch or from logging the banner is logged here and does
                // not leave the setter.
                Base.Log.WriteException("ThreadUtil.DebugMode", e);
            }
        }
    }
    static void Locked_StartDebugMode() 
    {
        Base.Log.WriteWarning("----------------------------------------------");
        Base.Log.WriteWarning("Threadpool debugging is enabled");
        Base.Log.WriteWarning("----------------------------------------------");
    }
    static void Locked_EndDebugMode() 
    {
        Base.Log.WriteWarning("----------------------------------------------");
        Base.Log.WriteWarning("Threadpool debugging is disabled");
        Base.Log.WriteWarning("----------------------------------------------");
    }

    /// <summary>
    /// Returns null when debug mode is off, so callers can pass the result as an optional stack
    /// trace without paying for a capture.
    /// </summary>
    public static string GetStackTraceIfDebugMode()
    {
        if (__debugmode == false) return null;
        return GetStackTrace();
    }
    
    // Uses StackFrame.GetMethod() to format thread stack traces for diagnostics.
    // Only called from debug/stats paths; trimming may remove method metadata but
    // basic names are still available.
    [RequiresUnreferencedCode("Uses StackFrame.GetMethod() to format thread stack traces for diagnostics. Only called from debug/stats paths; trimming may remove method metadata but basic names are still available.")]
    public static string GetStackTrace()
    {
        // The true argument asks for file and line info; frames where that is unavailable are
        // printed as class.method only.
        var st = new System.Diagnostics.StackTrace(true);
        var sb = new System.Text.StringBuilder();
            
        foreach (var frame in st.GetFrames())
        {
            var fileName = frame.GetFileName();
            int? lineNumber = frame.GetFileLineNumber();
            var className = frame.GetMethod().DeclaringType.FullName;
            var methodName = frame.GetMethod().Name;
            // Drops every frame whose method name contains GetStackTrace, which removes this
            // method and GetStackTraceIfDebugMode from the output.
            if (methodName.Contains("GetStackTrace")) continue;

            if (fileName != null) 
                sb.AppendLine($"{className}.{methodName} in {fileName}:{lineNumber}");
            else
                sb.AppendLine($"{className}.{methodName}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Applies only to queue workers; threads from QueueUserWorkItemLongRunning are not counted.
    /// </summary>
    const int MaxThreads = 100;

    /// <summary>
    /// Dumps out a bunch of debugging information.
    /// This is only relevant if DebugMode is active.
    /// </summary>
    public static void DumpDebugStats()
    {
        // Items enter __inprogress only when debug mode was on at dequeue, so with it off there is
        // nothing to print.
        if (__debugmode == false) return;

        lock(__lock)
        {
            if (__inprogress.Count > 0)
            {
                Base.Log.WriteDebug("---[ ThreadPool Stats ]--------------------------------------------------------------");
                foreach (var item in __inprogress)
                {
                    var waittime = item.WaitTimer.ElapsedMilliseconds;
                    // -1 is printed when an item has no run timer.
                    var runtime = item.RunTimer == null ? -1 : item.RunTimer.ElapsedMilliseconds;
                    if (item.Name != null) Base.Log.WriteDebug("          Name: " + item.Name);
                    Base.Log.WriteDebug("         State: " + item.State);
                    Base.Log.WriteDebug($"      Wait(ms): {waittime}");
                    Base.Log.WriteDebug($"       Run(ms): {runtime}");
                    if (item.StackTrace != null) {
                        Base.Log.WriteDebug($"         Stack:");
                        // The stored trace has one frame per line, so each frame becomes its own
                        // indented log line.
                        foreach (var l in item.StackTrace.Split('\n')) 
                            Base.Log.WriteDebug("             " + l);
                    }
                }
                Base.Log.WriteDebug("--------------------------------------------------------------------------");
            }
        }
    }

    /// <summary>
    /// Callback and Args are what runs; the other fields are diagnostics. WaitTimer starts at
    /// enqueue and stops at dequeue, and RunTimer starts at dequeue.
    /// </summary>
    private class _WorkItem
    {
        public WaitCallback Callback;
        public object Args;
        public string Name;
        public string State;
        public System.Diagnostics.Stopwatch WaitTimer;
        public System.Diagnostics.Stopwatch RunTimer;
        public string StackTrace;
    }
    /// <summary>
    /// Items that are running now and were dequeued while debug mode was on; guarded by __lock.
    /// </summary>
    static List<_WorkItem> __inprogress = new();

    static void _WorkerThread()
    {
        while (true)
        {
            // check if we have work, wait if not
            _WorkItem item;
            // Debug mode is read once per pass, so an item added to __inprogress is also removed
            // from it even if the mode changes while it runs.
            bool debugmode = __debugmode;
            lock (__lock)
            {
                while (__work.Count == 0)
                {
                    __idlethreadcount++;
                    // Wait releases the lock for up to 10 seconds. The idle count is raised around
                    // the wait so producers see this thread as available and pulse instead of
                    // spawning.
                    bool ok = Monitor.Wait(__lock, 10000);
                    __idlethreadcount--;
                    // A timeout with an empty queue retires the thread. A timeout that races with
                    // new work loops on and takes the item. The decrement runs under the lock, so
                    // __threadcount stays equal to the number of live workers.
                    if (ok==false && __work.Count==0)
                    {
                        __threadcount--;
                        return;
                    }
                }

                item = __work.Dequeue();
                {
                    item.State = "Running";
                    item.WaitTimer.Stop();
                    item.RunTimer.Start();
                    if (debugmode) __inprogress.Add(item);
                }
            }

            // The callback runs outside the lock, so producers and other workers are not held up
            // while it runs.
            _DoWorkItem(item);

            lock (__lock)
            {
                if (debugmode) __inprogress.Remove(item);
            }
        }
    }

    static void _DoWorkItem(_WorkItem item)
    {
        item.Callback(item.Args);
    }

    public static void QueueUserWorkItem(WaitCallback cb, object o, string name = null, string stacktrace = null)
    {
        lock (__lock)
        {
            // A worker is spawned only when none is idle. For example, with 3 workers all busy a
            // 4th starts and picks this item up. At MaxThreads the item is still queued and waits
            // for a busy worker, and the caller's stack is logged.
            if (__idlethreadcount == 0)
            {
                if (__threadcount < MaxThreads)
                {
                    __threadcount++;
                    var t = new Thread(_WorkerThread) { IsBackground = true, Name = "Worker (" + __threadcount.ToString() + ")" };
                    t.Start();
                }
                else
                {
                    Base.Log.WriteError("Warning: Work item is being delayed because thread pool has reached max (" + MaxThreads.ToString() + ") threads @" + GetStackTrace());
                }
            }
            // An explicit stacktrace argument wins; otherwise a trace is captured only in debug
            // mode.
            __work.Enqueue(new _WorkItem { Callback = cb, Args = o, StackTrace = stacktrace ?? GetStackTraceIfDebugMode(), Name = name, State = "Waiting", WaitTimer = System.Diagnostics.Stopwatch.StartNew(), RunTimer = new System.Diagnostics.Stopwatch() });
            // Pulse wakes one waiting worker. If none is waiting, a new or busy worker still finds
            // the item, because workers check Count before they wait.
            Monitor.Pulse(__lock);
        }
    }

    public static void QueueUserWorkItem(WaitCallback cb, string name = null, string stacktrace = null) => QueueUserWorkItem(cb, o: null, name: name, stacktrace: stacktrace);

    public static void QueueUserWorkItemLongRunning(WaitCallback cb, string name = null, string stacktrace = null) => QueueUserWorkItemLongRunning(cb, o: null, name: name, stacktrace: stacktrace);
    public static void QueueUserWorkItemLongRunning(WaitCallback cb, object o, string name = null, string stacktrace = null)
    {
        var name_part = name == null ? "" : " '" + name + "'";
        // Each call gets its own background thread, outside the cap and the counters. For example,
        // name "sync" gives the thread name "LongWorker 'sync'".
        var t = new Thread((x) => { cb(x); }) { IsBackground = true, Name = "LongWorker" + name_part };
        t.Start(o);
    }
}
