/*
 * Keeps a queue of library tracks whose metadata is due a refresh, and works through it in batches
 * on the thread that built the object. Callers buffer tracks with AddTrack and RemoveTrack. Flush
 * merges those buffers into the queue only when a full refresh is due. _SpinQueue then takes
 * batches of whole albums and hands them to _UpdateMetadata, whose posted callback starts the next
 * batch. The time the queue last emptied is kept in the registry and, together with
 * UpdateInterval, sets when the next refresh is due. _nextok and _netdelay hold a doubling retry
 * delay that reachability changes and finished batches reset.
 */
using Base;
using Probably;
using Zalsabex.Analytics;
using Zalsabex.System;
using Zalsabex.System.Registry;
using Eldelin.Msg.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Messaging;

namespace Eldelin.Broker.Music {
  public class UpdateMetadata : IDisposable {
    /// <summary>
    /// Defaults to seven days, but UpdateBits overwrites it from the remote setting at construction
    /// and on every change of that setting, so all instances share the last value written.
    /// </summary>
    public static TimeSpan UpdateInterval = TimeSpan.FromDays(7);
    /// <summary>
    /// Set to the current time when the forceupdatemetadata switch is present at construction.
    /// </summary>
    public static DateTime? UpdateIfOlderThan = new DateTime(2023, 3, 31, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// This is only a target: a batch can go past it, because the other queued tracks of an album
    /// join the track that started it.
    /// </summary>
    const int BatchSize = 50;
    /// <summary>
    /// These are milliseconds used by _HandleNetError: the first failure waits 2 seconds, and each
    /// further failure doubles the wait up to the 80 second cap.
    /// </summary>
    const int InitialNetDelay = 2000; // 2 seconds
    const int MaxNetDelay = 80000;
    static bool _debugtrace = EldelinCommandLine.Get("updatemetadatatrace") != null;

    /// <summary>
    /// Holds the round-trip ("o") text of the UTC time the queue was last emptied.
    /// </summary>
    EldelinRegistry _reg_last_updatemetadata_spin = new EldelinRegistry("Core", "last_updatemetadata_spin");
    public DateTime LastMetadataUpdateSpinProcess {
      get {
        // A missing or empty entry is seeded with the current time, so a fresh install starts with
        // time_past_due at minus one UpdateInterval instead of treating the refresh as overdue.
        if( ! _reg_last_updatemetadata_spin.Exists || _reg_last_updatemetadata_spin.String == "")
          _reg_last_updatemetadata_spin.String = RealTime.UtcNow.ToString("o");
        DateTime val;
        try {
          // RoundtripKind keeps the UTC kind written by the "o" format instead of converting the
          // value to local time.
          val = DateTime.Parse(_reg_last_updatemetadata_spin.String, null, System.Globalization.DateTimeStyles.RoundtripKind);
        } catch( Exception e ) {
          Log.WriteWarning($"[updatemetadata] failed to parse last_updatemetadata_spin: {e}");
          // An unreadable value falls back to DateTime.MinValue, which makes time_past_due very
          // large and presents the refresh as long overdue.
          val = DateTime.MinValue;
        }
        return val;
      }
      set {
        _reg_last_updatemetadata_spin.String = value.ToString("o");
      }
    }

    void WriteDebug(string s) {
      if( _debugtrace )
        Log.WriteDebug($"[music/updatemetadata] {s}");
    }

    /// <summary>
    /// Formatting happens only when tracing is on, so callers pay no string.Format cost otherwise.
    /// </summary>
    void WriteDebug(string s, params object[] args) {
      if( _debugtrace )
        WriteDebug(string.Format(s, args));
    }

    /// <summary>
    /// Marks each track as just refreshed: it stamps MetadataUpdateTimestamp with the current
    /// ticks, zeroes ClumpingVersion, and writes the changed clone back through UpdateTrack.
    /// </summary>
    void _AdvanceUpdateMetadataTimestamps(IList<LibraryTrack> tracks) {
      Log.WriteInfo("[updatemetadata] advancing metadata timestamp on {0} tracks", tracks.Count);
      foreach( LibraryTrack track in tracks ) {
        MusicDb.LocalTrack localTrack;
        // Tracks are looked up by the numeric id from TinySooid.Get; a track missing from the
        // database is logged and skipped rather than ending the loop.
        if( ! _library.Database.TryGetValue(TinySooid.Get(track.TrackId), out localTrack, true ) ) {
          Log.WriteWarning("[updatemetadata] track {0} not found", track.TrackId);
          continue;
        }

        localTrack = (MusicDb.LocalTrack)localTrack.Clone();
        localTrack.MetadataUpdateTimestamp = RealTime.UtcNow.Ticks;
        localTrack.ClumpingVersion = 0;
        _library.UpdateTrack(localTrack, null, null);
      }
      // Finishing a batch clears the network backoff, so the next error starts again at
      // InitialNetDelay.
      _nextok = null;
      _netdelay = 0;
    }

    /// <summary>
    /// Clears every identification field on the given tracks. The log line reads tracks[0], so an
    /// empty list throws ArgumentOutOfRangeException before any track is touched.
    /// </summary>
    void _DeleteIdentificationData(IList<LibraryTrack> tracks) {
      Log.WriteInfo($"[updatemetadata] deleting identification on {tracks.Count} tracks from '{tracks[0].Album}");
      foreach( LibraryTrack track in tracks ) {
        MusicDb.LocalTrack localTrack;
        if( ! _library.Database.TryGetValue(TinySooid.Get(track.TrackId), out localTrack, true ) ) {
          Log.WriteWarning("[updatemetadata] track {0} not found", track.TrackId);
          continue;
        }

        localTrack = (MusicDb.LocalTrack)localTrack.Clone();
        localTrack.MetadataUpdateTimestamp = null;
        localTrack.MetadataTrackId = null;
        localTrack.MetadataLookupStatus = null;
        localTrack.MetadataLookupStatusTimestamp = null;
        localTrack.MetadataLookupClumpId = null;
        _library.UpdateTrack(localTrack, null, null);
      }
      _nextok = null;
      _netdelay = 0;
    }

    void _HandleNetError(IEnumerable<LibraryTrack> tracks) {
      foreach( LibraryTrack x in tracks )
        _q.Add(x);
      // Example: a _netdelay of 0 becomes 2000, then 4000, 8000 and so on up to 64000, and then
      // 80000, where the cap holds.
      _netdelay = Math.Min(MaxNetDelay, Math.Max(InitialNetDelay, _netdelay * 2));
      _nextok = DateTime.Now + TimeSpan.FromMilliseconds(_netdelay);
      // The timer fires 100 ms after _nextok, so the DateTime.Now check in _SpinQueue has already
      // passed when it runs.
      _cx.AddOneShotTimer(_netdelay + 100, _SpinQueue);
    }

    /// <summary>
    /// Posting cb_done instead of calling it makes the callback run later on the current thread,
    /// after _SpinQueue has returned; until then _workinprogress blocks other batches.
    /// </summary>
    void _UpdateMetadata(IList<LibraryTrack> tracks, Action cb_done) {
      _AdvanceUpdateMetadataTimestamps(tracks);
      CallingThread.Current.Post(cb_done);
    }

    State _state;
    Library _library;
    bool _isdisposed = false;
    bool _enabled;
    CallingThread _cx;
    DateTime? _nextok;
    int _netdelay;
    bool _started = false;
    bool _workinprogress = false;
    bool _started_event_reported = false;
    /// <summary>
    /// Holds the tracks waiting for a refresh; because it is a set, a track queued twice is
    /// processed once.
    /// </summary>
    HashSet<LibraryTrack> _q = new HashSet<LibraryTrack>();
    /// <summary>
    /// Progress counters fed to BackgroundWork.MetadataUpdate; _UpdateStatus resets both once they
    /// are equal.
    /// </summary>
    int _totalitems = 0, _completeditems = 0;
    private ScheduledWorkTracker _scheduler;

    public UpdateMetadata(State state, Library library) {
      // Timers and posted work in this class run through this captured thread.
      _cx = CallingThread.Current;
      _state = state;
      _library = library;
      // Updates are on only when neither noupdatemetadata nor nobg is given and the config
      // supports them. When they are off, no reachability handler or scheduler is set up, and
      // AddTrack, RemoveTrack, Flush and _SpinQueue do nothing.
      _enabled = (EldelinCommandLine.Get("noupdatemetadata") == null) && (EldelinCommandLine.Get("nobg") == null) && state.Config.UpdateMetadataSupported;
      UpdateBits();
      bit_metadata_update_interval_hours.Changed += ev_bit_changed;

      if( EldelinCommandLine.Get("forceupdatemetadata") != null )
        UpdateIfOlderThan = RealTime.UtcNow;

      if( _enabled ) {
        _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;
        _started = true;
        _state.BackgroundWork.MetadataUpdate.Initialized();

        // The scheduler counts pending work as the queue plus unflushed adds. Its work callback
        // calls Flush before spinning, so tracks added since the last Flush join the run.
        _scheduler = new ScheduledWorkTracker(_cx, _state.BackgroundWork, "updatemetadata", () => _state.BackgroundWork.BackgroundWorkSchedulingEnabled, () => _q.Count + _pendingaddtracks.Count, () => {
          Flush();
          _SpinQueue();
        }, () => Log.WriteInfo("[updatemetadata] flushing pending work"), _OnWindowClosed);
      }

      // Runs even when updates are disabled, recomputing each track's update timestamp once a day.
      _cx.AddPeriodicTimer(TimeSpan.FromHours(24), ReEvaluateTimestamps);
    }

    bool ReEvaluateTimestamps() {
      // The result goes back to the periodic timer: true after Dispose, false on every normal
      // pass.
      if( _isdisposed )
        return true;

      Log.WriteTrace("[updatemetadata] re-evaluating timestamps on {0} tracks", _library.Index.Tracks);
      foreach( var track in _library.Index.Tracks )
        track.ReEvaluateUpdateMetadataTimestamp(_library.Env);
      return false;
    }

    public void Dispose() {
      // Repeat calls return at once. Removing the reachability handler is harmless if it was never
      // added, and _scheduler is null when updates were disabled.
      if( _isdisposed ) return;
      _state.NetworkReachability.ReachabilityChanged -= ev_reachability_changed;
      _scheduler?.Dispose();
      _isdisposed = true;
      // Clearing _enabled turns later AddTrack, RemoveTrack, Flush and _SpinQueue calls into
      // no-ops.
      _enabled = false;
    }

    /// <summary>
    /// The scheduler calls this when its window ends. It reports leftover work only when tracks
    /// remain, and it clears _started_event_reported so the next window reports a new start.
    /// </summary>
    void _OnWindowClosed() {
      int tracksRemaining = _q.Count + _pendingaddtracks.Count;
      if( tracksRemaining > 0 ) {
        try {
          EventManager.Instance.Report(new Event() {
            Type = "core.background_work.metadata_refresh.completed",
            Properties = { {"mode", "scheduled"}, {"outcome", "window_closed"}, {"track_count_remaining", tracksRemaining} }
          });
        } catch( Exception e ) {
          Log.WriteWarning($"[updatemetadata] failed to report window closed analytics: {e}");
        }
      }
      _started_event_reported = false;
    }

    void _UpdateStatus() {
      // Once every counted item is done, both counters return to zero; for example, 120 of 120
      // becomes 0 of 0, so the next run's progress starts fresh.
      if( _totalitems == _completeditems )
        _totalitems = _completeditems = 0;

      _state.BackgroundWork.MetadataUpdate.Update(_totalitems, _completeditems);
    }

    private void ev_bit_changed(Bit bit ) {
      UpdateBits();
    }

    private void UpdateBits() {
      // Takes hours from the remote setting, 168 when it is unset, with a floor of one; a setting
      // of 0 or -5 gives one hour.
      UpdateInterval = TimeSpan.FromHours(Math.Max(1, bit_metadata_update_interval_hours.GetInt(7 * 24)));
    }

    /// <summary>
    /// Field initializers run before the constructor body, so this field is set by the time the
    /// constructor calls UpdateBits.
    /// </summary>
    Bit bit_metadata_update_interval_hours = Bits.Get("zalsabex.broker.metadata_update_interval_hours");

    /// <summary>
    /// Filled by AddTrack and RemoveTrack; these tracks reach _q only through Flush.
    /// </summary>
    readonly List<LibraryTrack> _pendingaddtracks = new List<LibraryTrack>();
    readonly List<LibraryTrack> _pendingremovetracks = new List<LibraryTrack>();

    public void AddTrack(LibraryTrack track) {
      if( !_enabled )
        return;
      _pendingaddtracks.Add(track);
    }

    public void RemoveTrack(LibraryTrack track) {
      if( !_enabled )
        return;
      _pendingremovetracks.Add(track);
    }

    public void Flush() {
      if( !_enabled ) {
        Log.WriteTrace("[updatemetadata] Flush called but disabled");
        return;
      }

      Log.WriteInfo($"[updatemetadata] Flush: pending adds={_pendingaddtracks.Count}, pending removes={_pendingremovetracks.Count}, current q size={_q.Count}");

      // Pending changes are applied only when _ReadyForFullRefresh allows it; otherwise they stay
      // buffered for a later Flush, such as the one in the scheduler callback.
      if( (_pendingaddtracks.Count + _pendingremovetracks.Count) > 0 && _ReadyForFullRefresh() ) {
        Log.WriteInfo($"[updatemetadata] Flush: ready for full refresh, flushing {_pendingaddtracks.Count} adds and {_pendingremovetracks.Count} removes into queue");
        var qSizeBefore = _q.Count;
        _q.AddAll(_pendingaddtracks);
        // Removes run after adds, so a track that is in both lists ends up out of the queue.
        _q.RemoveAll(_pendingremovetracks);
        var qSizeAfter = _q.Count;
        // The delta comes from set sizes, so duplicates do not count and the value can go
        // negative. Example: with 10 queued, 5 adds of which 2 are already queued, and 1 queued
        // track removed, the queue ends at 12 and the delta is 2.
        var itemsAdded = qSizeAfter - qSizeBefore;
        Log.WriteInfo($"[updatemetadata] Flush: queue updated from {qSizeBefore} to {qSizeAfter} items (delta: {itemsAdded})");
        _totalitems += itemsAdded;
        _UpdateStatus();
        _pendingaddtracks.Clear();
        _pendingremovetracks.Clear();
        _SpinQueue();
      } else if( (_pendingaddtracks.Count + _pendingremovetracks.Count) == 0 ) {
        Log.WriteTrace("[updatemetadata] Flush: no pending tracks to flush");
      } else {
        var ready = _ReadyForFullRefresh();
        Log.WriteInfo($"[updatemetadata] Flush: not ready for full refresh (is_ready={ready}), keeping {_pendingaddtracks.Count} adds and {_pendingremovetracks.Count} removes in pending lists");
      }
    }

    void ev_reachability_changed(NetworkReachability reachability) {
      // Posting to _cx resets the backoff fields on the owning thread; after any reachability
      // change the queue is retried in 5 seconds with no backoff.
      _cx.Post(() => { _netdelay = 0; _nextok = null; _cx.AddOneShotTimer(5 * 1000, _SpinQueue); });
    }

    bool _ReadyForFullRefresh() {
      // With scheduling off, refreshes run immediately, so this reports ready.
      if( !_state.BackgroundWork.BackgroundWorkSchedulingEnabled ) {
        Log.WriteTrace("[updatemetadata] _ReadyForFullRefresh: scheduling disabled, returning true");
        return true;
      }
      // Reading this property may also seed the registry with the current time.
      var last_time = LastMetadataUpdateSpinProcess;
      var now = RealTime.UtcNow;
      // Positive once the interval has passed: a last run 8 days ago with a 7-day interval gives
      // +1 day, and one 2 days ago gives -5 days. The window flag is only logged;
      // ShouldScheduleBackgroundWork makes the decision.
      var time_past_due = now - last_time - UpdateInterval;
      var is_within_window = _state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow;
      var should_update = _state.BackgroundWork.ShouldScheduleBackgroundWork(time_past_due);

      Log.WriteInfo($"[updatemetadata] _ReadyForFullRefresh: last_time={last_time} (UTC), now={now} (UTC), UpdateInterval={UpdateInterval}");
      Log.WriteInfo($"[updatemetadata] _ReadyForFullRefresh: time_past_due={time_past_due}, is_within_window={is_within_window}, should_update={should_update}");

      return should_update;
    }

    /// <summary>
    /// The checks run in order: enabled, started, backoff time passed, no batch in progress, and,
    /// when scheduling is on, a refresh due.
    /// </summary>
    void _SpinQueue() {
      if( !_enabled ) {
        Log.WriteTrace("[updatemetadata] _SpinQueue called but disabled");
        return;
      }
      if( !_started ) {
        Log.WriteTrace("[updatemetadata] _SpinQueue called but not started");
        return;
      }
      if( _nextok.HasValue && DateTime.Now < _nextok.Value ) {
        Log.WriteTrace($"[updatemetadata] _SpinQueue called but waiting for _nextok (now={DateTime.Now}, nextok={_nextok.Value})");
        return;
      }
      if( _workinprogress ) {
        Log.WriteTrace("[updatemetadata] _SpinQueue called but work already in progress");
        return;
      }
      if( _state.BackgroundWork.BackgroundWorkSchedulingEnabled && !_ReadyForFullRefresh() ) {
        if( !_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow )
          Log.WriteTrace("[updatemetadata] outside window, waiting");
        else
          Log.WriteTrace("[updatemetadata] inside window but not past due yet");
        return;
      }

      Log.WriteInfo($"[updatemetadata] _SpinQueue: q size={_q.Count}, pending adds={_pendingaddtracks.Count}, pending removes={_pendingremovetracks.Count}");
      if( _q.Count == 0 ) {
        Log.WriteInfo("[updatemetadata] _SpinQueue: queue is empty, nothing to process");
        return;
      }

      List<LibraryTrack> tracks = new List<LibraryTrack>();
      // Each pick pulls in its album's other queued tracks, so queued tracks of one album share a
      // batch. With 48 tracks already taken and the next pick's album holding 10 queued tracks,
      // the batch ends at 58.
      while( _q.Count > 0 && tracks.Count < BatchSize ) {
        // First() on a HashSet follows set enumeration order, which is not insertion order by
        // contract.
        LibraryTrack track = _q.First();
        _q.Remove(track);
        tracks.Add(track);

        foreach( LibraryTrack item in track.Album.Tracks )
          if( _q.Contains(item) ) {
            _q.Remove(item);
            tracks.Add(item);
          }
      }

      Log.WriteInfo($"[updatemetadata] _SpinQueue: processing batch of {tracks.Count} tracks (remaining in queue: {_q.Count})");
      if( tracks.Count > 0 ) {
        // The callback below clears this flag after each batch, so each batch reports a start; a
        // failed report is only logged.
        if( ! _started_event_reported ) {
          try {
            string mode = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
            EventManager.Instance.Report(new Event() {
              Type = "core.background_work.metadata_refresh.started",
              Properties = { {"mode", mode}, {"track_count_in_queue", (long)(tracks.Count + _q.Count)} }
            });
            _started_event_reported = true;
          } catch( Exception e ) {
            Log.WriteWarning($"[updatemetadata] failed to report analytics: {e}");
          }
        }
        
        // Set before _UpdateMetadata so that any spin arriving meanwhile waits until the posted
        // callback clears it.
        _workinprogress = true;
        _UpdateMetadata(tracks, () => {
          _completeditems += tracks.Count;
          _UpdateStatus();

          _workinprogress = false;
          _started_event_reported = false;
          // With work left, the next batch starts at once. Only an emptied queue records the
          // completion time that _ReadyForFullRefresh measures from.
          if( _q.Count > 0 )
            _SpinQueue();
          else {
            Log.WriteInfo("[updatemetadata] finished processing all _q items");
            LastMetadataUpdateSpinProcess = RealTime.UtcNow;
            try {
              string mode = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
              EventManager.Instance.Report(new Event() {
                Type = "core.background_work.metadata_refresh.completed",
                Properties = { {"mode", mode}, {"outcome", "complete"}, {"track_count_remaining", 0} }
              });
            } catch( Exception e ) {
              Log.WriteWarning($"[updatemetadata] failed to report completion analytics: {e}");
            }
          }
        });
      }
    }

    /// <summary>
    /// Each save helper ignores a message of another type, since the as cast yields null.
    /// </summary>
    void _SavePerformerMetadata(IMessage msg ) {
      Performer val = msg as Performer;
      if( val != null ) {
        Performer oldval;
        // The stored performer's UserData is copied onto the incoming record, so the update keeps
        // it.
        if( _library.Database.TryGetValue(val.PerformerId, out oldval, true ) )
          val.UserData = oldval.UserData;

        WriteDebug("updating metadata for performer " + val.PerformerId);
        _library.UpdatePerformer(contributor: null, performer: val, oldperformer: null, wait: true);
      }
    }

    void _SaveAlbumMetadata(IMessage msg ) {
      Album val = msg as Album;
      if( val != null ) {
        Album oldval;
        // As with performers, the existing album's UserData is carried onto the new record before
        // it is saved.
        if( _library.Database.TryGetValue(val.AlbumId, out oldval, true ) )
          val.UserData = oldval.UserData;

        WriteDebug("updating metadata for album " + val.AlbumId);
        _library.UpdateAlbum(contributor: null, album: val, oldalbum: null);
      }
    }

    void _SaveWorkMetadata(IMessage msg ) {
      Work val = msg as Work;
      if( val != null ) {
        WriteDebug("updating metadata for work " + val.WorkId);
        _library.UpdateWork(contributor: null, work: val, oldwork: null);
      }
    }

    void _SavePerformanceMetadata(IMessage msg ) {
      Performance val = msg as Performance;
      if( val != null ) {
        WriteDebug("updating metadata for performance " + val.PerformanceId);
        _library.UpdatePerformance(contributor: null, performance: val, performancev2: null);
      }
    }

    void _SaveLyricsMetadata(IMessage msg ) {
      Lyrics val = msg as Lyrics;
      if( val != null ) {
        WriteDebug("updating metadata for lyrics " + val.LyricsId);
        _library.UpdateLyrics(contributor: null, lyrics: val, oldlyrics: null);
      }
    }

    /// <summary>
    /// Writes the track record once for each library track whose EditionId equals the numeric form
    /// of the new TrackId. With no match nothing is saved, and several matches repeat the same
    /// update.
    /// </summary>
    void _SaveTrackMetadata(IMessage msg, IList<LibraryTrack> librarytracks ) {
      Track val = msg as Track;
      if( val != null ) {
        WriteDebug("updating metadata for track " + val.TrackId);
        WriteDebug("    album id in new metdata is " + val.AlbumId);
        long id = TinySooid.Get(val.TrackId);
        foreach( LibraryTrack track in librarytracks ) {
          if( track.EditionId == id )
            _library.UpdateTrack(contributor: null, track: val, oldtrack: null);
        }
      }
    }
  }
}
