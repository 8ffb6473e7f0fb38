using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Cooperative chunking primitives for CPU-bound Improver work. Large jobs
    /// yield once per slice instead of running the whole batch in one go.
    /// Task.Yield keeps the caller's synchronization context.
    /// </summary>
    internal static class PlaylistImproverChunking
    {
        /// <summary>
        /// Runs action for each zero-based index and yields after every complete
        /// itemsPerSlice boundary except a final completed count. Returns false
        /// when cancellation is requested.
        /// </summary>
        public static async Task<bool> ForEachAsync(
            int count,
            System.Action<int> action,
            CancellationToken ctok,
            int itemsPerSlice,
            System.Action<double> observeStretch = null)
        {
            if (count < 0) throw new System.ArgumentOutOfRangeException(nameof(count));
            if (itemsPerSlice <= 0) throw new System.ArgumentOutOfRangeException(nameof(itemsPerSlice));
            if (action is null) throw new System.ArgumentNullException(nameof(action));
            // A token already cancelled returns false before any action runs, even when count is
            // zero.
            if (ctok.IsCancellationRequested) return false;

            var stretch = Stopwatch.StartNew();
            for (var i = 0; i < count; i++)
            {
                if (ctok.IsCancellationRequested)
                {
                    observeStretch?.Invoke(stretch.Elapsed.TotalMilliseconds);
                    return false;
                }

                action(i);
                var completed = i + 1;
                // The yield check skips the last item, so 512 items in slices of 256 yield once,
                // after item 256, not again at the end.
                if (completed < count && completed % itemsPerSlice == 0)
                {
                    // Each stretch reports the time since the last resume, which is the longest
                    // the caller's thread runs without yielding.
                    observeStretch?.Invoke(stretch.Elapsed.TotalMilliseconds);
                    if (ctok.IsCancellationRequested) return false;
                    await Task.Yield();
                    // Cancellation is checked again after the yield because the token may flip
                    // while the continuation waits.
                    if (ctok.IsCancellationRequested) return false;
                    stretch.Restart();
                }
            }
            observeStretch?.Invoke(stretch.Elapsed.TotalMilliseconds);
            // A cancel that lands during the last action still makes the result false.
            return !ctok.IsCancellationRequested;
        }
    }
}
