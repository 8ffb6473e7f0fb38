/*
 * Keeps the audio analysis of a music library's tracks up to date. Library mutations queue tracks
 * through AddTrack and RemoveTrack, and EndMutation flushes the counts and starts work. A
 * background queue, limited by the parallel-analysis setting, and a one-slot priority queue fed by
 * Prioritize for each zone's current and next track both hand tracks to _Analyze. _Analyze first
 * asks the remote audio analysis service for a result keyed by the track's signature, and adopts
 * it when the track has none; otherwise it analyzes the file on a thread-pool thread, writes the
 * result back to the library on the calling thread and, when the format details are complete,
 * uploads it. Network failures requeue the track and pause both queues with a doubling delay, and
 * emptying _tracks_in_progress or the priority slot is how running work learns it should cancel.
 */
using Base;
using Meltelio;
using Zalsabex.Analytics;
using Zalsabex.ServiceProxies.AudioAnalysisService;
using Eldelin.Broker.Api;
using Eldelin.Media;
using Eldelin.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Eldelin.Msg.Metadata;
using AAS_Channel = Zalsabex.ServiceProxies.AudioAnalysisService.Channel;

namespace Eldelin.Broker.Music
{

    /// <summary>
    /// Disposal stops all queueing and spinning, clears in-progress work so running analyses see
    /// their cancel checks turn true, and unhooks the version bit and the scheduler.
    /// </summary>
    public class LibraryAnalysis : IDisposable
    {
        /// <summary>
        /// Written as the version string of every locally produced analysis, so a track analyzed
        /// here is stored with AnalysisVersion 8 once _UpdateLocalTrackAnalysis parses that string
        /// back.
        /// </summary>
        public const int CurrentVersion = 8;
        private readonly State _state;
        private readonly Library _library;
        /// <summary>
        /// The thread the object was built on; timers are added to it, and thread-pool results are
        /// posted back to the thread passed to their work callback.
        /// </summary>
        private readonly CallingThread _cx;
        /// <summary>
        /// False when the "noanalysis" command-line option is given, when the config does not
        /// support analysis, or after Dispose; most entry points return at once while it is false.
        /// </summary>
        private bool _enabled;
        private bool _isdisposed;
        private Proxy _proxy = new Proxy(null);
        private DateTime _starttime;
        private int _max_threads;
        /// <summary>
        /// Background tracks currently being analyzed. It also serves as the lock for _normalq, and
        /// a track's removal from it makes that track's cancel check return true.
        /// </summary>
        private readonly List<LibraryTrack> _tracks_in_progress = new List<LibraryTrack>();
        /// <summary>
        /// Only created when analysis is enabled, which is why Dispose calls it through a
        /// null-conditional.
        /// </summary>
        private ScheduledWorkTracker _scheduler;

        private Bit _bit_audio_analysis_min_version = global::Bits.Get("zalsabex.broker.services.audio_analysis_minversion");
        public int MinVersionDefault = 6;
        /// <summary>
        /// Tracks whose stored AnalysisVersion is below this value count as needing analysis, and
        /// service results below it are not adopted. It is read at construction and again on every
        /// change of the bit, falling back to MinVersionDefault.
        /// </summary>
        public int MinVersion { get; private set; } = 6;
        private void ev_audio_analysis_min_version_bit_changed(Bit bit)
        {
            this.MinVersion = _bit_audio_analysis_min_version.GetInt(this.MinVersionDefault);
            Log.WriteInfo($"[analysis] minimum version bit set to {this.MinVersion}");
        }

        /// <summary>
        /// The single track being analyzed through the priority path; null when the slot is free,
        /// and cleared by _AbortAnalysis to cancel that run.
        /// </summary>
        private LibraryTrack _priority_track_in_progress;

        /// <summary>
        /// While set and still in the future, both spin methods return without starting work; a
        /// successful service lookup clears it.
        /// </summary>
        private DateTime? _nextok;
        /// <summary>
        /// Network backoff in milliseconds: each failure doubles it within [2000, 80000], so 0
        /// becomes 2000, then 4000, 8000 and so on up to 64000, after which 128000 is capped to
        /// 80000.
        /// </summary>
        private int _netdelay;

        private const int InitialNetDelay = 2000;
        private const int MaxNetDelay = 80000;

        /// <summary>
        /// Progress counters reported to BackgroundWork. Both reset to zero once every queued item
        /// has completed.
        /// </summary>
        private int _totalitems;
        private int _completeditems;
        /// <summary>
        /// Set whenever queue contents or counters change; EndMutation pushes the counts and spins
        /// only when it is set.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Keeps queue_completed from being reported more than once per drain; taking a new track
        /// from the queue clears it.
        /// </summary>
        private bool _completion_reported;

        /// <summary>
        /// Background queue of tracks waiting for analysis. As a set, a track is never queued
        /// twice.
        /// </summary>
        private readonly HashSet<LibraryTrack> _normalq = new HashSet<LibraryTrack>();

        /// <summary>
        /// Priority queue entry for one zone's current or next track, carrying the time the request
        /// was made.
        /// </summary>
        public class PQEntry : IComparable<PQEntry>
        {
            public readonly LibraryTrack Track;
            public readonly DateTime When;
            public readonly bool IsCurrent;
            public readonly Sooid ZoneId;

