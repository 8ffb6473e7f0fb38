#nullable enable
using System.Collections.Concurrent;

namespace Zalsabex.Storage
{
    /// <summary>
    /// Decision for a per-file scan log line.
    /// </summary>
    internal enum ScanLogDecision
    {
        /// <summary>
        /// Each scanned file gets exactly one of these outcomes.
        /// </summary>
        Log,
        Suppress,
        Skip
    }
}
