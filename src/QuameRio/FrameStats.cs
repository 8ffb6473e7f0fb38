using System;

namespace QuameRio
{
    /// <summary>
    /// cumulative GC facts (counts, pause, total allocation) taken at one moment.
    /// </summary>
    public struct GcSnapshot
    {
        public int Gen0;
        public int Gen1;
        public int Gen2;
        public double PauseMs;
        public long AllocatedBytes;

        public static GcSnapshot Take()
        {
            return new GcSnapshot {
                Gen0 = GC.CollectionCount(0),
                Gen1 = GC.CollectionCount(1),
                Gen2 = GC.CollectionCount(2),
                PauseMs = GC.GetTotalPauseDuration().TotalMilliseconds,
                AllocatedBytes = GC.GetTotalAllocatedBytes()
            };
        }
    }

    /// <summary>
    /// fixed-capacity ring of frame samples: recording is seven array stores and
    /// allocates nothing. summaries copy the live prefix into a preallocated scratch buffer.
    /// </summary>
    public sealed class FrameStats
    {
        private readonly double[] _interval, _update, _render, _total, _alloc, _batches, _forced, _scratch;
        private int _next, _count;

        public FrameStats(int capacity)
        {
            _interval = new double[capacity];
            _update = new double[capacity];
            _render = new double[capacity];
            _total = new double[capacity];
            _alloc = new double[capacity];
            _batches = new double[capacity];
            _forced = new double[capacity];
            _scratch = new double[capacity];
        }

        public int Capacity => _interval.Length;
        public int Count => _count;

        public void Record(in FrameSample s)
        {
            // _next is the slot to overwrite; once the ring is full it points at the oldest
            // sample.
            int i = _next;
            _interval[i] = s.IntervalMs;
            _update[i] = s.UpdateMs;
            _render[i] = s.RenderMs;
            _total[i] = s.TotalMs;
            _alloc[i] = s.AllocBytes;
            _batches[i] = s.Batches;
            // Stored as 1 or 0 so Forced can count it with CountOver(…, 0).
            _forced[i] = s.Forced ? 1 : 0;
            // Wraps to 0 after the last slot, so a capacity of 4 writes slots 0,1,2,3,0,... and
            // the oldest sample is lost.
            _next = (i + 1) % _interval.Length;
            // Count stops at capacity, so summaries cover at most the last Capacity frames.
            if (_count < _interval.Length) _count++;
        }

        public void Reset()
        {
            // Only the indices reset; stale values stay in the arrays but Values never reads past
            // _count.
            _next = 0;
            _count = 0;
        }

        public MetricSummary Interval => FrameStatsMath.Summarize(Values(_interval), _scratch);
        public MetricSummary Update   => FrameStatsMath.Summarize(Values(_update), _scratch);
        public MetricSummary Render   => FrameStatsMath.Summarize(Values(_render), _scratch);
        public MetricSummary Total    => FrameStatsMath.Summarize(Values(_total), _scratch);
        public MetricSummary Alloc    => FrameStatsMath.Summarize(Values(_alloc), _scratch);
        public MetricSummary Batches  => FrameStatsMath.Summarize(Values(_batches), _scratch);

        public int IntervalsOver(double ms) => FrameStatsMath.CountOver(Values(_interval), ms);
        public int TotalsOver(double ms) => FrameStatsMath.CountOver(Values(_total), ms);
        /// <summary>
        /// NaN intervals are the first draw and idle gaps that Interval chose not to count.
        /// </summary>
        public int IdleGaps => FrameStatsMath.CountNaN(Values(_interval));
        public int Forced => FrameStatsMath.CountOver(Values(_forced), 0);

        /// <summary>
        /// Slots are read in storage order, not time order; the summaries sort or count, so order
        /// does not matter to them.
        /// </summary>
        private ReadOnlySpan<double> Values(double[] a) => new ReadOnlySpan<double>(a, 0, _count);
    }

