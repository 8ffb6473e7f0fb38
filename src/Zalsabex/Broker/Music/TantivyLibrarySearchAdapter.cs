/*
 * Opens seven Tantivy-backed corpus engines (albums, tracks, works, performers, genres, labels,
 * tags) under one base directory, optionally sharing one spelling corrector, and runs background
 * maintenance for them. Flush reports from OnFlushCompleted go into a MaintenanceSchedule under
 * _maintenanceLock, and a one-shot timer is then armed for the schedule's next due time. The timer
 * starts at most one MaintenanceLoop task, which takes due spelling rebuilds and segment
 * compactions until none is due and then re-arms the timer. A rebuild sums spelling counts from
 * all corpora into the shared corrector. Dispose sets _shuttingDown, stops the timer, waits
 * briefly for the loop, then disposes the engines.
 */
using System.Diagnostics;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Search.PetitSearch;
using Zalsabex.Search.PetitSearch.SpellingCorrection;
using Zalsabex.Search.Tantivy;

namespace Zalsabex.Broker.Music;

/// <summary>
/// Library search engine implementation using Tantivy for index/search operations.
/// </summary>
public class TantivyLibrarySearchAdapter : LibrarySearchEngineAdapter
{
    /// <summary>
    /// One shared <see cref="PetitSpellingCorrector"/> across all seven corpus
    /// engines; <c>null</c> when spelling correction is off.
    /// </summary>
    internal PetitSpellingCorrector SpellingCorrector => spellingCorrector;

    /// <summary>
    /// Assigned only in the constructor, and every rebuild path checks it for null before use.
    /// </summary>
    private readonly PetitSpellingCorrector spellingCorrector;

    /// <summary>
    /// Last loop task started. Dispose reads it under the lock and waits on it.
    /// </summary>
    private Task? _maintenanceTask;
    /// <summary>
    /// Set and cleared only under _maintenanceLock, so timer ticks that arrive while a loop runs
    /// never start a second loop.
    /// </summary>
    private bool _loopRunning;
    /// <summary>
    /// Volatile because the loop and compaction read it outside the lock so they can stop between
    /// steps.
    /// </summary>
    private volatile bool _shuttingDown;

    /// <summary>
    /// Current time fed to the schedule. Unless one is injected, it is milliseconds since system
    /// start, which never jumps with wall-clock changes.
    /// </summary>
    private readonly Func<TimeSpan> _clock;
    /// <summary>
    /// Flush history and due times. It is read or changed only while _maintenanceLock is held.
    /// </summary>
    private readonly MaintenanceSchedule _schedule;

    /// <summary>
    /// Created disarmed with no period. ArmMaintenanceTimer sets each single firing.
    /// </summary>
    private readonly Timer _maintenanceTimer;

    /// <summary>
    /// BITS switch, <c>true</c> by default: a large-change rebuild runs the
    /// reclaim step after it.
    /// </summary>
    private const string ReclaimAfterRebuildBit = "zalsabex.broker.search.spelling_rebuild_reclaim";

    /// <summary>
    /// Reclaim step run after a large-change rebuild; <c>null</c> when the switch is off.
    /// </summary>
    private readonly Func<GcCompactor.Result>? _reclaim;

    /// <summary>
    /// BITS setting (fraction, 0.01–1.0) for background segment compaction:
    /// segments whose deleted-document fraction crosses it are rewritten.
    /// </summary>
    private const string CompactDeadRatioBit = "zalsabex.broker.search.tantivy.compact_dead_ratio";

    /// <summary>
    /// Used when the setting is absent.
    /// </summary>
    private const double DefaultCompactDeadRatio = 0.15;

    /// <summary>
    /// The setting clamped into range, e.g. 0 becomes 0.01, 5 becomes 1.0, and a missing setting
    /// gives 0.15.
    /// </summary>
    private readonly double _compactDeadRatio;

    /// <param name="indexBasePath">
    /// Library segment store; defaults to the local application data directory.
    /// </param>
    /// <param name="useSpellingCorrection">Off by default.</param>
    public TantivyLibrarySearchAdapter(string? indexBasePath = null, bool useSpellingCorrection = false)
        : this(indexBasePath, useSpellingCorrection, SpellingRebuildPolicy.Default, null,
            Bits.Get(ReclaimAfterRebuildBit).GetBool(true) ? GcCompactor.CompactAndTrim : null)
    {
    }

    // Serializes schedule bookkeeping and shutdown.
    private readonly object _maintenanceLock = new();

