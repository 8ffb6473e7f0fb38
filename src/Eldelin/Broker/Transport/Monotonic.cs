using System;
using System.Diagnostics;

namespace Eldelin.Broker.Transport
{
    public static class Monotonic
    {
        private static readonly Stopwatch _sw;
        private static readonly DateTime _base;

        static Monotonic()
        {
            // Stopwatch starts before the base is read, so elapsed time is measured from one fixed
            // moment.
            _sw = Stopwatch.StartNew();
            _base = DateTime.UtcNow;
        }

        // Backed by Stopwatch + fixed base instead of DateTime.UtcNow, so this
        // never goes backwards if the OS wall clock is adjusted by NTP.
        public static DateTime Now
        {
            get
            {
                // ElapsedTicks is in Stopwatch units, not TimeSpan ticks, so dividing by Frequency
                // converts to seconds.
                var elapsed = (double)_sw.ElapsedTicks / Stopwatch.Frequency;
                return _base.AddSeconds(elapsed);
            }
        }
    }
}
