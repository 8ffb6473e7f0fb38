/*
 * Schedules audio analysis for library tracks and builds waveforms for streaming tracks that are
 * playing. Background tracks go through an AnalysisQueue that _SpinQueue drains. Tracks playing in
 * a zone jump ahead through a sorted priority set that _SpinPriorityQueue drains one job at a
 * time. Both paths call _Analyze, which looks up a stored result in the audio analysis service by
 * content hash and, when that result is missing or does not match, decodes the file on a
 * thread-pool thread. Streaming tracks take their own path: a stored waveform, a cloud lookup or a
 * stream decode, with at most one such job running and waiting tracks taken when it ends. Shared
 * state is changed on the owning thread (checked by MediaThread.Check), and worker results return
 * through cx.Post; network errors pause both queues through a NetworkBackoff.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Analytics;
using Zalsabex.BitsManagement;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Base;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.FileSystem;
using Zalsabex.Media;
using Zalsabex.ServiceProxies.AudioAnalysisService;
using Zalsabex.Storage;
using Eldelin;
using Zalsabex;
using Debug = Eldelin.Debug;
using Log = Base.Log;
using ImageFormat = Meltelio.ImageFormat;
using Meltelio;
using System.Threading;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Music
{
    public class LibraryAnalysis: IDisposable
    {
        /// <summary>
        /// Written into every uploaded analysis as its version string; _UpdateLocalTrackAnalysis
        /// parses that string back into the track's AnalysisVersion.
        /// </summary>
        public const int CurrentVersion = 8;
        /// <summary>
        /// Used only when the minimum-version bit gives no integer of its own.
        /// </summary>
        public int MinVersionDefault = 6;
        /// <summary>
        /// A stored streaming waveform with any other version is ignored by
        /// _TryGetUsableStreamingWaveform, and the number is also part of every cloud label, so
        /// waveforms of an older format never match.
        /// </summary>
        public const int CurrentWaveformVersion = 3;
        /// <summary>
        /// Compared with _streaming_in_progress.Count before a streaming job starts and again when
        /// deferred tracks are taken.
        /// </summary>
        private const int MaxConcurrentStreamingAnalysis = 1;

        /// <summary>
        /// Background work list; PendingCount drives the scheduler, and Total and Completed feed
        /// the published progress.
        /// </summary>
        private readonly AnalysisQueue<LibraryTrack> _queue = new AnalysisQueue<LibraryTrack>();
        private readonly State _state;
        private readonly Library _library;
        private readonly CallingThread _cx;
        /// <summary>
        /// False when the noanalysis switch is given, when the config does not support analysis, or
        /// after Dispose; worker code checks it again after each long step.
        /// </summary>
        private bool _enabled;
        private bool _isdisposed;
        /// <summary>
        /// How many background jobs TryDispatch may keep in flight; set from ParallelAnalysis when
        /// analysis may proceed and to 0 when it may not.
        /// </summary>
        private int _max_threads;
        /// <summary>
        /// Set whenever the queue or an in-progress job changes; EndMutation publishes progress and
        /// respins only when it is set, then clears it.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Keeps the queue_completed success event to one report per idle period; a new dispatch
        /// clears it.
        /// </summary>
        private bool _completion_reported;
        private ScheduledWorkTracker _scheduler;
        private readonly Zalsabex.ServiceProxies.AudioAnalysisService.Proxy _proxy = new Zalsabex.ServiceProxies.AudioAnalysisService.Proxy(null);
        /// <summary>
        /// Ordered by PQEntry.CompareTo; Prioritize removes a zone's old entries before adding new
        /// ones, so each zone holds at most one current and one next entry.
        /// </summary>
        private SortedSet<PQEntry> _priorityq = new SortedSet<PQEntry>();
        /// <summary>
        /// Background dispatch waits until this time; the constructor sets it 10 seconds ahead and
        /// the startup timer moves it to the moment it fires.
        /// </summary>
        private DateTime _starttime;
        private readonly Zalsabex.BitsManagement.Bit _bit_audio_analysis_min_version = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.services.audio_analysis_minversion");
        private readonly Zalsabex.BitsManagement.Bit _bit_streaming_waveform =
            Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.streaming_waveform_analysis.prod");
        private readonly Zalsabex.BitsManagement.Bit _bit_streaming_waveform_any_track =
            Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.streaming_waveform_any_track.prod");
        private readonly Zalsabex.BitsManagement.Bit _bit_streaming_waveform_cloud =
            Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.streaming_waveform_cloud.prod");

        // Only a well-formed ISRC becomes part of a cloud lookup key.
        static readonly Regex IsrcShape = new Regex(@"^[A-Z]{2}[A-Z0-9]{3}[0-9]{7}$");

        /// <summary>
        /// Any track whose AnalysisVersion is null or below this value is analyzed again; the value
        /// comes from the bit, with MinVersionDefault as fallback.
        /// </summary>
        public int MinVersion { get; private set; } = 6;
        /// <summary>
        /// Runs when the bit changes; tracks already stored are judged against the new value the
        /// next time NeedsAnalysis is called on them.
        /// </summary>
        void ev_audio_analysis_min_version_bit_changed(Zalsabex.BitsManagement.Bit bit)
        {
            MinVersion = _bit_audio_analysis_min_version.GetInt(MinVersionDefault);
            Log.WriteInfo($"[analysis] minimum version bit set to {MinVersion}");
        }

        /// <summary>
        /// The track the single priority job is working on, or null when none runs; it is also
        /// handed to TryDispatch, and clearing it is how _AbortAnalysis stops that job.
        /// </summary>
        LibraryTrack _priority_track_in_progress;
        /// <summary>
        /// Retries fire through one-shot timers on _cx, so the callback given to OnNetworkError
        /// runs on the owning thread.
        /// </summary>
        private readonly NetworkBackoff _backoff;

        /// <summary>
        /// Captures the calling thread as the owner, reads the minimum version, and, when analysis
        /// is enabled, wires settings changes and the background window scheduler to _UpdateEnabled
        /// and _SpinQueue.
        /// </summary>
        public LibraryAnalysis(State state, Library library)
        {
            _cx = CallingThread.Current;
            _backoff = new NetworkBackoff(() => DateTime.Now, (int ms, System.Action fire) =>
                _cx.AddOneShotTimer(ms, fire));

            _state = state;
            _library = library;
            // Both the noanalysis switch and the config must allow analysis; if either refuses, no
            // handler, scheduler or startup timer is set up, and AddTrack, RemoveTrack and the
            // streaming path do nothing.
            _enabled = Zalsabex.CommandLine.Get("noanalysis") == null && state.Config.AnalysisSupported;

            MinVersion = _bit_audio_analysis_min_version.GetInt(MinVersionDefault);
            _bit_audio_analysis_min_version.Changed += ev_audio_analysis_min_version_bit_changed;

            if (_enabled)
            {
                // A change in background-work status or in settings reruns _UpdateEnabled, so
                // speed and thread-count changes take effect at once.
                _state.BackgroundWork.AudioAnalysis.Changed += status => _UpdateEnabled();
                _state.Settings.Changed += settings => _UpdateEnabled();

                // The scheduler gets the scheduling setting, the pending count, the spin and
                // update methods, and a callback run when the allowed time window closes.
                _scheduler = new ScheduledWorkTracker(
                    _cx,
                    _state.BackgroundWork,
                    "analysis",
                    () => _state.Settings.ShouldScheduleBackgroundAnalysis,
                    () => _queue.PendingCount,
                    _SpinQueue,
                    _UpdateEnabled,
                    () =>
                    {
                        // The remaining count is reported first, because _UpdateEnabled and
                        // _AbortAnalysis, run next, can evict the pending tracks.
                        _OnWindowClosed();
                        _UpdateEnabled();
                        _AbortAnalysis();
                    });

                // For the first 10 seconds _SpinQueue returns at the start-time check. The
                // 11-second timer then sets the start to now, marks the work as initialized, sets
                // _dirty and spins, so dispatch starts about 11 seconds after construction.
                _starttime = DateTime.Now + TimeSpan.FromSeconds(10);
                _cx.AddOneShotTimer(11 * 1000, () =>
                {
                    _starttime = DateTime.Now;
                    _state.BackgroundWork.AudioAnalysis.Initialized();
                    _dirty = true;
                    _SpinQueue();
                });
            }
        }

        /// <summary>
        /// Safe to call twice: the second call returns at the flag. It disables analysis, evicts
        /// queued and priority work, and unhooks the bit handler; running workers see _isdisposed
        /// or _enabled and stop at their next check.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
                return;

            _isdisposed = true;
            _enabled = false;
            _AbortAnalysis();
            _queue.ForgetSuperseded();
            _bit_audio_analysis_min_version.Changed -= ev_audio_analysis_min_version_bit_changed;

            _scheduler?.Dispose();
        }

        /// <summary>
        /// Reports an aborted scheduled run only when tracks are still pending; a failure to report
        /// is logged and does not stop the window-closed handling.
        /// </summary>
        private void _OnWindowClosed()
        {
            int remaining = _queue.PendingCount;
            if (remaining > 0)
            {
                try
                {
                    Zalsabex.Analytics.EventManager.Instance.Report(new[]
                    {
                        new Zalsabex.Analytics.Event
                        {
                            Type = "core.background_work.audio_analysis.queue_completed",
                            Properties =
                            {
                                { "mode", "scheduled" },
                                { "outcome", "aborted_window_closed" },
                                { "analysis_speed", _state.Settings.AnalysisSpeed.ToString() },
                                { "track_count_remaining", remaining }
                            }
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
        /// Recomputes the thread limit from settings. When background analysis may not proceed it
        /// aborts all work, and in both cases it spins the queue so the change shows at once.
        /// </summary>
        void _UpdateEnabled()
        {
            if (_CanProceed)
            {
                _max_threads = _state.Settings.ParallelAnalysis;
                // The thread count can shrink, so evict the pending overflow.
                if (_queue.EvictDownTo(_max_threads, NeedsAnalysis).Requeued > 0)
                    _dirty = true;
            }
            else
            {
                // With a limit of 0, TryDispatch is given no free slots.
                _max_threads = 0;
                _AbortAnalysis();
            }
            _SpinQueue();
        }

        /// <summary>
        /// Every track counts as supported; no format is filtered out here.
        /// </summary>
        public static bool SupportsFormat(LibraryTrack track)
        {
            return true;
        }

        /// <summary>
        /// Gate for priority and streaming work: analysis must be supported and the on-demand speed
        /// must not be Off.
        /// </summary>
        private bool _CanProceedPriority
        {
            get { return _state.Settings.AnalysisSupported && _state.Settings.VolatileOnDemandAnalysisSpeed != AnalysisSpeed.Off; }
        }

        /// <summary>
        /// Gate for background work: the same test, but against the background speed setting.
        /// </summary>
        private bool _CanProceed
        {
            get { return _state.Settings.AnalysisSupported && _state.Settings.VolatileAnalysisSpeed != AnalysisSpeed.Off; }
        }

        /// <summary>
        /// Replaces a zone's priority entries with its current and next tracks, when they still
        /// need analysis. For example, with current A (version null) and next B (version 8,
        /// MinVersion 6), only A is queued, marked as current.
        /// </summary>
        public void Prioritize(Sooid zoneid, long? currenttrackid, long? nexttrackid)
        {
            if (!_CanProceedPriority)
                return;

            LibraryTrack currenttrack = currenttrackid == null ? null : _library.GetTrackById(currenttrackid.Value, false, false);
            LibraryTrack nexttrack = nexttrackid == null ? null : _library.GetTrackById(nexttrackid.Value, false, false);

            // The zone's old entries go first, so a zone that moved to another track does not keep
            // its old tracks ahead of others.
            _priorityq.RemoveWhere(x => x.ZoneId == zoneid);

            var now = RealTime.Now;
            // A track the priority job is already analyzing is not queued a second time.
            if (currenttrack != null && NeedsAnalysis(currenttrack) && _priority_track_in_progress != currenttrack)
            {
                Debug.WriteTrace("[analysis] prioritizing current track {0} for zone {1}", currenttrack, zoneid);
                _priorityq.Add(new PQEntry(currenttrack, now, true, zoneid));
            }
            if (nexttrack != null && NeedsAnalysis(nexttrack) && _priority_track_in_progress != nexttrack)
            {
                Debug.WriteTrace("[analysis] prioritizing next track {0} for zone {1}", nexttrack, zoneid);
                _priorityq.Add(new PQEntry(nexttrack, now, false, zoneid));
            }

            _SpinPriorityQueue();
        }

        // One streaming track that is playing in a zone.
        class StreamingTrack
        {
            public long TrackId;
            public string MediaUrl;
            public Sooid? ZalsabexTrackId;
            public string Isrc;
            public long LengthMs;
            /// <summary>
            /// Value of _streaming_seq when the entry was made; a higher number means the track
            /// started playing more recently.
            /// </summary>
            public long Seq;
            /// <summary>
            /// Set once a start has been tried or a stored waveform was shown, so
            /// _StartDeferredStreamingWaveform skips the track.
            /// </summary>
            public bool Attempted;
        }

        // Streaming tracks that are playing, keyed by zone. Only the current
        // track per zone matters.
        readonly Dictionary<Sooid, StreamingTrack> _streaming_playing = new Dictionary<Sooid, StreamingTrack>();

        /// <summary>
        /// Track ids whose streaming job is running; its size is checked against
        /// MaxConcurrentStreamingAnalysis.
        /// </summary>
        readonly HashSet<long> _streaming_in_progress = new HashSet<long>();

        /// <summary>
        /// Runs on the media thread when a streaming track plays in a zone. It records the track
        /// for the zone, may show a stored waveform at once, and otherwise starts at most one
        /// background job that asks the cloud or decodes the stream.
        /// </summary>
        public void NotifyStreamingTrackPlaying(Sooid zoneid, long trackid, string mediaurl, Sooid? roontrackid, string isrc, long lengthms)
        {
            _state.MediaThread.Check();

            if (!_enabled || _isdisposed || mediaurl == null)
                return;

            if (!_bit_streaming_waveform.GetBool(true))
                return;

            if (!_CanProceedPriority)
                return;

            StreamingTrack current;
            // A new track for the zone replaces the entry and gets a new Seq with Attempted false.
            // The same track only refreshes its URL and keeps its Seq and Attempted.
            if (!_streaming_playing.TryGetValue(zoneid, out current) || current.TrackId != trackid)
            {
                current = new StreamingTrack
                {
                    TrackId = trackid,
                    MediaUrl = mediaurl,
                    ZalsabexTrackId = roontrackid,
                    Isrc = isrc,
                    LengthMs = lengthms,
                    Seq = ++_streaming_seq
                };
                _streaming_playing[zoneid] = current;
            }
            else
            {
                current.MediaUrl = mediaurl;
            }

            // Already running. A notification that did not start anything
            // leaves the flags alone, so a track that finds no slot free is
            // still there to be taken when one frees.
            if (_streaming_in_progress.Contains(trackid))
                return;

            MusicDb.StreamingWaveform usable = null;
            MusicDb.LocalTrack localtrack;
            // A track in the library keeps its waveform on the library record; the streaming
            // waveform store is used only for tracks outside it.
            bool in_library = _library.Database.TryGetValue(TinySooid.Get(trackid), out localtrack, true);
            if (!in_library)
            {
                // A track not in the library: only service tracks are looked
                // up in the stored streaming waveforms.
                if (!Zalsabex.Broker.Api.Utils.IsServiceMedia(trackid))
                    return;

                if (!_bit_streaming_waveform_any_track.GetBool(true))
                    return;

                if (_TryGetUsableStreamingWaveform(_library.Database, TinySooid.Get(trackid), roontrackid, isrc, lengthms, out var cached))
                {
                    // A stored waveform is shown at once. Unless it was analyzed
                    // from this very service track's stream, nothing more is done.
                    _state.Transport.NotifyWaveformAvailable(trackid, cached.Waveform);
                    if (cached.ServiceTrackId != TinySooid.Get(trackid) || cached.StreamAnalysisFrameCount == null)
                    {
                        current.Attempted = true;
                        return;
                    }
                    // The stored record is kept so its waveform and frame count decide below
                    // whether the stream must be decoded again.
                    usable = cached;
                }
            }

            // One streaming analysis at a time.
            if (_streaming_in_progress.Count >= MaxConcurrentStreamingAnalysis)
            {
                Debug.WriteTrace("[analysis/streaming] not starting trackid={0}, already running {1} (cap {2})", trackid, _streaming_in_progress.Count, MaxConcurrentStreamingAnalysis);
                return;
            }

            // has_stored and stamp come from the library record or from the usable stored record;
            // with neither, has_stored is false and stamp is null, so the later frame-count check
            // is skipped.
            byte[] stored_waveform = in_library ? localtrack.Waveform : usable?.Waveform;
            bool has_stored = WaveformFormat.IsComplete(stored_waveform);
            long? stamp = in_library ? localtrack.StreamAnalysisFrameCount : usable?.StreamAnalysisFrameCount;

            // Normal on-demand speed selects the slow decode.
            bool slow = _state.Settings.OnDemandAnalysisSpeed == AnalysisSpeed.Normal;

            // Whether the cloud is asked first, and under which label.
            string cloud_label = StreamingWaveformRules.MayAskTheCloud(
                in_library,
                in_library && Zalsabex.Broker.Api.Utils.IsServiceMedia(localtrack.FileKey),
                has_stored,
                usable != null,
                _bit_streaming_waveform_cloud.GetBool(false))
                ? _StreamingWaveformLabel(roontrackid, in_library ? _LibraryIsrc(trackid) : isrc,
                    in_library ? localtrack.FileKey : TinySooid.Get(trackid))
                : null;

            // At most one streaming job runs, so a single zone, track and cancel flag describe it;
            // NotifyStreamingTrackStopped and the decode's cancel check read them.
            _streaming_zone = zoneid;
            _streaming_trackid = trackid;
            _streaming_cancel = false;

            _state.BackgroundWork.AudioAnalysisActivity?.Stamp("AudioAnalysisStatus streaming dispatch");

            // Set only here or when a stored waveform ended the work, so a call that returned
            // early at the cap leaves the track to be taken later.
            current.Attempted = true;

            // Added on the owning thread before the work is queued, and removed on the same thread
            // by the post in finally, whatever the job's outcome.
            _streaming_in_progress.Add(trackid);
            CallingThread.Current.DoThreadPoolWork(cx =>
            {
                try
                {
                    _StreamingWaveformWork(cx, trackid, mediaurl, slow, has_stored, stamp, roontrackid, isrc, lengthms, cloud_label);
                }
                catch (Exception ex)
                {
                    Log.WriteException("[analysis/streaming] unexpected error", ex);
                }
                finally
                {
                    // Posted back so the set and the deferred start are handled on the owning
                    // thread, even when the work threw.
                    cx.Post(() =>
                    {
                        _streaming_in_progress.Remove(trackid);
                        _state.BackgroundWork.AudioAnalysisActivity?.Stamp("AudioAnalysisStatus streaming completion");

                        // A track that could not start while this one ran is
                        // taken now, most recently played first.
                        _StartDeferredStreamingWaveform();
                    });
                }
            });
        }

        /// <summary>
        /// Drops the zone's entry when it still names this track, and asks the running job to stop
        /// only when that job is for this track and was started from this zone.
        /// </summary>
        public void NotifyStreamingTrackStopped(Sooid zoneid, long trackid)
        {
            _state.MediaThread.Check();

            if (_streaming_playing.TryGetValue(zoneid, out var current) && current.TrackId == trackid)
                _streaming_playing.Remove(zoneid);

            if (trackid != _streaming_trackid)
                return;

            // Only if its own zone stopped it.
            if (zoneid != _streaming_zone)
                return;

            // Volatile because the worker thread reads it in the cloud wait loop and in the
            // decode's cancel check.
            _streaming_cancel = true;
        }

        /// <summary>
        /// Fills a freed slot. Among tracks not yet tried it takes the newest Seq first; with zone
        /// X at Seq 4 and zone Y at Seq 7, Y is tried first, and X only if no job started.
        /// </summary>
        void _StartDeferredStreamingWaveform()
        {
            _state.MediaThread.Check();

            if (_isdisposed)
                return;

            if (_streaming_in_progress.Count >= MaxConcurrentStreamingAnalysis)
                return;

            foreach (var playing in _streaming_playing.Where(x => !x.Value.Attempted).OrderByDescending(x => x.Value.Seq).ToList())
            {
                Debug.WriteTrace("[analysis/streaming] slot free, taking deferred trackid={0} for zone {1}", playing.Value.TrackId, playing.Key);
                // The call repeats every check, so a track may end with a stored waveform or no
                // start, and the loop then moves to the next one.
                NotifyStreamingTrackPlaying(playing.Key, playing.Value.TrackId, playing.Value.MediaUrl, playing.Value.ZalsabexTrackId, playing.Value.Isrc, playing.Value.LengthMs);
                if (_streaming_in_progress.Count >= MaxConcurrentStreamingAnalysis)
                    return;
            }
        }

        // Whether the media cache holds the whole stream. A cache state that
        // cannot be read counts as not cached.
        static bool _StreamIsFullyCached(string mediaurl)
        {
            try
            {
                var cache = AudioExtractionService.Cache;
                return cache != null && cache.IsFullyCached(mediaurl);
            }
            catch (Exception ex)
            {
                Debug.WriteWarning("[analysis/streaming] could not read the cache state for {0}: {1}", Eldelin.Utils.UrlWithoutQueryForLog(mediaurl), ex.Message);
                return false;
            }
        }

        // The fields live here rather than at the top of the class so all the
        // streaming waveform code is together.
        long _streaming_seq;
        /// <summary>
        /// Zone whose notification started the running job, compared by
        /// NotifyStreamingTrackStopped.
        /// </summary>
        Sooid _streaming_zone;
        long _streaming_trackid;
        volatile bool _streaming_cancel;

        /// <summary>
        /// Looks up a stored streaming waveform by service id, Zalsabex id or ISRC and accepts it
        /// only if its version is current, its waveform is complete and its length fits; otherwise
        /// rec is set to null and false is returned.
        /// </summary>
        internal static bool _TryGetUsableStreamingWaveform(MusicDatabase db, Sooid servicetrackid, Sooid? roontrackid, string isrc, long playingms,
            out MusicDb.StreamingWaveform rec)
        {
            if (db.TryGetStreamingWaveform(servicetrackid, roontrackid, isrc, out rec)
                && rec.WaveformVersion == CurrentWaveformVersion
                && WaveformFormat.IsComplete(rec.Waveform)
                && _StreamingLengthMatches(rec, servicetrackid, playingms))
                return true;
            rec = null;
            return false;
        }

        // A waveform stored for this very service track always matches; one
        // found by another identity must be of about the playing length.
        internal static bool _StreamingLengthMatches(MusicDb.StreamingWaveform rec, Sooid servicetrackid, long playingms)
            => rec.ServiceTrackId == servicetrackid || StreamingWaveformRules.LengthWithin(rec.LengthMs, playingms);

        /// <summary>
        /// ISRC from the library's lite track data, or null when the track is not found.
        /// </summary>
        string _LibraryIsrc(long trackid)
        {
            TrackLiteData trackdata;
            return _library.Database.TryGetValue(trackid, out trackdata) ? trackdata.Isrc : null;
        }

        /// <summary>
        /// Builds the key for the cloud waveform cache. For example, a null Zalsabex id and ISRC "
        /// gbabc1234567 " give "wf3.isrc.GBABC1234567".
        /// </summary>
        internal static string _StreamingWaveformLabel(Sooid? roontrackid, string isrc, Sooid servicetrackid)
        {
            // The key source is chosen in this order: Zalsabex id, then a well-formed ISRC, then
            // the service track id. The version prefix keeps older formats from matching. Example:
            // wf3.isrc. followed by the 12-character ISRC.
            if (roontrackid != null)
                return "wf" + CurrentWaveformVersion + ".zalsabex." + roontrackid.Value;
            // Trimming and upper-casing come before the shape check, so lowercase or padded input
            // can still form an ISRC key.
            string isrcvalue = isrc == null ? null : isrc.Trim().ToUpperInvariant();
            if (isrcvalue != null && IsrcShape.IsMatch(isrcvalue))
                return "wf" + CurrentWaveformVersion + ".isrc." + isrcvalue;
            return "wf" + CurrentWaveformVersion + ".svc." + servicetrackid;
        }

        /// <summary>
        /// Wraps a streaming waveform so it can be stored in the analysis service under the label.
        /// frameCount is computed in long: for 180000 ms it is 180000 × 44100 / 1000 = 7,938,000,
        /// and the product 7,938,000,000 would overflow an int.
        /// </summary>
        internal static Zalsabex.ServiceProxies.AudioAnalysisService.AudioAnalysisContainer _StreamingWaveformContainer(string label, byte[] waveform, int lengthms, double loudness)
        {
            // A waveform-only upload, keyed by the label and described as
            // 44.1kHz 16-bit stereo.
            return new Zalsabex.ServiceProxies.AudioAnalysisService.AudioAnalysisContainer
            {
                contentHash = label,
                trackId = "",
                trackDescription = "",
                clientProduct = Debug.Product,
                clientVersion = Debug.Version.MachineValue.ToString(),
                analysis = new Zalsabex.ServiceProxies.AudioAnalysisService.AudioAnalysis
                {
                    version = CurrentVersion.ToString(),
                    fileFormat = "Flac",
                    sampleRate = 44100,
                    bitsPerSample = 16,
                    channels = 2,
                    channelLayout = "2.0",
                    frameCount = (long)lengthms * 44100 / 1000,
                    bitRate = 0,
                    mqaOriginalSampleRate = (int?)null,
                    isDts = false,
                    waveform = System.Convert.ToBase64String(waveform),
                    lengthMs = lengthms,
                    noiseStartMs = 0,
                    noiseEndMs = 0,
                    loudness = loudness,
                    loudnessRange = 0,
                    channelData = new[] { new Zalsabex.ServiceProxies.AudioAnalysisService.Channel { channel = 0 }, new Zalsabex.ServiceProxies.AudioAnalysisService.Channel { channel = 1 } }
                }
            };
        }

        /// <summary>
        /// Classifies a cloud lookup in order: cut short, then no result (Error), then a failed
        /// status (NotFound gives Miss, any other status Error), then the payload. A payload is a
        /// Hit only when the waveform is packed, the length is positive and within tolerance of the
        /// track length; otherwise it is Rejected.
        /// </summary>
        internal static StreamingCloudOutcome _StreamingCloudOutcome(bool cut_short, long waited_ms,
            Result<AnalysisResponse> res, long track_lengthms, out byte[] waveform, out int lengthms)
        {
            waveform = null;
            lengthms = 0;
            if (cut_short)
                return StreamingWaveformRules.CutShort(waited_ms, StreamingCloudFetchTimeoutMs);
            if (res == null)
                return StreamingCloudOutcome.Error;
            if (!res.IsSuccess)
                return res.Status == Base.Status.NotFound ? StreamingCloudOutcome.Miss : StreamingCloudOutcome.Error;
            var analysis = res.Value?.analysis?.analysis;
            try
            {
                // A missing waveform decodes from the empty string, and malformed base64 leaves
                // null; IsPacked then decides either case.
                waveform = System.Convert.FromBase64String((analysis == null ? null : analysis.waveform) ?? "");
            }
            catch (System.FormatException)
            {
                waveform = null;
            }
            lengthms = analysis == null ? 0 : analysis.lengthMs;
            return WaveformFormat.IsPacked(waveform) && lengthms > 0 && StreamingWaveformRules.LengthWithin(lengthms, track_lengthms)
                ? StreamingCloudOutcome.Hit : StreamingCloudOutcome.Rejected;
        }

        /// <summary>
        /// The cloud wait is checked every 250 ms and ends after 10 seconds, so about 40 checks at
        /// most.
        /// </summary>
        private const int StreamingCloudFetchTimeoutMs = 10000;
        private const int StreamingCloudFetchStepMs = 250;

        /// <summary>
        /// Runs on the worker thread. It asks the cloud cache for the label, waits with early exit,
        /// reports the outcome, and on a hit posts the waveform back to the owning thread; the
        /// outcome tells the caller whether a local decode is still needed.
        /// </summary>
        private StreamingCloudOutcome _TakeStreamingWaveformFromCloud(CallingThread cx, long trackid,
            string mediaurl, string label, Sooid? roontrackid, string isrc, long track_lengthms)
        {
            Result<AnalysisResponse> res = null;
            using (var cancel = new CancellationTokenSource())
            {
                var token = cancel.Token;
                var clock = Stopwatch.StartNew();
                StreamingCloudOutcome outcome;
                try
                {
                    // The label is passed through Uri.EscapeDataString before the lookup.
                    var fetch = Task.Run(() => _proxy.GetAudioAnalysis(
                        Uri.EscapeDataString(label), "json", false, token, false));
                    // Wait in steps so a stopped track or a disposal ends the
                    // wait early.
                    while (!fetch.Wait(StreamingCloudFetchStepMs))
                    {
                        if (_streaming_cancel || _isdisposed || clock.ElapsedMilliseconds >= StreamingCloudFetchTimeoutMs)
                        {
                            cancel.Cancel();
                            break;
                        }
                    }
                    // A cancelled wait leaves res null, so the outcome comes from the cut-short
                    // branch and the fetch is never read.
                    if (!cancel.IsCancellationRequested)
                        res = fetch.Result;
                }
                catch (Exception ex)
                {
                    Debug.WriteWarning("[analysis/streaming] cloud lookup for trackid={0} failed: {1}", trackid, ex.Message);
                }
                byte[] waveform;
                int lengthms;
                // A lookup that threw still gets an outcome: with res null and no cancel, it
                // counts as Error.
                outcome = _StreamingCloudOutcome(cancel.IsCancellationRequested, clock.ElapsedMilliseconds, res, track_lengthms, out waveform, out lengthms);
                Debug.WriteTrace("[analysis/streaming] cloud lookup {0} for trackid={1}: {2}", label, trackid, outcome);

                try
                {
                    Zalsabex.Analytics.EventManager.Instance.Report(new[]
                    {
                        new Zalsabex.Analytics.Event
                        {
                            // label_kind is the second dot-separated part of the label, such as
                            // "isrc" for "wf3.isrc.GBABC1234567".
                            Type = "core.background_work.streaming_waveform.cloud",
                            Properties =
                            {
                                { "outcome", outcome.ToString().ToLowerInvariant() },
                                { "label_kind", label.Split('.')[1] }
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.WriteWarning($"[analysis/streaming] failed to report cloud analytics: {ex}");
                }

                // Anything but a hit leaves the work to the local decode.
                if (outcome != StreamingCloudOutcome.Hit)
                    return outcome;

                // The frame count the stream declares, so the next play can
                // tell whether the stored waveform still matches the stream.
                long? stream_frame_count = null;
                // The stream header is read here, on the worker thread, before posting.
                if (Zalsabex.Media.ServiceManager.AudioExtractionService.GetFileFormat(mediaurl, out var streamformat) == Zalsabex.Media.Status.Success)
                    stream_frame_count = streamformat.FrameCount;

                // With a frame count the waveform is stored with that count for later plays;
                // without one it is only shown, since no stamp could be compared.
                cx.Post(() =>
                {
                    if (_isdisposed)
                        return;
                    if (stream_frame_count != null)
                        _StoreStreamingWaveform(trackid, waveform, stream_frame_count.Value, roontrackid, isrc, lengthms, MusicDb.StreamingWaveformSource.CloudCache);
                    else
                        _state.Transport.NotifyWaveformAvailable(trackid, waveform);
                });
                return outcome;
            }
        }

        /// <summary>
        /// Worker body of a streaming job. The cloud is asked first when a label was given;
        /// otherwise, or on any outcome but a hit, a stored waveform whose frame count still
        /// matches the stream header is kept, and anything else leads to a stream decode whose
        /// result is stored and may be uploaded.
        /// </summary>
        void _StreamingWaveformWork(CallingThread cx, long trackid, string mediaurl, bool slow,
            bool has_stored, long? stamp,
            Sooid? roontrackid, string isrc, long track_lengthms, string cloud_label)
        {
            if (!_enabled || _isdisposed)
                return;

            var cloud_outcome = cloud_label == null ? (StreamingCloudOutcome?)null
                : _TakeStreamingWaveformFromCloud(cx, trackid, mediaurl, cloud_label, roontrackid, isrc, track_lengthms);

            // A hit has already been posted for storage or display.
            if (cloud_outcome == StreamingCloudOutcome.Hit)
                return;

            // Checked again because the cloud wait can take up to 10 seconds.
            if (!_enabled || _isdisposed)
                return;

            // A stored waveform whose frame count matches the stream's header
            // was analyzed from this very stream and is kept.
            if (has_stored && stamp != null)
            {
                Zalsabex.Media.Status header = Zalsabex.Media.ServiceManager.AudioExtractionService.GetFileFormat(mediaurl, out AudioFileInfo streamformat);
                // When the header cannot be read or declares no frame count, the stored waveform
                // is kept rather than decoding again.
                AudioFileInfo songformat = streamformat;
                if (header != Zalsabex.Media.Status.Success)
                {
                    Debug.WriteWarning("[analysis/streaming] keeping the stored waveform for trackid={0}, could not read the stream header: {1}", trackid, header);
                    return;
                }
                // Without a declared frame count there is nothing to compare.
                if (songformat.FrameCount == null)
                {
                    Debug.WriteWarning("[analysis/streaming] keeping the stored waveform for trackid={0}, the container declares no frame count", trackid);
                    return;
                }
                // Equal counts mean the stored waveform came from this stream, so nothing is
                // decoded.
                if (songformat.FrameCount.Value == stamp.Value)
                    return;
                Debug.WriteTrace("[analysis/streaming] stored waveform for trackid={0} no longer matches the stream (was {1} frames, now {2}); re-analyzing", trackid, stamp.Value, songformat.FrameCount.Value);
            }

            // A 1000-byte buffer passed to both Analyze and WaveformFormat.Pack.
            var answered = new byte[1000];
            Func<bool> fullycached = () => _StreamIsFullyCached(mediaurl);
            var decode_clock = Stopwatch.StartNew();
            // The decode stops when the service is disposed or disabled, or when
            // StreamingWaveformRules.StopsDecode says so from the priority gate, the stop flag and
            // whether the stream is fully cached.
            var analysis = Zalsabex.Media.ServiceManager.AudioExtractionService.Analyze(mediaurl, slow, () => _isdisposed || !_enabled ||
                StreamingWaveformRules.StopsDecode(_CanProceedPriority, _streaming_cancel, fullycached),
                out var lengthms, out var noisestartms, out var noiseendms, out var isdts, out var loudness, out var loudnessrange, out var truepeak, out var peakamp, out var samples, out var mqa_orfs, out var frame_count, out var channels, out var sample_rate, out var seekTable, false, 1000, answered);
            decode_clock.Stop();
            if (analysis == Zalsabex.Media.Status.Canceled)
            {
                Debug.WriteTrace("[analysis/streaming] analysis of trackid={0} canceled", trackid);
                return;
            }
            if (analysis != Zalsabex.Media.Status.Success)
            {
                Debug.WriteWarning("[analysis/streaming] analysis of trackid={0} failed with {1}", trackid, analysis);
                return;
            }
            if (samples == null || samples.Length == 0)
            {
                Debug.WriteWarning("[analysis/streaming] analysis of trackid={0} produced no waveform", trackid);
                return;
            }

            var waveform = WaveformFormat.Pack(samples, answered);
            Debug.WriteTrace("[analysis/streaming] waveform for trackid={0} in {1}ms ({2} samples, {3} frames)",
                trackid, decode_clock.ElapsedMilliseconds, waveform.Length, frame_count);

            // A decode that reports no length falls back to the length the player gave.
            long decoded_lengthms = lengthms > 0 ? lengthms : track_lengthms;

            // MayUpload decides, from the cloud outcome, both lengths, the loudness and whether
            // the waveform has treble, whether the result goes up under cloud_label.
            if (StreamingWaveformRules.MayUpload(cloud_outcome, lengthms, track_lengthms, loudness, WaveformFormat.HasTreble(waveform)))
                PutAudioAnalysis(_StreamingWaveformContainer(cloud_label, waveform, lengthms, loudness));

            // Stored on the owning thread, stamped with the decoded frame count so a later play
            // can compare it to the stream header.
            cx.Post(() =>
            {
                _StoreStreamingWaveform(trackid, waveform, frame_count, roontrackid, isrc, decoded_lengthms, MusicDb.StreamingWaveformSource.StreamAnalysis);
            });
        }

        /// <summary>
        /// Writes the waveform to the streaming store under the service track id together with its
        /// other identities, current version, source and frame count, then shows it; non-service
        /// tracks are neither stored nor shown.
        /// </summary>
        void _PutStreamingWaveformRecord(long trackid, byte[] waveform, Sooid? roontrackid, string isrc,
            long lengthms, long frame_count, MusicDb.StreamingWaveformSource source)
        {
            _state.MediaThread.Check();
            // Only service tracks are kept in the streaming waveform store.
            if (!Zalsabex.Broker.Api.Utils.IsServiceMedia(trackid))
                return;
            _library.Database.PutStreamingWaveform(new MusicDb.StreamingWaveform
            {
                ServiceTrackId = TinySooid.Get(trackid),
                ZalsabexTrackId = roontrackid,
                Isrc = isrc,
                Waveform = waveform,
                LengthMs = lengthms,
                WaveformVersion = CurrentWaveformVersion,
                Source = source,
                StreamAnalysisFrameCount = frame_count
            });
            _state.Transport.NotifyWaveformAvailable(trackid, waveform);
        }

        /// <summary>
        /// The waveform goes to the library track when there is one, and to the
        /// streaming waveform store only when the track isn't in the library.
        /// </summary>
        void _StoreStreamingWaveform(long trackid, byte[] waveform, long frame_count, Sooid? roontrackid, string isrc,
            long lengthms, MusicDb.StreamingWaveformSource source)
        {
            _state.MediaThread.Check();

            if (_isdisposed)
                return;

            MusicDb.LocalTrack localtrack;
            if (!_library.Database.TryGetValue(TinySooid.Get(trackid), out localtrack, true))
            {
                _PutStreamingWaveformRecord(trackid, waveform, roontrackid, isrc, lengthms, frame_count, source);
                return;
            }

            // The library track may no longer be service content.
            if (!Zalsabex.Broker.Api.Utils.IsServiceMedia(localtrack.FileKey))
            {
                Debug.WriteTrace("[analysis/streaming] dropping result for trackid={0}, no longer service content", trackid);
                return;
            }

            // The record is cloned before changes so the database's own copy is not modified
            // before UpdateTrack.
            localtrack = (MusicDb.LocalTrack)localtrack.Clone();
            localtrack.Waveform = waveform;
            localtrack.StreamAnalysisFrameCount = frame_count;
            _library.UpdateTrack(localtrack, null, null);

            _state.Transport.NotifyWaveformAvailable(trackid, waveform);
        }
        
        /// <summary>
        /// Evicts all background work and detaches the priority job; either sets _dirty so
        /// EndMutation publishes the new progress.
        /// </summary>
        void _AbortAnalysis()
        {
            if (_queue.EvictAll(NeedsAnalysis).Evicted > 0)
                _dirty = true;
            if (_priority_track_in_progress != null)
            {
                // The running priority job notices on its own cancel check.
                _priority_track_in_progress = null;
                _dirty = true;
            }
        }

        /// <summary>
        /// Queues a track while analysis is enabled; a track the queue did not take leaves _dirty
        /// as it was.
        /// </summary>
        public void AddTrack(LibraryMutationEnv env, LibraryTrack track)
        {
            if (!_enabled)
                return;

            if (_queue.Add(track))
                _dirty = true;
        }

        /// <summary>
        /// Removes a track from the queue while analysis is enabled, marking progress dirty only
        /// when something was removed.
        /// </summary>
        public void RemoveTrack(LibraryMutationEnv env, LibraryTrack track)
        {
            if (!_enabled)
                return;

            if (_queue.Remove(track))
                _dirty = true;
        }

        /// <summary>
        /// Settles the queue before reading Total and Completed, so the published counts come from
        /// the settled state.
        /// </summary>
        void _PublishProgress()
        {
            _queue.Settle();
            _state.BackgroundWork.AudioAnalysis.Update(_queue.Total, _queue.Completed);
        }

        /// <summary>
        /// Called after a batch of library changes, so progress is published and the queue spun
        /// once per batch, not once per track.
        /// </summary>
        public void EndMutation()
        {
            if (!_enabled)
                return;

            if (_dirty)
            {
                _dirty = false;
                _PublishProgress();
                _SpinQueue();
            }
        }

        public bool NeedsAnalysis(LibraryTrack track)
        {
            return NeedsAnalysis(track.AnalysisVersion);
        }

        /// <summary>
        /// With MinVersion 6, a null version or 5 needs analysis, while 6 and 8 do not.
        /// </summary>
        public bool NeedsAnalysis(int? version)
        {
            if (version == null)
                return true;
            if (version < MinVersion)
                return true;
            return false;
        }

        /// <summary>
        /// Starts the best priority entry when analysis is enabled, the priority gate is open, no
        /// backoff is waiting and no priority job runs. Its completion callback clears the
        /// in-progress track and spins again, so entries run one after another.
        /// </summary>
        void _SpinPriorityQueue()
        {
            if (!_enabled)
                return;

            if (!_CanProceedPriority)
                return;

            if (_backoff.IsWaiting)
                return;

            if (_priorityq.Count == 0)
                return;

            if (_priority_track_in_progress != null)
                return;

            // Min is the first entry by CompareTo: a current track before a next track, then the
            // oldest.
            var pq_entry = _priorityq.Min;

            _priorityq.Remove(pq_entry);
            _priority_track_in_progress = pq_entry.Track;
            _state.BackgroundWork.AudioAnalysisActivity?.Stamp("AudioAnalysisStatus priority dispatch");
            _Analyze(pq_entry.Track, true, needs_requeue =>
            {
                _state.MediaThread.Check();
                _priority_track_in_progress = null;
                _state.BackgroundWork.AudioAnalysisActivity?.Stamp("AudioAnalysisStatus priority completion");
                _SpinPriorityQueue();
            }, () => _priority_track_in_progress != pq_entry.Track || !_CanProceedPriority);
        }

        /// <summary>
        /// Dispatches background jobs until TryDispatch refuses, after checking backoff, the speed
        /// setting, the schedule window, idleness and the startup delay. An idle queue reports
        /// completion once instead of dispatching.
        /// </summary>
        void _SpinQueue()
        {
            if (!_enabled)
                return;

            if (_backoff.IsWaiting)
                return;

            if (!_CanProceed)
            {
                // When background analysis is off, published progress is reset to 0 of 0, but only
                // if it was not already zero.
                if (_state.BackgroundWork.AudioAnalysis.TotalItems != 0)
                    _state.BackgroundWork.AudioAnalysis.Update(0, 0);
                return;
            }

            if (_state.Settings.ShouldScheduleBackgroundAnalysis)
            {
                if (!_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
                {
                    Log.WriteTrace("[analysis] outside window, waiting");
                    return;
                }
            }

            if (_queue.IsIdle)
            {
                if (!_completion_reported)
                {
                    try
                    {
                        string mode = _state.Settings.ShouldScheduleBackgroundAnalysis ? "scheduled" : "unscheduled";
                        Zalsabex.Analytics.EventManager.Instance.Report(new[]
                        {
                            new Zalsabex.Analytics.Event
                            {
                                Type = "core.background_work.audio_analysis.queue_completed",
                                Properties =
                                {
                                    { "mode", mode },
                                    { "outcome", "success" },
                                    { "analysis_speed", _state.Settings.AnalysisSpeed.ToString() },
                                    { "track_count_remaining", 0 }
                                }
                            }
                        });
                        _completion_reported = true;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning($"[analysis] failed to report completion analytics: {ex}");
                    }
                }
                return;
            }

            // Background work does not start before the startup delay ends.
            if (DateTime.Now < _starttime)
                return;

            while (true)
            {
                // TryDispatch is given the thread limit and the running priority track; each loop
                // pass starts one job.
                if (!_queue.TryDispatch(_max_threads, _priority_track_in_progress, out var track))
                    break;

                if (_completion_reported)
                    _completion_reported = false;

                try
                {
                    string mode = _state.Settings.ShouldScheduleBackgroundAnalysis ? "scheduled" : "unscheduled";
                    // The dispatched track has already left the pending count, so 1 is added back
                    // to report the queue size before dispatch.
                    Zalsabex.Analytics.EventManager.Instance.Report(new[]
                    {
                        new Zalsabex.Analytics.Event
                        {
                            Type = "core.background_work.audio_analysis.queue_started",
                            Properties =
                            {
                                { "mode", mode },
                                { "track_count_in_queue", _queue.PendingCount + 1 },
                                { "analysis_speed", _state.Settings.AnalysisSpeed.ToString() }
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.WriteWarning($"[analysis] failed to report started analytics: {ex}");
                }

                _state.BackgroundWork.AudioAnalysisActivity?.Stamp("AudioAnalysisStatus dispatch");
                _Analyze(track, false, needs_requeue =>
                {
                    _state.MediaThread.Check();

                    try
                    {
                        if (needs_requeue)
                            Debug.WriteTrace("[analysis] requeueing track=" + track.TrackId);
                        // The queue records the result; a requeued track, as after a network
                        // error, returns to pending.
                        _queue.Complete(track, needs_requeue);
                    }
                    finally
                    {
                        // Runs even if Complete throws, so the queue is settled and EndMutation
                        // will still publish progress.
                        _queue.Settle();
                        _dirty = true;
                        _state.BackgroundWork.AudioAnalysisActivity?.Stamp("AudioAnalysisStatus completion");
                    }
                }, () =>
                {
                    // A background job cancels when background speed turns Off or when the queue
                    // no longer holds the track in flight, as after an eviction.
                    bool cancel = false;
                    if (!_CanProceed)
                    {
                        cancel = true;
                    }
                    else
                    {
                        // A job that is no longer in flight steps aside.
                        cancel = !_queue.IsInFlight(track);
                    }

                    if (cancel)
                        Debug.WriteTrace("[analysis] canceling analysis");
                    return cancel;
                });
            }
        }

        /// <summary>
        /// Analyzes one track and calls cb_needsrequeue exactly once. It first asks the analysis
        /// service by content hash; a usable result with no local analysis is applied directly, a
        /// network error requeues and starts the backoff, and every other case decodes the file on
        /// a thread-pool thread and uploads the result.
        /// </summary>
        async void _Analyze(LibraryTrack librarytrack, bool is_priority, Base.Callback<bool> cb_needsrequeue, Func<bool> check_cancel)
        {
            _state.MediaThread.Check();

            bool posted = false;
            bool dispatched = false;
            // Guards against a second call: the finally below and the worker's posted finally may
            // both try to finish the job.
            void post_done(bool r)
            {
                if (posted)
                    return;
                posted = true;
                cb_needsrequeue(r);
            }

            try
            {
                var needs_requeue = false;
                if (!_enabled)
                    return;

                TrackData trackdata;
                if (!_library.Database.TryGetValue(librarytrack.TrackId, out trackdata))
                {
                    post_done(needs_requeue);
                    return;
                }
                MusicDb.LocalTrack localtrack = trackdata.Local;

                string roontrackid = trackdata.Metadata?.ZalsabexTrackId?.ToString();
                string description = $"{librarytrack.Album.PerformedBy} - {librarytrack.Album.Title} - {librarytrack.Title}";

                bool enable_bandwith_optimizations = false;
                {
                    var bit = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.audio_analysis_bandwidth_optimizations");
                    enable_bandwith_optimizations = bit.GetBool(true);
                }

                Zalsabex.ServiceProxies.AudioAnalysisService.AudioAnalysisContainer container = null;
                Result<AnalysisResponse> res = null;
                // The lookup key is the track signature in lowercase hex.
                string content_hash = System.Convert.ToHexStringLower(localtrack.Signature);
                // Awaited on the owning thread, so the code after it runs there too.
                res = await _proxy.GetAudioAnalysis(content_hash, "json", false, default, true);

                // The track may have changed while the lookup ran.
                if (!_library.Database.TryGetValue(TinySooid.Get(librarytrack.TrackId), out localtrack, true))
                {
                    post_done(needs_requeue);
                    return;
                }

                bool needs_analysis = false;
                if (res.IsSuccess)
                {
                    Log.WriteTrace("[analysis] Track " + description + " was found in AudioAnalysis API, updating Track...");
                    _backoff.Reset();

                    if (!_enabled)
                        return;

                    // The lookup may take long enough for this job to be
                    // cancelled meanwhile.
                    if (check_cancel())
                        return;

                    container = res.Value.analysis;

                    // A stored result older than MinVersion forces a local decode, even though it
                    // was found.
                    if (Int32.Parse(container.analysis.version) < MinVersion)
                    {
                        needs_analysis = true;
                    }
                    else if (container.analysis.loudness == 0 && container.analysis.channelData != null && container.analysis.channelData.All(c => c.truePeak == 0 && c.samplePeak == 0))
                    {
                        // An analysis where the loudness and True Peak are 0 means it failed to self analyze.
                        needs_analysis = true;
                    }
                    else if (localtrack.AnalysisVersion != null)
                    {
                        // A stored result must agree with existing local analysis within 100 ms
                        // for noise bounds and 0.2 for loudness and loudness range. For example, a
                        // local noise start of 1200 against 1350 differs by 150, so the track is
                        // decoded again and the mismatch reported.
                        if (Math.Abs(localtrack.NoiseStartMs.Value - container.analysis.noiseStartMs) > 100)
                            needs_analysis = true;
                        else if (Math.Abs(localtrack.NoiseEndMs.Value - container.analysis.noiseEndMs) > 100)
                            needs_analysis = true;
                        else if (localtrack.MQASampleRate != container.analysis.mqaOriginalSampleRate)
                            needs_analysis = true;
                        else if (Math.Abs((double)localtrack.R128Data.Loudness - (double)container.analysis.loudness) > .2)
                            needs_analysis = true;
                        else if (Math.Abs((double)localtrack.R128Data.LoudnessRange - (double)container.analysis.loudnessRange) > .2)
                            needs_analysis = true;
                        else if (librarytrack.LengthSeconds != 0 && localtrack.LengthMs != container.analysis.lengthMs)
                            needs_analysis = true;

                        if (needs_analysis)
                        {
                            Log.WriteWarning($"reporting discrepancy: localtrack={localtrack}, container={container}, container.analysis={container?.analysis}");
                            Zalsabex.Analytics.EventManager.Instance.Report(new[]
                            {
                                new Zalsabex.Analytics.Event
                                {
                                    Type = "core.library.analytics_service_discrepancy",
                                    Properties = {
                                        { "track_description", container.trackDescription },
                                        { "content_hash", container.contentHash },
                                        { "local_data_json", new Base.JDictionary
                                            {
                                                {"noiseStartMs", localtrack.NoiseStartMs},
                                                {"noiseEndMs", localtrack.NoiseEndMs},
                                                {"mqaSampleRate", localtrack.MQASampleRate},
                                                {"loudness", localtrack.R128Data?.Loudness},
                                                {"loudness_range", localtrack.R128Data?.LoudnessRange},
                                                {"lengthMs", localtrack.LengthMs},
                                            }
                                            .ToOneLine() },
                                        { "service_data_json", new Base.JDictionary
                                            {
                                                {"noiseStartMs", container.analysis.noiseStartMs},
                                                {"noiseEndMs", container.analysis.noiseEndMs},
                                                {"mqaSampleRate", container.analysis.mqaOriginalSampleRate},
                                                {"loudness", container.analysis.loudness},
                                                {"loudness_range", container.analysis.loudnessRange},
                                                {"lengthMs", container.analysis.lengthMs},
                                            }
                                            .ToOneLine() }
                                    }
                                }
                            });
                        }
                    }
                    else
                    {
                        // No local analysis yet: use the results from the
                        // AudioAnalysisService.
                        _UpdateLocalTrackAnalysis(librarytrack, res.Value.analysis, localtrack, true);
                        post_done(needs_requeue);
                        return;
                    }
                }

                // Reached only for a failed lookup, since a found result either returned or fell
                // through with a success status.
                if (res.Status == Base.Status.NetworkError || res.Status == Base.Status.NetworkTimeout)
                {
                    // We've had an error. Back-off until the network/service is back.
                    // we don't know if it's the service or the track that's the problem
                    // so we can't mark this track as failed ... yet.
                    Debug.WriteWarning($"[music_analysis] network error or timeout while fetching analysis info for track id {librarytrack.TrackId}");
                    needs_requeue = true;
                    _backoff.OnNetworkError(_SpinQueue);
                    post_done(needs_requeue);
                    return;
                }

                // self analysis follows
                {
                    IStorageBackend backend;
                    Sooid filekey;
                    try
                    {
                        // A track with no file references or a zero file key ends the job without
                        // requeue.
                        if (!librarytrack.HasReferences || librarytrack.FileKey == 0)
                        {
                            Debug.WriteWarning("[analysis] failed to get filekey for librarytrack with trackid=" + librarytrack.TrackId);
                            post_done(false);
                            return;
                        }

                        backend = _state.Storage.GetStorageBackendById(librarytrack.StorageBackendId);

                        if (backend == null || !_state.Locations.IsOnline(backend.UniqueId))
                        {
                            post_done(false);
                            return;
                        }

                        filekey = TinySooid.Get(librarytrack.FileKey);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException("[analysis] unexpected error", ex);
                        post_done(false);
                        return;
                    }

                    // Only logging depends on this: every case that reaches it goes on to the
                    // local decode.
                    if (needs_analysis || res.Status == Base.Status.NotFound)
                    {
                        Log.WriteTrace("[analysis] Track " + description + " was not found in AudioAnalysis Service, continuing with analysis...");
                    }
                    else
                    {
                        Log.WriteWarning("[analysis] Unknown Error while checking for track in AudioAnalysis Service, continuing with manual analysis...");
                    }

                    // Priority jobs follow the on-demand speed and background jobs the background
                    // speed; Normal selects the slow decode.
                    var slow = is_priority ? _state.Settings.OnDemandAnalysisSpeed == AnalysisSpeed.Normal : _state.Settings.AnalysisSpeed == AnalysisSpeed.Normal;

                    CallingThread.Current.DoThreadPoolWork(cx =>
                    {
                        try
                        {
                            if (!_enabled)
                                return;

                            string mediaurl = backend.GetLocalPathSync(filekey);
                            if (mediaurl == null)
                            {
                                Debug.WriteWarning("[analysis] failed to get media url for trackid=" + librarytrack.TrackId);
                                return;
                            }
                            else if (is_priority)
                                Debug.WriteTrace("[analysis] analyzing (high priority) trackid=" + librarytrack.TrackId + " url=" + mediaurl);
                            else
                                Debug.WriteTrace("[analysis] analyzing trackid=" + librarytrack.TrackId + " url=" + mediaurl);

                            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                            sw.Start();
                            // The spectrogram is wanted when bandwidth
                            // optimizations are off or the track is identified.
                            bool want = !enable_bandwith_optimizations || roontrackid != null;

                            var analysis = Zalsabex.Media.ServiceManager.AudioExtractionService.Analyze(
                                mediaurl,
                                slow,
                                check_cancel,
                                out var lengthms,
                                out var noisestartms,
                                out var noiseendms,
                                out var isdts,
                                out var loudness,
                                out var loudnessrange,
                                out var truepeak,
                                out var peakamp,
                                out var samples,
                                out var mqa_orfs,
                                out var frame_count,
                                out var spectrogram_width,
                                out var spectrogram_height,
                                out var spectrogram_values,
                                want,
                                2000,
                                null);
                            sw.Stop();

                            if (analysis == Zalsabex.Media.Status.Success)
                            {
                                string spectrogram = null;
                                string mime_type = null;
                                if (spectrogram_values.Length > 0)
                                {
                                    var max = spectrogram_values.Max();
                                    var min = spectrogram_values.Min();

                                    // With bandwidth optimizations on, the image is at most 28800
                                    // pixels wide; the loops below walk only that width.
                                    if (enable_bandwith_optimizations)
                                        spectrogram_width = Math.Min(28800, spectrogram_width);

                                    using (Bitmap canvas = new Bitmap(
                                        spectrogram_width,        // width in pixels
                                        spectrogram_height,        // height in pixels
                                        1))
                                    {
                                        unsafe
                                        {
                                            byte* pixels = canvas.Buffer.Data;
                                            var diff = max - min;
                                            for (var x = 0; x < spectrogram_width; x++)
                                            {
                                                for (var y = 0; y < spectrogram_height; ++y)
                                                {
                                                    // This maps a value to a 0..1 scale using the range
                                                    // width. Example: with min -80 and max 0, diff is
                                                    // 80, so -80 maps to 0 and 0 maps to 1. When min
                                                    // equals max, diff is 0 and every value maps to
                                                    // 0.
                                                    var value = diff == 0 ? 0 : (spectrogram_values[x * spectrogram_height + y] - min) / diff;

                                                    var val_byte = value * 255;
                                                    if (val_byte > 255)
                                                        Debug.WriteInfo($"{value} => {val_byte}");
                                                    // Rows are flipped so the lowest y lands on the
                                                    // bottom row; with a height of 256, y = 0 writes row
                                                    // 255.
                                                    pixels[(spectrogram_height - y - 1) * spectrogram_width + x] = (byte)(val_byte);
                                                }
                                            }
                                        }

                                        if (enable_bandwith_optimizations)
                                        {
                                            byte[] image_bytes;
                                            using (var stream = new MemoryStream())
                                            {
                                                canvas.Save(stream, ImageFormat.Jpeg).Dispose();
                                                image_bytes = stream.ToArray();
                                            }
                                            spectrogram = System.Convert.ToBase64String(image_bytes);
                                            mime_type = "image/jpeg";
                                        }
                                        else
                                        {
                                            byte[] image_bytes;
                                            using (var stream = new MemoryStream())
                                            {
                                                canvas.Save(stream, ImageFormat.Png).Dispose();
                                                image_bytes = stream.ToArray();
                                            }
                                            spectrogram = System.Convert.ToBase64String(image_bytes);
                                            mime_type = "image/png";
                                        }
                                    }
                                }

                                // One entry per channel of the library track, filled from the
                                // decoded peak arrays by index.
                                var channel_values = new Zalsabex.ServiceProxies.AudioAnalysisService.Channel[librarytrack.Channels.Value];

                                for (var c = 0; c < librarytrack.Channels; ++c)
                                {
                                    var channel = new Zalsabex.ServiceProxies.AudioAnalysisService.Channel
                                    {
                                        channel = c,
                                        truePeak = truepeak[c],
                                        samplePeak = peakamp[c],
                                    };
                                    channel_values[c] = channel;
                                }

                                container = new Zalsabex.ServiceProxies.AudioAnalysisService.AudioAnalysisContainer();
                                // The upload carries the signature in base64, while the lookup
                                // above used lowercase hex.
                                container.contentHash = System.Convert.ToBase64String(localtrack.Signature);
                                container.trackId = roontrackid ?? "";
                                if (want)
                                {
                                    container.spectrogram = spectrogram;
                                    container.spectrogramMimeType = mime_type;
                                }
                                container.trackDescription = description;
                                container.clientProduct = Eldelin.Debug.Product;
                                container.clientVersion = Eldelin.Debug.Version.MachineValue.ToString();
                                container.analysis = new Zalsabex.ServiceProxies.AudioAnalysisService.AudioAnalysis();
                                container.analysis.version = CurrentVersion.ToString();
                                container.analysis.channelLayout = localtrack.ChannelLayout.ToString();
                                container.analysis.frameCount = frame_count;
                                container.analysis.bitRate = localtrack.BitRate;
                                container.analysis.mqaOriginalSampleRate = mqa_orfs == 0 ? (int?)null : mqa_orfs;
                                container.analysis.isDts = isdts;
                                container.analysis.waveform = System.Convert.ToBase64String(samples);
                                container.analysis.lengthMs = lengthms;
                                container.analysis.noiseStartMs = noisestartms;
                                container.analysis.noiseEndMs = noiseendms;
                                container.analysis.loudness = loudness;
                                container.analysis.loudnessRange = loudnessrange;
                                container.analysis.channelData = channel_values;

                                // REPORTING: send the self analysis up to AAS
                                bool has_required_info = false;
                                // has_required_info is set whenever one of the four format fields
                                // is missing; the upload below happens only when none is.
                                if (localtrack.Format != null)
                                    container.analysis.fileFormat = localtrack.Format.ToString();
                                else
                                    has_required_info = true;

                                if (localtrack.SampleRate != null)
                                    container.analysis.sampleRate = localtrack.SampleRate.Value;
                                else
                                    has_required_info = true;

                                if (localtrack.BitsPerSample != null)
                                    container.analysis.bitsPerSample = localtrack.BitsPerSample.Value;
                                else
                                    has_required_info = true;

                                if (localtrack.Channels != null)
                                    container.analysis.channels = localtrack.Channels.Value;
                                else
                                    has_required_info = true;

                                if (has_required_info)
                                {
                                    Log.WriteWarning($"[analysis] missing required information for sending analysis to aas. fileFormat: {localtrack.Format.ToString()}, sampleRate: {localtrack.SampleRate}, bitsPerSample: {localtrack.BitsPerSample}, channels: {localtrack.Channels}");
                                }

                                // The result is applied on the owning thread after the track is
                                // read again, so changes made during the decode are kept.
                                cx.Post(() =>
                                {
                                    if (!_enabled)
                                        return;

                                    Debug.WriteTrace("[analysis] analysis completed in {7}ms for {8}s of {9} audio. loudness={0}LUFS dbTP={1} noisestartms={2} noiseendms={3} isdts={4} mqa={10} for track {5} url={6}", loudness, truepeak.Max(), noisestartms, noiseendms, isdts, librarytrack.TrackId, mediaurl, sw.ElapsedMilliseconds, librarytrack.LengthSeconds, TinyFileFormat.ToDisplayString(librarytrack.Format), mqa_orfs);

                                    // It might take a dozen seconds to analyze the track and thus during this
                                    // gap the user could e.g. change the format on this track. So grab it again.
                                    if (!_library.Database.TryGetValue(TinySooid.Get(librarytrack.TrackId), out localtrack, true))
                                    {
                                        return;
                                    }

                                    _UpdateLocalTrackAnalysis(librarytrack, container, localtrack);
                                });

                                // The upload is started from the worker thread and is not awaited.
                                if (!has_required_info)
                                    this.PutAudioAnalysis(container);

                                return;
                            }
                            else if (analysis == Zalsabex.Media.Status.CorruptFile)
                            {
                                Debug.WriteWarning("[analysis] corrupt excn for trackid=" + librarytrack.TrackId);

                                // A corrupt result is marked on a fresh clone of the track on the
                                // owning thread, unless the job was canceled or the track is gone.
                                cx.Post(() =>
                                {
                                    if (!_enabled)
                                        return;
                                    if (check_cancel())
                                        return;
                                    // The track may have changed meanwhile, so grab it again.
                                    if (!_library.Database.TryGetValue(TinySooid.Get(librarytrack.TrackId), out localtrack, true))
                                    {
                                        return;
                                    }
                                    localtrack = (MusicDb.LocalTrack)localtrack.Clone();
                                    localtrack.IsCorrupt = true;
                                    _library.UpdateTrack(localtrack, null, null);
                                });
                            }
                            else if (analysis == Zalsabex.Media.Status.NotSupported)
                            {
                                Debug.WriteWarning("[analysis] unsupported excn for trackid=" + librarytrack.TrackId);
                            }
                            else if (analysis == Zalsabex.Media.Status.Canceled)
                            {
                                if (is_priority)
                                    Debug.WriteTrace("[analysis] canceled for priority trackid=" + librarytrack.TrackId);
                                else
                                    Debug.WriteTrace("[analysis] canceled for trackid=" + librarytrack.TrackId);
                            }
                            else if (analysis == Zalsabex.Media.Status.IoFailure)
                            {
                                Debug.WriteWarning("[analysis] I/O failure for trackid=" + librarytrack.TrackId);
                            }
                            else if (analysis != Zalsabex.Media.Status.Success)
                            {
                                if (check_cancel())
                                    return;
                                else
                                    Debug.WriteWarning("[analysis] failed for trackid=" + librarytrack.TrackId
                                        + ": " + analysis.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            if (check_cancel())
                                return;
                            else
                                Debug.WriteWarning("[analysis] failed with exception for trackid=" + librarytrack.TrackId
                                    + ": " + ex.Message);
                        }
                        finally
                        {
                            // Runs on every exit from the worker, including the early returns, so
                            // the job always finishes on the owning thread.
                            cx.Post(() => post_done(needs_requeue));
                        }
                    });

                    // Once the worker is queued, finishing is its job; the outer finally leaves it
                    // alone.
                    dispatched = true;
                }
            }
            finally
            {
                // Any exit before dispatch, including the returns on disabled or canceled, still
                // finishes the job without requeue.
                if (!dispatched)
                    post_done(false);
            }
        }

        /// <summary>
        /// Copies a service or local analysis onto a clone of the stored track, saves it and tells
        /// the transport. For example, a version string of "8" becomes AnalysisVersion 8.
        /// </summary>
        private void _UpdateLocalTrackAnalysis(LibraryTrack librarytrack, Zalsabex.ServiceProxies.AudioAnalysisService.AudioAnalysisContainer container, MusicDb.LocalTrack localtrack, bool used_analysis_service = false)
        {
            localtrack = (MusicDb.LocalTrack)localtrack.Clone();
            localtrack.AnalysisUsedAnalysisService = used_analysis_service;
            localtrack.AnalysisVersion = Int32.Parse(container.analysis.version);
            localtrack.NoiseStartMs = container.analysis.noiseStartMs;
            localtrack.NoiseEndMs = container.analysis.noiseEndMs;
            localtrack.IsDts = container.analysis.isDts;
            localtrack.Waveform = System.Convert.FromBase64String(container.analysis.waveform);
            localtrack.MQASampleRate = container.analysis.mqaOriginalSampleRate;
            localtrack.R128Data = new MusicDb.R128Data
            {
                Loudness = container.analysis.loudness,
                LoudnessRange = container.analysis.loudnessRange,
                TruePeak = (from c in container.analysis.channelData select c.truePeak).ToArray(),
                SamplePeak = (from c in container.analysis.channelData select c.samplePeak).ToArray()
            };

            // Only update the lengthMs if it's currently zero as decisions
            // need to be made about correctly reconciling it with
            // gaps, fadeouts etc, so that the user's wishes aren't ignored.
            if (librarytrack.LengthSeconds == 0)
            {
                localtrack.LengthMs = container.analysis.lengthMs;
            }

            _library.UpdateTrack(localtrack, null, null);


            // The transport receives the waveform that was just decoded from the analysis.
            _state.Transport.NotifyAnalysisCompleted(librarytrack.TrackId, localtrack.Waveform);
        }

        /// <summary>
        /// Fire-and-forget upload whose outcome is only logged; callers continue without waiting
        /// for it.
        /// </summary>
        private async void PutAudioAnalysis(Zalsabex.ServiceProxies.AudioAnalysisService.AudioAnalysisContainer container)
        {
            var res = await _proxy.PutAudioAnalysis(container, "json");
            if (res.IsSuccess)
            {
                Log.WriteTrace("[analysis] Track data sent to AAS for [" + container.trackDescription + "]");
            }
            else
            {
                Log.WriteWarning($"[analysis] Could not send [{container.trackDescription}] to AAS: {res.Status}");
            }
        }

        /// <summary>
        /// A priority entry for one zone: the track, when it was asked for, and whether it is the
        /// zone's current or next track.
        /// </summary>
        public class PQEntry : IComparable<PQEntry>
        {
            public readonly LibraryTrack Track;
            public readonly DateTime When;
            public readonly bool IsCurrent;
            public readonly Sooid ZoneId;

            public PQEntry(LibraryTrack track, DateTime when, bool iscurrent, Sooid zoneid)
            {
                Track = track;
                When = when;
                IsCurrent = iscurrent;
                ZoneId = zoneid;
            }

            // Current tracks go before next tracks, then the oldest first.
            public int CompareTo(PQEntry other)
            {
                if (IsCurrent && !other.IsCurrent)
                    return -1;
                if (!IsCurrent && other.IsCurrent)
                    return 1;
                return When.CompareTo(other.When);
            }
        }
    }
}
