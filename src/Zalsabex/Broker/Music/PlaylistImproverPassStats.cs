/*
 * Measures wall time, allocated bytes and the longest synchronous stretch of a playlist improver
 * pass and writes them to the performance log. An instance built from a Playlist acts at pass
 * level: it owns a summary and logs it on Dispose. An instance built with a phase name and a
 * parent acts at phase level: on Dispose it copies its counters into the parent's metrics for that
 * phase. Updates to the shared fields happen under _sync, since phases report into the pass they
 * belong to.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Music;

public sealed class PlaylistImproverPassStats : IDisposable
{
    static readonly Zalsabex.Logging.Logger PerfLog = new(prefixes: ["music/improver", "perf"]);

    readonly string _phase;
    readonly PlaylistImproverPassStats? _passStats;
    readonly PlaylistImproverTimingSummary? _summary;
    /// <summary>
    /// These start when the object is constructed, so each measurement runs from construction to
    /// Dispose.
    /// </summary>
    readonly Stopwatch _wall = Stopwatch.StartNew();
    readonly Stopwatch _stretch = Stopwatch.StartNew();
    readonly long _allocated = GC.GetTotalAllocatedBytes();
    readonly object _sync = new();

    /// <summary>
    /// A phase-level instance starts as "faulted" and only Complete turns it into "completed"; the
    /// pass-level constructor switches to "running" instead.
    /// </summary>
    public string Outcome = "faulted";
    public double LongestSyncMs;
    public string LongestSyncPhase = "unmeasured";
    public double LibraryMs;
    public int TranslateBatches;
    public double TranslateNetworkSumMs;
    public double TranslateWallMs;
    public int TranslateMaxInFlight;
    public double TrackLiteMs;
    public double ResultBuildMs;
    public int ImprovedItems;
    public int ExposedRows;

    public static void WriteReused(string playlistId, long itemsVersion, bool revalidationStarted)
    {
        PerfLog.WriteInfo($"playlist_id={playlistId} items_version={itemsVersion} outcome=reused revalidation_started={revalidationStarted.ToString().ToLowerInvariant()}");
    }

    public PlaylistImproverPassStats(Playlist playlist, int sequence, string? reason)
    {
        _phase = "pass_start";
        _summary = new()
        {
            PlaylistId = playlist.PlaylistId.ToString(),
            Sequence = sequence,
            Items = playlist.Items.Count,
            Reason = reason ?? string.Empty,
        };
        Outcome = "running";
    }

    public PlaylistImproverPassStats(string phase, PlaylistImproverPassStats passStats)
    {
        _phase = phase;
        _passStats = passStats;
    }

    public void Pause()
    {
        // Only the pass-level instance records the paused stretch itself; a phase-level instance
        // just discards the time.
        if (_passStats == null)
            ObserveStretch(_stretch.Elapsed.TotalMilliseconds, _phase);
        _stretch.Reset();
    }

    public void Resume() => _stretch.Restart();

    public void ObserveStretch(double ms, string phase = "unlabelled")
    {
        lock (_sync)
        {
            // Only a strictly longer stretch replaces the record, so on a tie the earlier phase
            // label is kept.
            if (ms <= LongestSyncMs) return;
            LongestSyncMs = ms;
            LongestSyncPhase = phase;
        }
    }

    public async Task<bool> ForEachChunkAsync(int count, Action<int> action, CancellationToken ctok,
        string phase, int itemsPerSlice = 256, Action<double>? observeStretch = null)
    {
        // Each slice's duration goes to ObserveStretch under the given phase label and then to the
        // optional callback.
        var completed = await PlaylistImproverChunking.ForEachAsync(count, action, ctok, itemsPerSlice,
            ms => { ObserveStretch(ms, phase); observeStretch?.Invoke(ms); });
        if (!completed)
            PerfLog.WriteInfo("cancelled while processing owner-thread slices: " + phase);
        return completed;
    }

    public void SetDistinctTrackIds(int count)
    {
        // A phase-level instance has no summary and forwards the count to its pass.
        if (_passStats != null)
        {
            _passStats.SetDistinctTrackIds(count);
            return;
        }
        lock (_sync)
            _summary!.DistinctTrackIds = count;
    }

    public void Complete()
    {
        // Each mode completes only from its own starting outcome, so "superseded" or a merged
        // phase outcome is never overwritten.
        if (_summary != null && Outcome == "running")
            Outcome = "completed";
        else if (_summary == null && Outcome == "faulted")
            Outcome = "completed";
    }
    public void Supersede() => Outcome = "superseded";

    public void Dispose()
    {
        _stretch.Stop();
        var wallMs = _wall.Elapsed.TotalMilliseconds;
        var allocatedBytes = GC.GetTotalAllocatedBytes() - _allocated;
        if (_passStats != null)
        {
            _passStats.RecordImprover(_phase, this, wallMs, allocatedBytes);
            return;
        }
        _summary!.WallMs = wallMs;
        _summary.AllocatedBytes = allocatedBytes;
        _summary.LongestSyncMs = LongestSyncMs;
        _summary.LongestSyncPhase = LongestSyncPhase;
        // A pass that is still "running" at disposal never called Complete, so it is logged as
        // "failed".
        _summary.Outcome = Outcome == "running" ? "failed" : Outcome;
        PerfLog.WriteInfo(_summary.Format());
    }

    void RecordImprover(string phase, PlaylistImproverPassStats stats, double wallMs, long allocatedBytes)
    {
        lock (_sync)
        {
            var metrics = phase switch
            {
                "MatchUnavailable" => _summary!.MatchUnavailable,
                "MatchToLibrary" => _summary!.MatchToLibrary,
                "RemoveDuplicates"  => _summary!.RemoveDuplicates ,
                "UpgradeQuality" => _summary!.UpgradeQuality ,
                _ => (PlaylistImproverTimingMetrics?)null,
            };
            // Unrecognised phase names return here, so their longest stretch and outcome are not
            // merged into the pass either.
            if (metrics == null) return;
            metrics.WallMs = wallMs;
            metrics.AllocatedBytes = allocatedBytes;
            metrics.ImprovedItems = stats.ImprovedItems;
            metrics.ExposedRows = stats.ExposedRows;
            metrics.LibraryMs = stats.LibraryMs;
            metrics.TranslateBatches = stats.TranslateBatches;
            metrics.TranslateNetworkSumMs = stats.TranslateNetworkSumMs;
            metrics.TranslateWallMs = stats.TranslateWallMs;
            metrics.TranslateMaxInFlight = stats.TranslateMaxInFlight;
            metrics.TrackLiteMs = stats.TrackLiteMs;
            metrics.ResultBuildMs = stats.ResultBuildMs;
            if (stats.LongestSyncMs > LongestSyncMs)
            {
                LongestSyncMs = stats.LongestSyncMs;
                LongestSyncPhase = stats.LongestSyncPhase;
            }
            // Only the first phase outcome that is not "completed" is kept: a "superseded" phase
            // leaves the pass "superseded", and Complete then leaves it that way.
            if (stats.Outcome != "completed" && Outcome == "running")
                Outcome = stats.Outcome;
        }
    }
}
