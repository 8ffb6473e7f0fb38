/*
 * Supports directory scans with per-event log budgets, a status string built from a scan's outcome
 * flags, an exception for invalid paths and the settings record for one storage directory.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

using Base.IO;
using Zalsabex.FileSystem;
using Zalsabex.Logging;
using Zalsabex.BitsManagement;

using CalriRio;

namespace Zalsabex.Storage;


/// <summary>
/// Keeps three independent counters, one each for failures, retries and lineage finishes, each
/// updated atomically so concurrent scan threads can share one budget.
/// </summary>
internal sealed class ScanLogBudget
{
    private const long MaxDetailedLogs = 10;

    private long _failureSequence;
    private long _retrySequence;
    private long _lineageFinishSequence;

    public long FailureCount => Interlocked.Read(ref _failureSequence);
    public long RetryCount => Interlocked.Read(ref _retrySequence);
    public long LineageFinishCount => Interlocked.Read(ref _lineageFinishSequence);

    public ScanLogDecision NextFailure() => Next(ref _failureSequence);
    public ScanLogDecision NextRetry() => Next(ref _retrySequence);
    public ScanLogDecision NextLineageFinish() => Next(ref _lineageFinishSequence);

    /// <summary>
    /// The first 10 calls return Log, the 11th returns Suppress and every later call returns Skip;
    /// for example, the 12th failure is skipped.
    /// </summary>
    private static ScanLogDecision Next(ref long sequence)
    {
        long value = Interlocked.Increment(ref sequence);
        if (value <= MaxDetailedLogs) {
            return ScanLogDecision.Log;
        }

        return value == MaxDetailedLogs + 1 ? ScanLogDecision.Suppress : ScanLogDecision.Skip;
    }
}

internal static class ScanStatus
{
    /// <summary>
    /// Checks are ordered by precedence: a missing root wins over aborted, which wins over failed.
    /// A completed scan reports retry_pending while any retries are queued.
    /// </summary>
    public static string Get(bool completed, bool aborted, bool rootMissing, long queuedRetries)
    {
        if (rootMissing) {
            return "root_missing";
        }

        if (aborted) {
            return "aborted";
        }

        if (!completed) {
            return "failed";
        }

        return queuedRetries == 0 ? "completed" : "retry_pending";
    }
}

public class InvalidPathException : Exception
{
    public InvalidPathException() {}
}


public class DirectoryStorageConfig {
    public Guid UniqueId;
    public string DisplayName;

    public string LocationOnDisk;
    public bool IsDefaultMusicFolder;
    public bool IsAppFolder;

    /// <summary>
    /// Both lists start empty, so no patterns are ignored unless some are added.
    /// </summary>
    public IList<string> IgnorePatterns = new List<string>();
    public IList<string> IgnoreContains = new List<string>();

    public bool IgnoreItunes;
    public bool IgnorePlaylists;

    public StorageScanTrigger InitialScanTrigger = StorageScanTrigger.ScheduledWork;
}
