using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Phase timing for the library's mutation passes: Start and End bracket a named phase (phases
    /// nest and are matched by name, per thread), Run times an action; each finished phase is
    /// written to the trace log with its elapsed milliseconds.
    /// </summary>
    internal static class PTST
    {
        [ThreadStatic]
        static Dictionary<string, long> _started;

        public static void Start(string phase)
        {
            (_started ??= new Dictionary<string, long>())[phase] = Stopwatch.GetTimestamp();
        }

        public static void End(string phase)
        {
            if (_started == null || !_started.Remove(phase, out var start))
                return;
            Eldelin.Debug.WriteTrace("[ptst] {0}: {1:0.0} ms", phase, Stopwatch.GetElapsedTime(start).TotalMilliseconds);
        }

        public static void Run(string phase, Action action)
        {
            Start(phase);
            try
            {
                action();
            }
            finally
            {
                End(phase);
            }
        }
    }
}
