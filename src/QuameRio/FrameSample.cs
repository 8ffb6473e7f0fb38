namespace QuameRio
{
	/// <summary>The timings and counts of one rendered frame, as FrameStats records them.</summary>
	public readonly struct FrameSample
	{
		public double IntervalMs { get; init; }
		public double UpdateMs { get; init; }
		public double RenderMs { get; init; }
		public double TotalMs { get; init; }
		public long AllocBytes { get; init; }
		public int Batches { get; init; }
		public bool Forced { get; init; }
	}

	/// <summary>Count, mean and nearest-rank percentiles of one frame metric.</summary>
	public struct MetricSummary
	{
		public int Count;
		public double Mean;
		public double P50;
		public double P95;
		public double P99;
		public double Max;
	}
}
