/*
 * Models one playback telemetry record and converts it both ways between a loosely typed object
 * and a JDictionary. Parse reads the scalar fields and collects the ranges list into
 * TelemetryRange start/end pairs. ToJson writes the fields back and leaves out null optional ones.
 */
namespace Zalsabex.Zenvenex
{
	using System;
	using System.Collections.Generic;
	using Base;
	using Zalsabex.JSONExtensions;

	public class TelemetryRange
	{
		public int Start { get; set; }
		public int End { get; set; }
	}

	public class TelemetryEvent
	{
		public string? UserId { get; set; }
		public string? Format { get; set; }
		public string? TrackId { get; set; }
		public DateTime StartedAt { get; set; }
		public DateTime? EndedAt { get; set; }
		public int Duration { get; set; }
		public List<TelemetryRange> Ranges { get; set; } = new List<TelemetryRange>();
		public int CurrentRangeStart { get; set; }

		public static TelemetryEvent? Parse(object? o)
		{
			if (o == null) return null;

			var ranges = new List<TelemetryRange>();
			// Any exception while reading ranges is swallowed, and the ranges added before it are
			// kept. If the third entry throws, the event keeps the first two, and the remaining
			// fields are still parsed.
			try
			{
				var l = o.GetList("ranges");
				if (l != null)
				{
					foreach (object? r in l)
					{
						ranges.Add(new TelemetryRange
						{
							Start = r.GetInt("start"),
							End = r.GetInt("end")
						});
					}
				}
			}
			catch {}

			return new TelemetryEvent
			{
				UserId = o.GetOptString("userId"),
				Format = o.GetOptString("format"),
				TrackId = o.GetOptString("trackId"),
				StartedAt = o.GetDateTime("startedAt"),
				EndedAt = o.GetOptDateTime("endedAt"),
				Duration = o.GetInt("duration"),
				Ranges = ranges,
				CurrentRangeStart = o.GetOptInt("currentRangeStart") ?? 0
			};
		}

		public object ToJson()
		{
			var o = new JDictionary();
			if (UserId != null) o["userId"] = UserId;
			if (Format != null) o["format"] = Format;
			if (TrackId != null) o["trackId"] = TrackId;
			o["startedAt"] = StartedAt;
			if (EndedAt.HasValue) o["endedAt"] = EndedAt;
			o["duration"] = Duration;

			// Ranges is always written, as an empty array when the list is empty, so the key is
			// present even with no ranges.
			var rl = new JDictionary[Ranges.Count];
			for (int i = 0; i < Ranges.Count; i++)
			{
				rl[i] = new JDictionary
				{
					["start"] = Ranges[i].Start,
					["end"] = Ranges[i].End
				};
			}
			o["ranges"] = rl;

			return o;
		}
	}
}
