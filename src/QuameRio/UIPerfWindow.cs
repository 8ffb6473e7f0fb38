using System.Globalization;

using Zendazo.Runtime;

namespace QuameRio;

/// <summary>
/// Pure window logic for the UI tracer, split out so it is unit-testable without
/// the timing loop: when a window closes (UIPerf.Poll) and how it is rendered.
/// </summary>
public static class UIPerfWindow
{
	/// <summary>Close after the window elapses, or once the engine has been quiet long enough.</summary>
	public static bool ShouldClose(long windowStart, long lastFrame, long now, long ticksPerSecond)
	{
		// Either condition closes the window; with 1000 ticks per second, a start 5000 ticks back
		// or a last frame 1000 ticks back both qualify.
		return now - windowStart >= (UIPerf.WindowSeconds * ticksPerSecond)
			|| now - lastFrame	 >= (UIPerf.QuietSeconds	* ticksPerSecond);
	}

	public static string Format(FrameStats f, double seconds, GcSnapshot start, GcSnapshot end, PerfCounts counts)
	{
		var interval	= f.Interval;
		var total		= f.Total;
		var paint		= f.Update;
		var render		= f.Render;
		var alloc		= f.Alloc;
		var batches		= f.Batches;
		var inv		    = CultureInfo.InvariantCulture;

		return string.Create(inv, $"[uiperf] {seconds:0.00}s {f.Count} frames ({f.IdleGaps} gaps, {f.Forced} forced)"
			+ $" | interval ms p50 {interval.P50:0.0} p95 {interval.P95:0.0} p99 {interval.P99:0.0} max {interval.Max:0.0}, >25ms {f.IntervalsOver(25)}, >50ms {f.IntervalsOver(50)}"
			+ $" | work ms p50 {total.P50:0.00} p95 {total.P95:0.00} p99 {total.P99:0.00} max {total.Max:0.00}, >16ms {f.TotalsOver(16)}"
			+ $" | update (incl. pre-vblank) ms p50 {paint.P50:0.00} p95 {paint.P95:0.00} max {paint.Max:0.00}"
			+ $" | render ms p50 {render.P50:0.00} p95 {render.P95:0.00}"
			+ $" | alloc KB/frame p50 {alloc.P50 / 1024:0.0} p95 {alloc.P95 / 1024:0.0} max {alloc.Max / 1024:0.0}, drawn frames {alloc.Mean * alloc.Count / 1048576:0.00} MB"
			// process spans the whole window, including allocations between frames.
			+ $", process {(end.AllocatedBytes - start.AllocatedBytes) / 1048576.0:0.00} MB"
			// GL calls per drawn frame, next to the allocations.
			+ $" | batches p50 {batches.P50:0} max {batches.Max:0}"
			+ $" | layer renders {counts.LayerRenders}, equation evals {counts.EquationEvaluations}, method calls {counts.MethodCalls}, timer callbacks {counts.TimerCallbacks}"
			+ $" | gc {end.Gen0 - start.Gen0}/{end.Gen1 - start.Gen1}/{end.Gen2 - start.Gen2}, pause {Pause(start, end)}");
	}

	private static string Pause(GcSnapshot start, GcSnapshot end)
	{
		var pause = end.PauseMs - start.PauseMs;

		// A zero pause is printed only when no collection ran in the window; zero alongside
		// collections shows "n/a".
		return pause != 0 || (end.Gen0, end.Gen1, end.Gen2) == (start.Gen0, start.Gen1, start.Gen2)
			? string.Create(CultureInfo.InvariantCulture, $"{pause:0.0} ms") : "n/a";
	}
}
