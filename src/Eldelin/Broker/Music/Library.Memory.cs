/*
 * Builds single-line memory reports for the library and runs an optional compaction pass when a
 * maintenance window closes. LogMemoryReport sends ordinary reports to the media thread, while
 * LogGcMemoryReport builds its report on the calling thread from a GcSnapshot. Both paths go
 * through a guarded builder. It writes process, GC, object-count, dictionary, database and image
 * figures into a per-thread StringBuilder and then logs the line. OnMaintenanceWindowClosed posts
 * a decision step to the media thread, which either compares heap growth against a baseline or
 * counts windows, and it logs a report before and after any compaction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Threading;
using Base;
using Eldelin.Broker.Music;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        internal bool IsMemoryLoggingEnabled => _enableLogging.GetBool(false);
        internal void LogMemoryReport(string label = null)
        {
            if (!_enableLogging.GetBool(false)) return;
            // When the caller is already on the media thread the report is built inline. Otherwise
            // it is posted, so the caller returns before the report exists.
            if (Thread.CurrentThread.ManagedThreadId == _state.MediaThread.ManagedThreadId)
            {
                // Already on the media thread — library state is safe to read directly.
                _LogMemoryReport(label);
                return;
            }
            _state.MediaThread.Post(() => _LogMemoryReport(label));
        }

        /// <summary>
        /// Unlike LogMemoryReport, this path does not move to the media thread. The whole report,
        /// including the library collection counts, is built on whichever thread delivers the
        /// snapshot.
        /// </summary>
        internal void LogGcMemoryReport(GcSnapshot snap)
        {
            if (!_enableLogging.GetBool(false)) return;
            _LogMemoryReport(snap);
        }

        private void _LogMemoryReport(string label)
        {
            _LogMemoryReportGuarded(label, null);
        }

        private void _LogMemoryReport(GcSnapshot snap)
        {
            _LogMemoryReportGuarded("gc.completed", snap);
        }

        /// <summary>
        /// Every report path passes through here, so an exception thrown while building a report is
        /// logged at info level and never reaches the caller.
        /// </summary>
        private void _LogMemoryReportGuarded(string label, GcSnapshot? snap)
        {
            try { _LogMemoryReportImpl(label, snap); }
            catch (Exception x) { Log.WriteInfo("[memory] report error: " + x.Message); }
        }

        /// <summary>
        /// Sections are appended in a fixed order. The GC, object, database and image sections each
        /// have their own try block, so a failure in one shows up as an error pair or log line and
        /// the rest of the report is still written.
        /// </summary>
        private void _LogMemoryReportImpl(string label, GcSnapshot? snap)
        {
            // Reused across calls on the same thread.
            var sb = _sb ?? (_sb = new System.Text.StringBuilder(2048));
            // The builder is per-thread and reused, so without this Clear the previous report's
            // text would lead the new one.
            sb.Clear();

            // Accumulates only the byte estimates from the object, dictionary and image sections.
            // A section that throws adds nothing, which increases UNACCOUNTED.
            long totalTrackedMemory = 0L;

            using (var currentProcess = Process.GetCurrentProcess())
            {
                long workingSet = currentProcess.WorkingSet64;
                // Passing false reads the current heap figure without forcing a collection first.
                long managedHeap = GC.GetTotalMemory(false);
                double cpuPct;
                // GC reports keep their own CPU baseline under a lock because they can arrive on
                // any thread. Ordinary reports use the other baseline, so cpu_pct in each kind
                // covers the time since the previous report of the same kind.
                if (snap.HasValue) { lock (_gcCpuLock) { cpuPct = _GetCpuUsagePercent(currentProcess, ref _gcPrevCpuTime, ref _gcPrevTimestamp); } }
                else cpuPct = _GetCpuUsagePercent(currentProcess, ref _prevCpuTime, ref _prevTimestamp);

                // Process line
                sb.Append("[memory]");
                if (label != null) _KV(sb, "snapshot", label);
                // The first report of each kind has no earlier sample, so it gets -1 and cpu_pct
                // is omitted.
                if (cpuPct >= 0) _KV(sb, "cpu_pct", $"{cpuPct:F1}");
                _KV(sb, "working_set", _MB(workingSet));
                _KV(sb, "managed_heap", _MB(managedHeap));
                // The result is clamped to zero when the managed heap figure exceeds the working
                // set.
                _KV(sb, "unmanaged_est", _MB(Math.Max(0, workingSet - managedHeap))); // thread stacks, loaded dlls, native tag readers, etc.

                // GC detail
                try
                {
                    // A snapshot supplies per-collection detail. Without one, only the live heap,
                    // committed and fragmented totals are read.
                    if (snap.HasValue)
                    {
                        var s = snap.Value;
                        _KV(sb, "gc_index", s.Index.ToString());
                        // gc_skipped is written only when it is positive, so it does not appear in
                        // the common case.
                        if (s.Skipped > 0L) _KV(sb, "gc_skipped", s.Skipped.ToString());
                        _KV(sb, "gc_heap", _MB(s.HeapSizeBytes));
                        _KV(sb, "gc_committed", _MB(s.TotalCommittedBytes));
                        _KV(sb, "gc_fragmented", _MB(s.FragmentedBytes));
                        _KV(sb, "gc_pause_pct", $"{s.PauseTimePercentage:F1}");
                        _KV(sb, "gc_pause_time", $"{s.TotalPauseMs}");
                        var gens = s.Generations;
                        // Writes one before/after/fragmentation triple for each generation in the
                        // snapshot. The keys are numbered by array position, for example
                        // gc_gen0_before through gc_gen4_frag when there are five entries.
                        for (int gi = 0; gi < gens.Length; gi++)
                        {
                            var g = gens[gi];
                            _KV(sb, $"gc_gen{gi}_before", _MB(g.SizeBeforeBytes));
                            _KV(sb, $"gc_gen{gi}_after", _MB(g.SizeAfterBytes));
                            _KV(sb, $"gc_gen{gi}_frag", _MB(g.FragmentationAfterBytes));
                        }
                    }
                    else
                    {
                        var gc = GC.GetGCMemoryInfo();
                        _KV(sb, "gc_heap", _MB(gc.HeapSizeBytes));
                        _KV(sb, "gc_committed", _MB(gc.TotalCommittedBytes));
                        _KV(sb, "gc_fragmented", _MB(gc.FragmentedBytes));
                    }
                }
                catch (Exception x) { Log.WriteInfo("[memory] error: " + x.Message); }

                // Library objects — counts + rough byte estimates
                try
                {
                    int tr = _tracks.Count, str = _servicetracks.Count;
                    int al = _albums.Count, sal = _servicealbums.Count;
                    int pe = _performers.Count;
                    int wo = _works.Count;
                    int pm = _performances.Count;
                    int aux = _auxfiles.Count;
                    int ge = _genres.Count;
                    int la = _labels.Count;
                    int fo = _folders.Count;
                    // Per-object estimates: instance + inline sub-objects + avg string payload.
                    long bytesTracks = (tr + str) * 1_980L;
                    long bytesAlbums = (al + sal) * 2_000L;
                    long bytesPerformers = pe * 1_300L;
                    long bytesWorks = wo * 600L;
                    long bytesPerf = pm * 400L;
                    long bytesAux = aux * 400L;
                    long bytesFolders = fo * 400L;
                    long objTotal = bytesTracks + bytesAlbums + bytesPerformers + bytesWorks + bytesPerf + bytesAux + bytesFolders;
                    _CountBytes(sb, "tracks", tr + str, bytesTracks);
                    _CountBytes(sb, "albums", al + sal, bytesAlbums);
                    _CountBytes(sb, "performers", pe, bytesPerformers);
                    _CountBytes(sb, "works", wo, bytesWorks);
                    _CountBytes(sb, "performances", pm, bytesPerf);
                    _CountBytes(sb, "auxfiles", aux, bytesAux);
                    _CountBytes(sb, "folders", fo, bytesFolders);
                    // Genres and labels are counted but given no byte estimate, so _CountBytes
                    // prints only their counts.
                    _CountBytes(sb, "genres", ge, 0);
                    _CountBytes(sb, "labels", la, 0);
                    _KV(sb, "objects_total", _MB(objTotal));
                    totalTrackedMemory += objTotal;

                    // Dictionary overhead estimate: bucket array + entry headers.
                    // .NET Dictionary<K,V> allocates a prime-sized int[] for bucket indices
                    // and an Entry[]: each Entry is {hashCode:int, next:int, key:K, value:V};
                    // for K=long V=ref → 24B per Entry, regardless of used vs unused.
                    int nDictEntries = tr + str + al + sal + pe + wo + pm + aux + ge + la + fo + _places.Count + _periods.Count + _forms.Count + _creditroles.Count + _countries.Count;
                    // Uses 24 bytes per entry across all primary dictionaries plus a fixed 1224
                    // bytes. For example, 50,000 entries give 1,201,224 bytes.
                    long dictEstimate = nDictEntries * 24L + 1224L;

                    // Multi-dictionaries are costed at a flat 48 bytes per Count unit.
                    long mdEstimate = _tracks_by_recording.Count * 48L + _tracks_by_roonid.Count * 48L + _albums_by_roonid.Count * 48L
                                    + _imagetoalbum.Count * 48L + _inverse_userisduplicateof.Count * 48L + _clumping_invalidation_primary.Count * 48L
                                    + _clumping_invalidation_secondary.Count * 48L + _clumping_invalidation_auxfiles.Count * 48L;

                    // Mapping and dependency tables are costed at 64 bytes per Count unit, summed
                    // over all six tables.
                    long grpEstimate = (_performer_mappings.Count
                                       + _performer_mappings_inv.Count + _performer_dependencies.Count 
                                       + _work_mappings.Count + _work_mappings_inv.Count + _work_dependencies.Count) * 64L;

                    int dedupCount = _deduper.Count;
                    long dedupEstimate = dedupCount * 64L;

                    int profileCount = _profile_rating_data.Count
                                       + _profile_favoriteban_data.Count + _profile_listenlater_data.Count
                                       + _profile_plays.Count;
                    long profileEstimate = profileCount * 48L;

                    long bytesMaps = dictEstimate + mdEstimate + grpEstimate + dedupEstimate + profileEstimate;
                    _CountBytes(sb, "dicts.primary", nDictEntries, dictEstimate);
                    _CountBytes(sb, "dicts.multi", (_tracks_by_recording.Count + _tracks_by_roonid.Count + _albums_by_roonid.Count
                                  + _imagetoalbum.Count + _inverse_userisduplicateof.Count + _clumping_invalidation_primary.Count
                                  + _clumping_invalidation_secondary.Count + _clumping_invalidation_auxfiles.Count), mdEstimate);
                    _CountBytes(sb, "dicts.mappings", (_performer_mappings.Count + _performer_mappings_inv.Count + _performer_dependencies.Count
                                  + _work_mappings.Count + _work_mappings_inv.Count + _work_dependencies.Count), grpEstimate);
                    _CountBytes(sb, "dicts.deduper", dedupCount, dedupEstimate);
                    _CountBytes(sb, "dicts.profile", profileCount, profileEstimate);
                    _KV(sb, "dicts_total", _MB(bytesMaps));
                    totalTrackedMemory += bytesMaps;
                }
                catch (Exception x) { _KV(sb, "objects.error", x.Message); }

                // LevelDB on-disk snapshot size.
                try
                {
                    // When the database size is unknown, GetValueOrDefault yields -1 and the pair
                    // reads leveldb.disk=-1MiB. This figure is not added to the tracked total.
                    if (_brokerdb != null) _KV(sb, "leveldb.disk", $"{_brokerdb.BrokerDatabaseSizeMb.GetValueOrDefault(-1)}MiB");
                }
                catch (Exception x) { _KV(sb, "leveldb.error", x.Message); }

                // In-memory image cache — count only.
                try
                {
                    // A null image collection counts as zero images. Each in-memory image is
                    // costed at 136 bytes.
                    int imgCount = _images?.InMemoryImageCount ?? 0;
                    long bytesImg = imgCount * 136L;
                    _CountBytes(sb, "images", imgCount, bytesImg);
                    totalTrackedMemory += bytesImg;
                }
                catch (Exception x) { _KV(sb, "images.error", x.Message); }

                // Summary
                long unaccounted = managedHeap - totalTrackedMemory;
                // Integer percentage, guarded against a zero heap. For example, 300 MiB tracked
                // out of 1200 MiB gives 25%.
                long accountedPct = managedHeap > 0 ? (totalTrackedMemory * 100L) / managedHeap : 0L;
                _KV(sb, "TRACKED", _MB(totalTrackedMemory));
                _KV(sb, "UNACCOUNTED", _MB(unaccounted));
                _KV(sb, "ACCOUNTED", $"{accountedPct}%");

                Log.WriteInfo(sb.ToString());
            }
        }

        /// <summary>
        /// Converts process CPU time into a share of total machine capacity since the previous
        /// sample, then stores the current sample in the caller's baseline fields through ref.
        /// </summary>
        private double _GetCpuUsagePercent(Process proc, ref TimeSpan prevCpuTime, ref long prevTimestamp)
        {
            var currentCpu = proc.TotalProcessorTime;
            var currentTimestamp = Stopwatch.GetTimestamp();
            double cpuPct = -1;
            // A zero timestamp means there is no earlier sample, so the result is -1. The baseline
            // is still stored for the next call.
            if (prevTimestamp != 0)
            {
                double cpuDelta = (currentCpu - prevCpuTime).TotalMilliseconds;
                double wallDelta = (currentTimestamp - prevTimestamp) * 1000.0 / Stopwatch.Frequency;
                // For example, 500 ms of CPU over 1000 ms of wall time on 4 processors gives 500 /
                // 4000 * 100 = 12.5.
                if (wallDelta > 0) cpuPct = (cpuDelta / (wallDelta * Environment.ProcessorCount)) * 100.0;
            }
            prevCpuTime = currentCpu;
            prevTimestamp = currentTimestamp;
            return cpuPct;
        }

        private static void _KV(StringBuilder sb, string key, string value)
        {
            // The report starts with the 8-character prefix, so the first pair follows it with no
            // separator and every later pair is preceded by a comma.
            if (sb.Length > 9) sb.Append(", ");
            sb.Append(key);
            sb.Append('=');
            sb.Append(value);
        }
        private static void _CountBytes(StringBuilder sb, string key, int count, long bytes)
        {
            if (sb.Length > 9) sb.Append(", ");
            sb.Append(key);
            sb.Append('=');
            sb.Append(count);
            // A zero byte value prints only the count. For example, genres=120 appears without a
            // size in parentheses.
            if (bytes > 0)
            {
                sb.Append(" (");
                sb.Append(_MB(bytes));
                sb.Append(')');
            }
        }
        /// <summary>
        /// Formats a byte count with a precision that depends on size. Negative values give n/a. At
        /// 100 MiB and above the result is whole megabytes: 157,286,400 gives 150MB. From 1 MiB it
        /// has one decimal: 5,767,168 gives 5.5MB. From 1 KiB it is whole kilobytes: 2048 gives
        /// 2KB. Anything smaller is printed in bytes.
        /// </summary>
        private static string _MB(long bytes)
        {
            if (bytes < 0) return "n/a";
            if (bytes >= 104857600L) return $"{bytes / MB}MB";
            if (bytes >= 1048576L) return $"{bytes / 1048576.0:F1}MB";
            if (bytes >= 1024L) return $"{bytes / 1024L}KB";
            return $"{bytes}B";
        }

        // -------------------------------------------------------------------
        // Maintenance-window GC (gated on zalsabex.broker.core.maintenance_window_gc).
        // Captures a heap baseline, and after a heavy-work window closes
        // posts a compaction pass to the media thread when the heap has grown
        // past the configured threshold, or every N windows.
        // -------------------------------------------------------------------

        internal void CaptureMaintenanceGcBaseline()
        {
            // Any failure is swallowed and leaves the previous baseline in place, which is zero if
            // no capture has succeeded.
            try { _maintgc_baseline_bytes = GC.GetGCMemoryInfo().HeapSizeBytes; }
            catch { }
        }

        internal void OnMaintenanceWindowClosed()
        {
            // Checks the feature bit before posting. The posted step checks it again, because the
            // bit can change before that step runs on the media thread.
            if (!_bit_maintgc.GetBool(false)) return;
            // Post onto the media thread so we can inspect BackgroundWork state
            // and the library heap in a single-threaded context.
            _state.MediaThread.Post(_MaybeCompactAtMaintenanceWindowEnd);
        }

        private void _MaybeCompactAtMaintenanceWindowEnd()
        {
            // The counter advances before every check, so windows skipped for background work or a
            // disabled bit still count toward every-N scheduling.
            _maintgc_window_counter++;
            if (!_bit_maintgc.GetBool(false)) return;
            if (_AnyBackgroundWorkActive())
            {
                Log.WriteInfo("[maintenance-gc] window#{0} closed but background work still active — skipping compaction", _maintgc_window_counter);
                return;
            }

            long currentBytes = 0;
            // If the heap cannot be read, currentBytes stays 0, which makes the growth zero or
            // negative in threshold mode.
            try { currentBytes = GC.GetGCMemoryInfo().HeapSizeBytes; } catch { }

            var mode = _bit_maintgc_mode.GetString("threshold");
            bool shouldCompact;
            string decisionInfo;
            // Only the exact string everyn selects counting mode. Any other value, including the
            // threshold default, uses heap growth.
            if (mode == "everyn")
            {
                // N is clamped to at least 1. With N=3, windows 3, 6, 9 and so on compact.
                int n = Math.Max(1, _bit_maintgc_everyn.GetInt(1));
                shouldCompact = (_maintgc_window_counter % n) == 0;
                decisionInfo = $"everyn N={n} window#={_maintgc_window_counter}";
            }
            else
            {
                long thresholdBytes = _bit_maintgc_thresh.GetInt(512) * MB;
                // Without a baseline, the current heap becomes the reference, so the growth is
                // zero and compaction happens only if the threshold is zero or less.
                long referenceBytes = _maintgc_baseline_bytes > 0 ? _maintgc_baseline_bytes : currentBytes;
                long growth = currentBytes - referenceBytes;
                // For example, a baseline of 800 MiB and a current heap of 1400 MiB give 600 MiB
                // of growth, which meets the default 512 MiB threshold.
                shouldCompact = growth >= thresholdBytes;
                decisionInfo = $"threshold growth={growth/MB}MB thresh={thresholdBytes/MB}MB baseline={referenceBytes/MB}MB";
            }
            if (!shouldCompact)
            {
                Log.WriteInfo("[maintenance-gc] window#{0} closed, compaction not triggered ({1})",
                    _maintgc_window_counter, decisionInfo);
                return;
            }

            // This step runs on the media thread, so both LogMemoryReport calls build their
            // reports inline around the compaction.
            LogMemoryReport("maintgc.before");
            var r = GcCompactor.CompactAndTrim();
            Log.WriteInfo("[maintenance-gc] window#{0} compaction: working_set {1}MB → {2}MB (reclaimed {3}MB), "
                + "gc_heap {4}MB → {5}MB, pause={6:F0}ms, malloc_trim={7}, mode={8} [{9}]",
                _maintgc_window_counter,
                r.WorkingSetBeforeBytes / MB, r.WorkingSetAfterBytes / MB,
                (r.WorkingSetBeforeBytes - r.WorkingSetAfterBytes) / MB,
                r.HeapBeforeBytes / MB, r.HeapAfterBytes / MB, r.PauseMs, r.Trimmed, mode, decisionInfo);
            LogMemoryReport("maintgc.after");
        }

        private bool _AnyBackgroundWorkActive()
        {
            var bw = _state.BackgroundWork;
            if (bw == null) return false;
            // Compaction is skipped while any one of these nine work kinds is running. A missing
            // BackgroundWork object counts as idle.
            return bw.Import.IsWorking
                || bw.MetadataImprovement.IsWorking
                || bw.AudioAnalysis.IsWorking
                || bw.ReTagExtract.IsWorking
                || bw.ReIdentify.IsWorking
                || bw.MetadataUpdate.IsWorking
                || bw.TidalLibrarySync.IsWorking
                || bw.QobuzLibrarySync.IsWorking
                || bw.KKBoxLibrarySync.IsWorking;
        }
    }
}
