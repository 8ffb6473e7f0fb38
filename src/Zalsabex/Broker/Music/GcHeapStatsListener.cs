using System;
using System.Diagnostics.Tracing;
using System.Runtime.InteropServices;
using System.Threading;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music {
    /// <summary>
    /// Listens for .NET runtime GC heap-stats events and pushes a <see cref="GcSnapshot"/>
    /// into <see cref="Library"/> for asynchronous logging.
    /// </summary>
    internal sealed class GcHeapStatsListener : EventListener {
        /// <summary>
        /// Keyword 0x1 selects the GC event group on the runtime event source.
        /// </summary>
        private const EventKeywords GcKeyword = (EventKeywords)0x1;
        private const int GcHeapStatsEventId = 4;

        private readonly Func<Library> _getLibrary;
        private long _lastGcIndex;

        private GcHeapStatsListener(Func<Library> getLibrary) {
            _getLibrary = getLibrary;
        }

        /// <summary>
        /// Creates the listener and registers for GC events.
        /// </summary>
        internal static void Start(Func<Library> getLibrary) {
            // Constructor subscribes to GC events; instance is otherwise unused.
            _ = new GcHeapStatsListener(getLibrary);
        }

        /// <summary>
        /// Enables the GC keyword on Microsoft-Windows-DotNETRuntime.  Called
        /// automatically for each new EventSource instance.
        /// </summary>
        protected override void OnEventSourceCreated(EventSource source) {
            if (source.Name == "Microsoft-Windows-DotNETRuntime") {
                // Informational level is needed for the heap-stats event to be raised at all.
                EnableEvents(
                    source,
                    EventLevel.Informational,
                    GcKeyword);
            }
        }

        /// <summary>
        /// Handles GC heap-stats events (version 2 and later).
        /// </summary>
        protected override void OnEventWritten(EventWrittenEventArgs ev) {
            // Older payload versions are ignored, so only version 2 and later reach the snapshot
            // path.
            if (ev.EventId != GcHeapStatsEventId || ev.Version < 2) {
                return;
            }

            // The library may not exist yet or may be gone; events arriving then are dropped.
            var lib = _getLibrary();
            if (lib is null) {
                return;
            }

            // Fast-path: skip all work when reporting is off.
            //
            // Reset the floor when reporting is off so re-enabling captures the next GC rather
            // than going stale relative to a long-ago baseline.
            if (!lib.IsMemoryLoggingEnabled) {
                // Zero is below any real GC index, so the first event after re-enabling always
                // passes the dedup check.
                Volatile.Write(ref _lastGcIndex, 0);
                return;
            }

            GCMemoryInfo gcInfo;
            try {
                gcInfo = GC.GetGCMemoryInfo();
            }
            catch {
                // GetGCMemoryInfo can throw in edge cases (e.g., during process shutdown)
                return;
            }
            // GC indices only grow, so comparing them against the last-seen index is enough to
            // order events from concurrent callbacks.
            var index = gcInfo.Index;

            // Dedup: claim ownership of emitting for this GC index via a CAS on the last-seen
            // index. If our index doesn't advance past the prior value, it was already handled.
            long priorIndex;
            // Retry when another thread moves the floor between our read and the swap; exactly one
            // thread wins each new index, so each GC is logged at most once.
            do {
                priorIndex = Volatile.Read(ref _lastGcIndex);
                if (index <= priorIndex) {
                    return;
                }
            }
            while (Interlocked.CompareExchange(ref _lastGcIndex, index, priorIndex) != priorIndex);

            // Specify 0 for the first event: nothing is known about collections that happened
            // before we started listening.
            var gcsSinceLastGen2Gc = priorIndex == 0 ? 0 : index - priorIndex - 1L;

            GcSnapshot snap;
            // Any failure building or queueing the snapshot is swallowed so the runtime event
            // callback never throws.
            try {
                // The snapshot is built here because the work item runs later, and gcInfo is
                // passed by reference without copying it into the closure.
                snap = new GcSnapshot(in gcInfo, gcsSinceLastGen2Gc);

                // Enqueue onto a thread-pool thread so the event path stays short.
                ThreadPool.QueueUserWorkItem(_ => lib.LogGcMemoryReport(snap));
            }
            catch {
            }
        }
    }

    public static class LoadHelper {
        public static NullDateValue ConvertOptionalDate(Eldelin.Msg.Common.DateTime dt) {
            return dt is null ? NullDateValue.Empty : dt.ToNullDateValue();
        }

        public static readonly Guid[] EmptyGuids = Array.Empty<Guid>();
        public static readonly string[] EmptyStrings = Array.Empty<string>();
        public static readonly long[] EmptyLongs = Array.Empty<long>();
        public static readonly NullDateValue[] EmptyNullDateValues = Array.Empty<NullDateValue>();
        public static readonly Sooid[] EmptySooids = Array.Empty<Sooid>();
        public static readonly Eldelin.Msg.Metadata.Part[] EmptyParts = Array.Empty<Eldelin.Msg.Metadata.Part>();
    }

    /// <summary>
    /// Performs stop-the-world gen2 GC followed by <c>malloc_trim(0)</c> to return freed native
    /// heap pages to the OS. The managed GC alone does not return freed native heap pages to
    /// the system; without the trim step, the kernel's RSS accounting stays at its peak even
    /// after much of the .NET heap is freed.
    /// </summary>
    internal static class GcCompactor {

        /// <summary>
        /// glibc's malloc_trim hook. Returns 1 if any memory was released to the kernel, 0
        /// otherwise. Linux-only; throws on platforms without the symbol, which is caught and
        /// ignored by <see cref="CompactAndTrim"/>.
        /// </summary>
        [DllImport("libc.so.6", EntryPoint = "malloc_trim")]
        private static extern int MallocTrim(IntPtr pad);

        public static Result CompactAndTrim() {
            using var proc = System.Diagnostics.Process.GetCurrentProcess();
            proc.Refresh();

            var wsBefore = proc.WorkingSet64;
            var heapBefore = _SafeHeapBytes();

            // Tally how long the compaction blocks managed threads.
            var pauseBefore = System.GC.GetTotalPauseDuration();
            // Blocking aggressive compaction stops managed threads; the pause duration around it
            // measures that stall.
            System.GC.Collect(generation: 2, mode: System.GCCollectionMode.Aggressive,
                              blocking: true, compacting: true);

            // Return freed pages to the OS. Done after the GC so the trim sees the post-collect
            // heap layout and can release as much as possible.
            //
            // glibc only; skipped (and the result reports 0) on other platforms.
            int trimmed = 0;
            // The platform check keeps the P/Invoke from running where there is no glibc; the
            // catch handles Linux builds that lack the symbol.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
                try {
                    trimmed = MallocTrim(IntPtr.Zero);
                }
                catch {
                    // libc not present (Alpine/musl) or symbol missing — soft-fail.
                }
            }

            var pauseMs = (System.GC.GetTotalPauseDuration() - pauseBefore).TotalMilliseconds;

            // The process object caches its counters, so it must be refreshed again to read the
            // working set after the trim.
            proc.Refresh();
            return new Result(
                wsBefore,
                proc.WorkingSet64,
                heapBefore,
                _SafeHeapBytes(),
                pauseMs,
                trimmed);
        }

        /// <summary>
        /// <see cref="GC.GetGCMemoryInfo"/> can throw in degenerate cases (e.g., during process
        /// shutdown when GC stats are no longer available). Returns 0 on failure.
        /// </summary>
        private static long _SafeHeapBytes() {
            try {
                GCMemoryInfo info = GC.GetGCMemoryInfo();
                return info.HeapSizeBytes;
            }
            catch {
                // Zero here means the heap size could not be read, not an empty heap.
                return 0;
            }
        }

        internal readonly struct Result {
            public readonly long WorkingSetBeforeBytes;
            public readonly long WorkingSetAfterBytes;
            public readonly long HeapBeforeBytes;
            public readonly long HeapAfterBytes;
            public readonly double PauseMs;
            public readonly int Trimmed;

            public Result(
                long wsBefore, long wsAfter, long heapBefore, long heapAfter,
                double pauseMs, int trimmed) {
                WorkingSetBeforeBytes = wsBefore;
                WorkingSetAfterBytes = wsAfter;
                HeapBeforeBytes = heapBefore;
                HeapAfterBytes = heapAfter;
                PauseMs = pauseMs;
                Trimmed = trimmed;
            }
        }
    }
}
