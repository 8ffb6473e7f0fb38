/*
 * Records wall-clock timings for named tasks. Start stores the UTC start time with
 * DateTime.MaxValue as the end, and Finish replaces that end with the current time, but only for a
 * task already started. Durations are read one at a time through the indexer or all together
 * through DurationInMsByTask, which ToString serializes to JSON. TotalElapsedInMs measures from
 * construction, and an unknown task name reads as 0.
 */
using System.Collections.Concurrent;

namespace PetitSearch
{
    public class PerformanceTrace
    {
        private readonly DateTime traceStartTime;
        private readonly ConcurrentDictionary<string, Tuple<DateTime, DateTime>> startAndEndTimeByTask = new();

        public PerformanceTrace()
        {
            traceStartTime = DateTime.UtcNow;
        }

        public long this[string taskName] => GetTimeSpanTotalMilliseconds(taskName);

        private long GetTimeSpanTotalMilliseconds(string taskName)
        {
            if (!startAndEndTimeByTask.TryGetValue(taskName, out var entry))
            {
                return 0;
            }

            // A task started but not finished still has MaxValue as its end, so it reads as a very
            // large duration rather than 0.
            return (long)(entry.Item2 - entry.Item1).TotalMilliseconds;
        }

        public static PerformanceTrace Start()
        {
            return new PerformanceTrace();
        }

        public void Start(string taskName)
        {
            // Starting the same name again overwrites its entry and restarts its timing.
            startAndEndTimeByTask[taskName] = Tuple.Create(DateTime.UtcNow, DateTime.MaxValue);
        }

        public void Finish(string taskName)
        {
            if (!startAndEndTimeByTask.TryGetValue(taskName, out var entry))
            {
                return;
            }

            startAndEndTimeByTask[taskName] = Tuple.Create(entry.Item1, DateTime.UtcNow);
        }

        public long TotalElapsedInMs => (long)(DateTime.UtcNow - traceStartTime).TotalMilliseconds;
        public Dictionary<string, long> DurationInMsByTask => startAndEndTimeByTask.ToDictionary(x => x.Key, x => GetTimeSpanTotalMilliseconds(x.Key));

        public override string ToString()
        {
            return System.Text.Json.JsonSerializer.Serialize(DurationInMsByTask);
        }
    }
}