    internal TantivyLibrarySearchAdapter(
        string? indexBasePath, bool useSpellingCorrection, SpellingRebuildPolicy rebuildPolicy,
        Func<TimeSpan>? clock, Func<GcCompactor.Result>? reclaim)
    {
        UseSpellingCorrection = useSpellingCorrection;
        // Environment.TickCount64 counts milliseconds, so 90,000 ticks become a TimeSpan of 90
        // seconds.
        _clock = clock ?? (() => TimeSpan.FromMilliseconds(Environment.TickCount64));
        _compactDeadRatio = Math.Clamp(
            Bits.Get(CompactDeadRatioBit).GetDouble(DefaultCompactDeadRatio), 0.01, 1.0);
        _reclaim = reclaim;

        indexBasePath ??= Path.Combine(Zalsabex.AppEnvironment.GetLocalApplicationDataDirectory(), "SearchIndex", "tantivy");

        if (useSpellingCorrection)
        {
            // A single instance is handed to every engine below, so one rebuild refreshes
            // correction for all corpora.
            spellingCorrector = new PetitSpellingCorrector("shared");
        }

        // If any engine or the startup rebuild throws, Dispose releases the engines already
        // opened. It copes with the unset timer and unassigned fields through its null-conditional
        // calls.
        try
        {
            _albumIndex = new TantivySearchEngine<LibraryAlbumDocument>(useMmap: true, Path.Combine(indexBasePath, "albums"), spellingCorrector);
            _trackIndex = new TantivySearchEngine<LibraryTrackDocument>(useMmap: true, Path.Combine(indexBasePath, "tracks"), spellingCorrector);
            _workIndex = new TantivySearchEngine<LibraryWorkDocument>(useMmap: true, Path.Combine(indexBasePath, "works"), spellingCorrector);
            _performerIndex = new TantivySearchEngine<LibraryPerformerDocument>(useMmap: true, Path.Combine(indexBasePath, "performers"), spellingCorrector);
            _genreIndex = new TantivySearchEngine<LibraryGenreDocument>(useMmap: true, Path.Combine(indexBasePath, "genres"), spellingCorrector);
            _labelIndex = new TantivySearchEngine<LibraryLabelDocument>(useMmap: true, Path.Combine(indexBasePath, "labels"), spellingCorrector);
            _tagIndex = new TantivySearchEngine<LibraryTagDocument>(useMmap: true, Path.Combine(indexBasePath, "tags"), spellingCorrector);

            if (spellingCorrector != null)
            {
                // The synchronous startup rebuild never reclaims afterwards, and it runs before
                // the schedule exists.
                TimedSpellingRebuild("startup", reclaimAfter: false);
            }
        }
        catch
        {
            Dispose();
            throw;
        }

        // The schedule starts from the current clock and the timer starts disarmed, so nothing
        // runs until the first flush is reported.
        _schedule = new MaintenanceSchedule(rebuildPolicy, _clock());
        _maintenanceTimer = new Timer(_ => ScheduleMaintenance(), null, Timeout.Infinite, Timeout.Infinite);
    }

    public sealed override void OnFlushCompleted(int changedDocs)
    {
        lock (_maintenanceLock)
        {
            // After Dispose begins, flushes are ignored so the disposed timer is not re-armed.
            if (_shuttingDown)
            {
                return;
            }
            var now = _clock();
            _schedule.RecordFlush(now, changedDocs);
            ArmMaintenanceTimer(now);
            if (_schedule.SpellingDueAt is { } due)
            {
                Log.WriteTrace($"[search/spelling] flush changed {changedDocs} docs; rebuild due in {(due - now).TotalSeconds:F0}s");
            }
        }
    }

