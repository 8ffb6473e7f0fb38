using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Search.PetitSearch;
using Zalsabex.Search.PetitSearch.SpellingCorrection;
using Zalsabex.Search.Tantivy;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Search adapter using Tantivy (native Rust search engine).
    /// Supports persistent on-disk indexes and optional spelling correction.
    /// </summary>
    public class TantivyLibrarySearchAdapter : LibrarySearchEngineAdapter
    {
        private readonly PetitSpellingCorrector? spellingCorrector;

        // Background rebuild state. Flush callbacks are coalesced into a single background
        // rebuild loop so the calling thread never blocks on it.
        private Task? _rebuildTask;
        /// <summary>
        /// Guards _rebuildTask, _rebuildPending and the shutdown handoff in Dispose; _shuttingDown
        /// is volatile as well so the loop can poll it without taking the lock.
        /// </summary>
        private readonly object _rebuildLock = new();
        private bool _rebuildPending;
        private volatile bool _shuttingDown;

        // Per-corpus tombstone compaction — rides the same background thread as the
        // spelling-corrector rebuild, after the rebuild has drained. Each corpus is asked
        // to compact the segments whose dead-document ratio exceeds the threshold.
        private const string CompactDeadRatioBit = "zalsabex.broker.search.tantivy.compact_dead_ratio";
        private const double DefaultCompactDeadRatio = 0.15;
        private readonly double _compactDeadRatio;

        public TantivyLibrarySearchAdapter(string? indexBasePath = null, bool useSpellingCorrection = false)
        {
            UseSpellingCorrection = useSpellingCorrection;
            // A configured ratio outside 0.01 to 1.0 is clamped; for example 0 becomes 0.01 and
            // 2.5 becomes 1.0.
            _compactDeadRatio = Math.Clamp(Bits.Get(CompactDeadRatioBit).GetDouble(DefaultCompactDeadRatio), 0.01, 1.0);

            if (indexBasePath == null)
            {
                // With no path given, all seven indexes live under one shared per-user directory,
                // each in its own subfolder.
                indexBasePath = Path.Combine(Base.Utils.GetLocalApplicationDataDirectory(), "SearchIndex", "tantivy");
            }

            if (useSpellingCorrection)
            {
                var testGroup = SearchApiConverter.GetTestGroup();
                // Created before the engines because every engine takes the corrector in its
                // constructor.
                spellingCorrector = new PetitSpellingCorrector("shared", testGroup);
                SearchApiConverter.SetTestGroupAnalyticsOverride(testGroup);
            }

            try
            {
                // Use persistent index paths for each document type
                _albumIndex = new TantivySearchEngine<LibraryAlbumDocument>(true, Path.Combine(indexBasePath, "albums"), strictMatching: false, spellingCorrector: spellingCorrector);
                _trackIndex = new TantivySearchEngine<LibraryTrackDocument>(true, Path.Combine(indexBasePath, "tracks"), strictMatching: false, spellingCorrector: spellingCorrector);
                _workIndex = new TantivySearchEngine<LibraryWorkDocument>(true, Path.Combine(indexBasePath, "works"), strictMatching: false, spellingCorrector: spellingCorrector);
                _performerIndex = new TantivySearchEngine<LibraryPerformerDocument>(true, Path.Combine(indexBasePath, "performers"), strictMatching: true, spellingCorrector: spellingCorrector);
                _genreIndex = new TantivySearchEngine<LibraryGenreDocument>(true, Path.Combine(indexBasePath, "genres"), strictMatching: true, spellingCorrector: spellingCorrector);
                _labelIndex = new TantivySearchEngine<LibraryLabelDocument>(true, Path.Combine(indexBasePath, "labels"), strictMatching: true, spellingCorrector: spellingCorrector);
                _tagIndex = new TantivySearchEngine<LibraryTagDocument>(true, Path.Combine(indexBasePath, "tags"), strictMatching: true, spellingCorrector: spellingCorrector);

                // Perform batch rebuild after index loading to ensure spell-checking works
                if (spellingCorrector != null)
                {
                    // Runs synchronously on the constructor's thread, so construction waits until
                    // spelling data from all seven corpora has been read.
                    RebuildSpellingCorrectorFromAllCorpora();
                }
            }
            catch
            {
                // If one of the Tantivy engines (or the rebuild after loading) throws,
                // Dispose what was already constructed so their native handles and
                // file locks are released.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Called after each corpus flush; schedules the background spelling-corrector
        /// rebuild and segment compaction.
        /// </summary>
        public sealed override void OnFlushCompleted()
        {
            ScheduleMaintenance();
        }

        /// <summary>
        /// Coalesces flush callbacks. If a rebuild is already in-flight, mark "pending" so it
        /// runs again once the current one finishes — we don't want one rebuild per corpus type
        /// (7 types = 7 rebuilds) hammering the disk and Rust engines back to back.
        /// </summary>
        private void ScheduleMaintenance()
        {
            lock (_rebuildLock)
            {
                // Once Dispose has set the flag, no new maintenance task is started.
                if (_shuttingDown) return;

                // A task still running absorbs this flush; the loop reruns once instead of
                // starting a second task.
                if (_rebuildTask is { IsCompleted: false })
                {
                    _rebuildPending = true;
                    return;
                }

                _rebuildTask = Task.Run(MaintenanceLoop);
            }
        }

        /// <summary>
        /// Background maintenance: rebuild the spell corrector, then compact each corpus's
        /// fragmented segments. Loops while new flushes arrive mid-run so a swarm of
        /// changes doesn't queue 7 separate rebuilds, and bails out the whole loop the
        /// moment shutdown's native engine disposal races the callback.
        /// </summary>
        private void MaintenanceLoop()
        {
            while (!_shuttingDown)
            {
                try
                {
                    // With no corrector the loop goes straight to compaction.
                    if (spellingCorrector != null)
                        RebuildSpellingCorrectorFromAllCorpora();
                }
                catch (ObjectDisposedException)
                {
                    // Shutdown race — engines already torn down. Exit quietly.
                    break;
                }
                catch (AggregateException ae) when (ae.InnerExceptions.All(e => e is ObjectDisposedException))
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Don't loop forever on a non-recoverable failure (disk full, Rust engine
                    // wedged). The next real flush will retry.
                    Log.WriteException("Spelling corrector rebuild failed; loop aborting", ex);
                    break;
                }

                lock (_rebuildLock)
                {
                    // A flush arrived during the rebuild, so the rebuild repeats before compaction
                    // to include the new data.
                    if (_rebuildPending)
                    {
                        _rebuildPending = false;
                        continue;
                    }
                }

                // Compaction runs only once the rebuild loop has drained (no flush callback
                // pending): it mutates segments, so keeping it off the rebuild cadence means
                // the two can never contend for the same engine locks back to back.
                if (!_shuttingDown)
                    CompactAllCorpora();

                lock (_rebuildLock)
                {
                    // A flush arrived during compaction, so the whole cycle runs again; without
                    // this recheck that flush would get no rebuild, since ScheduleMaintenance saw
                    // a running task.
                    if (_rebuildPending)
                    {
                        _rebuildPending = false;
                        continue;
                    }
                }

                // Exits with no flush pending; the task then completes, and the next flush starts
                // a new one.
                break;
            }
        }

        private void CompactAllCorpora()
        {
            // An index that does not implement ISupportsCompaction yields null and is skipped.
            var corpora = new (string Name, ISupportsCompaction? Engine)[]
            {
                ("albums", _albumIndex as ISupportsCompaction),
                ("tracks", _trackIndex as ISupportsCompaction),
                ("works", _workIndex as ISupportsCompaction),
                ("performers", _performerIndex as ISupportsCompaction),
                ("genres", _genreIndex as ISupportsCompaction),
                ("labels", _labelIndex as ISupportsCompaction),
                ("tags", _tagIndex as ISupportsCompaction)
            };

            int total = 0;
            foreach (var (name, engine) in corpora)
            {
                if (_shuttingDown) break;
                if (engine == null) continue;

                try
                {
                    // Compact returns the number of segments it reclaimed; the sum is only logged.
                    total += engine.Compact(_compactDeadRatio);
                }
                catch (ObjectDisposedException)
                {
                    // Shutdown race — the engine was torn down between the flag check and
                    // the native call. Nothing to compact; the loop exits on its own.
                }
                catch (Exception ex)
                {
                    // Non-fatal: one corpus failing (wedged engine, disk pressure) must not
                    // stall the other corpora or kill the rebuild loop.
                    Log.WriteException($"[search/tantivy] tombstone compaction failed for {name}; any segments merged before the failure are kept, the rest are retried next pass", ex);
                }
            }

            if (total > 0)
                Log.WriteInfo($"[search/tantivy] tombstone compaction reclaimed {total} fragmented segment(s)");
        }

        private void RebuildSpellingCorrectorFromAllCorpora()
        {
            var unigrams = new System.Collections.Generic.Dictionary<string, long>();
            var bigrams = new System.Collections.Generic.Dictionary<(string, string), long>();

            // Direct casts, so this throws InvalidCastException if any index is not a Tantivy
            // engine.
            var album = (TantivySearchEngine<LibraryAlbumDocument>)_albumIndex;
            var track = (TantivySearchEngine<LibraryTrackDocument>)_trackIndex;
            var work = (TantivySearchEngine<LibraryWorkDocument>)_workIndex;
            var performer = (TantivySearchEngine<LibraryPerformerDocument>)_performerIndex;
            var genre = (TantivySearchEngine<LibraryGenreDocument>)_genreIndex;
            var label = (TantivySearchEngine<LibraryLabelDocument>)_labelIndex;
            var tag = (TantivySearchEngine<LibraryTagDocument>)_tagIndex;

            void Accumulate(
                System.Collections.Generic.IReadOnlyDictionary<string, long> uni,
                System.Collections.Generic.IReadOnlyDictionary<(string, string), long> big)
            {
                foreach (var kv in uni)
                {
                    // Counts are summed across corpora, so a word in both album and track data
                    // gets the total of both counts.
                    unigrams[kv.Key] = (unigrams.TryGetValue(kv.Key, out var existing) ? existing : 0) + kv.Value;
                }
                foreach (var kv in big)
                {
                    bigrams[kv.Key] = (bigrams.TryGetValue(kv.Key, out var existing) ? existing : 0) + kv.Value;
                }
            }

            // Corpora are read in turn, each in batches of 50,000 entries, into the shared
            // dictionaries.
            album.EnumerateSpellingDataBatched(batchSize: 50_000, Accumulate);
            track.EnumerateSpellingDataBatched(batchSize: 50_000, Accumulate);
            work.EnumerateSpellingDataBatched(batchSize: 50_000, Accumulate);
            performer.EnumerateSpellingDataBatched(batchSize: 50_000, Accumulate);
            genre.EnumerateSpellingDataBatched(batchSize: 50_000, Accumulate);
            label.EnumerateSpellingDataBatched(batchSize: 50_000, Accumulate);
            tag.EnumerateSpellingDataBatched(batchSize: 50_000, Accumulate);

            // Replaces the corrector's data in one call after all corpora are read, rather than
            // updating it per corpus.
            spellingCorrector!.BulkSeedSnapshot(unigrams, bigrams);
        }

        public override void Dispose()
        {
            // Stop the background rebuild loop and give it a chance to finish (or break out)
            // before we tear the engines down, so a stray rebuild does not race the
            // disposal of the native index handles.
            //
            // Capture the task reference AND set the shutdown flag inside the lock together,
            // so ScheduleMaintenance can't slip in a brand-new task between our reads — any
            // ScheduleMaintenance() call that races with us will either run before we take
            // the lock (setting _rebuildTask to its new task, which our local captures) or
            // after the flag is set (where it bails with the _shuttingDown check).
            Task? captured;
            lock (_rebuildLock)
            {
                // Set under the lock together with capturing the task, as explained above.
                _shuttingDown = true;
                captured = _rebuildTask;
            }

            try
            {
                // Waits at most ten seconds; if the loop is still running, the engines are
                // disposed anyway, and the loop's ObjectDisposedException handlers cover that
                // case.
                captured?.Wait(TimeSpan.FromSeconds(10));
            }
            // Wait() wraps the task's exception in AggregateException; shutdown must
            // still proceed so the process exits.
            catch (AggregateException) { }

            (_albumIndex as IDisposable)?.Dispose();
            (_trackIndex as IDisposable)?.Dispose();
            (_workIndex as IDisposable)?.Dispose();
            (_performerIndex as IDisposable)?.Dispose();
            (_genreIndex as IDisposable)?.Dispose();
            (_labelIndex as IDisposable)?.Dispose();
            (_tagIndex as IDisposable)?.Dispose();
        }
    }
}
