/*
 * Queues library albums for metadata identification, runs up to four lookups at once, fetches the
 * matching metadata objects and album covers, and writes the results to the local library in
 * batches. Load and Unload only buffer albums. Flush sorts them into a first-time queue or a retry
 * queue and calls _SpinQueue, which drains first-time albums before retries and stops on the
 * parallelism limit, network backoff, a halt or the background time window. Each lookup's callback
 * requeues the album, marks its tracks as failed, or passes the result through _ProcessResult and
 * _FinishApplyingResult into _pendingBatch. _FinishedIdentification then lowers the in-flight
 * count, may flush the batch and starts the next lookup, while shared counters drive the reported
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Base;
using Zalsabex.Analytics;
using Zalsabex.FileSystem;
using Eldelin.Broker;
using Eldelin.Metadata.Identifier;
using Eldelin.Msg.Metadata;
using System.Diagnostics;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Messaging;

namespace Eldelin.Broker.Music
{

    /// <summary>
    /// Built once with the shared state and the library, and torn down with Dispose, which
    /// unsubscribes the event handlers and drops any results not yet applied. Event handlers post
    /// their work to the thread captured at construction before touching fields.
    /// </summary>
    public class Identification : IDisposable
    {
        readonly State _state;
        readonly Library _library;
        /// <summary>
        /// Thread captured in the constructor. Reachability and account handlers post to it, and
        /// the one-shot timers that restart _SpinQueue are added to it.
        /// </summary>
        private readonly CallingThread _cx;
        bool _isdisposed=false;
        /// <summary>
        /// False when the "nometadata" switch is given or metadata retrieval isn't supported, and
        /// after Dispose. While false, Load, Unload and Flush do nothing, _SpinQueue starts
        /// nothing, and lookup and fetch callbacks return at once.
        /// </summary>
        bool _enabled;
        /// <summary>
        /// Set when the identifier reports Halted. It blocks _SpinQueue and makes _UpdateStatus
        /// report an account error, and only ev_accountstatus_changed clears it, once the user is
        /// both logged in and licensed.
        /// </summary>
        bool _halted;
        bool _skipimagedownload;
        /// <summary>
        /// Count of lookups started by _SpinQueue whose outcome hasn't been handled yet. _SpinQueue
        /// raises it, and _FinishedIdentification or the Halted branch lowers it. It is compared
        /// with IDENTIFIER_PARALLELISM, and when it reaches zero any pending batch is flushed.
        /// </summary>
        int _identifications_in_progress;
        /// <summary>
        /// Local time before which no new lookup may start after a temporary failure. Null means no
        /// backoff is in force, and the transition from null to a value, or back, is reported to
        /// the background import status exactly once.
        /// </summary>
        DateTime? _nextok;
        const int IDENTIFIER_PARALLELISM=4;
        const int APPLY_BATCH_SIZE = 50;
        /// <summary>
        /// Backoff delays in milliseconds. Starting from zero, successive temporary failures give
        /// 2000, 4000, 8000, 16000, 32000, 64000, and then 80000 once doubling would pass the
        /// maximum.
        /// </summary>
        const int InitialNetDelay = 2000;
        const int MaxNetDelay = 80000;
        int _netdelay;

        // albums that have never been identified
        Dictionary<long, LibraryAlbum>  _firsttime_queue=new Dictionary<long, LibraryAlbum>();
        // albums that were identified before and wait for a scheduled retry
        Dictionary<long, LibraryAlbum>  _retry_queue=new Dictionary<long, LibraryAlbum>();

        // Batched results waiting to be applied together
        private readonly List<PreparedResult> _pendingBatch = new List<PreparedResult>();

        /// <summary>
        /// Albums reported through Load and Unload since the last Flush. They are kept apart from
        /// the queues so that a burst of changes is sorted in one pass.
        /// </summary>
        readonly List<LibraryAlbum> _loadalbums=new List<LibraryAlbum>();
        readonly List<LibraryAlbum> _unloadalbums=new List<LibraryAlbum>();
        /// <summary>
        /// Progress counters for the status display. _totalitems is rebuilt in Flush from the queue
        /// sizes plus completed items, and both counters return to zero once all counted items are
        /// done or identification halts.
        /// </summary>
        int _totalitems;
        int _completeditems;
        /// <summary>
        /// Created only when identification is enabled, so it stays null otherwise, which is why
        /// Dispose checks it.
        /// </summary>
        ScheduledWorkTracker _scheduler;

        static public readonly TimeSpan RetryInterval=TimeSpan.FromDays(2);

        public Identification(State state, Library library)
        {
            Log.WriteInfo("[identification] Starting");

            _state = state;
            _library=library;
            _cx = CallingThread.Current;

            // Enabled only when the "nometadata" command-line switch is absent and the
            // configuration reports metadata retrieval as supported. The skip-image switch is read
            // separately and doesn't affect this.
            _enabled = Zalsabex.CommandLine.Get("nometadata")==null && state.Config.MetadataRetrievalSupported;
            _skipimagedownload = Zalsabex.CommandLine.Get("skipimagedownload")!=null;

            if (_enabled)
            {
                _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;
                _state.Accounts.IsLoggedInChanged += ev_accountstatus_changed;
                _state.Accounts.IsLicensedChanged += ev_accountstatus_changed;
                _state.BackgroundWork.MetadataImprovement.Initialized();
                // The scheduler receives delegates rather than values, so the scheduling flag and
                // the retry queue size are read each time it asks. It also gets _SpinQueue to
                // start work and _OnWindowClosed for when the time window closes.
                _scheduler = new ScheduledWorkTracker(_cx, _state.BackgroundWork, "identification",
                    () => _state.BackgroundWork.BackgroundWorkSchedulingEnabled,
                    () => _retry_queue.Count,
                    _SpinQueue, onWindowClosed: _OnWindowClosed);
            }
        }

        /// <summary>
        /// Maps the whole number of days since the last attempt to a backoff tier of 2, 4, 8, 16,
        /// 30, 60 or 90 days. For example, 10.7 days truncates to 10, which falls under 16, so the
        /// interval is 16 days.
        /// </summary>
        private TimeSpan _GetRetryBackoffInterval(TimeSpan timeSinceLastAttempt)
        {
            // The cast truncates toward zero, so 1.9 days becomes 1. A timestamp slightly in the
            // future gives zero or a negative count, which lands in the 2-day tier.
            var daysSinceLastAttempt = (int)timeSinceLastAttempt.TotalDays;
            int backoffDays;
            if (daysSinceLastAttempt < 2)
                backoffDays = 2;
            else if (daysSinceLastAttempt < 4)
                backoffDays = 4;
            else if (daysSinceLastAttempt < 8)
                backoffDays = 8;
            else if (daysSinceLastAttempt < 16)
                backoffDays = 16;
            else if (daysSinceLastAttempt < 30)
                backoffDays = 30;
            else if (daysSinceLastAttempt < 60)
                backoffDays = 60;
            else
                backoffDays = 90;
            return TimeSpan.FromDays(backoffDays);
        }

        // Returns true when enough time has passed since the most recent
        // metadata-lookup attempt across the album's tracks that the configured
        // backoff interval has elapsed and we should retry.
        private bool _IsReadyForRetry(LibraryAlbum album)
        {
            var now = RealTime.UtcNow;
            foreach (var track in album.Tracks)
            {
                MusicDb.LocalTrack ft;
                if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out ft, true) == false)
                    continue;
                if (ft.MetadataLookupStatusTimestamp == null)
                    continue;
                // The timestamp holds the ticks that the failure-marking code in this class writes
                // from RealTime.UtcNow. It is therefore rebuilt into a DateTime and compared with
                // the same clock.
                var lastAttempt = new DateTime(ft.MetadataLookupStatusTimestamp.Value);
                var timeSinceLastAttempt = now - lastAttempt;
                var backoffInterval = _GetRetryBackoffInterval(timeSinceLastAttempt);
                // One track still inside its interval is enough to hold back the whole album.
                if (timeSinceLastAttempt < backoffInterval)
                    return false;
            }
            return true;
        }


        #region IDisposable Members

        /// <summary>
        /// Repeat calls return at once. Clearing _enabled makes callbacks from lookups, fetches or
        /// image downloads that are still running return without touching the queues or the batch.
        /// Prepared results that were never flushed are discarded, not applied.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
                return;
            _isdisposed = true;
            _enabled = false;
            _pendingBatch.Clear();
            _state.NetworkReachability.ReachabilityChanged -= ev_reachability_changed;
            _state.Accounts.IsLoggedInChanged -= ev_accountstatus_changed;
            _state.Accounts.IsLicensedChanged -= ev_accountstatus_changed;
            if (_scheduler != null)
                _scheduler.Dispose();
        }

        #endregion

        /// <summary>
        /// Runs on the captured thread. A reachability change cancels any network backoff and
        /// clears the import backoff flag if it was set. It then retries the queue after a fixed
        /// 5000 ms delay rather than at once.
        /// </summary>
        void ev_reachability_changed(NetworkReachability reachability)
        {
            _cx.Post(delegate {
                if (_enabled == false)
                    return;
                if (_nextok != null)
                    _state.BackgroundWork.Import.Update(null, null, null, null, false);
                _netdelay = 0; 
                _nextok = null;
                _cx.AddOneShotTimer(5000, _SpinQueue);
            });
        }

        /// <summary>
        /// The boolean argument is not used. The halt is lifted, both here and in the identifier,
        /// only when the account is logged in and licensed at the moment the posted delegate runs.
        /// Nothing is respun here, because the queues were emptied on halt, so work resumes with
        /// the next Flush.
        /// </summary>
        void ev_accountstatus_changed(Accounts accounts, bool a)
        {
            _cx.Post(delegate {
                if (_enabled == false)
                    return;
                if (_state.Accounts.IsLoggedIn && _state.Accounts.IsLicensed && _halted)
                {
                    _halted=false;
                    Eldelin.Metadata.Identifier.Identifier.ClearHalt();
                }
            });
        }

        /// <summary>
        /// Only buffers the album. Nothing is queued or looked up until Flush runs.
        /// </summary>
        public void Load(LibraryAlbum album)
        {
            if (_enabled == false)
                return;
            _loadalbums.Add(album);
        }

        public void Unload(LibraryAlbum album)
        {
            if (_enabled == false)
                return;
            _unloadalbums.Add(album);
        }

        /// <summary>
        /// Returns true as soon as any stored track either lacks this album's clump id or has no
        /// lookup timestamp. The album goes to the retry queue only when every stored track carries
        /// both values, which the failure-marking blocks in this class set. An album whose tracks
        /// are all missing from the database returns false.
        /// </summary>
        bool _IsFirstTimeIdentification(LibraryAlbum album)
        {
            // GUID generated deterministically from LibraryAlbum.AlbumId
            Guid albumclump = TinySooid.Get(album.AlbumId).GuidData;

            foreach (var track in album.Tracks)
            {
                MusicDb.LocalTrack ft;
                if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out ft, true) == false)
                    continue;
                if (ft.MetadataLookupClumpId != albumclump || ft.MetadataLookupStatusTimestamp == null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unloads are applied before loads, so an album that is unloaded and then loaded again
        /// between two flushes ends up queued. Queues are keyed by album id, so loading the same
        /// album twice replaces the entry instead of duplicating it.
        /// </summary>
        public void Flush()
        {
            if (_enabled == false)
                return;
            if (_unloadalbums.Count > 0)
            {
                try
                {
                    foreach (var album in _unloadalbums)
                    {
                        _firsttime_queue.Remove(album.AlbumId);
                        _retry_queue.Remove(album.AlbumId);
                    }
                }
                finally
                {
                    // The buffer is cleared in a finally block, so a failure part way through
                    // still leaves no stale albums for the next Flush.
                    _unloadalbums.Clear();
                }
            }
            if (_loadalbums.Count > 0)
            {
                try
                {
                    foreach (var album in _loadalbums)
                        if (_IsFirstTimeIdentification(album))
                            _firsttime_queue[album.AlbumId] = album;
                        else
                            _retry_queue[album.AlbumId] = album;
                }
                finally
                {
                    _loadalbums.Clear();
                    // _SpinQueue runs even if sorting an album threw, so albums that were already
                    // queued can still start.
                    _SpinQueue();
                }
            }
            // Lookups in flight are not counted here. For example, with 3 first-time albums, 2
            // retries and 4 completed, the total is 9 while the completed count stays at 4.
            _totalitems = _firsttime_queue.Count + _retry_queue.Count + _completeditems;
            _UpdateStatus();
        }

        /// <summary>
        /// skip_spinq is true when called from inside _SpinQueue's own loop, where calling it again
        /// would nest a second run of the loop. The batch check runs after the decrement, so the
        /// last lookup to finish sees zero in flight and flushes the remainder.
        /// </summary>
        private void _FinishedIdentification(bool skip_spinq=false)
        {
            _identifications_in_progress--;
            _completeditems++;
            _TryFlushBatch();
            if (!skip_spinq)
                _SpinQueue();
            _UpdateStatus();
        }

        /// <summary>
        /// Once every counted item is done, both counters are reset. For example, 5 of 5 becomes 0
        /// of 0 and reports no import in progress, so the next Flush starts a fresh count instead
        /// of adding to an old total.
        /// </summary>
        void _UpdateStatus()
        {
            if (_totalitems==_completeditems || _halted)
                _totalitems = _completeditems = 0;
            MetadataImprovementState mis;
            if(_halted)
                mis = MetadataImprovementState.ImportFailedOrAccountError;
            else if (_totalitems > 0)
                mis = MetadataImprovementState.ImportInProgress;
            else
                mis = MetadataImprovementState.NoImportInProgressOrQueued;
            _state.BackgroundWork.MetadataImprovement.Update(mis, _totalitems, _completeditems, false);
        }

        /// <summary>
        /// Reports analytics only when retries are still waiting as the window closes. A failure
        /// while reporting is logged as a warning and never propagates to the scheduler.
        /// </summary>
        void _OnWindowClosed()
        {
            if (_retry_queue.Count > 0)
            {
                try
                {
                    EventManager.Instance.Report(new Event {
                        Type = "core.background_work.reidentification.completed",
                        Properties = {
                            { "mode",                   "scheduled" },
                            { "outcome",                "window_closed" },
                            { "album_count_remaining",  _retry_queue.Count }
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.WriteWarning("[identification] failed to report window closed analytics: " + ex);
                }
            }
        }

        /// <summary>
        /// Ends any network backoff. The import status is told only when a backoff was actually
        /// active, so repeated successes don't send repeated updates.
        /// </summary>
        void _OnSuccessResponse()
        {
            // inform the background impor timer that it can stop applying backoff
            if (_nextok != null)
                _state.BackgroundWork.Import.Update(null, null, null, null, false);
            _nextok = null;
            _netdelay = 0;
        }

        /// <summary>
        /// Each temporary failure doubles the delay within the 2000 to 80000 ms range and pushes
        /// _nextok forward by it. Only the first failure of a backoff period notifies the import
        /// status.
        /// </summary>
        void _OnTempFailureResponse()
        {
            // start exponential backoff of requests
            _netdelay = Math.Min(MaxNetDelay, Math.Max(InitialNetDelay, _netdelay*2));
            if (_nextok == null)
                // inform the background import timer that it should apply backoff. This tells the user
                // that a request occurred during actual use of the application
                _state.BackgroundWork.Import.Update(null, null, null, null, true);
            _nextok = DateTime.Now + TimeSpan.FromMilliseconds(_netdelay);
            // The timer fires 100 ms after _nextok so that the DateTime.Now check in _SpinQueue
            // has already passed when the queue is respun.
            _cx.AddOneShotTimer(_netdelay + 100, _SpinQueue);
        }

        // generate a hash that varies if the album's tracks or the music
        // metadata fields change, so that we can redo metadata retrieval if anything
        // changes.
        List<IdentifyFile> _ComputeFiles(LibraryAlbum album, out SHA1Hash hash)
        {
            using (ByteBufferStream bs=new ByteBufferStream())
            {
                BinaryHelper.WriteLong(album.AlbumId, bs);
                List<IdentifyFile> files=new List<IdentifyFile>();
                foreach (var track in album.Tracks)
                {
                    MusicDb.LocalTrack ft;
                    if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out ft, true))
                    {
                        MultiDictionary<string, string> tags;
                        MusicTags mt;
                        if (_library.Database.TryGetTags(TinySooid.Get(track.TrackId), out tags))
                            mt = new MusicTags(tags, settings:null);
                        else
                            mt = new MusicTags(settings:null);
                        // Filename-derived numbers are cleared and the album's own track and media
                        // numbers are used, with zero treated as unknown. Renaming a file
                        // therefore doesn't change the hash unless the stored numbers change.
                        mt.TrackNumberFromFilename = null;
                        mt.MediaNumberFromFilename = null;
                        mt.TrackNumber = track.TrackNumber==0 ? (int?)null : track.TrackNumber;
                        mt.MediaNumber = track.MediaNumber==0 ? (int?)null : track.MediaNumber;
                        // include in hash
                        var cleaned = mt.ToCleanTags();
                        foreach (var tag in cleaned)
                        {
                            foreach (var value in tag)
                            {
                                BinaryHelper.WriteLong(track.TrackId, bs);
                                BinaryHelper.WriteString(tag.Key, bs);
                                BinaryHelper.WriteString(value, bs);		
                            }
                        }
                        // Each file is keyed by FakeSooid.Get of the track id.
                        // _ApplyPreparedResult passes the returned FileId through FakeSooid.Get
                        // again to find the library track.
                        files.Add(new IdentifyFile(FakeSooid.Get(track.TrackId), new IdentifyTags(mt)));
                    }
                }
                // Callers compare this hash before and after a lookup. If the two differ, the
                // album's tags or tracks changed in the meantime and the result is discarded.
                hash = SHA1Hash.Compute(bs.Buffer);
                return files;
            }
        }

        /// <summary>
        /// With background scheduling off, retries may run at any time. With it on, they run only
        /// inside the user's background update window.
        /// </summary>
        private bool _ShouldProcessRetryQueue()
        {
            if (!_state.BackgroundWork.BackgroundWorkSchedulingEnabled)
                return true;
            return _state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow;
        }

        // consider starting new identification
        void _SpinQueue()
        {
            long albumid;
            LibraryAlbum album;
            SHA1Hash before_hash;
            List<IdentifyFile> files;

            while (true)
            {
                // Checked in this order on every pass: free slot, network backoff, halt, and
                // enabled. Any one of them ends the call without taking an album off a queue.
                if (_identifications_in_progress >= IDENTIFIER_PARALLELISM)
                    return;
                if (_nextok != null && DateTime.Now < _nextok.Value)
                    return;
                if (_halted)    // authfailed
                    return;
                if(_enabled == false)
                    return;

                // first-time lookups always run ahead of scheduled retries
                if (_firsttime_queue.Count > 0)
                {
                    // Takes whichever key the dictionary enumerates first, so no ordering by album
                    // id or age is implied.
                    albumid = _firsttime_queue.Keys.First();
                    album = _firsttime_queue[albumid];
                    _firsttime_queue.Remove(albumid);
                    Log.WriteTrace("[identification] processing first-time album {0}", albumid);
                    try
                    {
                        EventManager.Instance.Report(new Event {
                            Type = "core.background_work.identification.started",
                            Properties = {
                                { "mode",                   "immediate" },
                                { "album_count_in_queue",   _firsttime_queue.Count + 1 }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning("[identification] failed to report identification started analytics: " + ex);
                    }
                    // The completed event fires when the last first-time album is dispatched,
                    // before its lookup has returned.
                    if (_firsttime_queue.Count == 0)
                    {
                        try
                        {
                            EventManager.Instance.Report(new Event {
                                Type = "core.background_work.identification.completed",
                                Properties = {
                                    { "mode",                   "immediate" },
                                    { "outcome",                "complete" },
                                    { "album_count_remaining",  0 }
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            Log.WriteWarning("[identification] failed to report identification completed analytics: " + ex);
                        }
                    }
                }
                // scheduled retries: only when background work scheduling is enabled
                else if (_retry_queue.Count > 0)
                {
                    // paused until the next time window opens
                    if (!_ShouldProcessRetryQueue())
                    {
                        // This branch only runs with scheduling on and outside the window, so the
                        // check here only decides whether to log.
                        if (!_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
                            Log.WriteTrace("[identification] outside window, waiting");
                        return;
                    }
                    // -1 and null mark that no album was chosen, and the later null check relies
                    // on that.
                    albumid = -1;
                    album = null;
                    // select the first album whose backoff interval has elapsed. The list
                    // is unsorted, but quick enough to process the whole thing.
                    foreach (var pair in _retry_queue)
                    {
                        if (_IsReadyForRetry(pair.Value))
                        {
                            albumid = pair.Key;
                            album = pair.Value;
                            break;
                        }
                    }
                    // No timer is set when nothing is ready. The next attempt comes only when
                    // something else calls _SpinQueue.
                    if (album == null)
                    {
                        Log.WriteTrace($"[identification] retry queue has {_retry_queue.Count} albums but none ready for retry yet");
                        return;
                    }
                    _retry_queue.Remove(albumid);
                    Log.WriteTrace("[identification] processing retry album {0}", albumid);
                    try
                    {
                        EventManager.Instance.Report(new Event {
                            Type = "core.background_work.reidentification.started",
                            Properties = {
                                { "mode",                   "scheduled" },
                                { "album_count_in_queue",   _retry_queue.Count + 1 }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning("[identification] failed to report reidentification started analytics: " + ex);
                    }
                }
                else
                {
                    // Reached on any spin that finds both queues empty, including after each
                    // finished lookup. The completed event is reported every time this happens.
                    Log.WriteTrace("[identification] _SpinQueue: both queues empty, nothing to process");
                    try
                    {
                        var mode = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
                        EventManager.Instance.Report(new Event {
                            Type = "core.background_work.reidentification.completed",
                            Properties = {
                                { "mode",                   mode },
                                { "outcome",                "complete" },
                                { "album_count_remaining",  0 }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning("[identification] failed to report reidentification completed analytics: " + ex);
                    }
                    return;
                }

                // if all of the tracks are podcasts or audiobooks, don't identify this album
                if(album.Tracks.All(x=>x.IsPodcast || x.IsAudioBook))
                {
                    // mark this album to indicate that identification has completed, in order to avoid endless reprocessing
                    foreach(var track in album.Tracks.ToArray())
                    {
                        MusicDb.LocalTrack ft;
                        if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out ft, true))
                        {
                            // The stored record is cloned, and the clone is changed and passed to
                            // UpdateTrack, so the database copy isn't modified in place.
                            ft=(MusicDb.LocalTrack) ft.Clone();
                            // Tracks already identified successfully keep their status. The others
                            // get Failure with this album's clump id and the current time, so
                            // _IsFirstTimeIdentification later sends the album to the retry queue
                            // and _IsReadyForRetry measures its backoff from now.
                            if (ft.MetadataLookupStatus != MusicDb.MetadataLookupStatus.Success)
                            {
                                ft.MetadataTrackId=null;
                                ft.MetadataLookupStatus=MusicDb.MetadataLookupStatus.Failure;
                                ft.MetadataLookupClumpId=TinySooid.Get(album.AlbumId).GuidData;
                                ft.MetadataLookupStatusTimestamp=RealTime.UtcNow.Ticks;
                                ft.MetadataUpdateTimestamp=null;
                            }
                            _library.UpdateTrack(ft, null, null);
                        }
                    }
                    // The counter is raised and at once lowered by _FinishedIdentification, so the
                    // album counts as completed without a lookup. skip_spinq avoids calling
                    // _SpinQueue again inside its own loop, which simply continues instead.
                    _identifications_in_progress++;
                    // no completion callback to count _identifications_in_progress down, so fake it
                    _FinishedIdentification(skip_spinq: true);
                    continue;
                }

                files=_ComputeFiles(album, out before_hash);
                // An album with no stored tracks has already been removed from its queue. It is
                // dropped without counting as completed, and the loop moves on to the next album.
                if(files.Count==0)
                    continue;
                break;
            }
            _identifications_in_progress++;

            Log.WriteTrace("[identification] <{0}> Identifying album [{1} - {2}] with {3} tracks", album.AlbumId, string.Join(", ", album.MainPerformers.Select(x=>x.Name)), album.Title, files.Count);
            // The callback closes over albumid, album and before_hash. None of them change after
            // the loop, so each callback sees the album its lookup was started for.
            Eldelin.Metadata.Identifier.Identifier.IdentifyAlbum(files, delegate(IdentifyAlbumResult result)
            {
                if (_enabled == false)
                    return;

                _ = album;
                // The album is fetched again because the library may have changed during the
                // lookup. A missing album, or one with no references left, ends the lookup without
                // writing anything.
                album = _library.GetAlbumById(albumid, includelockeditems:false, includerestricteditems:false);
                if(album==null || album.HasReferences==false)
                {
                    Log.WriteTrace("[identification] album changed out from under us. aborting identification (in _SpinQueue)");
                    _FinishedIdentification();
                    return;
                }

                Log.WriteDebug("[identification] <{0}> status: {1}", album.AlbumId, result.Status);
                switch(result.Status)
                {
                case IdentifyStatus.Success:
                    _OnSuccessResponse();
                    // The nested callback receives the outcome of fetching and preparing the
                    // metadata, not of writing it. The write happens later in _FlushBatch.
                    _ProcessResult(album, before_hash, result, delegate(Result pr_result)
                    {
                        if(pr_result.IsSuccess==false)
                        {
                            if(pr_result.Status==Status.NetworkError || pr_result.Status==Status.NetworkTimeout)
                            {
                                // requeue album for later processing
                                Log.WriteWarning("[identification] requeueing album that failed due to network (processresult)");
                                // A network failure during the metadata fetch requeues the album
                                // as first-time, even if it came from the retry queue, so it is
                                // retried right after the backoff rather than waiting days.
                                _firsttime_queue[album.AlbumId]=album;
                                _OnTempFailureResponse();
                            }
                            else if (pr_result.Status==Status.Canceled)
                            {
                                // on shutdown, _ProcessResult gets response after local db is closed. don't reprocess album.
                                // we don't know if this is the only time we'll get this response, so don't mark the album as-identified-status.
                                Log.WriteTrace("[identification] ignoring album that was canceled during lookup");
                            }
                            else
                            {
                                // don't reprocess; some bug stood in the way of processing this result, set status to avoid reprocessing album
                                Log.WriteWarning("[identification] ignoring album that failed for other reason " + pr_result.Status);
                                // Any other failure marks the album's unidentified tracks as
                                // failed, as the podcast path does. This stops the album from
                                // being looked up again straight away and places it in the retry
                                // cycle.
                                foreach(var track in album.Tracks.ToArray())
                                {
                                    MusicDb.LocalTrack ft;
                                    if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out ft, true))
                                    {
                                        ft=(MusicDb.LocalTrack) ft.Clone();
                                        if (ft.MetadataLookupStatus != MusicDb.MetadataLookupStatus.Success)
                                        {
                                            ft.MetadataTrackId=null;
                                            ft.MetadataLookupStatus=MusicDb.MetadataLookupStatus.Failure;
                                            ft.MetadataLookupClumpId=TinySooid.Get(album.AlbumId).GuidData;
                                            ft.MetadataLookupStatusTimestamp=RealTime.UtcNow.Ticks;
                                            ft.MetadataUpdateTimestamp=null;
                                        }
                                        _library.UpdateTrack(ft, null, null);
                                    }
                                }
                            }
                        }
                        // Runs for every outcome, including a cancel, so the lookup's slot is
                        // always released and the next album can start.
                        _FinishedIdentification(skip_spinq: false);
                    });
                    break;

                case IdentifyStatus.UnknownAlbum:
                    // no value can be had by offering this album to MusicBrainz the first time
                    // and failing; we may as well offer it again fully later when we have more
                    // file signature db entries, so don't requeue.
                    _OnSuccessResponse();
                    // Recomputes the hash to see whether the album changed while the lookup ran.
                    // Only an unchanged album is marked as failed and has its MetadataAlbumId
                    // cleared. A changed one is requeued as first-time.
                    SHA1Hash dummy;
                    _ComputeFiles(album, out dummy);
                    if(before_hash == dummy)
                    {
                        foreach (var track in album.Tracks.ToArray())
                        {
                            MusicDb.LocalTrack ft;
                            if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out ft, true))
                            {
                                ft=(MusicDb.LocalTrack) ft.Clone();
                                if (ft.MetadataLookupStatus != MusicDb.MetadataLookupStatus.Success)
                                {
                                    ft.MetadataTrackId=null;
                                    ft.MetadataLookupStatus=MusicDb.MetadataLookupStatus.Failure;
                                    ft.MetadataLookupClumpId=TinySooid.Get(album.AlbumId).GuidData;
                                    ft.MetadataLookupStatusTimestamp=RealTime.UtcNow.Ticks;
                                    ft.MetadataUpdateTimestamp=null;
                                }
                                _library.UpdateTrack(ft, null, null);
                            }
                        }
                        var a = _library.Database.TryGetValue(TinySooid.Get(album.AlbumId), out MusicDb.LocalAlbum la, true);
                        if (a == false) throw new InvalidOperationException();
                        // The album record is cloned before its MetadataAlbumId is cleared, for
                        // the same reason as the track records.
                        la=(MusicDb.LocalAlbum) la.Clone();
                        la.MetadataAlbumId=null;
                        _library.UpdateAlbum(la, null, null);
                    }
                    else
                    {
                        // album changed while we were off identifying. requeue.
                        _firsttime_queue[album.AlbumId]=album;
                        Log.WriteTrace("[identification] album hash changed during lookup. Disregarding result (in _SpinQueue)");
                    }
                    _FinishedIdentification(skip_spinq: false);
                    break;
                
                case IdentifyStatus.TemporaryFailure:
                    // requeue album for later processing
                    Log.WriteWarning("[identification] requeueing album that failed in a temporary manner");
                    // A temporary failure and a network error are handled the same way. The album
                    // is requeued as first-time and backoff starts, so the respin in
                    // _FinishedIdentification returns at once until the timer set by
                    // _OnTempFailureResponse fires.
                    _firsttime_queue[album.AlbumId]=album;
                    _OnTempFailureResponse();
                    _FinishedIdentification(skip_spinq: false);
                    break;
               
                case IdentifyStatus.NetworkError:
                    // requeue album for later processing
                    Log.WriteWarning("[identification] requeueing album that failed due to network (identifyalbum)");
                    _firsttime_queue[album.AlbumId]=album;
                    _OnTempFailureResponse();
                    _FinishedIdentification(skip_spinq: false);
                    break;

                case IdentifyStatus.Halted:
                    // we have received an unauthorized response to one of our requests. 
                    // HALT all identification activity until we can re-login, and 
                    // DISCARD all results. The user has either violated service policy, 
                    // had their service denied by the content service, or the account
                    // metadata service is down. Further interactions with the account
                    // metadata service confirm whether we the client instance can resume
                    // or not.
                    Log.WriteError("[identification] identifier is halted. abandoning identification until next run");
                    // Results already prepared are applied before everything queued is discarded.
                    // _identifications_in_progress is lowered here to free this lookup's slot.
                    // _SpinQueue returns early while _halted is set, until ev_accountstatus_changed
                    // clears it.
                    _identifications_in_progress--;
                    _FlushBatch();
                    _loadalbums.Clear();
                    _unloadalbums.Clear();
                    _firsttime_queue.Clear();
                    _retry_queue.Clear();
                    _halted=true;
                    // With _halted set, _UpdateStatus resets both progress counters to zero and
                    // reports the account-error state.
                    _UpdateStatus();
                    break;
                
                // An unrecognised status counts the album as completed without requeueing it or
                // marking its tracks.
                default:
                    Log.WriteError("[identification] unknown status: {0}", result.Status);
                    _FinishedIdentification(skip_spinq: false);
                    break;
                }
            });
        }

        /// <summary>
        /// Works out which ids in the result are out of date locally by comparing their content
        /// hashes, fetches only those ids, sorts the returned objects by type and passes them to
        /// _FinishApplyingResult. Every shown path ends in cb_result, except a fetch response that
        /// arrives after identification was disabled.
        /// </summary>
        private void _ProcessResult(LibraryAlbum album, SHA1Hash before_hash, IdentifyAlbumResult result, ResultCallback cb_result)
        {
            var w=new Stopwatch();  // debug
            w.Start();              // debug
            try
            {
                // download metadata that has changed on the server
                IEnumerable<Sooid> toidentify_tracks=result.Tracks.Where(h=>_library.NeedsUpdate(h.TrackId, h.ContentHash, MetadataObjectType.Track)).Select(h=>h.TrackId);
                IEnumerable<Sooid> toidentify_metadata=result.Metadata.Where(h=>_library.NeedsUpdate(h.ObjectId, h.ContentHash, h.ObjectType)).Select(h=>h.ObjectId);

                // Distinct stops an id that appears both as a track and as a metadata entry from
                // being requested twice.
                var tofetch = toidentify_tracks.Concat(toidentify_metadata).Distinct().ToList();
                
                // These counts feed only the trace log. Each pair logs the number needing download
                // against the number offered in the result.
                var albums_fetch=result.Metadata.Count(x=>x.ObjectId.IsAlbumId());
                var performers_fetch=result.Metadata.Count(x=>x.ObjectId.IsPerformerId());
                var works_fetch=result.Metadata.Count(x=>x.ObjectId.IsWorkId());
                var performances_fetch=result.Metadata.Count(x=>x.ObjectId.IsPerformanceId());
                var lyrics_fetch = result.Metadata.Count(x => x.ObjectId.IsLyricsId());
                var tracks_fetch=result.Tracks.Count();
                var totalalbums=tofetch.Count(x=>x.IsAlbumId());
                var totalworks=tofetch.Count(x=>x.IsWorkId());
                var totalperformances=tofetch.Count(x=>x.IsPerformanceId());
                var totallyrics=tofetch.Count(x=>x.IsLyricsId());
                var totalperformers=tofetch.Count(x=>x.IsPerformerId());
                var totaltracks=tofetch.Count(x=>x.IsTrackId());
                Log.WriteTrace("[identification]: Identified {12}. Downloading: {0}/{1} tracks {2}/{3} albums {4}/{5} performers {6}/{7} works {8}/{9} performances {10}/{11} lyrics]", 
                    totaltracks, tracks_fetch, totalalbums, albums_fetch, totalperformers, performers_fetch, totalworks, works_fetch, totalperformances, performances_fetch, totallyrics, lyrics_fetch, album);
                
                List<Performer> performermetadata=new List<Performer>();
                List<Album> albummetadata=new List<Album>();
                List<Work> workmetadata=new List<Work>();
                List<Performance> performancemetadata=new List<Performance>();
                List<Lyrics> lyricsmetadata=new List<Lyrics>();
                List<Track> trackmetadata=new List<Track>();
                
                // When nothing needs downloading, the result still goes to _FinishApplyingResult
                // with empty lists, so track matching and the album id vote still happen.
                if(tofetch.Count>0)
                {
                    _library.LegacyMetadataProxy.GetMetadata(tofetch, delegate(Result<GetMetadataResponse> getresult)
                    {
                        if (!_enabled)
                            return;
                        try
                        {
                            if (getresult.IsSuccess)
                            {
                                var fetched=new List<IMessage>();
                                // Starts with every requested id and removes each one returned.
                                // Any id left over makes the fetch an error, which is caught below
                                // and reported as UnexpectedError, so the caller marks the album's
                                // tracks as failed.
                                var went_missing = new HashSet<Sooid>(tofetch);
                                foreach(var o in getresult.Value.Objects)
                                {
                                    var objid=o.GetMetadataObjectId();
                                    went_missing.Remove(objid);
                                    fetched.Add(o);
                                }
                                if (went_missing.Count > 0)
                                {
                                    Log.WriteTrace("[identifier] fetch came back incomplete:");
                                    foreach (var sid in tofetch.OrderBy(x => x))
                                        Log.WriteTrace("[identifier]     requested {0} {1}", sid, went_missing.Contains(sid) ? "(missing)" : "");
                                    throw new InvalidOperationException("metadata objects missing while fetching metadata for identifier (indicates serverside bug)");
                                }
                                // Each fetched object is checked against every metadata type and
                                // added to the list for each type it matches.
                                foreach(var o in fetched)
                                {
                                    if(o is Performer perfmd)
                                        performermetadata.Add(perfmd);
                                    if(o is Album albummd)
                                        albummetadata.Add(albummd);
                                    if(o is Work workmd)
                                        workmetadata.Add(workmd);
                                    if(o is Performance performancemd)
                                        performancemetadata.Add(performancemd);
                                    if(o is Lyrics lyricsmd)
                                        lyricsmetadata.Add(lyricsmd);
                                    if(o is Track trackmd)
                                        trackmetadata.Add(trackmd);
                                }
                                _FinishApplyingResult(album, before_hash, result, performermetadata, albummetadata, workmetadata, performancemetadata, trackmetadata,lyricsmetadata, cb_result);
                            }
                            else if (getresult.Status == Status.NetworkError || getresult.Status == Status.NetworkTimeout)
                            {
                                Log.WriteTrace("[identification] neterror in getmetadata: " + getresult);
                                // The backoff starts here, and the NetworkError result makes the
                                // lookup callback requeue the album.
                                _OnTempFailureResponse();
                                cb_result(Status.NetworkError);
                            }
                            else
                            {
                                Log.WriteTrace("[identification] error in getmetadata: " + getresult);
                                cb_result(Status.UnexpectedError);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteException("identification failed(1)", e);
                            cb_result(Status.UnexpectedError);
                        }
                    }, "2.0");
                }
                else
                    _FinishApplyingResult(album, before_hash, result, performermetadata, albummetadata, workmetadata, performancemetadata, trackmetadata, lyricsmetadata, cb_result);
            }
            catch(Exception e)
            {
                Log.WriteException("identification failed(0)", e);
                cb_result(Status.UnexpectedError);
            }
        }

        /// <summary>
        /// Sorts fetched albums and performers by whether images should be handled, awaits the
        /// cover downloads, and adds a PreparedResult to _pendingBatch. It is async void, so every
        /// exception is caught here and reported through cb_result rather than escaping.
        /// </summary>
        async void _FinishApplyingResult(LibraryAlbum album, SHA1Hash before_hash, IdentifyAlbumResult result, List<Performer> performermetadata, List<Album> albummetadata, List<Work> workmetadata, List<Performance> performancemetadata, List<Track> trackmetadata, List<Lyrics> lyricsmetadata, ResultCallback cb_result)
        {
            // blocking image load'n'save before main metadata update
            // this will slow down the library update at the end, because we arrive at that point
            // at less regular intervals as we wait round for imageloads
            try
            {
                var image_performer_ids = new HashSet<Sooid>();


                var noimage_albums = new List<Album>();
                var noimage_performers = new List<Performer>();
                var image_albums = new List<Album>();

                // first scan to collect the list of performers related to an album cover with image albums
                foreach (var a in albummetadata)
                {
                    // Collects the main performer of every fetched album. Only these performers
                    // can go into the image list below.
                    image_performer_ids.Add(a.MainPerformerId);

                    Album existing;
                    // Objects for which BeginUpdate returns false go into neither list, so
                    // _ApplyPreparedResult never writes them.
                    if (_library.Database.BeginUpdate(a, out existing))
                    {
                        if (existing == null)
                        {
                            if (a.Images.Count > 0)
                                image_albums.Add(a);
                            else
                                noimage_albums.Add(a);
                        }
                        else
                        {
                            // check if we already have images from the server, if so don't over-request
                            if (LibraryUtils.CopyImageIds(existing.Images, a.Images))
                                image_albums.Add(a);
                            else
                                noimage_albums.Add(a);
                        }
                    }
                }

                var image_performers = new List<Performer>();

                // now the performers
                foreach (var a in performermetadata)
                {
                    Performer existing;
                    if (_library.Database.BeginUpdate(a, out existing))
                    {
                        if (existing == null)
                        {
                            if (a.Images.Count > 0 && image_performer_ids.Contains(a.PerformerId))
                                image_performers.Add(a);
                            else
                                noimage_performers.Add(a);
                        }
                        else
                        {
                            // check if we already have an image from the server, if so don't re-request
                            if (LibraryUtils.CopyImageIds(existing.Images, a.Images) && image_performer_ids.Contains(a.PerformerId))
                                image_performers.Add(a);
                            else
                                noimage_performers.Add(a);
                        }
                    }
                }

                // Only albums in the image list get their cover fetched. Performers are only
                // sorted here, and both of their lists are written later.
                await LoadFirstAlbumImages(image_albums);
                // The download can finish after Dispose, in which case the result is dropped and
                // cb_result is not called.
                if (!_enabled)
                    return;

                // Queue this result for batch application
                _pendingBatch.Add(new PreparedResult
                {
                    Album = album,
                    BeforeHash = before_hash,
                    Result = result,
                    NoImagePerformers = noimage_performers,
                    ImagePerformers = image_performers,
                    NoImageAlbums = noimage_albums,
                    ImageAlbums = image_albums,
                    WorkMetadata = workmetadata,
                    PerformanceMetadata = performancemetadata,
                    TrackMetadata = trackmetadata,
                    LyricsMetadata = lyricsmetadata,
                    ImagePerformerIds = image_performer_ids,
                });
                // Success here means the result is queued. The library isn't written until
                // _FlushBatch runs.
                cb_result(Status.Success);
            }
            catch (Exception e)
            {
                Log.WriteException("identification(2)", e);
                cb_result(Status.UnexpectedError);
            }
        }

        /// <summary>
        /// Downloads one cover at a time, in list order, and records the outcome in the metadata
        /// album's UserData. Success stores the image id, NotFound sets the not-found flag, and any
        /// other failure stores the failure time. With the skip-image switch set, UserData is left
        /// as it was.
        /// </summary>
        async Task LoadFirstAlbumImages(List<Album> albums)
        {
            if (_skipimagedownload)
                return;
            foreach (var album in albums)
            {
                var metaalbum = album;
                // make sure we don't download images for albums with no images
                if (metaalbum.Images.Count > 0)
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    var r = await _library.Images.GetMetadataAlbumCoverStub(metaalbum.AlbumId);
                    var ud = new MusicDb.MetadataAlbumUserData();
                    if (r.IsSuccess)
                    {
                        Log.WriteTrace("[identification] downloaded cover for {0} in {1}ms", metaalbum.AlbumId, sw.ElapsedMilliseconds);
                        ud.CoverId = r.Value.ImageId;
                        ud.CoverFailureTimestamp = null;
                        ud.CoverNotFound = null;
                    }
                    else if(r.Status==Status.NotFound)
                    {
                        Log.WriteTrace("[identification] notfound cover for {0} in {1}ms", metaalbum.AlbumId, sw.ElapsedMilliseconds);
                        ud.CoverId=null;
                        ud.CoverNotFound=true;
                        ud.CoverFailureTimestamp=null;
                    }
                    else
                    {
                        Log.WriteWarning("[identification] failed to download album cover: " + r);
                        ud.CoverId=null;
                        ud.CoverNotFound=null;
                        ud.CoverFailureTimestamp=RealTime.UtcNow.Ticks;
                    }
                    metaalbum.UserData=ud;
                }
            }
        }

        // Batch application

        private void _TryFlushBatch()
        {
            if (_pendingBatch.Count >= APPLY_BATCH_SIZE || _halted || (_identifications_in_progress == 0 && _pendingBatch.Count > 0))
            {
                _FlushBatch();
            }
        }

        private void _FlushBatch()
        {
            if (_pendingBatch.Count == 0)
                return;

            // The shared list is copied and emptied before anything is applied, so the pending
            // batch is already empty while the copy is written, whatever happens during the
            // writes.
            var batch = new List<PreparedResult>(_pendingBatch);
            _pendingBatch.Clear();

            Log.WriteInfo("[identification] applying batched results for {0} albums", batch.Count);
            foreach (var prepared in batch)
                _ApplyPreparedResult(prepared);
        }

        /// <summary>
        /// Writes the metadata objects in a fixed order: performers, works, performances, albums,
        /// lyrics, then tracks. It then checks that the album still exists and is unchanged, marks
        /// each matched track as a success and sets the album's metadata id by vote. Any exception
        /// falls to the catch block, which marks the unidentified tracks as failed.
        /// </summary>
        private void _ApplyPreparedResult(PreparedResult p)
        {
            var album = p.Album;
            var result = p.Result;
            try
            {
                foreach (var a in p.NoImagePerformers)
                {
                    Performer oldperf;
                    if (_library.Database.TryGetValue(a.PerformerId, out oldperf, true))
                        a.UserData=oldperf.UserData;
                    _library.UpdatePerformer(null, a, null, noclonedata: true);
                }
                foreach (var a in p.ImagePerformers)
                {
                    Performer oldperf;
                    if (_library.Database.TryGetValue(a.PerformerId, out oldperf, true))
                        a.UserData=oldperf.UserData;
                    _library.UpdatePerformer(null, a, null, noclonedata: true);
                }
                foreach (var a in p.WorkMetadata)
                {
                    _library.UpdateWork(null, a, null);
                    p.ImagePerformerIds.Add(a.ComposerId);
                }
                foreach (var a in p.PerformanceMetadata)
                {
                    _library.UpdatePerformance(null, a, null);
                }
                foreach (var a in p.NoImageAlbums)
                {
                    Album oldalb;
                    if (_library.Database.TryGetValue(a.AlbumId, out oldalb, true))
                        a.UserData=oldalb.UserData;
                    _library.UpdateAlbum(null, a, null);
                }
                foreach (var a in p.ImageAlbums)
                {
                    Album oldalb;
                    if (_library.Database.TryGetValue(a.AlbumId, out oldalb, true))
                        a.UserData=oldalb.UserData;
                    _library.UpdateAlbum(null, a, null);
                }
                foreach (var a in p.LyricsMetadata)
                {
                    _library.UpdateLyrics(null, a, null);
                }
                foreach (var t in p.TrackMetadata)
                {
                    _library.UpdateTrack(null, t, null);
                }

                // The metadata objects above have already been written by this point. Only the
                // local track and album records depend on this check and the hash comparison
                // below.
                album = _library.GetAlbumById(p.Album.AlbumId, includelockeditems:false, includerestricteditems:false);
                if(album==null || album.HasReferences==false)
                {
                    Log.WriteTrace("[identification] album changed out from under us. skipping local record update (in _ApplyPreparedResult)");
                    return;
                }
                SHA1Hash dummy;
                _ComputeFiles(album, out dummy);
                // A changed hash means the album's tags or tracks changed after the lookup began.
                // The album is requeued as first-time and none of its track records are updated.
                if(p.BeforeHash != dummy)
                {
                    // album changed while we were off identifying. requeue.
                    _firsttime_queue[album.AlbumId]=album;
                    Log.WriteTrace("[identification] album hash changed during lookup. Disregarding result (in _ApplyPreparedResult)");
                    return;
                }

                // Collects the metadata album id of each matched track. Its Value becomes the
                // album's MetadataAlbumId.
                var albumids=new MajorityVote<Sooid>();
                foreach (var track in result.Tracks)
                {
                    var trackid=FakeSooid.Get(track.FileId);
                    var latest_track = _library.GetTrackById(trackid, includelockeditems:false, includerestricteditems:false);
                    // Result tracks whose library track has since disappeared are skipped with a
                    // warning and don't take part in the vote.
                    if (latest_track == null)
                    {
                        Log.WriteWarning("[identification] track id {0} not found", trackid);
                        continue;
                    }

                    MusicDb.LocalTrack ft;
                    if (!_library.Database.TryGetValue(TinySooid.Get(trackid), out ft, true)) return;
                
                    ft=(MusicDb.LocalTrack)ft.Clone();

                    // On success the retry timestamp is cleared and the update time is set.
                    // _IsFirstTimeIdentification looks at the lookup timestamp, so this album is
                    // not put in the retry queue on a later load.
                    ft.MetadataTrackId=track.TrackId;
                    ft.MetadataLookupStatus=MusicDb.MetadataLookupStatus.Success;
                    ft.MetadataLookupClumpId=TinySooid.Get(album.AlbumId).GuidData;
                    ft.MetadataLookupStatusTimestamp=null;
                    ft.MetadataUpdateTimestamp=RealTime.UtcNow.Ticks;
                    _library.UpdateTrack(ft, null, null);

                    bool found = false;
                    // The album id is taken from the fetched track metadata when it is there.
                    // Otherwise it comes from the Track record already in the database, and a
                    // missing record throws into the catch block.
                    foreach (var t in p.TrackMetadata)
                    {
                        if (t.TrackId == ft.MetadataTrackId)
                        {
                            albumids.Add(t.AlbumId);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        if (!_library.Database.TryGetValue(track.TrackId, out Track t, true))
                            throw new InvalidOperationException();
                        albumids.Add(t.AlbumId);
                    }
                }
                // If no track matched, there is nothing to vote on, so the method throws and the
                // catch block marks the tracks as failed.
                if (albumids.Count == 0)
                    throw new InvalidOperationException();

                if(!_library.Database.TryGetValue(TinySooid.Get(album.AlbumId), out MusicDb.LocalAlbum la, true)) throw new InvalidOperationException();
                la=(MusicDb.LocalAlbum)la.Clone();
                la.MetadataAlbumId=albumids.Value;
                _library.UpdateAlbum(la, null, null);
            }
            catch (Exception e)
            {
                Log.WriteException("[identification] _ApplyPreparedResult", e);
                try
                {
                    var latest_album = _library.GetAlbumById(p.Album.AlbumId, includelockeditems:false, includerestricteditems:false);
                    if (latest_album == null)
                        return;
                    foreach (var track in latest_album.Tracks.ToArray())
                    {
                        MusicDb.LocalTrack ft;
                        if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out ft, true))
                        {
                            ft=(MusicDb.LocalTrack) ft.Clone();
                            if (ft.MetadataLookupStatus != MusicDb.MetadataLookupStatus.Success)
                            {
                                ft.MetadataTrackId=null;
                                ft.MetadataLookupStatus=MusicDb.MetadataLookupStatus.Failure;
                                ft.MetadataLookupClumpId=TinySooid.Get(latest_album.AlbumId).GuidData;
                                ft.MetadataLookupStatusTimestamp=RealTime.UtcNow.Ticks;
                                ft.MetadataUpdateTimestamp=null;
                            }
                            _library.UpdateTrack(ft, null, null);
                        }
                    }
                }
                catch(Exception e1)
                {
                    Log.WriteException("[identification] _ApplyPreparedResult failure-marking", e1);
                }
            }
        }

        /// <summary>
        /// Holds everything _FinishApplyingResult computed for one album, so that the library
        /// writes can wait until _FlushBatch. BeforeHash is the hash taken when the lookup started
        /// and is used to detect changes made since then.
        /// </summary>
        private class PreparedResult
        {
            public LibraryAlbum Album;
            public SHA1Hash BeforeHash;
            public IdentifyAlbumResult Result;
            public List<Performer> NoImagePerformers;
            public List<Performer> ImagePerformers;
            public List<Album> NoImageAlbums;
            public List<Album> ImageAlbums;
            public List<Work> WorkMetadata;
            public List<Performance> PerformanceMetadata;
            public List<Track> TrackMetadata;
            public List<Lyrics> LyricsMetadata;
            public HashSet<Sooid> ImagePerformerIds;
        }
    }
}
