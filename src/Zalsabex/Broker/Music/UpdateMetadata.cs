/*
 * Refreshes library track metadata against a remote service, one batch at a time. The constructor
 * wires a network backoff and a watchdog-guarded batch gate, both timed on the captured
 * CallingThread, into a MetadataRefreshRun. That run calls back through the host interface and
 * hands each batch to _UpdateMetadata. That method asks the service for content hashes, fetches
 * only changed objects, saves them type by type, clears identification for tracks the service did
 * not return, and advances per-track timestamps. Each callback first checks _enabled and the
 * gate's token, so a late response writes nothing, and the batch's count is posted back at most
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Meltelio;
using MusicDb;
using Eldelin;
using Eldelin.Msg.Metadata;
using Zalsabex.Audio;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Zalsabex.Storage;
using Zalsabex;
using Messaging;



namespace Zalsabex.Broker.Music 
{
    /// <summary>
    /// The host members are implemented explicitly, so they are reachable only through
    /// IMetadataRefreshRunHost&lt;LibraryTrack&gt; and not on this class's public surface.
    /// </summary>
    public class UpdateMetadata : IDisposable, IMetadataRefreshRunHost<LibraryTrack>
    {
    	// a batch that has not reported back in four minutes is abandoned;
    	// a response that comes back later is dropped rather than applied on
    	// top of a run that has already moved past it
        const int BatchWatchdogDelay = 240000;

        readonly State _state;
        readonly Library _library;

        /// <summary>
        /// Guards the one-time unsubscription in Dispose and turns the daily re-evaluation into a
        /// no-op afterwards.
        /// </summary>
        bool _isdisposed;
        /// <summary>
        /// Read by the run through the host seam and by every response callback below; Dispose
        /// clears it, so a callback still in flight returns before writing anything.
        /// </summary>
        bool _enabled;

        //
        // all of the scheduling below (backoff, batch gate, and run queue)
        // lives on the calling thread
        //
        readonly CallingThread _cx;

        /// <summary>
        /// Reset after a batch writes timestamps or clears identification, and on reachability
        /// changes; its retry timers run on the captured thread.
        /// </summary>
        readonly NetworkBackoff _backoff;
        /// <summary>
        /// Its tokens tie each asynchronous response back to the batch that issued it, through the
        /// IsLive checks in _UpdateMetadata.
        /// </summary>
        readonly MetadataBatchGate _batchgate;
        /// <summary>
        /// Built in the constructor with this object as host and _UpdateMetadata as the worker it
        /// calls for each batch.
        /// </summary>
        readonly MetadataRefreshRun<LibraryTrack> _run;

        //
        // the scheduled-window plumbing
        //
        ScheduledWorkTracker _scheduler;

        /// <summary>
        /// Read straight from the run; this class keeps no completion time of its own.
        /// </summary>
        public DateTime LastMetadataUpdateSpinProcess
        {
            get => _run.LastCompleted;
        }

        /// <summary>
        /// Static, so every instance shares it. The run reads it through a lambda, so a value
        /// written by UpdateBits takes effect on the next read without rebuilding the run.
        /// </summary>
        public static TimeSpan UpdateInterval = TimeSpan.FromDays(7);
        /// <summary>
        /// Static threshold that the constructor replaces with the current UTC time when
        /// forceupdatemetadata is on the command line.
        /// </summary>
        public static DateTime? UpdateIfOlderThan = new DateTime(2026, 9, 29, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Read once, when the type is initialised, so tracing cannot be switched on or off while
        /// the process runs.
        /// </summary>
        static bool _debugtrace = CommandLine.Get("updatemetadatatrace") != null;
        
        void WriteDebug(string s)
        {
            if (_debugtrace)
            {
                Log.WriteDebug("[music/updatemetadata] " + s);
            }
        }

        /// <summary>
        /// Formats only when tracing is on, so callers avoid the string.Format cost otherwise,
        /// though the params array is still built.
        /// </summary>
        void WriteDebug(string s, params object [] args)
        {
            if (_debugtrace)
            {
                Log.WriteDebug("[music/updatemetadata] " + string.Format(s, args));
            }
        }

        public UpdateMetadata(State state, Library library)
        {
            // Captured first because the backoff's timer lambda, the watchdog, the scheduler and
            // the posted completions all use it. All of that scheduling therefore lands on
            // whichever thread constructs this object.
            _cx = CallingThread.Current;

            // The backoff reads local time through DateTime.Now and schedules each retry as a
            // one-shot timer on the captured thread, with the millisecond delay cast to long.
            _backoff = new NetworkBackoff( () => DateTime.Now,
                ( ms, fire ) => _cx.AddOneShotTimer( (long) ms, fire ) );

            //
            // the calling thread doubles as the watchdog scheduler
            //

            _batchgate = new MetadataBatchGate( BatchWatchdogDelay, new CallingThreadWatchdog( _cx ) );

            _state = state;
            _library = library;

            // All three must hold: neither command-line switch is present and the configuration
            // reports the feature as supported.
            _enabled = CommandLine.Get("noupdatemetadata") == null && CommandLine.Get("nobg") == null && state.Config.UpdateMetadataSupported;

            //
            // the run owns the watermark, the queue and the flushing;
            // this class keeps the remote calls, behind the host seam
            //

            _run = new MetadataRefreshRun<LibraryTrack>(
                new RegistryMetadataRefreshWatermarkStore(),
                new BackgroundWorkRefreshSchedule( state.BackgroundWork ),
                () => RealTime.UtcNow,
                () => UpdateInterval,
                _batchgate,
                _backoff,
                this,
                _UpdateMetadata );

            // Sets UpdateInterval from the bit now; ev_bit_changed repeats this whenever the bit
            // changes.
            UpdateBits();

            bit_metadata_update_interval_hours.Changed += ev_bit_changed;

            if (CommandLine.Get("forceupdatemetadata") != null)
            {
                UpdateIfOlderThan = RealTime.UtcNow;
            }

            // Only when enabled does the constructor subscribe to reachability, mark the
            // background work initialised and create the scheduler. Otherwise _scheduler stays
            // null, which Dispose allows for with ?.
            if (_enabled)
            {
                ( (Eldelin.NetworkReachability) _state.NetworkReachability ).ReachabilityChanged += ev_reachability_changed;

                _state.BackgroundWork.MetadataUpdate.Initialized();

                // The tracker receives the scheduling switch, the run's outstanding count, a work
                // action that flushes and then spins the queue, a log action, and the run's
                // window-closed handler.
                _scheduler = new ScheduledWorkTracker( _cx, _state.BackgroundWork, "updatemetadata",
                    () => _state.BackgroundWork.BackgroundWorkSchedulingEnabled,
                    () => _run.OutstandingCount,
                    () =>
                    {
                        Flush();
                        _run.SpinQueue();
                    },
                    () => Log.WriteInfo( "[updatemetadata] flushing pending work" ),
                    _run.OnWindowClosed );
            }

            // The timer is set whether or not the feature is enabled. CallingThread.Current is the
            // same thread as _cx here, because the constructor is still running on it.
            _reEvalTimer.TrySetTimer( () => CallingThread.Current.AddPeriodicTimer( TimeSpan.FromHours(24), _ReEvaluateTimestamps ) );
        }
    		
        /// <summary>
        /// Asks every track in the index to recompute its metadata timestamp against the library
        /// environment. After disposal it touches nothing and returns true instead of false.
        /// </summary>
        bool _ReEvaluateTimestamps()
        {
            if (_isdisposed)
            {
                return true;
            }

            Log.WriteTrace( "[updatemetadata] re-evaluating timestamps on {0} tracks", _library.Index.Tracks );

            foreach (LibraryTrack t in _library.Index.Tracks)
            {
                t.ReEvaluateUpdateMetadataTimestamp(_library.Env);
            }

            return false;
        }

        /// <summary>
        /// A field initializer, so the owner exists before the constructor body sets its timer,
        /// even though it is declared further down.
        /// </summary>
        readonly CallingThread.TimerOwner _reEvalTimer = new CallingThread.TimerOwner();

        void ev_bit_changed( Bit a )
        {
            UpdateBits();
        }

        /// <summary>
        /// Also initialised before the constructor body, which calls UpdateBits and subscribes to
        /// Changed.
        /// </summary>
        Bit bit_metadata_update_interval_hours = Bits.Get( "zalsabex.broker.metadata_update_interval_hours" );

        void UpdateBits()
        {
            // Converts the bit's hour count to a TimeSpan; for example, 168 hours gives 7 days,
            // the same as the initial value.
            UpdateInterval = TimeSpan.FromHours( (double) bit_metadata_update_interval_hours.GetInt( 168, 1, 87600 ) );
        }

        /// <summary>
        /// The timer cancel and the gate disposal run on every call, before the _isdisposed check.
        /// Once the gate is disposed, IsLive is false for every token, so callbacks still in flight
        /// drop their results.
        /// </summary>
        public void Dispose()
        {
        	_reEvalTimer.DisposeAndCancel();
        	
            _enabled = false;

            _batchgate.Dispose();

            if (_isdisposed)
            {
                return;
            }

            ( (Eldelin.NetworkReachability) _state.NetworkReachability ).ReachabilityChanged -= ev_reachability_changed;

            bit_metadata_update_interval_hours.Changed -= ev_bit_changed;

            // Null when the feature was disabled at construction.
            _scheduler?.Dispose();

            _isdisposed = true;
            _enabled = false;
        }

        /// <summary>
        /// Forwards to the run, which owns the queue.
        /// </summary>
        public void SetTrackQueued(LibraryTrack track,bool queued)
        {
            _run.SetQueued(track, queued);
        }

        public void Flush()
        {
            _run.Flush();
        }

        #region IMetadataRefreshRunHost -------------------------------------

        bool IMetadataRefreshRunHost<LibraryTrack>.Enabled { get => _enabled; }

        /// <summary>
        /// Returns every track on the same album as the given track.
        /// </summary>
        IEnumerable<LibraryTrack> IMetadataRefreshRunHost<LibraryTrack>.BatchCompanions( LibraryTrack track )
        {
            return track.Album.Tracks;
        }

        void IMetadataRefreshRunHost<LibraryTrack>.PublishProgress( int total, int completed )
        {
            _state.BackgroundWork.MetadataUpdate.Update( total, completed );
        }

        /// <summary>
        /// Returns false when reporting throws, so a failing analytics call never escapes into the
        /// run.
        /// </summary>
        bool IMetadataRefreshRunHost<LibraryTrack>.ReportStarted( long queued )
        {
            try
            {
                // The mode reflects the scheduling switch at the moment of reporting, not when the
                // run began.
                string mode = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";

                Analytics.EventManager.Instance.Report( new Analytics.Event
                {
                    Type = "core.background_work.metadata_refresh.started",
                    Properties = { { "mode", mode }, { "track_count_in_queue", queued } }
                } );

                return true;
            }
            catch ( Exception x )
            {
                Log.WriteWarning( $"[updatemetadata] failed to report analytics: {x}" );
                return false;
            }
        }

        /// <summary>
        /// Always reports zero remaining; the window-closed report carries the real count.
        /// </summary>
        void IMetadataRefreshRunHost<LibraryTrack>.ReportCompleted()
        {
            try
            {
                string mode = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";

                Analytics.EventManager.Instance.Report( new Analytics.Event
                {
                    Type = "core.background_work.metadata_refresh.completed",
                    Properties = { { "mode", mode }, { "outcome", "complete" }, { "track_count_remaining", 0 } }
                } );
            }
            catch ( Exception x )
            {
                Log.WriteWarning( $"[updatemetadata] failed to report completion analytics: {x}" );
            }
        }

        /// <summary>
        /// Always reported as scheduled mode, with the remaining count supplied by the run.
        /// </summary>
        void IMetadataRefreshRunHost<LibraryTrack>.ReportWindowClosed( int remaining )
        {
            try
            {
                Analytics.EventManager.Instance.Report( new Analytics.Event
                {
                    Type = "core.background_work.metadata_refresh.completed",
                    Properties = { { "mode", "scheduled" }, { "outcome", "window_closed" }, { "track_count_remaining", remaining } }
                } );
            }
            catch ( Exception x )
            {
                Log.WriteWarning( $"[updatemetadata] failed to report window closed analytics: {x}" );
            }
        }

        void IMetadataRefreshRunHost<LibraryTrack>.Trace( string message )
        {
            Log.WriteTrace( "[updatemetadata] " + message );
        }

        void IMetadataRefreshRunHost<LibraryTrack>.Info( string message )
        {
            Log.WriteInfo( "[updatemetadata] " + message );
        }

        void IMetadataRefreshRunHost<LibraryTrack>.Warning( string message )
        {
            Log.WriteWarning( "[updatemetadata] " + message );
        }

        #endregion

        /// <summary>
        /// The handler may be raised on another thread, so the work is posted to _cx. There the
        /// backoff is reset and the queue is spun again after 5000 ms.
        /// </summary>
        void ev_reachability_changed( NetworkReachability reachability )
        {
            _cx.Post( () =>
            {
                _backoff.Reset();
                _cx.AddOneShotTimer( 5000, new Action( _run.SpinQueue ) );
            } );
        }

        /// <summary>
        /// Carries UserData over from the stored performer, when one exists, so the refresh does
        /// not replace it. Messages of other types are ignored, which lets the caller pass every
        /// message through each save pass.
        /// </summary>
        void _SavePerformerMetadata( IMessage msg )
        {
            Performer performer = msg as Performer;

            if (performer != null)
            {
                Performer existing;

                if (_library.Database.TryGetValue( performer.PerformerId, out existing, true ))
                {
                    performer.UserData = existing.UserData;
                }

                WriteDebug( "updating metadata for performer " + performer.PerformerId );

                _library.UpdatePerformer( null, performer, null, true );
            }
        }

        /// <summary>
        /// Same pattern as performers: the stored album's UserData is copied onto the incoming
        /// album before the update.
        /// </summary>
        void _SaveAlbumMetadata( IMessage msg )
        {
            Album album = msg as Album;

            if (album != null)
            {
                Album existing;

                if (_library.Database.TryGetValue( album.AlbumId, out existing, true ))
                {
                    album.UserData = existing.UserData;
                }

                WriteDebug( "updating metadata for album " + album.AlbumId );

                _library.UpdateAlbum( null, album, null );
            }
        }

        /// <summary>
        /// Works are written as received, with no UserData carried over; performances and lyrics
        /// below follow the same pattern.
        /// </summary>
        void _SaveWorkMetadata( IMessage msg )
        {
            Work work = msg as Work;

            if (work != null)
            {
                WriteDebug( "updating metadata for work " + work.WorkId );

                _library.UpdateWork( null, work, null );
            }
        }

        void _SavePerformanceMetadata( IMessage msg )
        {
            Performance work = msg as Performance;

            if (work != null)
            {
                WriteDebug( "updating metadata for performance " + work.PerformanceId );

                _library.UpdatePerformance( null, work, null );
            }
        }

        void _SaveLyricsMetadata( IMessage msg )
        {
            Lyrics lyrics = msg as Lyrics;

            if (lyrics != null)
            {
                WriteDebug( "updating metadata for lyrics " + lyrics.LyricsId );

                _library.UpdateLyrics( null, lyrics, null );
            }
        }

        /// <summary>
        /// Writes the incoming track once for each library track in librarytracks whose EditionId
        /// equals its id. A track message that matches none of them is not saved, and two library
        /// tracks with the same edition id cause two writes.
        /// </summary>
        void _SaveTrackMetadata( IMessage msg, IList<LibraryTrack> librarytracks )
        {
            Track track = msg as Track;

            if (track != null)
            {
                WriteDebug( "updating metadata for track " + track.TrackId );
                WriteDebug( "    album id in new metdata is " + track.AlbumId );

                // Converts the message's id to the long form that EditionId uses.
                long trackid = TinySooid.Get( track.TrackId );

                foreach (LibraryTrack librarytrack in librarytracks)
                {
                    if (librarytrack.EditionId == trackid)
                    {
                        _library.UpdateTrack( null, track, null );
                    }
                }
            }
        }

        /// <summary>
        /// For each track found in the local database, writes a clone with MetadataUpdateTimestamp
        /// set to now and ClumpingVersion reset to 0. Tracks that are not found are logged and not
        /// counted, and the return value is the number of tracks written.
        /// </summary>
        int _AdvanceUpdateMetadataTimestamps( List<LibraryTrack> tracks )
        {
            Log.WriteInfo( "[updatemetadata] advancing metadata timestamp on {0} tracks", tracks.Count );

            int advanced = 0;
            
            foreach (LibraryTrack librarytrack in tracks)
            {
                LocalTrack track;

                // Works on a clone rather than on the instance the lookup returned, then writes
                // the clone back through UpdateTrack.
                if (_library.Database.TryGetValue( TinySooid.Get( librarytrack.TrackId ), out track, true ))
                {
                    //
                    // Just change the update metadata timestamp in the localdb.
                    //

                    track = (LocalTrack) track.Clone();
                    track.MetadataUpdateTimestamp = RealTime.UtcNow.Ticks;

                    track.ClumpingVersion = 0;

                    _library.UpdateTrack( track, null, null );

                    advanced++;
                }
                else
                {
                    Log.WriteWarning( "[updatemetadata] track {0} not found", librarytrack.TrackId );
                }
            }

            // Reset even when no track was found.
            _backoff.Reset();

            return advanced;
        }

        /// <summary>
        /// The only caller passes a non-empty list, which the log line relies on when it reads
        /// tracks[0]. Identification lookup state is cleared on a clone of each stored track, which
        /// is then written back.
        /// </summary>
        void _DeleteIdentificationData( List<LibraryTrack> tracks )
        {
            Log.WriteInfo( $"[updatemetadata] deleting identification on {tracks.Count} tracks from '{tracks[0].Album}" );

            foreach (var track in tracks)
            {
                LocalTrack t;

                if (_library.Database.TryGetValue( TinySooid.Get( track.TrackId ), out t, true ))
                {
                    t = (LocalTrack) t.Clone();
                    Identification.ClearIdentificationLookupState( t );

                    _library.UpdateTrack( t, null, null );
                }
                else
                {
                    Log.WriteWarning( "[updatemetadata] track {0} not found", track.TrackId );
                }
            }

            _backoff.Reset();
        }

        /// <summary>
        /// Runs one batch. It sends the tracks' edition ids and each album's first nonzero source
        /// id to the service for content hashes, then handles the answer in a callback. report_done
        /// is posted to _cx with the number of advanced timestamps, whichever path ends the batch.
        /// </summary>
        void _UpdateMetadata(List<LibraryTrack> tracks, long batchtoken, Action<int> report_done)
        {
            // Guards post_done so the report goes out at most once, even if more than one finally
            // block reaches it.
            bool posted = false;
            // Set only after the proxy call returns without throwing; until then the outer finally
            // is responsible for the report.
            bool asyncpending = false;

            // Captured by the callbacks and read when the posted action runs, so every increment
            // made before post_done is included.
            int advanced = 0;

            Action post_done = () =>
            {
                if (posted)
                {
                    return;
                }

                posted = true;

                _cx.Post( () => report_done(advanced) );
            };

            try
            {
                // Tracks without an EditionId are left out; for example, 12 tracks of which 2 have
                // none give 10 ids.
                HashSet<Sooid> tracksongofile = ( from x in tracks where x.EditionId != null select TinySooid.Get( x.EditionId.Value ) ).ToSet();

                // Nothing to ask for: the outer finally reports 0 and the batch ends.
                if (tracksongofile.Count == 0)
                {
                    return;
                }

                // FirstOrDefault yields 0 for an album with no source ids, which the filter drops.
                // Distinct sends an album shared by the whole batch only once.
                IEnumerable<Sooid> albumsongofile =
                    ( from x in tracks
                      let album = x.Album
                      let s = album.SourceIds.FirstOrDefault()
                      where s != 0
                      select TinySooid.Get(s) ).Distinct();

                WriteDebug( $"Attempting to update metadata for '{tracks[0].Album}': {tracksongofile.Count} tracks ({_run.QueuedCount} tracks in queue)");

                foreach (Sooid id in tracksongofile)
                {
                    WriteDebug("    track " + id);
                }
                foreach (Sooid id in albumsongofile)
                {
                    WriteDebug("    album " + id);
                }

                // Tracks and albums go out in one request. The callback may run later, so each
                // side effect below is gated on _enabled and IsLive.
                _library.LegacyMetadataProxy.UpdateMetadata( tracksongofile.Concat( albumsongofile ), (Result<UpdateMetadataResponse> updateresult) =>
                {
                    // Set when a nested fetch takes over; that fetch's own finally then posts the
                    // report, so this finally must not.
                    bool async = false;

                    try
                    {
                        if (!_enabled)
                        {
                            return;
                        }

                        //
                        // a response that outlived its batch -- abandoned by
                        // the watchdog, or replaced by a newer one -- must
                        // not write metadata or advance any timestamps
                        //

                        if (!_batchgate.IsLive( batchtoken ))
                        {
                            Log.WriteWarning( $"[updatemetadata] a response arrived for a batch of {tracks.Count} tracks that is no longer live; dropping its side effects" );
                            return;
                        }

                        if (updateresult.IsSuccess)
                        {
                            // Only objects whose content hash differs from the stored one,
                            // according to NeedsUpdate, are fetched.
                            List<Sooid> tofetch = ( from h in updateresult.Value.MetadataContentHash
                                                    where _library.NeedsUpdate( h.MetadataId, h.ContentHash, h.ObjectType )
                                                    select h.MetadataId ).ToList();

                            // Holds every returned metadata id, album ids included, converted to
                            // long so it can be matched against EditionId.
                            HashSet<long> goteditionids = ( from x in updateresult.Value.MetadataContentHash
                                                            select TinySooid.Get( x.MetadataId ) ).ToSet();

                            // Example: batch edition ids A, B and C with a response holding hashes
                            // for A, B and album X give toadvance A, B and todelete C.
                            List<LibraryTrack> toadvance = ( from x in tracks
                                                             where x.EditionId != null && goteditionids.Contains( x.EditionId.Value )
                                                             select x
                                                           ).ToList();

                            List<LibraryTrack> todelete = ( from x in tracks
                                                            where x.EditionId != null && !goteditionids.Contains( x.EditionId.Value )
                                                            select x
                                                          ).ToList();


                            WriteDebug( $"got {goteditionids.Count} edition ids");

                            WriteDebug( "to advance:");
                            foreach (var t in toadvance)
                            {
                                WriteDebug( $"    {t}");
                            }

                            WriteDebug( "to delete:");
                            foreach (var t in todelete)
                            {
                                WriteDebug( $"    {t}");
                            }

                            WriteDebug( $"goteditionids={goteditionids.Count} toadvance={toadvance.Count} todelete={todelete.Count}");

                            if ( todelete.Count > 0 )
                            {
                                // Tracks the service returned nothing for lose their
                                // identification, before any fetch and regardless of whether the
                                // fetch succeeds.
                                _DeleteIdentificationData( todelete );
                            }

                            // When something changed, timestamps advance only after the fetch
                            // succeeds; otherwise the else branch advances them straight away.
                            if (tofetch.Count > 0)
                            {
                                WriteDebug("Need to fetch {0} items", tofetch.Count);

                                //
                                // fetch new metadata
                                //

                                _library.LegacyMetadataProxy.GetMetadata( tofetch, async ( Result<GetMetadataResponse> getresult ) =>
                                {
                                    try
                                    {
                                        if (!_enabled)
                                        {
                                            return;
                                        }

                                        // Checked again because the fetch is a second round trip,
                                        // during which the watchdog may have fired or a newer
                                        // batch may have begun.
                                        if (!_batchgate.IsLive( batchtoken ))
                                        {
                                            Log.WriteWarning( $"[updatemetadata] a fetch arrived for a batch of {tracks.Count} tracks that is no longer live; dropping its side effects" );
                                            return;
                                        }

                                        if (getresult.IsSuccess)
                                        {
                                            List<IMessage> msgs = new List<IMessage>();

                                            //
                                            // check for completeness
                                            //

                                            HashSet<Sooid> ids = new HashSet<Sooid>(tofetch);

                                            // Each returned object's id is struck from the
                                            // requested set, so whatever is left was asked for and
                                            // not returned.
                                            foreach (var m in getresult.Value.Objects)
                                            {
                                                Sooid id = LibraryUtils.GetMetadataObjectId(m);

                                                ids.Remove(id);

                                                msgs.Add(m);
                                            }

                                            //
                                            // we have to fail and back off on incompleteness, or else we'll save
                                            // incomplete metadata across the board
                                            //

                                            if (ids.Count > 0)
                                            {
                                                // The throw lands in the catch below, so nothing is
                                                // saved and no timestamp advances; the finally still
                                                // reports the batch.
                                                Log.WriteWarning($"[updatemetadata] fetch came back incomplete:");

                                                foreach (Sooid id in ids)
                                                {
                                                    Log.WriteWarning($"[updatemetadata]     missing id: {id}");
                                                }

                                                throw new InvalidOperationException(@"incomplete fetch");
                                            }

                                            var trackmsgs = msgs.OfType<Track>().ToList();
                                            // The await hands control away, and the batch may be
                                            // abandoned or the object disposed before it resumes,
                                            // hence the repeated checks.
                                            var unenriched = await DiscEnrichment.EnrichDiscTitlesAsync(_state.Metadata, trackmsgs);

                                            if (!_enabled)
                                            {
                                                return;
                                            }

                                            if (!_batchgate.IsLive( batchtoken ))
                                            {
                                                Log.WriteWarning( $"[updatemetadata] a batch of {tracks.Count} tracks was abandoned while its disc titles were fetched; dropping its side effects" );
                                                return;
                                            }

                                            // Track ids whose album is in the unenriched set;
                                            // those tracks are neither saved nor advanced.
                                            var unenrichedtracks = new HashSet<Sooid>(from t in trackmsgs where unenriched.Contains(t.AlbumId) select t.TrackId);

                                            // Each pass saves one type, so every performer, work,
                                            // performance, lyrics object and album is written
                                            // before any track.
                                            foreach (var m in msgs)
                                            {
                                                _SavePerformerMetadata(m);
                                            }

                                            foreach (var m in msgs)
                                            {
                                                _SaveWorkMetadata(m);
                                            }

                                            foreach (var m in msgs)
                                            {
                                                _SavePerformanceMetadata(m);
                                            }

                                            foreach (var m in msgs)
                                            {
                                                _SaveLyricsMetadata(m);
                                            }

                                            foreach (var m in msgs)
                                            {
                                                _SaveAlbumMetadata(m);
                                            }

                                            foreach (var m in msgs)
                                            {
                                                var track = m as Track;
                                                // Non-track messages pass through to
                                                // _SaveTrackMetadata, which ignores them.
                                                if (track == null || !unenrichedtracks.Contains(track.TrackId))
                                                {
                                                    _SaveTrackMetadata(m, toadvance);
                                                }
                                            }

                                            //
                                            // tracks whose disc titles could not be fetched keep
                                            // their old timestamp, so they are tried again
                                            //

                                            var toadvance2 = unenrichedtracks.Count == 0 ? toadvance
                                                : toadvance.Where( x => x.EditionId == null || !unenrichedtracks.Contains( TinySooid.Get( x.EditionId.Value ) ) ).ToList();

                                            // Example: 10 tracks to advance, 3 of them on albums
                                            // that were not enriched, leave 7 to advance and log
                                            // that 3 are held.
                                            if (toadvance2.Count != toadvance.Count)
                                            {
                                                Log.WriteInfo( $"[updatemetadata] holding {toadvance.Count - toadvance2.Count} tracks for a disc-title retry" );
                                            }

                                            advanced += _AdvanceUpdateMetadataTimestamps( toadvance2 );
                                        }
                                        else if (getresult.Status == Status.NetworkError || getresult.Status == Status.NetworkTimeout)
                                        {
                                            Log.WriteWarning( "[updatemetadata] neterror in getmetadata: " + getresult );
                                            // Only the tracks that would have advanced are handed
                                            // back for retry; tracks already cleared for deletion
                                            // are not.
                                            _run.RetryAfterNetworkError( toadvance );
                                        }
                                        else
                                        {
                                            // Other failures are only logged, and no timestamp
                                            // advances for this batch.
                                            Log.WriteWarning( "[updatemetadata] error in getmetadata: " + getresult );
                                        }
                                    }
                                    catch (Exception x)
                                    {
                                        Log.WriteException("updatemetadata(3)", x);
                                    }
                                    finally
                                    {
                                        // Reports the batch whether the fetch succeeded, failed or
                                        // threw.
                                        post_done();
                                    }
                                }, "2.0" );

                                // Set after GetMetadata returns; if that call throws, async stays
                                // false and this callback's finally reports instead.
                                async = true;
                            }
                            else
                            {
                                WriteDebug("All items up to date");

                                // Nothing needs fetching, so every track the service returned
                                // advances at once.
                                advanced += _AdvanceUpdateMetadataTimestamps(toadvance);
                            }
                        }
                        else if (updateresult.Status == Status.NetworkError || updateresult.Status == Status.NetworkTimeout)
                        {
                            Log.WriteWarning("[updatemetadata] neterror in updatemetadata: " + updateresult);
                            // The whole batch is retried, since nothing from this round trip was
                            // applied.
                            _run.RetryAfterNetworkError(tracks);
                        }
                        else
                        {
                            // Other failures are only logged; no identification is cleared and no
                            // timestamp advances.
                            Log.WriteWarning("[updatemetadata] error in updatemetadata: " + updateresult);
                        }
                    }
                    catch (Exception x)
                    {
                        Log.WriteException("updatemetadata(2)", x);
                    }
                    finally
                    {
                        if (!async)
                        {
                            post_done();
                        }
                    }
                } );

                // From here on the callback, not this method, posts the report.
                asyncpending = true;
            }
            catch (Exception x)
            {
                Log.WriteException("updatemetadata(1)", x);
            }
            finally
            {
                // Reports when the request never went out: either there were no edition ids, or an
                // exception was thrown before or by the proxy call.
                if (!asyncpending)
                {
                    post_done();
                }
            }
        }
    }
}
