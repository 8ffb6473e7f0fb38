using System;

namespace Zalsabex.Broker.Streaming
{
	/// <summary>
	/// The periodic metadata refresh's phasing. Each user owns a fixed point inside the refresh
	/// interval, derived from a stable hash of the user id:
	///
	///     offset(userid) = StableHash(userid) mod interval
	///
	/// so refreshes are spread across the interval instead of all firing at once.
	/// </summary>
	internal static class RefreshPhase
	{
		/// <summary>
		/// FNV-1a over the userid's UTF-8 bytes, 64-bit. Deliberately not string.GetHashCode,
		/// which is randomized per process.
		/// </summary>
		public static ulong StableHash(string id)
		{
			// A null id is rejected here, before any hashing.
			ArgumentNullException.ThrowIfNull(id);

			// The FNV-1a 64-bit offset basis and prime; changing either moves every user's refresh
			// point.
			var hash = 14695981039346656037UL;
			foreach (var b in System.Text.Encoding.UTF8.GetBytes(id))
			{
				// Overflow wraps by design; unchecked keeps it so under a checked build.
				hash = unchecked(hash ^ b);
				hash = unchecked(hash * 1099511628211UL);
			}
			return hash;
		}

		/// <summary>
		/// The user's fixed point inside the refresh interval.
		/// Rejects a non-positive interval -- the modulus would be zero.
		/// </summary>
		public static TimeSpan OffsetFor(string userid, TimeSpan interval)
		{
			RequireUsableInterval(interval);
			// The hash is unsigned and the interval positive, so the offset lies in [0, interval).
			return TimeSpan.FromTicks((long)(StableHash(userid) % (ulong)interval.Ticks));
		}

		private static void RequireUsableInterval(TimeSpan interval)
		{
			//87 600 hours (10 years) is far past any real refresh cadence.
			if (interval.Ticks <= 0 || interval > TimeSpan.FromHours(Phasing.MaxIntervalHours))
			{
				throw new ArgumentOutOfRangeException(nameof(interval), interval,
						$"refresh interval must be positive and no longer than {Phasing.MaxIntervalHours} hours");
			}
		}

		/// <summary>
		/// The phased clock as an immutable value a whole scan holds, so the bucket the scan
		/// started under cannot drift with the clock. Interval and Offset are captured once
		/// at construction.
		/// </summary>
		public sealed class Phasing
		{
			//10-year upper bound, same as RequireUsableInterval above, surfaced as a named
			//source so callers clamp from here.
			public const int MinIntervalHours = 1;
			/// <summary>
			/// Keeps interval ticks and offsets well inside the range DateTime can represent.
			/// </summary>
			public const int MaxIntervalHours = 87_600;
			public readonly TimeSpan Interval;
			public readonly TimeSpan Offset;

			/// <summary>
			/// Clamps the hours to the safe range before constructing the phasing, so a zero or
			/// negative hours value (or one past <see cref="MaxIntervalHours"/>) cannot fault.
			/// </summary>
			public static Phasing FromHours(int hours, string userid)
			=> new(TimeSpan.FromHours(Math.Clamp(hours, MinIntervalHours, MaxIntervalHours)), userid);

			public Phasing(TimeSpan interval, string userid)
			{
				RequireUsableInterval(interval);
				Interval = interval;
				// Offset is computed once here, so a scan keeps the same phase even if the
				// configured interval later changes.
				Offset = OffsetFor(userid, interval);
			}

			/// <summary>
			/// The start of the interval utcnow falls in: (utcnow - Offset) floored to Interval, plus
			/// Offset.
			///
			/// Throws ArgumentOutOfRangeException on an instant earlier than Offset: its phased start
			/// would precede DateTime.MinValue.
			/// </summary>
			public DateTime BucketStart(DateTime utcnow)
			{
				var shifted = utcnow.Ticks - Offset.Ticks;
				if (shifted < 0)
				{
					throw new ArgumentOutOfRangeException(nameof(utcnow), utcnow,
							$"instant is inside the first refresh interval of the calendar; its phased bucket start would precede {nameof(DateTime)}.{nameof(DateTime.MinValue)}");
				}

				// Example: interval 24 h, offset 5 h, now 3 days 2 h, shifted 2 days 21 h, floored
				// to 2 days, plus 5 h gives 2 days 5 h.
				return new DateTime(shifted - shifted % Interval.Ticks + Offset.Ticks, DateTimeKind.Utc);
			}
		}
	}
}
