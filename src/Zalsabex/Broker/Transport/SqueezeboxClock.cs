/*
 * Millisecond tick counter measured from when the class is first initialised, kept as 32-bit
 * values that can wrap, with helpers for future deadlines and wrap-aware differences.
 */
using System;

namespace Zalsabex.Broker.Transport
{
    public static class SqueezeboxClock
    {
        private static readonly DateTime _timebase = DateTime.UtcNow;

        public static uint Now
        {
            get { return (uint)(DateTime.UtcNow - _timebase).TotalMilliseconds; }
        }

        public static uint Future(uint ms)
        {
            return (uint)(Now + ms);
        }

        public static long TimeDiff(uint a, uint b)
        {
            long an = a, bn = b;
            // A small a with a large b counts a as having wrapped past b: a=10, b=0xFFFFFFF0
            // returns 25.
            if (an < 0x7fffffff && bn > 0x7fffffff)
                an += 0xffffffff;
            return an - bn;
        }
    }
}
