/*
 * Decides, each time a maintenance window closes, whether to compact the heap, and runs the
 * compaction. CaptureMaintenanceGcBaseline records the heap size that threshold mode later
 * compares against. OnMaintenanceWindowClosed posts the decision to the media thread. There the
 * window counter advances, idleness of background work is checked, the mode picks whether to
 * compact, and GcCompactor.CompactAndTrim runs between two memory reports. The baseline and the
 * counter are the only state shared between calls.
 */
using System;
using Base;
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Music
{
    // Maintenance-window GC: when a maintenance window closes and background
    // work is idle, the heap may be compacted. The decision is made either by
    // heap growth since the window began (threshold) or by counting windows
    // (everyn); threshold falls back to everyn when growth cannot be measured.
    public partial class Library
    {
        /// <summary>
        /// Every bit is read afresh on each window close, so changes apply from the next window.
        /// </summary>
        private readonly Bit _bit_maintgc = Bits.Get("zalsabex.broker.core.maintenance_window_gc");
        private readonly Bit _bit_maintgc_mode = Bits.Get("zalsabex.broker.core.maintenance_window_gc_mode");
        private readonly Bit _bit_maintgc_thresh = Bits.Get("zalsabex.broker.core.maintenance_window_gc_threshold_mb");
        private readonly Bit _bit_maintgc_everyn = Bits.Get("zalsabex.broker.core.maintenance_window_gc_every_n");
        private readonly Bit _bit_maintgc_idlemin = Bits.Get("zalsabex.broker.core.maintenance_window_gc_idle_minutes");

        /// <summary>
        /// Stays 0 if the baseline is never captured or the read fails, which forces threshold mode
        /// onto the every-n rule.
        /// </summary>
        private long _maintgc_baseline_bytes;
        /// <summary>
        /// Advanced for every window close that reaches the media thread, including skipped ones.
        /// </summary>
        private int _maintgc_window_counter;

        internal void CaptureMaintenanceGcBaseline()
        {
            try
            {
                _maintgc_baseline_bytes = GC.GetGCMemoryInfo().HeapSizeBytes;
            }
            catch (Exception ex)
            {
                // On failure the previous baseline remains, which is 0 if none was ever captured.
                Log.WriteWarning("[maintenance-gc] baseline heap read failed, threshold disabled: {0}", ex);
            }
        }

        internal void OnMaintenanceWindowClosed()
        {
            // Bounce to the media thread, where the background work state
            // is owned, then run the decision there.
            if (!_bit_maintgc.GetBool(false))
                return;
            // Nothing is posted while the bit is off, so those closes do not advance the counter.
            _state.MediaThread.Post(_MaybeCompactAtMaintenanceWindowEnd);
        }

        void _MaybeCompactAtMaintenanceWindowEnd()
        {
            // Incremented before the bit, idle and mode checks, so the every-n count includes
            // windows that were skipped; with N=3, windows 3, 6 and 9 qualify no matter what
            // happened in between.
            _maintgc_window_counter++;

            // Re-check the bit: toggling it off mid-window should silently disable this tick.
            if (!_bit_maintgc.GetBool(false))
                return;

            // Defaults to 5 minutes, clamped to 0 or more; 0 switches to the instantaneous
            // per-task check below.
            int idleMin = _bit_maintgc_idlemin.GetInt(5, 0, int.MaxValue);
            string blocker = null;
            var bg = _state.BackgroundWork;
            // With no background-work object, the system counts as idle.
            bool idle = bg == null
                        || (idleMin <= 0
                            ? !_AnyBackgroundWorkActive(bg, out blocker)
                            : bg.IsQuiescentFor(TimeSpan.FromMinutes(idleMin), out blocker));
            if (!idle)
            {
                Log.WriteInfo("[maintenance-gc] window#{0} closed but background work still active — skipping compaction ({1})",
                              _maintgc_window_counter, blocker);
                return;
            }

            // Zero means the heap size could not be read, which threshold mode treats as
            // unmeasurable.
            long heapBytesKnownNow = 0;
            try
            {
                heapBytesKnownNow = GC.GetGCMemoryInfo().HeapSizeBytes;
            }
            catch (Exception ex)
            {
                Log.WriteWarning("[maintenance-gc] heap read failed, falling back to everyn: {0}", ex);
            }

            // Any value other than "everyn", including unknown ones, takes the threshold path.
            string mode = _bit_maintgc_mode.GetString("threshold");
            bool compacted;
            string reason;
            if (mode == "everyn")
            {
                // N is clamped to at least 1, so the modulo never divides by zero and N=1 compacts
                // on every window.
                int n = Math.Max(1, _bit_maintgc_everyn.GetInt(1));
                compacted = (_maintgc_window_counter % n) == 0;
                reason = $"everyn N={n} window#={_maintgc_window_counter}";
            }
            else
            {
                // Needs both a positive baseline and a positive current size; otherwise growth
                // cannot be computed, and the every-n rule decides instead.
                if (_maintgc_baseline_bytes <= 0 || heapBytesKnownNow <= 0)
                {
                    var why = _maintgc_baseline_bytes <= 0 ? "baseline never captured" : "heap size unreadable";
                    int n = Math.Max(1, _bit_maintgc_everyn.GetInt(1));
                    compacted = (_maintgc_window_counter % n) == 0;
                    mode = "everyn (threshold unavailable)";
                    reason = $"threshold unavailable ({why}) — fell back to everyn N={n} window#={_maintgc_window_counter}";
                    Log.WriteWarning("[maintenance-gc] {0}; threshold mode cannot measure growth, falling back to everyn N={1}",
                                     why, n);
                }
                else
                {
                    // The MB setting is converted to bytes in long arithmetic; the default 512
                    // gives 536,870,912. A baseline of 300MB and a current heap of 900MB give
                    // 600MB of growth, which compacts; a heap that shrank gives negative growth,
                    // which never compacts.
                    long thresholdBytes = _bit_maintgc_thresh.GetInt(512) * 1024L * 1024L;
                    long growthBytes = heapBytesKnownNow - _maintgc_baseline_bytes;
                    compacted = growthBytes >= thresholdBytes;
                    reason = $"threshold growth={growthBytes / (1024 * 1024)}MB thresh={thresholdBytes / (1024 * 1024)}MB baseline={_maintgc_baseline_bytes / (1024 * 1024)}MB";
                }
            }

            if (!compacted)
            {
                Log.WriteInfo("[maintenance-gc] window#{0} closed, compaction not triggered ({1})", _maintgc_window_counter, reason);
                return;
            }

            // This runs on the media thread, so both memory reports are logged synchronously
            // around the compaction.
            LogMemoryReport("maintgc.before");
            var r = GcCompactor.CompactAndTrim();
            Log.WriteInfo("[maintenance-gc] window#{0} compaction: working_set {1}MB → {2}MB (reclaimed {3}MB), " +
                          "gc_heap {4}MB → {5}MB, pause={6:F0}ms, malloc_trim={7}, mode={8} [{9}]",
                          _maintgc_window_counter,
                          r.WorkingSetBeforeBytes / (1024 * 1024),
                          r.WorkingSetAfterBytes / (1024 * 1024),
                          (r.WorkingSetBeforeBytes - r.WorkingSetAfterBytes) / (1024 * 1024),
                          r.HeapBeforeBytes / (1024 * 1024),
                          r.HeapAfterBytes / (1024 * 1024),
                          r.PauseMs,
                          r.Trimmed,
                          mode, reason);
            LogMemoryReport("maintgc.after");
        }

        /// <summary>
        /// Checks the tasks in a fixed order and names only the first busy one as the blocker,
        /// returning false with a null blocker when none is working.
        /// </summary>
        private bool _AnyBackgroundWorkActive(BackgroundWork bg, out string blocker)
        {
            // First hit wins — names the most likely culprit.
            blocker = null;
            if (bg.Import.IsWorking)              { blocker = "import (backlog)"; return true; }
            if (bg.MetadataImprovement.IsWorking) { blocker = "metadata improvement (backlog)"; return true; }
            if (bg.AudioAnalysis.IsWorking)       { blocker = "audio analysis (backlog)"; return true; }
            if (bg.ReTagExtract.IsWorking)        { blocker = "retag extract (backlog)"; return true; }
            if (bg.ReIdentify.IsWorking)          { blocker = "re-identify (backlog)"; return true; }
            if (bg.MetadataUpdate.IsWorking)      { blocker = "metadata update (backlog)"; return true; }
            if (bg.TidalLibrarySync.IsWorking)    { blocker = "tidal library sync"; return true; }
            if (bg.QobuzLibrarySync.IsWorking)    { blocker = "qobuz library sync"; return true; }
            if (bg.KKBoxLibrarySync.IsWorking)    { blocker = "kkbox library sync"; return true; }
            return false;
        }
    }
}
