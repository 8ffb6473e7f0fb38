/*
 * Keeps a millisecond clock as uint counts measured from when _timebase is captured, with helpers
 * for deadlines and for differences that survive wraparound.
 */
using System;

namespace Eldelin.Broker.Transport
{
	public static class SqueezeboxClock
	{
		private static readonly DateTime _timebase = DateTime.UtcNow;

		public static uint Now
		{
			get
			{
				return ((uint)(DateTime.UtcNow - _timebase).TotalMilliseconds);
			}
		}

		public static uint Future(uint ms)
		{
			// The ulong sum is truncated back to uint, so deadlines wrap the same way Now does.
			return (uint)((ulong)SqueezeboxClock.Now + (ulong)ms);
		}

		public static long TimeDiff(uint a, uint b)
		{
			long num = (long)a;
			long num1 = (long)b;
			// Treats a as wrapped when a is low and b is high, e.g. a=10, b=4294967290 gives
			// 10+4294967295-4294967290 = 15.
			if (num < (long)2147483647 && num1 > (long)2147483647)
			{
				num = num + (long)4294967295;
			}
			return num - num1;
		}
	}
}