    /// <summary>
    /// pure math behind <see cref="FrameStats"/>, kept separate so the cases that
    /// matter (NaN gap frames, idle passes, percentile indexing) are testable
    /// without constructing a display.
    /// </summary>
    public static class FrameStatsMath
    {
        /// <summary>
        /// a frame interval longer than this, whose draw began after an idle pass
        /// (nothing ready, nothing forced) was already running, is the wait for the
        /// next display frame, not time spent computing one.
        /// </summary>
        public const double IdleGapMs = 250.0;

        /// <summary>
        /// the interval to record for a draw that began at <paramref name="nowTicks"/>,
        /// given the previous draw, when the pass in between found nothing to do.
        /// NaN for the first draw (no previous), the whole span when it is short or no
        /// empty pass came between, otherwise the time since the empty pass ended if that
        /// alone exceeds <see cref="IdleGapMs"/>, else NaN.
        /// </summary>
        public static double Interval(long previousTicks, long emptyPassEndTicks, long nowTicks, long ticksPerSecond)
        {
            // A previous tick of 0 is read as no previous draw.
            if (previousTicks == 0) return double.NaN;
            // Ticks to milliseconds: 500,000 ticks at 10,000,000 per second gives 50 ms.
            double spanMs = ((double)(nowTicks - previousTicks)) * 1000.0 / ticksPerSecond;
            // A short span, or no empty pass after the previous draw, is recorded whole even if an
            // idle pass ran in it.
            if (emptyPassEndTicks <= previousTicks || spanMs <= IdleGapMs) return spanMs;
            // Only the time after the empty pass ended counts; a 1000 ms span with the empty pass
            // ending 900 ms before now gives 900 ms.
            double b = ((double)(nowTicks - emptyPassEndTicks)) * 1000.0 / ticksPerSecond;
            // A remainder of at most 250 ms gives NaN, so that frame drops out of summaries but
            // counts in IdleGaps.
            return b <= IdleGapMs ? double.NaN : b;
        }

        /// <summary>
        /// selects the non-NaN entries of <paramref name="values"/>, sorts them in
        /// place, and reads nearest-rank percentiles from the ascending result.
        /// </summary>
        public static MetricSummary Summarize(ReadOnlySpan<double> values, Span<double> scratch)
        {
            // The scratch buffer must hold at least values.Length entries; FrameStats sizes it to
            // the capacity.
            int n = 0;
            double sum = 0;
            foreach (double v in values)
            {
                if (double.IsNaN(v)) continue;
                scratch[n++] = v;
                sum += v;
            }
            // With no non-NaN value, every field of the result is zero, not NaN.
            if (n == 0) return default;
            var s = scratch.Slice(0, n);
            // Sorting scratch leaves the ring arrays in their recorded order.
            s.Sort();
            return new MetricSummary {
                Count = n,
                Mean = sum / n,
                P50 = NearestRank(s, 0.50),
                P95 = NearestRank(s, 0.95),
                P99 = NearestRank(s, 0.99),
                Max = s[n - 1]
            };
        }

        /// <summary>
        /// nearest-rank percentile of an ascending span.
        /// </summary>
        public static double NearestRank(ReadOnlySpan<double> sorted, double p)
        {
            // With 20 values, P95 gives rank ceil(19.0) = 19, so the 19th smallest, index 18.
            int rank = (int)Math.Ceiling(p * sorted.Length);
            // The clamp makes p = 0 read the smallest value and stops rounding from going past the
            // largest.
            return sorted[Math.Clamp(rank, 1, sorted.Length) - 1];
        }

        public static int CountOver(ReadOnlySpan<double> values, double threshold)
        {
            int n = 0;
            // NaN compares false, so gap frames never count as over a threshold.
            foreach (double v in values) if (v > threshold) n++;
            return n;
        }

        public static int CountNaN(ReadOnlySpan<double> values)
        {
            int n = 0;
            foreach (double v in values) if (double.IsNaN(v)) n++;
            return n;
        }
    }
}