    /// <summary>
    /// Must be called with _maintenanceLock held. A schedule with nothing due disarms the timer. An
    /// overdue time fires it at once, e.g. due at 300s with now at 310s gives -10s, which becomes
    /// zero.
    /// </summary>
    private void ArmMaintenanceTimer(TimeSpan now)
    {
        if (_shuttingDown)
        {
            return;
        }
        if (_schedule.NextDueAt is not { } due)
        {
            _maintenanceTimer.Change(Timeout.Infinite, Timeout.Infinite);
            return;
        }
        var wait = due - now;
        _maintenanceTimer.Change(wait < TimeSpan.Zero ? TimeSpan.Zero : wait, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Timer callback. A tick that finds a loop already running is dropped, because that loop
    /// re-arms the timer when it exits.
    /// </summary>
    private void ScheduleMaintenance()
    {
        lock (_maintenanceLock)
        {
            if (_shuttingDown || _loopRunning)
            {
                return;
            }
            _loopRunning = true;
            _maintenanceTask = Task.Run(MaintenanceLoop);
        }
    }

    /// <summary>
    /// Takes due maintenance actions from the schedule until none is due: a
    /// spelling rebuild and/or a segment compaction per pass. Stops when the
    /// adapter shuts down.
    /// </summary>
    private void MaintenanceLoop()
    {
        while (true)
        {
            bool runSpelling, runCompaction;
            SpellingRebuildBatch batch;
            lock (_maintenanceLock)
            {
                // Both actions are taken under the lock but run outside it, so flush reports are
                // not blocked during a long rebuild or compaction.
                var now = _clock();
                runSpelling = _schedule.TryTakeSpelling(now, out batch);
                runCompaction = _schedule.TryTakeCompaction(now);
                // The loop exits only while holding the lock, so a flush arriving afterwards sees
                // _loopRunning false and its timer can start a new loop.
                if (_shuttingDown || (!runSpelling && !runCompaction))
                {
                    _loopRunning = false;
                    ArmMaintenanceTimer(now);
                    break;
                }
            }

            // A rebuild that saw disposal ends the loop without re-arming the timer. Other rebuild
            // outcomes fall through to compaction and the next pass.
            if (runSpelling && spellingCorrector is not null && RunScheduledSpellingRebuild(batch))
            {
                lock (_maintenanceLock)
                {
                    _loopRunning = false;
                }
                return;
            }
            // Compaction is skipped once shutdown has begun, even if it was taken from the
            // schedule in this pass.
            if (runCompaction && !_shuttingDown)
            {
                CompactAllCorpora();
            }
        }
    }

    /// <summary>
    /// Runs one scheduled rebuild and reports whether it observed adapter
    /// disposal. Other failures are logged.
    /// </summary>
    private bool RunScheduledSpellingRebuild(SpellingRebuildBatch batch)
    {
        // Only large-change rebuilds ask for the reclaim step. The batch fields go into the log
        // text.
        try
        {
            TimedSpellingRebuild(
                $"reason={batch.Reason} docs={batch.ChangedDocs} flushes={batch.Flushes} " +
                $"oldest={batch.OldestChangeAge.TotalSeconds:F0}s",
                reclaimAfter: batch.Reason == SpellingRebuildReason.LargeChange);
            return false;
        }
        catch (ObjectDisposedException)
        {
            return true;
        }
        catch (AggregateException ex)
            when (ex.InnerExceptions.All(e => e is ObjectDisposedException))
        {
            return true;
        }
        catch (Exception ex)
        {
            // Any other failure is logged and returns false, so the loop keeps running and later
            // rebuilds are retried.
            Log.WriteException("Spelling corrector rebuild failed", ex);
            return false;
        }
    }

    /// <summary>
    /// True only when both the corrector and a reclaim step exist.
    /// </summary>
    public override bool ReclaimsAfterLargeChange =>
        spellingCorrector is not null && _reclaim is not null;

    /// <param name="reclaimAfter">
    /// True only for large-change rebuilds. Ignored when no reclaim step is set.
    /// </param>
    private void TimedSpellingRebuild(string why, bool reclaimAfter)
    {
        var sw = Stopwatch.StartNew();
        // Counts allocations on the current thread only, so work done on other threads is not
        // included.
        var allocatedBefore = GC.GetAllocatedBytesForCurrentThread();
        var changed = false;
        long allocMb = 0;
        string reclaimText = "";
        try
        {
            changed = RebuildSpellingCorrectorFromAllCorpora();
            // Integer division rounds down to whole megabytes, e.g. 3,000,000 bytes gives 2MB.
            allocMb = (GC.GetAllocatedBytesForCurrentThread() - allocatedBefore) / 1_048_576;
            sw.Stop();
        }
        finally
        {
            // Runs in finally, so the reclaim still happens when the rebuild throws. The exception
            // then propagates and the info line is not written.
            if (reclaimAfter && _reclaim is not null && !_shuttingDown)
            {
                var r = _reclaim();
                reclaimText =
                    $", reclaim {r.WorkingSetBeforeBytes / 1_048_576}MB → {r.WorkingSetAfterBytes / 1_048_576}MB " +
                    $"(malloc_trim={r.Trimmed}, pause={r.PauseMs:F0}ms)";
            }
        }
        Log.WriteInfo($"[search/spelling] rebuild {why}: {(changed ? "rebuilt" : "unchanged")} in {sw.ElapsedMilliseconds}ms, " +
            $"managed alloc {allocMb}MB on this thread{reclaimText}");
    }

    private void CompactAllCorpora()
    {
        // Engines that do not support compaction become null here and are skipped.
        var engines = new (string Name, PetitSearch.ISupportsCompaction? Engine)[]
        {
            ("albums", _albumIndex as PetitSearch.ISupportsCompaction),
            ("tracks", _trackIndex as PetitSearch.ISupportsCompaction),
            ("works", _workIndex as PetitSearch.ISupportsCompaction),
            ("performers", _performerIndex as PetitSearch.ISupportsCompaction),
            ("genres", _genreIndex as PetitSearch.ISupportsCompaction),
            ("labels", _labelIndex as PetitSearch.ISupportsCompaction),
            ("tags", _tagIndex as PetitSearch.ISupportsCompaction),
        };
        var total = 0;
        foreach (var (name, engine) in engines)
        {
            // Checked before each engine, so shutdown stops compaction between corpora, not inside
            // one.
            if (_shuttingDown)
            {
                break;
            }
            if (engine is null)
            {
                continue;
            }
            try
            {
                // Sums the segment counts returned by each engine for the summary line.
                total += engine.Compact(_compactDeadRatio);
            }
            catch (ObjectDisposedException)
            {
                // Disposed during shutdown; nothing to do.
            }
            catch (Exception ex)
            {
                // A failure in one corpus is logged and the remaining corpora are still compacted.
                Log.WriteException($"[search/tantivy] tombstone compaction failed for {name}; " +
                    "any segments merged before the failure are kept, the rest are retried next pass", ex);
            }
        }
        // Passes that reclaim nothing write no log line.
        if (total > 0)
        {
            Log.WriteInfo($"[search/tantivy] tombstone compaction reclaimed {total} fragmented segment(s)");
        }
    }

    /// <summary>
    /// Rebuild the corrector's unigram and bigram maps from every corpus's
    /// spelling data, summing frequencies across corpora.
    /// </summary>
    private bool RebuildSpellingCorrectorFromAllCorpora()
    {
        var unigrams = new Dictionary<string, long>();
        var bigrams = new Dictionary<(string, string), long>();
        void Accumulate(IReadOnlyDictionary<string, long> u, IReadOnlyDictionary<(string, string), long> b)
        {
            // Counts for the same key add up across corpora and batches, e.g. a word seen 3 times
            // in albums and 5 in tracks ends at 8.
            foreach (var kv in u) unigrams[kv.Key] = (unigrams.TryGetValue(kv.Key, out var c) ? c : 0) + kv.Value;
            foreach (var kv in b) bigrams[kv.Key] = (bigrams.TryGetValue(kv.Key, out var c) ? c : 0) + kv.Value;
        }
        // These casts hold because the constructor assigns each field a TantivySearchEngine of the
        // matching document type.
        var albumIndex = (TantivySearchEngine<LibraryAlbumDocument>)_albumIndex;
        var trackIndex = (TantivySearchEngine<LibraryTrackDocument>)_trackIndex;
        var workIndex = (TantivySearchEngine<LibraryWorkDocument>)_workIndex;
        var performerIndex = (TantivySearchEngine<LibraryPerformerDocument>)_performerIndex;
        var genreIndex = (TantivySearchEngine<LibraryGenreDocument>)_genreIndex;
        var labelIndex = (TantivySearchEngine<LibraryLabelDocument>)_labelIndex;
        var tagIndex = (TantivySearchEngine<LibraryTagDocument>)_tagIndex;
        // Each corpus streams its spelling data in batches of 50,000, and every batch is folded
        // into the same two dictionaries.
        albumIndex.EnumerateSpellingDataBatched(50_000, Accumulate);
        trackIndex.EnumerateSpellingDataBatched(50_000, Accumulate);
        workIndex.EnumerateSpellingDataBatched(50_000, Accumulate);
        performerIndex.EnumerateSpellingDataBatched(50_000, Accumulate);
        genreIndex.EnumerateSpellingDataBatched(50_000, Accumulate);
        labelIndex.EnumerateSpellingDataBatched(50_000, Accumulate);
        tagIndex.EnumerateSpellingDataBatched(50_000, Accumulate);
        // The returned flag becomes "rebuilt" or "unchanged" in the rebuild log.
        return spellingCorrector!.BulkSeedSnapshot(unigrams, bigrams);
    }

    public override void Dispose()
    {
        Task? loop;
        // Setting the flag under the lock stops ScheduleMaintenance from starting a loop after the
        // task has been read.
        lock (_maintenanceLock)
        {
            _shuttingDown = true;
            loop = _maintenanceTask;
        }
        _maintenanceTimer?.Dispose();
        try
        {
            // After ten seconds the engines are disposed anyway. A loop still running then hits
            // ObjectDisposedException, which the rebuild and compaction paths treat as shutdown.
            loop?.Wait(TimeSpan.FromSeconds(10));
        }
        catch (AggregateException)
        {
        }

        (_albumIndex as IDisposable)?.Dispose();
        (_trackIndex as IDisposable)?.Dispose();
        (_workIndex as IDisposable)?.Dispose();
        (_performerIndex as IDisposable)?.Dispose();
        (_genreIndex as IDisposable)?.Dispose();
        (_labelIndex as IDisposable)?.Dispose();
        (_tagIndex as IDisposable)?.Dispose();
    }
}
