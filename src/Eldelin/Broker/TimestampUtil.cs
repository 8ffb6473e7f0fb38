/*
 * Timestamps are UTC DateTime ticks. Update keeps a stored value strictly increasing: it jumps to
 * now, or adds one tick when the clock has not passed it (ts 1000, now 1000 → 1001).
 */
using System;
using Base;
using Zalsabex.Broker;
using Zalsabex;

namespace Eldelin.Broker
{
	public static class TimestampUtil
	{
		public static DateTime ToUtcDateTime(long ts)
		{
			return new DateTime(ts, DateTimeKind.Utc);
		}

		public static long Update(ref long ts)
		{
			var now = Get();

			if (now > ts)
			{
				ts = now;
			}
			else
			{
				ts += 1;
			}
			return ts;
		}

		public static long Get()
		{
			return RealTime.UtcNow.Ticks;
		}
	}
}