            public PQEntry(LibraryTrack track, DateTime when, bool iscurrent, Sooid zoneid)
            {
                this.Track = track;
                this.When = when;
                this.IsCurrent = iscurrent;
                this.ZoneId = zoneid;
            }

            /// <summary>
            /// Current-track entries sort before next-track entries, and within each group the
            /// earlier request comes first. SortedSet treats a result of 0 as a duplicate, so an
            /// entry equal in both IsCurrent and When to one already present is not added.
            /// </summary>
            public int CompareTo(PQEntry other)
            {
                if (this.IsCurrent && !other.IsCurrent) { return -1; }
                if (!this.IsCurrent && other.IsCurrent) { return 1; }
                return this.When.CompareTo(other.When);
            }
        }
        /// <summary>
        /// Min is the entry _SpinPriorityQueue takes next.
        /// </summary>
        private readonly SortedSet<PQEntry> _priorityq = new SortedSet<PQEntry>();

        public LibraryAnalysis(State state, Library library)
        {
            _cx = CallingThread.Current;
            _state = state;
            _library = library;

            // Nothing is subscribed and no scheduler is made when disabled, so such an instance
            // never analyzes.
            _enabled = Zalsabex.CommandLine.Get("noanalysis") == null && state.Config.AnalysisSupported;
            MinVersion = _bit_audio_analysis_min_version.GetInt(MinVersionDefault);
            _bit_audio_analysis_min_version.Changed += ev_audio_analysis_min_version_bit_changed;
            if (_enabled)
            {
                _state.BackgroundWork.AudioAnalysis.Changed += _ => _UpdateEnabled();
                _state.Settings.Changed += _1 => _UpdateEnabled();

                // The scheduler is given the scheduling predicate, a count of queued tracks read
                // under the lock, the spin and re-enable actions, and a window-closed action that
                // reports the unfinished queue, re-evaluates the settings and cancels running
                // work.
                _scheduler = new ScheduledWorkTracker(_cx, _state.BackgroundWork, "analysis",
                    () => _state.Settings.ShouldScheduleBackgroundAnalysis,
                    () => {
                        lock (_tracks_in_progress)
                        {
                            return _normalq.Count;
                        }
                    },
                    _SpinQueue,
                    _UpdateEnabled,
                    () => {
                        _OnWindowClosed();
                        _UpdateEnabled();
                        _AbortAnalysis();
                    });

                // _SpinQueue refuses to start tracks before _starttime. The one-shot timer at 11 s
                // moves _starttime to now and starts the first spin, so queueing can happen at
                // startup while analysis begins only after this delay.
                _starttime = DateTime.Now + TimeSpan.FromSeconds(10);
                _cx.AddOneShotTimer(11000, () => {
                    _starttime = DateTime.Now;
                    _state.BackgroundWork.AudioAnalysis.Initialized();
                    _dirty = true;
                    _SpinQueue();
                });
            }
        }

        public void Dispose()
        {
            if (_isdisposed) { return; }
            _isdisposed = true;
            _enabled = false;
            _AbortAnalysis();

            _bit_audio_analysis_min_version.Changed -= this.ev_audio_analysis_min_version_bit_changed;
            _scheduler?.Dispose();
        }

