using System.Collections.Concurrent;

namespace Eldelin
{
    /// <summary>
    /// Counts named events per category for the life of the process and traces each one with its
    /// running count.
    /// </summary>
    public static class Stats
    {
        static readonly ConcurrentDictionary<(string category, string name), long> _counts = new();

        public static void ReportEvent(string category, string name)
        {
            long count = _counts.AddOrUpdate((category, name), 1, (_, n) => n + 1);
            Debug.WriteTrace("[stats] " + category + ": " + name + " (" + count + ")");
        }
    }
}
