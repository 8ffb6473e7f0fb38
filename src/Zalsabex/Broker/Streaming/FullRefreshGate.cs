using System;

namespace Zalsabex.Broker.Streaming
{
	/// <summary>
	/// Decides whether a full metadata refresh is due, from the time of the last scan and the
	/// refresh interval. When the schedule has scheduling enabled, the decision is left to it.
	/// </summary>
	internal sealed class FullRefreshGate
	{
		public FullRefreshGate(
				Func<DateTime?> watermark,
				Music.IMetadataRefreshSchedule schedule,
				Func<DateTime> now,
				Func<TimeSpan> interval)
		{
			ArgumentNullException.ThrowIfNull(watermark);
			ArgumentNullException.ThrowIfNull(schedule);
			ArgumentNullException.ThrowIfNull(now);
			ArgumentNullException.ThrowIfNull(interval);
			_watermark = watermark;
			_schedule = schedule;
			_now = now;
			_interval = interval;
		}

		private readonly Func<DateTime?> _watermark;
		private readonly Music.IMetadataRefreshSchedule _schedule;
		private readonly Func<DateTime> _now;
		private readonly Func<TimeSpan> _interval;

		/// <summary>
		/// A library never scanned counts as scanned at DateTime.MinValue, so it is always past
		/// due.
		/// </summary>
		public DateTime LastScanned => _watermark() ?? DateTime.MinValue;
		/// <summary>
		/// Positive once more than one interval has passed since the last scan.
		/// </summary>
		public TimeSpan TimePastDue => _now() - LastScanned - _interval();

		public bool IsDue()
		{
			var past_due = TimePastDue;
			// Without scheduling, due means strictly past due; exactly on time is not yet due.
			if (!_schedule.SchedulingEnabled) return past_due > TimeSpan.Zero;
			return _schedule.ShouldSchedule(past_due);
		}
	}
}