        private void _OnWindowClosed()
        {
            // The count is read under the lock because _normalq is shared with mutation calls.
            int remaining;
            lock (_tracks_in_progress)
            {
                remaining = _normalq.Count;
            }

            // Reports an aborted run only when tracks were left unprocessed; a reporting failure
            // is logged and never propagates into the scheduler.
            if (remaining > 0)
            {
                try
                {
                    EventManager.Instance.Report(new Event
                    {
                        Type = "core.background_work.audio_analysis.queue_completed",
                        Properties = {
                            { "mode", "scheduled" },
                            { "outcome", "aborted_window_closed" },
                            { "analysis_speed", _state.Settings.AnalysisSpeed.ToString() },
                            { "track_count_remaining", remaining }
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.WriteWarning($"[analysis] failed to report window closed analytics: {ex}");
                }
            }
        }

        /// <summary>
        /// Re-reads the settings whenever they or the background-work state change.
        /// </summary>
        private void _UpdateEnabled()
        {
            if (_CanProceed)
            {
                _max_threads = _state.Settings.ParallelAnalysis;

                lock (_tracks_in_progress)
                {
                    // When the parallel limit is lowered, the newest in-progress tracks are
                    // dropped from the list. Their cancel checks then return true because the list
                    // no longer contains them. For example, 4 running with a new limit of 2
                    // removes the last two.
                    while (_tracks_in_progress.Count > _max_threads)
                    {
                        _tracks_in_progress.RemoveAt(_tracks_in_progress.Count - 1);
                    }
                }
            }
            else
            {
                // A zero limit keeps the spin loop from starting anything while analysis cannot
                // proceed.
                _max_threads = 0;
                _AbortAnalysis();
            }
            _SpinQueue();
        }

        public static bool SupportsFormat(LibraryTrack track)
        {
            return true;
        }

        public void Prioritize(Sooid zoneid, long? currenttrackid, long? nexttrackid)
        {
            // Prioritization is skipped entirely unless on-demand analysis is supported and its
            // speed value is nonzero.
            if (!_CanProceedPriority) { return; }
            LibraryTrack current = currenttrackid == null ? null : _library.GetTrackById((long) currenttrackid, false);
            LibraryTrack next = nexttrackid == null ? null : _library.GetTrackById((long) nexttrackid, false);
            // A zone's previous requests are replaced, so each zone holds at most one current and
            // one next entry.
            _priorityq.RemoveWhere(x => x.ZoneId == zoneid);

            var now = RealTime.Now;

            // A track already in the priority slot is not queued again, and neither is one that no
            // longer needs analysis.
            if (current != null && current.NeedsAnalysis && _priority_track_in_progress != current)
            {
                Eldelin.Broker.Debug.WriteTrace("[analysis] prioritizing current track {0} for zone {1}", current, zoneid);
                _priorityq.Add(new PQEntry(current, now, true, zoneid));
            }

            if (next != null && next.NeedsAnalysis && _priority_track_in_progress != next)
            {
                Eldelin.Broker.Debug.WriteTrace("[analysis] prioritizing next track {0} for zone {1}", next, zoneid);
                _priorityq.Add(new PQEntry(next, now, false, zoneid));
            }

            _SpinPriorityQueue();
        }

        private void _AbortAnalysis()
        {
            // Clearing the list and the priority slot is what cancels running work: both cancel
            // checks compare against them. _dirty is set only when something was actually cleared.
            lock (_tracks_in_progress)
            {
                if (_tracks_in_progress.Count > 0)
                {
                    _tracks_in_progress.Clear();
                    _dirty = true;
                }
                if (_priority_track_in_progress != null)
                {
                    _priority_track_in_progress = null;
                    _dirty = true;
                }
            }
        }

        /// <summary>
        /// Queues a track for background analysis; nothing starts until EndMutation or a later
        /// spin.
        /// </summary>
        public void AddTrack(LibraryMutationEnv env, LibraryTrack track)
        {
            if (!_enabled) { return; }
            lock (_tracks_in_progress)
            {
                // A track already being analyzed is not queued a second time, and the total is
                // counted only for a newly added track.
                if (_tracks_in_progress.Contains(track)) { return; }
                if (_normalq.Add(track))
                {
                    ++this._totalitems;
                    _dirty = true;
                }
            }
        }

        public void RemoveTrack(LibraryMutationEnv env, LibraryTrack track)
        {
            if (!_enabled) { return; }
            lock (_tracks_in_progress)
            {
                // A running track is taken out of the in-progress list, which cancels it, without
                // touching the counters. Otherwise a queued track is dropped and the total goes
                // down by one.
                if (!_tracks_in_progress.Remove(track) && _normalq.Remove(track))
                {
                    --this._totalitems;
                    _dirty = true;
                }
            }
        }

        /// <summary>
        /// Called after a batch of library changes so that the counts and the spin happen once per
        /// batch rather than once per track.
        /// </summary>
        public void EndMutation()
        {
            if (!_enabled) { return; }
            if (_dirty)
            {
    	        _dirty = false;
    	
                _state.BackgroundWork.AudioAnalysis.Update(_totalitems, _completeditems);
                _SpinQueue();
            }
        }

        public bool NeedsAnalysis(LibraryTrack track) { return NeedsAnalysis(track.AnalysisVersion); }

        /// <summary>
        /// A null version always needs analysis. With MinVersion 6, version 5 needs it and version
        /// 6 does not.
        /// </summary>
        public bool NeedsAnalysis(int? version) {
            if (version == null) { return true; }
            if ((int)version < MinVersion)  { return true; }

            return false;
        }

        /// <summary>
        /// The speeds are cast to uint so that any nonzero value, rather than a particular setting,
        /// allows work to proceed.
        /// </summary>
        bool _CanProceedPriority { get { return _state.Settings.AnalysisSupported && (uint)_state.Settings.VolatileOnDemandAnalysisSpeed > 0; } }
        bool _CanProceed { get { return _state.Settings.AnalysisSupported && (uint)_state.Settings.VolatileAnalysisSpeed > 0; } }

        private void _SpinPriorityQueue()
        {
            if (!_enabled) { return; }
            if (!_CanProceedPriority) { return; }
            // Honors the network backoff set by _Analyze.
            if (_nextok != null && DateTime.Now < (DateTime) _nextok) { return; }
            if (_priorityq.Count == 0) { return; }
            // Only one priority track runs at a time; the completion callback frees the slot and
            // spins again.
            if (_priority_track_in_progress != null) { return; }

            PQEntry pq_entry = _priorityq.Min;
            _priorityq.Remove(pq_entry);
            _priority_track_in_progress = pq_entry.Track;

            _Analyze(pq_entry.Track, true,
                (needs_requeue) => {
                    _state.MediaThread.Check();
                    _priority_track_in_progress = null;
                    _SpinPriorityQueue();
                },
                () => _priority_track_in_progress != pq_entry.Track || !_CanProceedPriority);
        }

        private void _SpinQueue()
        {
            if (!_enabled) { return; }
            // During network backoff nothing starts; the timer added in _Analyze spins again after
            // the delay has passed.
            if (_nextok != null && DateTime.Now < (DateTime)_nextok) { return; }

            if (!_CanProceed)
            {
                // Clears the reported progress once when analysis cannot proceed, so the UI stops
                // showing a queue.
                if (_state.BackgroundWork.AudioAnalysis.TotalItems != 0) {
                    _state.BackgroundWork.AudioAnalysis.Update(0, 0);
                }
                return;
            }

            // Under scheduled analysis, work starts only inside the user's background update
            // window.
            if (_state.Settings.ShouldScheduleBackgroundAnalysis && !_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
            {
                Log.WriteTrace("[analysis] outside window, waiting");
                return;
            }
            int in_progress_count;
            lock (_tracks_in_progress)
            {
                in_progress_count = _tracks_in_progress.Count;
            }

            // An empty queue with nothing running counts as a completed drain and is reported
            // once. If reporting throws, the flag stays false and the next spin tries again.
            if (_normalq.Count == 0
             && in_progress_count == 0) {
                if (!_completion_reported) {
                    try {
                        var mode = _state.Settings.ShouldScheduleBackgroundAnalysis ? "scheduled" : "unscheduled";
                         EventManager.Instance.Report(new Event
                        {
                            Type = "core.background_work.audio_analysis.queue_completed",
                            Properties = {
                                { "mode", mode },
                                { "outcome", "success" },
                                { "analysis_speed", _state.Settings.AnalysisSpeed.ToString() },
                                { "track_count_remaining", 0 }
                            }
                        });
                        _completion_reported = true;
                    } catch (Exception ex) {
                        Log.WriteWarning($"[analysis] failed to report completion analytics: {ex}");
                    }
                }
                return;
            }
            lock (_tracks_in_progress)
            {
                // Checked under the lock so no track is taken before the startup delay in the
                // constructor has elapsed.
                if (DateTime.Now < _starttime)
                {
                    return;
                }
                // Fills free slots up to _max_threads, taking tracks in the set's enumeration
                // order.
                while (_tracks_in_progress.Count < _max_threads)
                {
                    if (_normalq.Count == 0) { break; }

                    LibraryTrack track = _normalq.First();

                    _normalq.Remove(track);
                    if (_completion_reported) {
                        _completion_reported = false;
                    }

                    try {
                        var mode = _state.Settings.ShouldScheduleBackgroundAnalysis ? "scheduled" : "unscheduled";
                         EventManager.Instance.Report(new Event
                        {
                            Type = "core.background_work.audio_analysis.queue_started",
                            Properties = {
                                { "mode", mode },
                                { "track_count_in_queue", _normalq.Count + 1 },
                                { "analysis_speed", _state.Settings.AnalysisSpeed.ToString() }
                            }
                        });
                    } catch (Exception ex) {
                        Log.WriteWarning($"[analysis] failed to report started analytics: {ex}");
                    }

                    // A track already in the priority slot is not started here, and this return
                    // ends the whole spin.
                    if (_priority_track_in_progress == track) return;

                    _tracks_in_progress.Add(track);

                    // The completion callback runs on the calling thread. It frees the slot, then
                    // either puts the track back (network failure) or counts it as completed, and
                    // always marks the state dirty.
                    _Analyze(track, false,
                        (needs_requeue) => {
                            _state.MediaThread.Check();
                            try
                            {
                                lock (_tracks_in_progress)
                                {
                                    _tracks_in_progress.Remove(track);
                                }

                                if (needs_requeue)
                                {
                                    Eldelin.Broker.Debug.WriteTrace("[analysis] requeueing track=" + track.TrackId);
                                    _normalq.Add(track);
                                }
                                else
                                {
                                    ++this._completeditems;
                                }
                            }
                            finally
                            {
                                // Reset back to zero since it was a big temp queue which drains quickly
                                if (this._completeditems == this._totalitems) { this._completeditems = this._totalitems = 0; }
                                // With 3 tracks added and 3 completed, both counters return to 0,
                                // so the next batch starts counting from zero.
                                _dirty = true;
                            }
                        },


                        () =>
                        {
                            // A background run is cancelled when analysis may no longer proceed or
                            // when the track has left the in-progress list through an abort, a
                            // trim or RemoveTrack.
                            bool ret = false;
                            if (!_CanProceed)
                            {
                                ret = true;
                            }
                            else
                            {
                                lock (_tracks_in_progress)
                                {
                                    ret = !_tracks_in_progress.Contains(track);
                                }
                            }
                            if (ret)
                            {
                                Debug.WriteTrace("[analysis] canceling analysis");
                            }
                            return ret;
                        }
                    );
                }
            }
        }

        private void _UpdateLocalTrackAnalysis(LibraryTrack librarytrack, AudioAnalysisContainer container, MusicDb.LocalTrack localtrack, bool used_analysis_service = false)
        {
            // Works on a clone, so the stored track object is only replaced by the UpdateTrack
            // call. The version string must parse as an int.
            localtrack            = (MusicDb.LocalTrack)localtrack.Clone();
            localtrack.AnalysisUsedAnalysisService = used_analysis_service;
            localtrack.AnalysisVersion            = int.Parse(container.analysis.version);
            localtrack.NoiseStartMs               = container.analysis.noiseStartMs;
            localtrack.NoiseEndMs                 = container.analysis.noiseEndMs;
            localtrack.IsDts                      = container.analysis.isDts;
            localtrack.Waveform                   = Convert.FromBase64String(container.analysis.waveform);
            // The per-channel true and sample peaks are copied in channel order from the
            // container.
            localtrack.MQASampleRate              = container.analysis.mqaOriginalSampleRate;
            localtrack.R128Data                   = new MusicDb.R128Data
            {
                Loudness           = container.analysis.loudness,
                LoudnessRange      = container.analysis.loudnessRange,
                TruePeak           = container.analysis.channelData.Select(c => c.truePeak).ToArray(),
                SamplePeak         = container.analysis.channelData.Select(c => c.samplePeak).ToArray()
            };

            // The analyzed length is used only when the library has no length for the track.
            if (librarytrack.LengthSeconds == 0)
            {
                localtrack.LengthMs = container.analysis.lengthMs;
            }

            _library.UpdateTrack(localtrack);

            // Passes the new waveform to the transport after the database update.
            _state.Transport.NotifyAnalysisCompleted(librarytrack.TrackId, localtrack.Waveform);
        }

        /// <summary>
        /// Each exit path must call cb_needsrequeue exactly once so the caller can free the track's
        /// slot. The early returns on !_enabled do not call it.
        /// </summary>
        private async void _Analyze(LibraryTrack librarytrack, bool is_priority, Callback<bool> cb_needsrequeue, Func<bool> check_cancel)
        {
            _state.MediaThread.Check();

            if (!_enabled) { return; }

            bool needs_requeue = false;

            TrackData trackData;
            // The track may have left the database since it was queued; the caller still gets its
            // callback.
            if (!_library.Database.TryGetValue(librarytrack.TrackId, out trackData)) { cb_needsrequeue(needs_requeue); return; }
            var localtrack = trackData.Local;
            var zalsabexTrackId = trackData.Metadata?.ZalsabexTrackId?.ToString();
            var description = $"{librarytrack.Album.PerformedBy} - {librarytrack.Album.Title} - {librarytrack.Title}";
            var enable_bandwith_optimizations = Bits.Get("zalsabex.broker.core.audio_analysis_bandwidth_optimizations").GetBool(true);
            AudioAnalysisContainer container = null;

            Result<AnalysisResponse> analysis = null;
            // The signature bytes become lowercase hex without dashes, such as {0xAB, 0x01} giving
            // "ab01", as the service lookup key.
            var signatureStr = BitConverter.ToString(localtrack.Signature).Replace("-", "").ToLower();
            analysis = await _proxy.GetAudioAnalysis(signatureStr, "json", false, default, true);
            // The track is read again after the await because the stored record may have changed
            // or gone while the request was in flight.
            if (!_library.Database.TryGetValue(TinySooid.Get(librarytrack.TrackId), out localtrack, true)) { cb_needsrequeue(needs_requeue); return; }

            bool mismatch = false;
            if (analysis.IsSuccess)
            {
                Log.WriteTrace($"[analysis] Track {description} was found in AudioAnalysis API, updating Track...");
                _nextok = null;
                if (!_enabled) { return; }
                if (check_cancel()) { cb_needsrequeue(needs_requeue); return; }
                container = analysis.Value.analysis;
                // The service's version must be at least MinVersion for its data to be adopted; an
                // older one forces local analysis by setting mismatch.
                var localMinVersion = int.Parse(container.analysis.version);

                if (localMinVersion < MinVersion)
                {
                    mismatch = true;
                }
                else if (localtrack.AnalysisVersion != null)
                {
                    // Tolerances: noise start and end may differ by up to 100 ms and loudness and
                    // loudness range by up to 0.2. For example, a local NoiseStartMs of 1000
                    // against a service value of 1150 differs by 150 and counts as a mismatch.
                    if (Math.Abs((int)localtrack.NoiseStartMs - container.analysis.noiseStartMs) > 100) { mismatch = true; }
                    else if (Math.Abs((int)localtrack.NoiseEndMs   - container.analysis.noiseEndMs  ) > 100) { mismatch = true; }
                    else if (localtrack.MQASampleRate                != container.analysis.mqaOriginalSampleRate) { mismatch = true; }
                    else if (Math.Abs(localtrack.R128Data.Loudness - container.analysis.loudness) > 0.2) { mismatch = true; }
                    else if (Math.Abs(localtrack.R128Data.LoudnessRange - container.analysis.loudnessRange) > 0.2) { mismatch = true; }
                    else if (librarytrack.LengthSeconds != 0 && localtrack.LengthMs != container.analysis.lengthMs) { mismatch = true; }


                    if (mismatch)
                    {
                        // A differing result is reported with both value sets side by side; a
                        // mismatch then goes on to local analysis below.
                        Log.WriteWarning($"reporting discrepancy: localtrack={localtrack}, container={container}, container.analysis={container?.analysis}");
                        EventManager.Instance.Report(new Event
                        {
                            Type = "core.library.analytics_service_discrepancy",
                            Properties =
                            {
                                { "track_description", container.trackDescription },
                                { "content_hash", container.contentHash },
                                { "local_data_json", (new JDictionary {
                                                        { "noiseStartMs", localtrack.NoiseStartMs },
                                                        { "noiseEndMs", localtrack.NoiseEndMs },
                                                        { "mqaSampleRate", localtrack.MQASampleRate },
                                                        { "loudness", localtrack.R128Data?.Loudness },
                                                        { "loudness_range", localtrack.R128Data?.LoudnessRange },
                                                        { "lengthMs", localtrack.LengthMs },
                                                     }).ToOneLine() },
                                { "service_data_json", (new JDictionary {
                                                        { "noiseStartMs", container.analysis.noiseStartMs },
                                                        { "noiseEndMs", container.analysis.noiseEndMs },
                                                        { "mqaSampleRate", container.analysis.mqaOriginalSampleRate },
                                                        { "loudness", container.analysis.loudness },
                                                        { "loudness_range", container.analysis.loudnessRange },
                                                        { "lengthMs", container.analysis.lengthMs },
                                                     }).ToOneLine() }
                            }
                        });
                    }
                }
                else // this track has no analysis, but we can update the track without doing our own analysis
                {
                    // The service result is stored with used_analysis_service set, and the track
                    // completes without requeueing.
                    _UpdateLocalTrackAnalysis(librarytrack, analysis.Value.analysis, localtrack, true);
                    cb_needsrequeue(needs_requeue);
                    return;
                }
            }

            if (analysis.Status == Base.Status.NetworkError || analysis.Status == Base.Status.NetworkTimeout)
            {
                Debug.WriteWarning($"[music_analysis] network error or timeout while fetching analysis info for track id {librarytrack.TrackId}");
                // Network errors requeue the track and raise the shared backoff. The timer fires
                // 100 ms after _nextok so that the spin is no longer blocked when it runs.
                needs_requeue = true;
                _netdelay = Math.Min(MaxNetDelay, Math.Max(InitialNetDelay, _netdelay * 2));
                _nextok = DateTime.Now + TimeSpan.FromMilliseconds(_netdelay);
                CallingThread.Current.AddOneShotTimer(_netdelay + 100, _SpinQueue);
                cb_needsrequeue(needs_requeue);
            }
            else
            {
                IStorageBackend backend;
                Sooid filekey;
                try
                {
                    // Tracks without references or a file key, or whose storage backend is unknown
                    // or offline, complete without requeueing.
                    if (!librarytrack.HasReferences || librarytrack.FileKey == 0)
                    {
                        Debug.WriteWarning("[analysis] failed to get filekey for librarytrack with trackid=" + librarytrack.TrackId);
                        cb_needsrequeue(false);
                        return;
                    }

                    backend = _state.Storage.GetStorageBackendById(librarytrack.StorageBackendId);
                    if (backend == null || !_state.Locations.IsOnline(backend.UniqueId)) {
                        cb_needsrequeue(false);
                        return;
                    }

                    filekey = TinySooid.Get(librarytrack.FileKey);
                }
                catch (Exception e)
                {
                    Log.WriteException("[analysis] unexpected error", e);
                    cb_needsrequeue(false);
                    return;
                }

                // Priority runs follow the on-demand speed setting and background runs the general
                // one; only Slow selects slow analysis.
                var slow = is_priority ? _state.Settings.OnDemandAnalysisSpeed == AnalysisSpeed.Slow: _state.Settings.AnalysisSpeed == AnalysisSpeed.Slow;

                if (analysis.Status == Base.Status.NotFound || mismatch)
                {
                    Log.WriteTrace($"[analysis] Track {description} was not found in AudioAnalysis Service, continuing with analysis...");
                }
                else
                {
                    Log.WriteWarning($"[analysis] Unknown Error while checking for track in AudioAnalysis Service, continuing with manual analysis...");
                }
                // The decoding and analysis run on a thread-pool thread. Every library update and
                // the final callback are posted back to cx, so the database is touched only on
                // that thread.
                CallingThread.Current.DoThreadPoolWork(cx =>
                {
                    if (!_enabled) { return; }

                    try
                    {
                        // A null path ends the work, and the finally block still delivers the
                        // callback.
                        string mediaurl = backend.GetLocalPathSync(filekey);
                        if (mediaurl == null)
                        {
                            Debug.WriteWarning("[analysis] failed to get media url for trackid=" + librarytrack.TrackId);
                            return;
                        }

                        if (is_priority)
                        {
                            Debug.WriteTrace("[analysis] analyzing (high priority) trackid=" + librarytrack.TrackId + " url=" + mediaurl);
                        }
                        else
                        {
                            Debug.WriteTrace("[analysis] analyzing trackid=" + librarytrack.TrackId + " url=" + mediaurl);
                        }

                        int lengthmilliseconds;
                        double loudness;
                        double[] true_peak;
                        int noisestartms, noiseendms;
                        bool isdts;
                        var sw = Stopwatch.StartNew();
                        // check_cancel is passed into the extraction so an abort or trim can stop
                        // a running analysis.
                        Eldelin.Media.Status status = Eldelin.Media.ServiceManager.AudioExtractionService.Analyze(mediaurl, slow, check_cancel,
                                                                                      out lengthmilliseconds, out noisestartms, out noiseendms, out isdts, out loudness,
                                                                                      out var loudnessrange, out true_peak, out var sample_peak, out byte[] waveform,
                                                                                      out var mqaorigsamplerate, out var frames, out var width, out var height, out var data);
                        sw.Stop();

                        if (status == Eldelin.Media.Status.OK)
                        {
                            var spectrogram = default(string);
                            var spectrogram_mimetype = default(string);
                            // The spectrogram data is normalized between its own minimum and
                            // maximum, and a range of 0 makes every pixel black.
                            var max = data.Max();
                            var min = data.Min();

                            if (enable_bandwith_optimizations)
                            {
                                // Caps the image width at 8 * 60 * 60 = 28800 columns; the loops
                                // then read only the first 28800 columns of data.
                                width = (int)Math.Min(8 * 60 * 60, width);
                            }

                            using (Bitmap bitmap = new Bitmap(width, height, Bitmap.Format.Grayscale8))
                            {
                                unsafe
                                {
                                    byte* buf = bitmap.Buffer.Data;
                                    var range = max - min;

                                    for (var x = 0; x < width; ++x)
                                    {
                                        for (var y = 0; y < height; ++y)
                                        {
                                            // Data is indexed column by column with height values
                                            // per column, so column x and row y read data[x *
                                            // height + y].
                                            var amplitude = range == 0 ? 0 : (data[x * height + y] - min) / range;
                                            var scaled = amplitude * byte.MaxValue;
                                            if (scaled > byte.MaxValue) Debug.WriteInfo($"{amplitude} => {scaled}");
                                            // Row height - y - 1 puts y = 0 on the bottom row of
                                            // the image.
                                            buf[(height - y - 1) * width + x] = (byte)scaled; // this makes the image have (time 0, freq 0) in the lower left
                                        }
                                    }
                                }

                                // The bandwidth setting chooses JPEG output, with its MIME type
                                // recorded, over PNG.
                                if (enable_bandwith_optimizations)
                                {
                                    using (var s = new MemoryStream())
                                    {
                                        bitmap.Save(s, ImageFormat.JPEG).Dispose();
                                        byte[] encodedBytes = s.ToArray();
                                        spectrogram = Convert.ToBase64String(encodedBytes);
                                        spectrogram_mimetype = "image/jpeg";
                                    }
                                }
                                else
                                {
                                    using (var s = new MemoryStream())
                                    {
                                        bitmap.Save(s, ImageFormat.PNG).Dispose();
                                        byte[] encodedBytes = s.ToArray();
                                        spectrogram = Convert.ToBase64String(encodedBytes);
                                        spectrogram_mimetype = "image/png";
                                    }
                                }
                            }

                            var _channels    = (int)librarytrack.Channels;
                            var channelData = new AAS_Channel[_channels];
                            // One entry per channel of the library track, taking peaks at the same
                            // index from the analysis output.
                            for (int i = 0; i < _channels; i++)
                            {
                                var channel = new AAS_Channel { channel = i, truePeak = true_peak[i], samplePeak = sample_peak[i] };
                                channelData[i] = channel;
                            }

                            container = new AudioAnalysisContainer();
                            container.contentHash              = Convert.ToBase64String(localtrack.Signature);
                            container.trackId                  = zalsabexTrackId ?? "";
                            if (enable_bandwith_optimizations)
                            {
                                // With bandwidth optimizations on, the spectrogram is sent only
                                // for tracks that have a Zalsabex track id.
                                if (zalsabexTrackId != null)
                                {
                                    container.spectrogram          = spectrogram;
                                    container.spectrogramMimeType  = spectrogram_mimetype;
                                }
                            }
                            else
                            {
                                container.spectrogram          = spectrogram;
                            }
                            container.trackDescription         = description;
                            container.clientProduct            = Debug.Product;
                            container.clientVersion            = Debug.Version.MachineValue.ToString();
                            container.analysis                 = new Zalsabex.ServiceProxies.AudioAnalysisService.AudioAnalysis();
                            container.analysis.version         = CurrentVersion.ToString();
                            container.analysis.channelLayout   = localtrack.ChannelLayout.ToString();
                            container.analysis.frameCount      = frames;
                            container.analysis.bitRate         = localtrack.BitRate;
                            // A sample rate of 0 from the extractor is sent as null.
                            container.analysis.mqaOriginalSampleRate = mqaorigsamplerate == 0 ? null : mqaorigsamplerate;
                            container.analysis.isDts           = isdts;
                            container.analysis.waveform        = Convert.ToBase64String(waveform);
                            container.analysis.lengthMs        = lengthmilliseconds;
                            container.analysis.noiseStartMs    = noisestartms;
                            container.analysis.noiseEndMs      = noiseendms;
                            container.analysis.loudness        = loudness;
                            container.analysis.loudnessRange   = loudnessrange;
                            container.analysis.channelData     = channelData;

                            // Any missing format, sample rate, bit depth or channel count only
                            // blocks the upload; the local result is still stored.
                            bool missing_info = false;
                            if (localtrack.Format != null)
                            {
                                container.analysis.fileFormat = localtrack.Format.ToString();
                            }
                            else
                            {
                                missing_info = true;
                            }

                            if (localtrack.SampleRate != null)
                            {
                                container.analysis.sampleRate = (int)localtrack.SampleRate;
                            }
                            else
                            {
                                missing_info = true;
                            }

                            if (localtrack.BitsPerSample != null)
                            {
                                container.analysis.bitsPerSample = (int)localtrack.BitsPerSample;
                            }
                            else
                            {
                                missing_info = true;
                            }

                            if (localtrack.Channels != null)
                            {
                                container.analysis.channels = (int)localtrack.Channels;
                            }
                            else
                            {
                                missing_info = true;
                            }

                            if (missing_info)
                            {
                                Log.WriteWarning($"[analysis] missing required information for sending analysis to aas. fileFormat: {localtrack.Format}, sampleRate: {localtrack.SampleRate}, bitsPerSample: {localtrack.BitsPerSample}, channels: {localtrack.Channels}");
                            }

                            // The library update is posted to the calling thread, where the track
                            // is re-read so the clone starts from the latest stored record.
                            cx.Post(() => {
                                if (!_enabled) { return; }
                                Debug.WriteTrace("[analysis] analysis completed in {7}ms for {8}s of {9} audio. loudness={0}LUFS dbTP={1} noisestartms={2} noiseendms={3} isdts={4} mqa={10} for track {5} url={6}",
                                                  loudness, true_peak.Max(), noisestartms, noiseendms, isdts, librarytrack.TrackId, mediaurl, sw.ElapsedMilliseconds, librarytrack.LengthSeconds, TinyFileFormat.ToDisplayString(librarytrack.Format, 0), mqaorigsamplerate);

                                if (!_library.Database.TryGetValue(TinySooid.Get(librarytrack.TrackId), out localtrack, true)) { return; }
                                _UpdateLocalTrackAnalysis(librarytrack, container, localtrack);
                            }, null, null);

                            if (!missing_info)
                            {
                                // The upload runs without being awaited, alongside the posted
                                // local update.
                                PutAudioAnalysis(container);
                            }
                        }
                        else if (status == Eldelin.Media.Status.ANALYSIS_CORRUPT)
                        {
                            Debug.WriteWarning("[analysis] corrupt excn for trackid=" + librarytrack.TrackId);
                            // A corrupt result marks the track IsCorrupt unless the run has been
                            // cancelled or the track has gone.
                            cx.Post(() =>  {
                                if (!_enabled) { return; }
                                if (check_cancel()) { return; }
                                if (!_library.Database.TryGetValue(TinySooid.Get(librarytrack.TrackId), out localtrack, true)) { return; }

                                localtrack = (MusicDb.LocalTrack)localtrack.Clone();
                                localtrack.IsCorrupt = true;
                                _library.UpdateTrack(localtrack);
                            }, null, null);
                        }
                        else if (status == Eldelin.Media.Status.UNSUPPORTED)
                        {
                            Debug.WriteWarning("[analysis] unsupported excn for trackid=" + librarytrack.TrackId);
                        }
                        else if (status == Eldelin.Media.Status.CANCELED)
                        {
                            if (is_priority)
                            {
                                Debug.WriteTrace("[analysis] canceled for priority trackid=" + librarytrack.TrackId);
                            }
                            else
                            {
                                Debug.WriteTrace("[analysis] canceled for trackid=" + librarytrack.TrackId);
                            }

                        }
                        else if (status == Eldelin.Media.Status.IO)
                        {
                            Debug.WriteWarning("[analysis] I/O failure for trackid=" + librarytrack.TrackId);
                        }
                        else
                        {
                            // Unknown statuses and exceptions are logged only when the run was not
                            // cancelled.
                            if (check_cancel()) { return; }
                            Debug.WriteWarning("[analysis] failed for trackid=" + librarytrack.TrackId + ": " + status);
                        }
                    }
                    catch (Exception e)
                    {
                        if (check_cancel()) { return; }
                        Debug.WriteWarning("[analysis] failed with exception for trackid=" + librarytrack.TrackId + ": " + e.Message);
                    }
                    finally
                    {
                        // Runs for every outcome of the thread-pool work, including early returns;
                        // needs_requeue is always false in this branch.
                        cx.Post(() =>  cb_needsrequeue(needs_requeue), null, null);
                    }
                });
            }
        }

        /// <summary>
        /// Upload result is only logged, and callers do not wait for it.
        /// </summary>
        async void PutAudioAnalysis(AudioAnalysisContainer container)
        {
            var resp = await _proxy.PutAudioAnalysis(container);
            if (resp.IsSuccess)
            {
                Log.WriteTrace($"[analysis] Track data sent to AAS for [{container.trackDescription}]");
            }
            else
            {
                Log.WriteWarning($"[analysis] Could not send [{container.trackDescription}] to AAS: {resp.Status}");
            }
        }
    }
}
