using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
// Snapshot of the managed heap taken after a garbage collection.
internal readonly struct GcSnapshot
{
	public readonly long Index;                  // GC ordinal
	public readonly long Skipped;                // GCs missed since the previous snapshot
	public readonly double PauseTimePercentage;  // fraction of time spent paused in GC
	public readonly long TotalPauseMs;           // cumulative pause time across all GCs
	public readonly long HeapSizeBytes;          // managed heap size at GC end
	public readonly long TotalCommittedBytes;    // committed memory
	public readonly long FragmentedBytes;        // free space inside held segments
	public readonly GenInfo[] Generations;       // per-generation size before/after and fragmentation after

	public GcSnapshot(in GCMemoryInfo info, long skipped)
	{
		Index = info.Index;
		Skipped = skipped;
		PauseTimePercentage = info.PauseTimePercentage;
		TotalPauseMs = (long)GC.GetTotalPauseDuration().TotalMilliseconds;
		HeapSizeBytes = info.HeapSizeBytes;
		TotalCommittedBytes = info.TotalCommittedBytes;
		FragmentedBytes = info.FragmentedBytes;
		var gens = info.GenerationInfo;
		Generations = new GenInfo[gens.Length];
		for (int i = 0; i < gens.Length; i++)
			Generations[i] = new GenInfo(gens[i].SizeBeforeBytes, gens[i].SizeAfterBytes, gens[i].FragmentationAfterBytes);
	}

	public readonly struct GenInfo
	{
		public readonly long SizeBeforeBytes;        // generation size at GC start
		public readonly long SizeAfterBytes;         // generation size at GC end
		public readonly long FragmentationAfterBytes; // free space inside the generation after GC

		public GenInfo(long before, long after, long frag)
		{
			SizeBeforeBytes = before;
			SizeAfterBytes = after;
			FragmentationAfterBytes = frag;
		}
	}
}

// Listens to the runtime's GC heap-stats events and hands a snapshot of every
// collection to the library's memory logging.
internal sealed class GcHeapStatsListener : EventListener
{
	private readonly Func<Library> _getLibrary;

	private long _lastGcIndex;

	private GcHeapStatsListener(Func<Library> getLibrary)
	{
		_getLibrary = getLibrary;
	}

	internal static void Start(Func<Library> getLibrary)
	{
		// Constructed and never disposed: the listener lives for the process lifetime.
		new GcHeapStatsListener(getLibrary);
	}

	protected override void OnEventSourceCreated(EventSource source)
	{
		// Only the runtime's own provider is enabled. Every other event source stays off.
		if (source.Name == "Microsoft-Windows-DotNETRuntime")
			EnableEvents(source, EventLevel.Informational, (EventKeywords)1);
	}

	protected override void OnEventWritten(EventWrittenEventArgs ev)
	{
		// Ignores every other event. Payloads below version 2 are skipped.
		if (ev.EventId != 4)
			return;
		if (ev.Version < 2)
			return;

		var lib = _getLibrary();
		if (lib == null)
			return;
		if (!lib.IsMemoryLoggingEnabled)
		{
			// Reset so a toggle ON triggers a fresh first snapshot.
			Volatile.Write(ref _lastGcIndex, 0);
			return;
		}

		// Heap figures come from the latest collection's memory info, not from the event payload.
		// A failure drops this report.
		GCMemoryInfo b;
		try { b = GC.GetGCMemoryInfo(); }
		catch { return; }

		long idx = b.Index;
		// Only report each GC once, even if events are delivered concurrently.
		long observed;
		do
		{
			observed = Volatile.Read(ref _lastGcIndex);
			// An index at or below the last one seen is a duplicate or an out-of-order event, so
			// it is dropped. The loop retries only when another thread advanced the index first.
			if (idx <= observed)
				return;
		}
		while (Interlocked.CompareExchange(ref _lastGcIndex, idx, observed) != observed);

		// No previous index means this is the first snapshot, so nothing counts as skipped.
		long skipped = observed == 0 ? 0 : idx - observed - 1;

		// Example: last reported index 10, current index 13, so 2 collections count as skipped.
		GcSnapshot snap;
		try
		{
			snap = new GcSnapshot(b, skipped);
			// Log on the thread pool rather than on the event dispatch thread.
			ThreadPool.QueueUserWorkItem(_ => lib.LogGcMemoryReport(snap));
		}
		catch { /* a malformed event must not kill the event dispatch thread */ }
	}
}

// On-demand process-wide reclaim: a blocking, compacting gen2 collection,
// followed on Linux by glibc's malloc_trim to hand freed pages back to the OS.
internal static class GcCompactor
{
	[DllImport("libc.so.6", EntryPoint = "malloc_trim")]
	private static extern int MallocTrim(IntPtr pad);

	// Single-process GC + compaction + glibc heap trim.
	public static Result CompactAndTrim()
	{
		// Process values are cached until Refresh, so each reading is refreshed first.
		using (var p = Process.GetCurrentProcess())
		{
			p.Refresh();
			long wsBefore = p.WorkingSet64;
			long heapBefore = _SafeHeapBytes();

			var pauseBefore = GC.GetTotalPauseDuration();
			// Gen2 + blocking + compacting.
			GC.Collect(2, GCCollectionMode.Aggressive, true, true);

			int trimmed = 0;
			// malloc_trim is called only on Linux. If the call throws, Trimmed stays 0 and the
			// collection result is still returned.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				try
				{
					trimmed = MallocTrim(IntPtr.Zero);
				}
				catch
				{
				}
			}

			// Diff the before/after pause totals so the measurement covers this call only.
			var pausedMs = (GC.GetTotalPauseDuration() - pauseBefore).TotalMilliseconds;

			// Refreshes again so the after-values reflect the collection and the trim.
			p.Refresh();

			return new Result(
				wsBefore, p.WorkingSet64,
				heapBefore, _SafeHeapBytes(),
				pausedMs,
				trimmed
			);
		}
	}

	/// <summary>
	/// Returns 0 instead of throwing, so a failed reading shows as zero in the result.
	/// </summary>
	private static long _SafeHeapBytes()
	{
		try { return GC.GetGCMemoryInfo().HeapSizeBytes; }
		catch { return 0; }
	}

	internal readonly struct Result
	{
		public readonly long WorkingSetBeforeBytes;
		public readonly long WorkingSetAfterBytes;
		public readonly long HeapBeforeBytes;
		public readonly long HeapAfterBytes;
		public readonly double PauseMs;
		public readonly int Trimmed;

		public Result(long wsBefore, long wsAfter, long heapBefore, long heapAfter, double pauseMs, int trimmed)
		{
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
