/*
 * Holds the transport-thread state of one playback zone: a set of endpoints sharing one queue,
 * history, swim session, optional channel and per-zone settings. The constructor reads settings
 * from the module config and opens the zone's database file under the current data directory. It
 * then restores autoswim, loop, shuffle and the saved seek, and initializes queue and swim through
 * nested callbacks; when a channel record is stored, that channel is first deserialized on the
 * media thread. Endpoint events, database errors and media-availability changes reach private
 * handlers, which mark the zone dirty and drive the stop, suspend, seek and play paths.
 * Done-playing scrobbles go through a static helper that marks a track only when the service
 * accepted the listen and the track's play generation is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Base;
using MusicDb;
using Eldelin;
using System.Threading;
using System;
using Zalsabex.Broker;
using Zalsabex.BitsManagement;
using Zalsabex;
using Zalsabex.Concurrency;
using Eldelin.Broker;

namespace Zalsabex.Broker.Transport
{
    public sealed partial class Zone : SharedObject<Zone, TransportThread>, Zalsabex.Broker.Api.Zone, IDisposable
    {
        /// <summary>
        /// Assigned in the constructor only after the custom name and endpoint list are set,
        /// because the logger name comes from ToString, which reads both.
        /// </summary>
        internal readonly Zalsabex.Logging.Logger Log;
        const int MaxFailuresBeforeStop = 5;

        internal readonly State _state;
        internal readonly Module _module;
        private readonly Sooid _zoneid;
        readonly QueryManager _querymanager;
        private readonly Queue _queue;
        private readonly History _history;
        private readonly Swim _swim;
        private readonly List<Endpoint> _endpoints;
        private readonly Guid? _private_to_machine_id;
        private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint> _apiendpoints;

        /// <summary>
        /// Starts true and is cleared only in the innermost swim Init callback, after both queue
        /// and swim have finished initializing.
        /// </summary>
        private bool _isloadingdb = true;
        private ZoneDb _db;

        internal bool _autoswim;
        internal bool _autoswim_in_progress;
        internal LoopMode _loop;
        internal bool _shuffle;
        string _iconkey;
        internal TransportItem _apinowplaying;
        ZoneMode _zonemode = ZoneMode.Track;
        ZoneState _zonestate = ZoneState.Stopped;
        int? _seekposition;
        int? _lastObservedSeekPosition;
        bool _dirty;
        /// <summary>
        /// Starting at DateTime.MinValue makes the first OnSeek after construction notify the
        /// module immediately.
        /// </summary>
        DateTime _last_seek_notify_time = DateTime.MinValue;
        bool _isdisposed;
        int? _savedseekposition;
        ZoneUndoState _undostate;
        readonly PlaybackStartGuard _start_guard = new PlaybackStartGuard();
        /// <summary>
        /// A value of -1 means there is no saved position; the constructor and _Suspend check for
        /// -1 before restoring a paused position.
        /// </summary>
        int _lastsavedseek;
        bool _is_delay_play = false;
        bool _playaftertransfer;
        bool _apiisnextallowed;
        bool _apiisskipallowed;
        bool _apiispreviousallowed;
        bool _apiisseekallowed;
        bool _apiispauseallowed;
        bool _apiisplayallowed;
        TransportChannel _channel;
        TransportChannel _db_channel;

        private IPlayable _last_nextitem;
        private Zalsabex.Broker.Api.TrackLite _last_autoswim_track;

        long? _lastnexttrackid;
        long? _lastcurrenttrackid;

        long _waveform_trackid;
        long _waveform_load_generation;
        Zalsabex.Broker.Api.DataList<int> _waveform;

        int _tracks_skipped;

        ZoneStatus _last_status;
        int _crossfade;
        VolumeLeveling _volumeleveling;
        double _volumeleveling_default_adjustment;
        double _volumeleveling_target_level;
        string _custom_name;
        int _failcount;
        bool _stopRetryAfterEndOfMediaUnnatural;
        bool _can_autoswim_now;
        bool _is_sleep_timer_enabled;
        /// <summary>
        /// Kept at 30 minutes when the config holds no stored duration for this zone.
        /// </summary>
        double _sleep_timer_duration_minutes = 30;
        bool _sleep_pending_at_track_end;
        DateTime? _sleep_timer_expiration;
        int _sleep_nicely_seq;
        int _sleep_timer_seq;
        int _settings_seq;
        VolumeLeveling? _volumeleveling_pending;
        int? _crossfade_pending;
        double? _volumeleveling_default_adjustment_pending;
        double? _volumeleveling_target_level_pending;
        const double SleepTimerFadeDurationSeconds = 5;

        /// <summary>
        /// Set to 1 with Interlocked.Exchange, so the storage-unavailable error is logged once for
        /// this zone instance.
        /// </summary>
        int _storageunavailablereported;

        /// <summary>
        /// Set to 1 by whichever database error wins the exchange. It is put back to 0 when the
        /// module throttle refuses the rebuild, so a later error can claim it again.
        /// </summary>
        int _rebuildclaimed;

        /// <summary>
        /// Service labels passed to the scrobble helpers and written into their log lines.
        /// </summary>
        internal const string ScrobbleLastFmTrack = "lastfm/track";
        internal const string ScrobbleListenBrainzTrack = "listenbrainz/track";
        internal const string ScrobbleLastFmChannel = "lastfm/channel";
        internal const string ScrobbleListenBrainzChannel = "listenbrainz/channel";

        /// <summary>
        /// Returns at once when the listen is already marked. Otherwise it awaits the submission,
        /// and any exception there is logged and swallowed without marking. A false result also
        /// leaves the flag clear, so the next done-playing for this track can submit again. Only an
        /// accepted listen, resumed on the same synchronization context that started it, reaches
        /// markScrobbled, and a throwing mark is logged rather than rethrown.
        /// </summary>
        internal static async Task ApplyDonePlayingScrobble(string service, bool alreadyScrobbled,
            Func<Task<bool>> submit, Action markScrobbled) {
            if (alreadyScrobbled) return;
            // Captured before the await so the continuation can check whether it resumed on the
            // dispatching context. With no context captured, the check below is skipped.
            var dispatchcx = SynchronizationContext.Current;
            bool accepted;
            try {
                accepted = await submit();
            } catch (Exception e) {
                Base.Log.WriteException("[scrobble] " + service + " done-playing submission", e);
                return;
            }
            if (!accepted) return;
            // A context was present but the continuation runs under a different one. The mark is
            // skipped and only logged, so the dedup flag stays clear.
            if (dispatchcx != null && !ReferenceEquals(SynchronizationContext.Current, dispatchcx)) {
                Base.Log.WriteError("[scrobble] {0}: done-playing continuation resumed off the "
                    + "dispatching thread", service);
                Base.Log.WriteCritical("[scrobble] done-playing continuation resumed off the "
                    + "dispatching thread; skipping the mark, so the dedup flag stays clear and "
                    + "this listen can be scrobbled twice");
                return;
            }
            try {
                markScrobbled();
            } catch (Exception e) {
                Base.Log.WriteException("[scrobble] " + service + " done-playing mark after the "
                    + "service accepted the listen; the dedup flag is still clear, so the next "
                    + "end-of-track can scrobble it again", e);
            }
        }

        /// <summary>
        /// Returns true only when the mark actually ran and the zone is already disposed, logging
        /// that the flag cannot persist. Otherwise it returns false and writes nothing.
        /// </summary>
        internal static bool NoteScrobbleMarkOnTornDownZone(string service, bool landed, bool zonetorndown) {
            if (!landed || !zonetorndown) return false;
            Base.Log.WriteError("[scrobble] {0}: done-playing mark landed on a torn-down "
                + "zone, so the dedup flag cannot persist; the rebuilt zone may scrobble this "
                + "listen again (RRD-2847)", service);
            return true;
        }

        /// <summary>
        /// Runs mark only when the track's play generation still equals the one captured when
        /// done-playing began. Example: generation 3 is captured, the track restarts and becomes 4
        /// before the service answers, so this returns false and the new play keeps a clear flag.
        /// </summary>
        internal static bool MarkTrackScrobbled(int currentGeneration, int generation, Action mark) {
            if (currentGeneration != generation) return false;
            mark();
            return true;
        }

        /// <summary>
        /// Applies the generation check, then reports a mark that landed after this zone was
        /// disposed, and returns whether the mark ran.
        /// </summary>
        bool _MarkTrackScrobbled(string service, int currentGeneration, int generation,
            Action mark) {
            bool marked = MarkTrackScrobbled(currentGeneration, generation, mark);
            NoteScrobbleMarkOnTornDownZone(service, marked, IsDisposed);
            return marked;
        }

        int _ll_lastplayidx = 0;
        int _ll_lastaddidx = 0;
        int _ll_trackidgen = 0;

        IChannelPlayer _ll_channelplayer;
        internal Zalsabex.Broker.Api.ChannelNowPlaying _ll_channel_nowplaying;
        int _ll_channel_track_start_seconds;

        int _ll_accountingseconds;
        int _ll_accountingmaxpos;

        LL_Media _ll_next;
        ZonePlayer _ll_zoneplayer;

        readonly LL_CurrentStream<LL_Media> _ll_stream = new LL_CurrentStream<LL_Media>();

        int _ll_lastseekpos = -1;
        HashSet<Endpoint> _ll_active_endpoints = new HashSet<Endpoint>();
        HashSet<Endpoint> _ll_all_endpoints = new HashSet<Endpoint>();
        int _ll_delay_suspend_seq;

        int _ll_suspended_accountingseconds;
        int _ll_suspended_accountingmaxpos;
        LL_Media _ll_suspended_current;
        Dictionary<Endpoint, Dictionary<string, Zalsabex.Analytics.PropertyValue>> _ll_suspended_props;

        /// <summary>
        /// Sixty seconds, in milliseconds.
        /// </summary>
        private const int GetPlaybackInfoTimeoutMs = 60000;
        readonly PlaybackInfoQueue _getplaybackinfo_results = new PlaybackInfoQueue();
        System.Diagnostics.Stopwatch _current_track_loading_stopwatch;

        AudioInputSession _audioinput_active_session;
        readonly List<AudioInputSession> _audioinput_sessions = new List<AudioInputSession>();
        internal long _next_item_id = 0;

        /// <summary>
        /// The success flag and the finally block make any exception from the steps below call
        /// Dispose before it propagates, including a failure on the second database attempt.
        /// </summary>
        public Zone(State state, Module module, Sooid zoneid, IEnumerable<Endpoint> endpoints) {
            bool success = false;
            try {
                _state = state;
                _module = module;
                _zoneid = zoneid;
                _querymanager = new QueryManager(false, false);
                _endpoints = endpoints.ToList();
                // Each transport Endpoint is converted to the API Endpoint type, giving a separate
                // list with the same elements.
                _apiendpoints = _endpoints.Select<Endpoint, Zalsabex.Broker.Api.Endpoint>(x => x).ToDataList();

                // These four TryLoad results are not checked, so each field takes whatever the out
                // parameter holds. The next three loads fall back explicitly to 30 minutes, -5 and
                // -23 when nothing is stored.
                _module.Config.TryLoadZoneName(_zoneid, out _custom_name);
                _module.Config.TryLoadVolumeLeveling(_zoneid, out _volumeleveling);
                _module.Config.TryLoadCrossFade(_zoneid, out _crossfade);
                _module.Config.TryLoadZoneIconKey(_zoneid, out _iconkey);
                double sleep_timer_duration_minutes;
                if (_module.Config.TryLoadSleepTimerDurationMinutes(_zoneid, out sleep_timer_duration_minutes))
                    _sleep_timer_duration_minutes = sleep_timer_duration_minutes;
                if (!_module.Config.TryLoadVolumeLevelingDefaultAdjustment(_zoneid, out _volumeleveling_default_adjustment))
                    _volumeleveling_default_adjustment = -5;
                if (!_module.Config.TryLoadVolumeLevelingTargetLevel(_zoneid, out _volumeleveling_target_level))
                    _volumeleveling_target_level = -23;

                Log = new Zalsabex.Logging.Logger("zone " + ToString(), "zonedebug",
                    Zalsabex.BitsManagement.Bits.Gate(new string[] { "zalsabex.broker.transport.zone_debug" }),
                    null, null, false);

                // Queue, History and Swim receive this zone and are created after Log exists.
                _queue = new Queue(this);
                _history = new History(this);
                _swim = new Swim(this);

                foreach (Endpoint endpoint in _endpoints) {
                    endpoint.Changed += ev_endpoint_changed;
                    endpoint.TransportControl += ev_endpoint_transportcontrol;
                    endpoint.TransportSeek += ev_endpoint_transportseek;
                    endpoint.LostCurrentSource += ev_endpoint_lostcurrentsource;
                }
                // Taken from the first endpoint only. An empty endpoint list makes this indexer
                // throw, and the finally block then disposes the zone.
                _private_to_machine_id = _endpoints[0].PrivateToMachineId;
                _state.IsMediaAvailableChanged += ev_mediaisavailablechanged;

                string dir = Path.Combine(_module.CurrentDatabase.DataDirectory, "transport");
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                // Produces a path of the form <data directory>/transport/zone_<encoded zone
                // id>.db, one file per zone.
                string path = Path.Combine(dir, "zone_" + Sooid.Encode(_zoneid) + ".db");

                // Allows exactly one retry: the first corruption deletes the database and loops,
                // and a second corruption rethrows.
                bool retried = false;
                while (true) {
                    LevelDb.CorruptionVerdict verdict = null;
                    try {
                        ChannelRecord channelrec;
                        Log.WriteTrace("Loading from " + path);
                        _db = new ZoneDb(path);
                        _autoswim = _db.AutoSwim;
                        _loop = _db.Loop;
                        _shuffle = _db.Shuffle;
                        _lastsavedseek = _db.SavedSeekPosition;
                        // LL_Init runs before history, swim and queue data are loaded, with the
                        // same endpoints the constructor received.
                        LL_Init(endpoints);
                        _history.Load();
                        var swim_data = _swim.LoadData();
                        var queue_data = _queue.LoadData();

                        // Runs in a fixed order: queue Init, then swim Init, then the loading flag
                        // is cleared, a paused position may be restored, and a play requested
                        // through PlayAfterTransfer is started.
                        Action init_rest = () => {
                            _queue.Init(queue_data, () => {
                                _swim.Init(swim_data, () => {
                                    _isloadingdb = false;
                                    Log.WriteTrace("Loaded Queue={0} Tracks Swim={1} AutoSwim={2} Loop={3} Shuffle={4}",
                                        _queue.Items.Count, _swim.Session != null ? "Active" : "Inactive", _autoswim, _loop, _shuffle);
                                    Dirty();
                                    // A paused position is restored only in track mode, with a
                                    // saved seek, a current queue item and no channel. Setting
                                    // _is_delay_play keeps WaitsToPlay true until playback has a
                                    // current stream item.
                                    if (_zonemode == ZoneMode.Track && _lastsavedseek != -1 && _queue.CurrentItem != null && _channel == null) {
                                        _savedseekposition = _lastsavedseek;
                                        _is_delay_play = true;
                                        _zonestate = ZoneState.Paused;
                                        _seekposition = _lastsavedseek;
                                    }
                                    // PlayAfterTransfer may be called before loading finishes; the
                                    // request is honored here, once queue and swim are ready.
                                    if (_playaftertransfer)
                                        _Play();
                                });
                            });
                        };

                        // In the channel case init_rest runs from a callback posted through the
                        // media thread, so loading can finish after the constructor returns. If
                        // the zone is disposed first, that callback is dropped and init_rest never
                        // runs.
                        if (_db.TryGetChannel(out channelrec)) {
                            // A null item means the channel could not be deserialized. The zone
                            // then stays out of channel mode, but queue and swim are still
                            // initialized.
                            LoadChannelItem(channelrec, item => {
                                if (item != null) {
                                    Dirty();
                                    _channel = new TransportChannel(channelrec, item.Channel);
                                    _SetMode(ZoneMode.Channel);
                                }
                                init_rest();
                            });
                        } else {
                            init_rest();
                        }
                        // Reached only when opening and loading threw nothing, which ends the
                        // retry loop.
                        break;
                    } catch (LevelDb.Exception e) when ((verdict = LevelDb.CorruptionVerdict.For(e)) != null) {
                        if (retried)
                            throw;
                        retried = true;
                        try {
                            // The half-opened database is released before its files are deleted;
                            // errors from that release are ignored.
                            _db.Dispose();
                        } catch {
                        }
                        Log.WriteError("Error opening zone database " + path + ": " + e.Message);
                        Log.WriteError("Deleting zone database and trying again");
                        try {
                            // If deletion fails, the warning is logged and the deletion error
                            // itself is rethrown, ending construction.
                            verdict.DeleteDatabase(path);
                        } catch (Exception deleteerror) {
                            Log.WriteWarning("Error deleting zone database: " + deleteerror.Message);
                            throw;
                        }
                    }
                }
                // Subscribed only after a successful open, so errors during loading go through the
                // catch above instead of this handler.
                _db.Error += ev_db_error;
                success = true;
            } finally {
                if (!success)
                    Dispose();
            }
        }

        /// <summary>
        /// Does nothing for a disposed zone. A non-corruption error keeps the database and logs
        /// once. A corruption error must win both the per-zone claim and the module's throttle for
        /// this zone; only then is the database disposed and the module notified to rebuild it.
        /// </summary>
        void ev_db_error(ZoneDb db, Exception e) {
            if (IsDisposed) {
                Log.WriteTrace("ignoring a zone database error from a zone that was already disposed: " + e.Message);
                return;
            }
            LevelDb.CorruptionVerdict verdict = LevelDb.CorruptionVerdict.For(e);
            if (verdict == null) {
                if (Interlocked.Exchange(ref _storageunavailablereported, 1) == 0)
                    Log.WriteError("zone database storage is unavailable; the database is not corrupt and was kept. Changes to this zone may not be saved until the disk is fixed: " + e.Message);
                return;
            }
            if (Interlocked.Exchange(ref _rebuildclaimed, 1) != 0)
                return;
            int suppressed;
            // When the throttle refuses, the claim is released. When it grants, the number of
            // faults suppressed since the last rebuild is appended to the log line.
            if (!_module.ZoneRebuildThrottle(_zoneid).TryClaim(out suppressed)) {
                Volatile.Write(ref _rebuildclaimed, 0);
                return;
            }
            Log.WriteError("zone database failed: " + e.Message + (suppressed > 0 ? $" ({suppressed} further faults suppressed since the last rebuild)" : ""));
            try {
                db.Dispose();
            } catch {
            }
            _module.NotifyCorruptZoneDatabases(this, verdict);
        }

        public void PreBackup() {
            _db.PreBackup();
        }

        public void PostBackup() {
            _db.PostBackup();
        }

        /// <summary>
        /// Stops as a user action, then empties the queue and ends the swim session.
        /// </summary>
        void _RemoveAll() {
            Dirty();
            _Stop(true);
            _queue.RemoveAll(false);
            _swim.ClearSession();
        }

        public void PlayAfterTransfer() {
            _playaftertransfer = true;
        }

        public IList<Endpoint> Endpoints { get { return _endpoints; } }

        void ev_mediaisavailablechanged(State state) {
            _swim.NotifyMediaIsAvailableChanged();
            LL_ev_ismediaavailablechanged();
        }

        /// <summary>
        /// Only a deleted channel that is the current one stops playback, as a non-user stop, and
        /// clears the channel.
        /// </summary>
        public void NotifyChannelsDeleted(HashSet<Sooid> channel_ids) {
            if (_channel != null && channel_ids.Contains(_channel.Channel.Channel.ChannelId)) {
                Dirty();
                _Stop(false);
                _channel = null;
            }
        }

        /// <summary>
        /// Playback stops before queue and swim drop the keys when the current item's current track
        /// is among them.
        /// </summary>
        public void NotifyTracksDeleted(HashSet<TransportTrackKey> keys) {
            Dirty();
            if (_queue.CurrentItem != null && keys.Contains(new TransportTrackKey(_queue.CurrentItem.CurrentTrack)))
                _Stop(false);
            _queue.NotifyTracksDeleted(keys);
            _swim.NotifyTracksDeleted(keys);
        }

        public void NotifyAnalysisCompleted(long trackid, byte[] waveform) {
            LL_NotifyAnalysisCompleted(trackid);
            NotifyWaveformAvailable(trackid, waveform);
        }

        /// <summary>
        /// Ignored unless the waveform belongs to the current track. WaveformFormat.Display may
        /// return null, which leaves _waveform null and logs "no waveform data".
        /// </summary>
        public void NotifyWaveformAvailable(long trackid, byte[] waveform) {
            if (_CurrentTrack != null && ((Zalsabex.Broker.Api.TrackBase)_CurrentTrack.Track).TrackId == trackid) {
                Dirty();
                _waveform_trackid = trackid;
                byte[] display = WaveformFormat.Display(waveform);
                _waveform = display == null ? null : display.Select(x => (int)x).ToDataList();
                Log.WriteInfo("waveform arrived via analysis-completed for track {0}: {1}", trackid,
                    _waveform != null && _waveform.Count > 0 ? _waveform.Count.ToString() + " samples" : "no waveform data");
            }
        }

        /// <summary>
        /// Deserializes on the media thread, then posts the result back to the transport thread.
        /// The result is null when the media is not found or any exception occurs, and the callback
        /// is skipped if the zone was disposed in between.
        /// </summary>
        internal void LoadChannelItem(ChannelRecord rec, Action<TransportChannel> cb_result) {
            _state.MediaThread.Post(() => {
                TransportChannel ret = null;
                try {
                    Eldelin.Broker.ChannelMedia media = _state.PlaybackManager.DeserializeChannel(rec);
                    if (media != null)
                        ret = new TransportChannel(rec, media);
                    else
                        Log.WriteWarning("failed to deserialize channel media {0}: not found", rec.ChannelId);
                } catch (MediaNotFoundException) {
                    Log.WriteWarning("failed to deserialize channel media {0}: not found", rec.ChannelId);
                } catch (Exception e) {
                    Log.WriteWarning("failed to deserialize channel media {0}: {1}", rec.ChannelId, e);
                }
                _state.TransportThread.Post(() => {
                    if (_isdisposed) return;
                    cb_result(ret);
                });
            });
        }

        public ZoneState State { get { return _zonestate; } }

        /// <summary>
        /// True while a delayed play is pending and no stream item has started.
        /// </summary>
        internal bool WaitsToPlay { get { return _is_delay_play && _ll_current == null; } }

        public ZoneMode Mode { get { return _zonemode; } }

        /// <summary>
        /// Stops playback, then, when a saved seek exists, leaves the zone paused at that position
        /// with delay play set so a later play resumes there. The queue path needs a current queue
        /// item and also writes the position to the database. The audio-input path needs the active
        /// session's play slot.
        /// </summary>
        public void _Suspend(bool user = false) {
            Dirty();
            Log.WriteTrace("Suspend");
            if (_audioinput_active_session != null) {
                _audioinput_active_session.OnSuspended();
                _Stop(user);
                if (_lastsavedseek != -1 && _audioinput_active_session.PlaySlot != null) {
                    _savedseekposition = _lastsavedseek;
                    _is_delay_play = true;
                    _zonestate = ZoneState.Paused;
                    _seekposition = _lastsavedseek;
                }
            } else {
                _Stop(user);
                if (_lastsavedseek != -1 && _queue.CurrentItem != null) {
                    _savedseekposition = _lastsavedseek;
                    _is_delay_play = true;
                    _zonestate = ZoneState.Paused;
                    _seekposition = _lastsavedseek;
                    _db.SavedSeekPosition = _lastsavedseek;
                }
            }
        }

        void ev_endpoint_changed(Endpoint device) {
            Dirty();
            LL_UpdateEndpoints(false);
        }

        void ev_endpoint_lostcurrentsource(Endpoint endpoint, bool user) {
            _Suspend(user);
        }

        public override string ToString() {
            if (_custom_name != null)
                return _custom_name;
            return string.Join(" + ", _endpoints.Select(x => x.Name ?? x.DescriptiveName));
        }

        /// <summary>
        /// Relative seeks add to the last published position and are ignored while none is known.
        /// Example: at 100 s, a relative seek of 15 becomes an absolute seek to 115.
        /// </summary>
        void ev_endpoint_transportseek(Endpoint endpoint, int seconds, SeekMode mode) {
            Log.WriteTrace("{0} received transport seek from {1}: {2}s", this, endpoint.DescriptiveName, seconds);
            if (mode == SeekMode.Absolute) {
                _Seek(seconds, result => { });
                return;
            }
            if (mode == SeekMode.Relative && _seekposition.HasValue)
                _Seek(seconds + _seekposition.Value, result => { });
        }

        void ev_endpoint_transportcontrol(Endpoint endpoint, string control) {
            Log.WriteTrace("{0} received transport control from {1}: {2}", this, endpoint.DescriptiveName, control);
            OnTransportControl(control);
        }

        /// <summary>
        /// Several strings are aliases, such as loop_all and loop_on, or shuffle_toggle and
        /// toggleshuffle. Unknown strings are logged and otherwise ignored.
        /// </summary>
        void OnTransportControl(string control) {
            switch (control) {
                case "play": _Play(); return;
                case "pause": _Pause(); return;
                case "playpause": _PlayPause(); return;
                case "stop": _Stop(true); return;
                case "suspend": _Suspend(false); return;
                case "next": _Next(); return;
                case "previous": _Previous(); return;
                case "shuffle_on": _SetShuffle(true); return;
                case "shuffle_off": _SetShuffle(false); return;
                case "shuffle_toggle": _SetShuffle(!_shuffle); return;
                case "loop_all": _SetLoop(LoopMode.Loop); return;
                case "loop_on": _SetLoop(LoopMode.Loop); return;
                case "loop_off": _SetLoop(LoopMode.Disabled); return;
                case "loop_one": _SetLoop(LoopMode.LoopOne); return;
                case "loop_toggle": _SetLoop(_NextLoop(_loop)); return;
                case "toggleshuffle": _SetShuffle(!_shuffle); return;
                case "toggleloop": _SetLoop(_NextLoop(_loop)); return;
                default:
                    Log.WriteWarning("unknown transport control from audiodevice: '" + control + "'");
                    return;
            }
        }

        /// <summary>
        /// Cycles Disabled to Loop to LoopOne and back to Disabled; any other value throws.
        /// </summary>
        LoopMode _NextLoop(LoopMode loop) {
            switch (loop) {
                case LoopMode.Disabled: return LoopMode.Loop;
                case LoopMode.Loop: return LoopMode.LoopOne;
                case LoopMode.LoopOne: return LoopMode.Disabled;
                default: throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// No snapshot is taken during an audio input session. The 10-second timer clears the state
        /// only if this same snapshot is still stored, so a newer snapshot is not cleared by an
        /// older timer.
        /// </summary>
        void _SnapshotForUndo() {
            if (_audioinput_active_session != null)
                return;
            Dirty();
            var undostate = new ZoneUndoState {
                Queue = _queue.SnapshotForUndo(),
                Swim = _swim.SnapshotForUndo(),
                History = _history.SnapshotForUndo(),
                CurrentChannel = _channel,
                ZoneMode = _zonemode,
                ZoneState = _zonestate,
                SeekPosition = _seekposition,
                AutoSwim = _autoswim,
                Loop = _loop,
                Shuffle = _shuffle
            };
            _undostate = undostate;
            CallingThread.Current.AddOneShotTimer(10000, () => {
                if (ReferenceEquals(_undostate, undostate))
                    _ClearUndoState();
            }, null);
        }

        internal void _ClearUndoState() {
            Dirty();
            _undostate = null;
        }

        /// <summary>
        /// The state is taken and cleared before anything else, so the steps below cannot reuse it.
        /// After the stop, flags, queue, swim, history, mode and channel are restored, and playback
        /// restarts according to the saved state. Loading restarts without a position, a channel
        /// ignores the saved seek, and Paused restarts paused at the seek. A stopped state starts
        /// nothing. Zone state and seek are assigned last, overriding whatever _PlayCurrent set.
        /// </summary>
        void _Undo() {
            Log.WriteTrace("Undo");
            if (_undostate == null)
                return;
            Dirty();
            ZoneUndoState undo = _undostate;
            _ClearUndoState();
            _Stop(false);
            _SetAutoSwim(undo.AutoSwim);
            _SetLoop(undo.Loop);
            _SetShuffle(undo.Shuffle);
            _savedseekposition = null;
            _queue.Undo(undo.Queue);
            _swim.Undo(undo.Swim);
            _history.Undo(undo.History);
            _SetMode(undo.ZoneMode);
            _channel = undo.CurrentChannel;
            if (undo.ZoneState == ZoneState.Loading) {
                _PlayCurrent(null, false, false);
            } else if (undo.ZoneState == ZoneState.Playing) {
                if (_zonemode == ZoneMode.Channel)
                    _PlayCurrent(null, false, false);
                else
                    _PlayCurrent(undo.SeekPosition, false, false);
            } else if (undo.ZoneState == ZoneState.Paused) {
                _PlayCurrent(undo.SeekPosition, true, false);
            }
            _zonestate = undo.ZoneState;
            _seekposition = undo.SeekPosition;
        }

        /// <summary>
        /// Both audio input modes read the active session, so in those modes it must be set.
        /// Channel mode and any other mode report no previous item.
        /// </summary>
        bool _HasPreviousItem {
            get {
                switch (_zonemode) {
                    case ZoneMode.Track:
                        return !_history.IsEmpty;
                    case ZoneMode.AudioInputTrack:
                        return _audioinput_active_session.IsPreviousAllowed;
                    case ZoneMode.AudioInputChannel:
                        return _audioinput_active_session.IsPreviousAllowed;
                    default:
                        return false;
                }
            }
        }

        public Sooid ZoneId { get { return _zoneid; } }
        public QueryManager QueryManager { get { return _querymanager; } }
        public Queue Queue { get { return _queue; } }
        public History History { get { return _history; } }
        public Swim Swim { get { return _swim; } }
        public ZoneDb Database { get { return _db; } }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the queue, history, swim, database, lists
        /// and other referenced objects with this zone.
        /// </summary>
        protected override Zone Copy() {
            return (Zone)MemberwiseClone();
        }

        void OnMediaStartedPlaying(IPlayable media, Sooid profileid) {
            var profile = _state.Accounts.GetProfile(profileid);
            if (profile != null) {
                LastFmScrobbler.NotifyMediaStartedPlaying(_state, media, profile);
                ListenBrainzScrobbler.NotifyMediaStartedPlaying(_state, media, profile);
            }
        }

        /// <summary>
        /// Only transport tracks with a known profile are scrobbled. The generation is captured
        /// once, before either submission, so both marks compare against the same play. The
        /// returned tasks are not awaited, so this method returns without waiting for either
        /// service.
        /// </summary>
        void OnMediaDonePlaying(IPlayable media, Sooid profileid, int accountingseconds) {
            var tt = media as TransportTrack;
            if (tt == null)
                return;
            var profile = _state.Accounts.GetProfile(profileid);
            if (profile == null)
                return;
            int generation = tt.PlayGeneration;
            ApplyDonePlayingScrobble(ScrobbleLastFmTrack, tt.LastFmScrobbled,
                () => LastFmScrobbler.NotifyMediaDonePlaying(_state, media, profile, accountingseconds),
                () => _MarkTrackScrobbled(ScrobbleLastFmTrack, tt.PlayGeneration, generation, tt.SetLastFmScrobbled));
            ApplyDonePlayingScrobble(ScrobbleListenBrainzTrack, tt.ListenBrainzScrobbled,
                () => ListenBrainzScrobbler.NotifyMediaDonePlaying(_state, media, profile, accountingseconds),
                () => _MarkTrackScrobbled(ScrobbleListenBrainzTrack, tt.PlayGeneration, generation, tt.SetListenBrainzScrobbled));
        }

        /// <summary>
        /// The title falls back from the library track to the stream's own title. For a library
        /// track, the artist is the track-level performers on a various-artists album, otherwise
        /// the album's native performed-by text or PerformedBy. Without a library track, the
        /// stream's performer and album title are used. Nothing is sent unless both title and
        /// artist are non-empty, and each service also needs its radio flag on the profile.
        /// </summary>
        void OnChannelMediaStartedPlaying(Zalsabex.Broker.Api.ChannelNowPlaying cnp, Sooid profileid) {
            string title = cnp.Track?.Title ?? cnp.TrackTitle;
            string artist = null;
            string album = null;
            int? length = cnp.LengthSeconds;
            if (cnp.Track != null) {
                string performedby = LastFmScrobbler.GetNativeTextForScrobble(cnp.Track.Album.LocalizedPerformedBy) ?? cnp.Track.Album.PerformedBy;
                artist = cnp.Track.Album.IsVariousArtists ? LastFmScrobbler.GetTrackLevelPerformersString(cnp.Track) : performedby;
                album = cnp.Track.Album.Title;
                length = length ?? cnp.Track.LengthSeconds;
            } else {
                artist = cnp.MainPerformerName;
                album = cnp.AlbumTitle;
            }
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
                return;
            Log.WriteInfo("[zone] Channel now-playing: {0} - {1}, album={2}, length={3}",
                artist, title, album ?? "(unknown)", length.HasValue ? length.Value.ToString() + "s" : "unknown");
            var profile = _state.Accounts.GetProfile(profileid);
            if (profile != null) {
                if (profile.ScrobbleRadioTracksLastFm)
                    LastFmScrobbler.NotifyChannelMediaStartedPlaying(_state, title, artist, album, length, profile);
                if (profile.ScrobbleRadioTracksListenBrainz)
                    ListenBrainzScrobbler.NotifyChannelMediaStartedPlaying(_state, title, artist, album, length, profile);
            }
        }

        /// <summary>
        /// Lengths are forwarded only to an active audio input session.
        /// </summary>
        void OnLength(int? length_seconds, bool next = false) {
            if (_audioinput_active_session != null)
                _audioinput_active_session.OnLength(length_seconds, next);
        }

        /// <summary>
        /// Ignored while stopped, and any reported seek resets the failure count. Each mode
        /// publishes only with a current queue item, session or channel. The module is notified at
        /// most once per 10 seconds: with reports at 0, 5 and 11 s after a notify, only the 11 s
        /// report notifies again.
        /// </summary>
        void OnSeek(int seek_seconds, bool publish = true) {
            if (_zonestate == ZoneState.Stopped)
                return;
            _failcount = 0;
            if (_zonemode == ZoneMode.Track) {
                if (_queue.CurrentItem == null)
                    return;
                _PublishSeek(seek_seconds, publish);
            } else if (_audioinput_active_session != null) {
                _PublishSeek(seek_seconds, publish);
                _audioinput_active_session.OnSeek(seek_seconds);
            } else if (_zonemode == ZoneMode.Channel) {
                if (_channel == null)
                    return;
                _PublishSeek(seek_seconds, publish);
            }
            DateTime now = DateTime.UtcNow;
            if ((now - _last_seek_notify_time).TotalSeconds > 10) {
                _module.NotifyPlaybackActive();
                _last_seek_notify_time = now;
            }
        }

        /// <summary>
        /// With publish false, neither the published nor the last-observed seek position changes.
        /// </summary>
        void _PublishSeek(int seek_seconds, bool publish) {
            if (!publish)
                return;
            Dirty();
            _seekposition = seek_seconds;
            _lastObservedSeekPosition = seek_seconds;
        }

        /// <summary>
        /// Read through the shared-object accessor, while AutoSwimNow posts AutoSwim rather than
        /// running it in the caller.
        /// </summary>
        public bool CanAutoSwimNow {
            get { return Read(self => self._can_autoswim_now); }
        }

        public void AutoSwimNow() {
            Post(clientcx => { AutoSwim(); });
        }
    }
}
