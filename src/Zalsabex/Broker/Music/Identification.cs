/*
 * Runs metadata identification for library albums. Load and Unload only buffer albums. Flush then
 * sorts them into a first-time queue or a retry queue and calls _SpinQueue, which hands one album
 * per pass to the identifier service, subject to a parallelism cap, network backoff, a halt flag
 * and the enabled flag. A successful result has missing metadata objects fetched and covers
 * downloaded, and is then held as a PreparedResult until _FlushBatch writes it to the library in
 * batches. A failed lookup stamps each track with an attempt count, and that count picks a tiered
 * retry interval with a fixed offset for each album. Event handlers post their work back onto the
 * CallingThread captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Eldelin;
using Eldelin.Msg.Metadata;
using Base;
using MusicDb;
using Zalsabex;
using Zalsabex.Analytics;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Metadata.Identifier;
using Exception = System.Exception;
using Guid = System.Guid;
using Messaging;
using Performer = Eldelin.Msg.Metadata.Performer;
using Work = Eldelin.Msg.Metadata.Work;
using Performance = Eldelin.Msg.Metadata.Performance;
using Lyrics = Eldelin.Msg.Metadata.Lyrics;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// waits until we are idle and then toodles around the library's albums launching identification
    /// processes on them.
    ///
    ///
    /// things to be aware of:
    ///   * identification could be aborted at anytime through a set of scenarios
    /// </summary>
    public class Identification : IDisposable
    {
        /// <summary>
        /// Cap on lookups in flight. _SpinQueue stops dispatching once _identifications_in_progress
        /// reaches it. Each call dispatches at most one album, so further slots fill through later
        /// calls, such as the one in _FinishedIdentification.
        /// </summary>
        private const int IDENTIFIER_PARALLELISM = 4;
        // Half the retry interval for the given attempt count.
        private static TimeSpan _AttemptSpacing(int attempts, long albumid) { return TimeSpan.FromTicks(GetRetryInterval(attempts, albumid).Ticks / 2); }

        // Failed-identification retry cadence, indexed by attempt count.
        private static readonly TimeSpan[] RetryTiers = new TimeSpan[]
        {
            TimeSpan.FromDays(2),
            TimeSpan.FromDays(4),
            TimeSpan.FromDays(8),
            TimeSpan.FromDays(16),
            TimeSpan.FromDays(30),
            TimeSpan.FromDays(60),
            TimeSpan.FromDays(90),
        };

        /// <summary>
        /// This is the base of the first tier only. The real interval for attempt 1 adds up to a
        /// quarter of it (just under 12 hours) of jitter, so it falls in [2 days, 2.5 days).
        /// </summary>
        public static TimeSpan MinRetryInterval { get { return RetryTiers[0]; } }

        // Upper bound of the offset added on top of the tier base. The offset is derived
        // deterministically from the album id so the same album always sits at the same
        // offset within its tier.
        private static readonly TimeSpan MaxRetryJitter = TimeSpan.FromDays(7);

        /// <summary>
        /// Picks the tier for the attempt count and adds the album's fixed offset within that tier.
        /// Both NextAttemptCount (at half this value) and _IsReadyForRetry (at the full value)
        /// depend on it, so a change here moves both the counting rule and the retry schedule.
        /// </summary>
        public static TimeSpan GetRetryInterval(int attempts, long albumid)
        {
            // The attempt count is clamped to 1..7 before indexing. Attempts 0 and 1 both map to 2
            // days, 3 maps to 8 days, and 10 or more stays at 90 days, so a null or huge count
            // never indexes out of range.
            TimeSpan baseInterval = RetryTiers[Math.Min(Math.Max(attempts, 1), RetryTiers.Length) - 1];
            return baseInterval + _GetRetryJitter(albumid, baseInterval);
        }

        /// <summary>
        /// Turns the album id into an offset in [0, a quarter of the tier, capped at 7 days).
        /// Because it depends only on the id, a restart never reshuffles the schedule.
        /// </summary>
        private static TimeSpan _GetRetryJitter(long albumid, TimeSpan tier)
        {
            // SplitMix64 mix — pure function so the jitter is stable across restarts and the
            // same album always sits at the same offset within its tier.
            ulong x = (ulong)albumid;
            // These multiply and xor-shift rounds spread the bits of nearby album ids across the
            // whole 64-bit value, so ids that differ by one do not land on neighbouring offsets.
            x *= 0x9E3779B97F4A7C15UL;
            x ^= x >> 30;
            x *= 0xBF58476D1CE4E5B9UL;
            x ^= x >> 27;
            x *= 0x94D049BB133111EBUL;
            x ^= x >> 31;

            // The cap is a quarter of the tier, limited to MaxRetryJitter. That gives 12 hours for
            // 2 days, 4 days for 16 days, and 7 days for every tier from 30 days up (30/4 = 7.5 is
            // limited to 7). The floor of one tick keeps the modulo below from dividing by zero.
            long maxjitter = Math.Max(1, Math.Min(tier.Ticks / 4, MaxRetryJitter.Ticks));
            // The remainder of the mixed value is always smaller than maxjitter, so the offset
            // stays strictly under the cap.
            return TimeSpan.FromTicks((long)(x % (ulong)maxjitter));
        }

        // Returns the attempt count to record for a new failure.
        //
        // An attempt counts as a distinct failure only if the previous attempt happened at
        // least _AttemptSpacing(attempts, albumid) ago. When that holds, or when there is no
        // previous attempt, we bump the count forward; otherwise the count stays where it was.
        public static int NextAttemptCount(int? current, long? lastattemptticks, DateTime now, long albumid)
        {
            // A null count counts as no previous failures.
            int cur = current.GetValueOrDefault();
            // Only a track that has failed before and carries a timestamp can have its count held.
            // Example: cur 2 with the last attempt 1 day ago gives a spacing of at least 2 days
            // (half of 4 days plus jitter), so 2 is returned. Three days ago with zero jitter
            // returns 3.
            if (cur > 0 && lastattemptticks.HasValue)
            {
                TimeSpan since = now - _LastAttempt(lastattemptticks.Value);
                if (since < _AttemptSpacing(cur, albumid))
                {
                    return cur;
                }
            }

            // Reached on a first failure (count 0 or null), on a missing timestamp, or once the
            // spacing has elapsed.
            return cur + 1;
        }

        // Stored timestamps are clamped to the valid DateTime range.
        private static DateTime _LastAttempt(long ticks)
        {
            // DateTime's constructor throws for ticks outside its range. Clamping turns a corrupt
            // stored value into MinValue or MaxValue instead of an exception in the retry checks.
            return new DateTime(Math.Clamp(ticks, 0L, DateTime.MaxValue.Ticks));
        }

        private void _LogRetryScheduled(long albumid, int attempts)
        {
            // The count is 0 when _RecordFailure found no tracks in the database, or when every
            // track it found has Manual status, so nothing was scheduled.
            if (attempts <= 0)
            {
                return;
            }

            Log.WriteTrace("[identification] <{0}> failure #{1} recorded, next retry in {2}", albumid, attempts, GetRetryInterval(attempts, albumid));
        }

        // Clears all identity-match fields on a track (MetadataTrackId + lookup-status fields).
        public static void ClearIdentificationLookupState(LocalTrack localtrack)
        {
            // Only changes the given object. Writing it back, for example through
            // _library.UpdateTrack, is up to the caller.
            localtrack.MetadataTrackId = null;
            localtrack.MetadataLookupStatus = null;
            localtrack.MetadataLookupClumpId = null;
            localtrack.MetadataLookupStatusTimestamp = null;
            localtrack.MetadataLookupAttemptCount = null;
            localtrack.MetadataUpdateTimestamp = null;
        }

        private void _RecordFailure(LibraryAlbum album, DateTime now)
        {
            // Clear the MetadataTrackId before archiving the album as notfound, preventing garbage
            // from showing up when original files are removed.
            int attemptforalbum = 0;
            // Iterates over a copy of the track list, so enumeration does not depend on the live
            // collection while UpdateTrack runs.
            foreach(var track in album.Tracks.ToArray())
            {
                LocalTrack localtrack;
                // Tracks with no stored LocalTrack are skipped and add nothing to the album's
                // attempt count.
                if (!_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out localtrack, true))
                {
                    continue;
                }

                // The change is made on a clone. The stored row is replaced only through the
                // UpdateTrack call below.
                localtrack = (LocalTrack)localtrack.Clone();

                // Manually matched tracks keep their status and count. They are still written back
                // unchanged.
                if (localtrack.MetadataLookupStatus != MetadataLookupStatus.Manual)
                {
                    int thisattempt = NextAttemptCount(localtrack.MetadataLookupAttemptCount, localtrack.MetadataLookupStatusTimestamp, now, album.AlbumId);
                    localtrack.MetadataTrackId = null; // track was notfound
                    localtrack.MetadataLookupStatus = MetadataLookupStatus.NotFound;
                    // The clump id ties the failure to this album. _IsFirstTimeIdentification
                    // compares it to decide which queue the album goes to on its next load.
                    localtrack.MetadataLookupClumpId = TinySooid.Get(album.AlbumId).GuidData;
                    // This timestamp is where the retry interval starts. NextAttemptCount also
                    // reads it on the next failure to decide whether the count advances.
                    localtrack.MetadataLookupStatusTimestamp = now.Ticks;
                    localtrack.MetadataLookupAttemptCount = thisattempt;
                    localtrack.MetadataUpdateTimestamp = null;
                    // The log reports the highest count among the album's tracks, since each track
                    // advances on its own timestamp.
                    attemptforalbum = Math.Max(attemptforalbum, thisattempt);
                }
                _library.UpdateTrack(localtrack, null, null);
            }

            _LogRetryScheduled(album.AlbumId, attemptforalbum);
        }

        // True unless a track of the album is still within its scheduled retry interval; a track
        // without a timestamp makes the album ready right away. Used by the retry-queue drain to
        // skip albums whose retry interval hasn't expired yet.
        private bool _IsReadyForRetry(LibraryAlbum album)
        {
            DateTime now = RealTime.UtcNow;
            foreach (var item in album.Tracks)
            {
                LocalTrack localtrack;
                if (!_library.Database.TryGetValue(TinySooid.Get(item.TrackId), out localtrack, true))
                {
                    continue;
                }

                // Always attempt albums with a track lacking a timestamp so those rows can't
                // permanently stall the retry queue.
                if (localtrack.MetadataLookupStatusTimestamp == null)
                {
                    return true;
                }

                // Example: a track with attempt count 2 that last failed 3 days ago needs at least
                // 4 days, so the album is not ready.
                DateTime lastattempt = _LastAttempt(localtrack.MetadataLookupStatusTimestamp.Value);
                // A missing count reads as 0, which GetRetryInterval clamps to the first tier.
                TimeSpan fullinterval = GetRetryInterval(localtrack.MetadataLookupAttemptCount.GetValueOrDefault(), album.AlbumId);
                if (now - lastattempt < fullinterval)
                {
                    // One track still inside its interval holds back the whole album, even if
                    // other tracks are already due.
                    return false;
                }
            }
            // Also returned when none of the album's tracks is found in the database.
            return true;
        }

        /// <summary>
        /// Any change, whether the network comes up or goes down, clears the backoff and schedules
        /// a spin 5000 ms later. If the network is still down, the next failure simply backs off
        /// again.
        /// </summary>
        private void ev_reachability_changed(NetworkReachability reachability)
        {
            // Moves the work onto the captured thread, since the event may fire on another thread.
            _cx.Post(() =>
            {
                if (!_enabled)
                {
                    return;
                }

                _ResetBackoff();
                _cx.AddOneShotTimer(5000, _SpinQueue);
            });
        }

        /// <summary>
        /// Registered for both the logged-in and the licensed events, and the boolean argument is
        /// ignored. The halt is lifted only once both hold.
        /// </summary>
        private void ev_accountstatus_changed(Zalsabex.Broker.Api.Accounts accounts, bool value)
        {
            _cx.Post(() =>
            {
                if (!_enabled)
                {
                    return;
                }

                if (_state.Accounts.IsLoggedIn && _state.Accounts.IsLicensed && _halted)
                {
                    _halted = false;
                    // Clears the identifier's own halt as well. No spin is started here, because
                    // the halt emptied both queues; albums come back through a later Load and
                    // Flush.
                    Zalsabex.Metadata.Identifier.Identifier.ClearHalt();
                }
            });
        }

        private readonly State _state;
        private readonly Library _library;
        /// <summary>
        /// Albums buffered by Load until the next Flush.
        /// </summary>
        private readonly List<LibraryAlbum> _loadalbums = new List<LibraryAlbum>();
        /// <summary>
        /// Albums buffered by Unload until the next Flush. They are applied before the loads.
        /// </summary>
        private readonly List<LibraryAlbum> _unloadalbums = new List<LibraryAlbum>();
        /// <summary>
        /// Albums that have not been identified for their current clump, keyed by album id so a
        /// re-add replaces the entry. These go ahead of the retry queue, and failed or changed
        /// lookups are put back here.
        /// </summary>
        private Dictionary<long, LibraryAlbum> _firsttime_queue = new Dictionary<long, LibraryAlbum>();
        /// <summary>
        /// Albums with a recorded lookup outcome. They are dispatched only once _IsReadyForRetry
        /// passes and, when scheduling is on, only inside the user's time window.
        /// </summary>
        private Dictionary<long, LibraryAlbum> _retry_queue = new Dictionary<long, LibraryAlbum>();
        /// <summary>
        /// Results that are fully prepared but not yet written. _TryFlushBatch decides when
        /// _FlushBatch applies them.
        /// </summary>
        private readonly List<PreparedResult> _pendingBatch = new List<PreparedResult>();
        private readonly CallingThread _cx;
        private bool _isdisposed;
        private bool _enabled;
        private bool _halted;
        private readonly bool _skipimagedownload;
        /// <summary>
        /// Taken in _SpinQueue just before dispatch. It is released by _FinishedIdentification, or
        /// directly in the Halted branch.
        /// </summary>
        private int _identifications_in_progress;
        private readonly ProgressPair _progress = new ProgressPair();
        private readonly NetworkBackoff _backoff;
        /// <summary>
        /// Stays null when identification is disabled; Dispose handles that with ?.
        /// </summary>
        private ScheduledWorkTracker _scheduler;

        public Identification(State state, Library library)
        {
            Log.WriteInfo("[identification] Starting");
            _state = state;
            _library = library;
            // Captures the current thread's context, so the object has to be constructed on the
            // thread that will drive it.
            _cx = CallingThread.Current;
            // The backoff reads local time and schedules its retry timers on the captured thread.
            _backoff = new NetworkBackoff(
                () => DateTime.Now,
                (ms, fire) => _cx.AddOneShotTimer(ms, fire),
                _state.BackgroundWork.Import);
            // When either switch turns this off, no events are subscribed, the scheduler is never
            // created, and Load, Unload and Flush do nothing.
            _enabled = CommandLine.Get("nometadata") == null && state.Config.MetadataRetrievalSupported;
            _skipimagedownload = CommandLine.Get("skipimagedownload") != null;

            if (_enabled)
            {
                _state.NetworkReachability.ReachabilityChanged += ev_reachability_changed;
                _state.Accounts.IsLoggedInChanged += ev_accountstatus_changed;
                _state.Accounts.IsLicensedChanged += ev_accountstatus_changed;

                _state.BackgroundWork.MetadataImprovement.Initialized();
                // The scheduler is handed the retry queue size, _SpinQueue, and _OnWindowClosed as
                // its last callback. The retry queue is the part tied to the user's time window.
                _scheduler = new ScheduledWorkTracker(
                    _cx,
                    _state.BackgroundWork,
                    "identification",
                    () => _state.BackgroundWork.BackgroundWorkSchedulingEnabled,
                    () => _retry_queue.Count,
                    _SpinQueue,
                    null,
                    _OnWindowClosed);
            }
        }

        private void _OnWindowClosed()
        {
            // Reports only when retry albums are left over at the end of the window. A reporting
            // exception is logged and never propagated into the scheduler.
            if (_retry_queue.Count > 0)
            {
                try
                {
                    Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
                    {
                        Type = "core.background_work.reidentification.completed",
                        Properties =
                        {
                            { "mode", "scheduled" },
                            { "outcome", "window_closed" },
                            { "album_count_remaining", _retry_queue.Count }
                        }
                    });
                }
                catch (Exception e)
                {
                    Log.WriteWarning($"[identification] failed to report window closed analytics: {e}");
                }
            }
        }

        public void Dispose()
        {
            // A second call returns at once.
            if (_isdisposed)
                return;

            _isdisposed = true;
            // Turning _enabled off makes the pending callbacks from IdentifyAlbum, GetMetadata and
            // the awaits in _FinishApplyingResult return early.
            _enabled = false;
            // Prepared results that were not yet written are dropped, not applied.
            _pendingBatch.Clear();
            // Removing a handler that was never added is a no-op in C#, so this is fine even when
            // the constructor skipped subscribing.
            _state.NetworkReachability.ReachabilityChanged -= ev_reachability_changed;
            _state.Accounts.IsLoggedInChanged -= ev_accountstatus_changed;
            _state.Accounts.IsLicensedChanged -= ev_accountstatus_changed;

            _scheduler?.Dispose();
            _backoff.Reset();
        }

        public void Load(LibraryAlbum album)
        {
            if (!_enabled)
                return;
            // Nothing is queued or dispatched until Flush runs.
            _loadalbums.Add(album);
        }

        public void Unload(LibraryAlbum album)
        {
            if (!_enabled)
                return;
            _unloadalbums.Add(album);
        }

        /// <summary>
        /// Returns true if any stored track's clump id differs from this album's, or if a track has
        /// no lookup timestamp. Successful matches clear that timestamp in _ApplyPreparedResult, so
        /// an identified album reloads into the first-time queue. An album with no stored tracks
        /// returns false and goes to the retry queue.
        /// </summary>
        private bool _IsFirstTimeIdentification(LibraryAlbum album)
        {
            Guid clumpid = TinySooid.Get(album.AlbumId).GuidData;

            foreach (var item in album.Tracks)
            {
                LocalTrack localtrack;
                if (_library.Database.TryGetValue(TinySooid.Get(item.TrackId), out localtrack, true))
                {
                    if (clumpid != localtrack.MetadataLookupClumpId)
                    {
                        return true;
                    }

                    if (localtrack.MetadataLookupStatusTimestamp == null)
                    {
                        return true;
                    }
                }

            }

            return false;
        }

        public void Flush()
        {
            if (!_enabled)
            {
                return;
            }

            // Unloads are applied first, so an album that is both unloaded and loaded in the same
            // Flush ends up queued.
            if (_unloadalbums.Count > 0)
            {
                try
                {
                    // unloaded albums can pluck out of the firsttime queue
                    foreach (var album in _unloadalbums)
                    {
                        // Removes the album from both queues by id; an id that is absent is
                        // ignored.
                        _firsttime_queue.Remove(album.AlbumId);
                        _retry_queue.Remove(album.AlbumId);
                    }
                }
                finally
                {
                    // The buffer is cleared even if removal throws, so a bad entry is not replayed
                    // on every Flush.
                    _unloadalbums.Clear();
                }
            }

            if (_loadalbums.Count > 0)
            {
                try
                {
                    foreach (var album in _loadalbums)
                    {
                        // The queue is chosen again on every load, so an album can move from one
                        // queue to the other. Its old entry is not removed from the queue it left.
                        if (_IsFirstTimeIdentification(album))
                            _firsttime_queue[album.AlbumId] = album;
                        else
                            _retry_queue[album.AlbumId] = album;
                    }
                }
                finally
                {
                    _loadalbums.Clear();
                    // Spins even if sorting threw part way, so albums queued before the exception
                    // still start.
                    _SpinQueue();
                }
            }

            // Progress counts everything queued in both queues, not only the albums in flight.
            _progress.SetOutstanding(_firsttime_queue.Count + _retry_queue.Count);
            _UpdateStatus();
        }

        private void _FinishedIdentification(bool skip_spinq = false)
        {
            // Every dispatched identification has to reach this exactly once, or the parallelism
            // slot stays taken. The Halted branch does not call it; it releases its slot itself.
            _identifications_in_progress--;
            _progress.Credit(1);
            // The count is decremented first, so when the last lookup in flight finishes,
            // _TryFlushBatch sees zero and applies a partial batch.
            _TryFlushBatch();
            if (!skip_spinq)
                _SpinQueue();
            _UpdateStatus();
        }

        private void _UpdateStatus()
        {
            // While halted, progress is cleared so the status shows HaltedUpdateNeeded and not a
            // stale count.
            if (_halted)
            {
                _progress.Clear();
            }

            _progress.Settle();

            MetadataImprovementState state;
            if (_halted)
            {
                state = MetadataImprovementState.HaltedUpdateNeeded;
            }
            else if (_progress.Total > 0)
            {
                state = MetadataImprovementState.IdentifyingAlbum;
            }
            else
            {
                state = MetadataImprovementState.Idle;
            }

            _state.BackgroundWork.MetadataImprovement.Update(
                state,
                _progress.Total,
                _progress.Completed);
        }

        private void _ResetBackoff()
        {
            _backoff.Reset();
        }

        private void _OnTempFailureResponse()
        {
             // The backoff calls _SpinQueue when its wait ends. Until then, _SpinQueue returns at
             // the IsWaiting check.
             _backoff.OnNetworkError(_SpinQueue);
        }

        /// <summary>
        /// Builds the identifier input from each stored track's cleaned tags. It also returns a
        /// SHA-1 over the album id and those tags. Comparing this hash before and after a lookup
        /// shows whether the album changed in the meantime.
        /// </summary>
        private List<IdentifyFile> _ComputeFiles(LibraryAlbum album, out SHA1Hash hash)
        {
            using (var memory = new ByteBufferStream())
            {
                // include the album id itself to distinguish the couple albums without any tracks
                BinaryHelper.WriteLong(album.AlbumId, memory);

                var files = new List<IdentifyFile>();

                foreach (var track in album.Tracks)
                {
                    LocalTrack localtrack;

                    if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out localtrack, true))
                    {
                        MultiDictionary<string, string> tags;
                        MusicTags musictags;

                        if (_library.Database.TryGetTags(TinySooid.Get(track.TrackId), out tags))
                        {
                            musictags = new MusicTags(tags);
                        }
                        else
                        {
                            musictags = new MusicTags((MusicTagsSettings)null);
                        }

                        // Numbers guessed from filenames are dropped, and the library's own track
                        // and media numbers are used, with 0 meaning unknown.
                        musictags.TrackNumberFromFilename = null;
                        musictags.MediaNumberFromFilename = null;

                        musictags.TrackNumber = track.TrackNumber == 0 ? (int?)null : track.TrackNumber;
                        musictags.MediaNumber = track.MediaNumber == 0 ? (int?)null : track.MediaNumber;

                        foreach (var group in musictags.ToCleanTags())
                        {
                            foreach (var item in group)
                            {
                                BinaryHelper.WriteLong(track.TrackId, memory); //include file id in hashfor external edits (rescans or mounted locations as they don't notify us in any way)
                                BinaryHelper.WriteString(group.Key, memory);
                                BinaryHelper.WriteString(item, memory);
                            }
                        }

                        // A track with no stored LocalTrack adds neither a file nor hash bytes.
                        files.Add(new IdentifyFile(FakeSooid.Get(track.TrackId), new IdentifyTags(musictags)));
                    }
                }

                // The hash always covers the album id, so an album with no stored tracks still
                // gets a hash and an empty file list.
                hash = SHA1Hash.Compute(memory.Buffer);
                return files;
            }
        }

        private bool _ShouldProcessRetryQueue()
        {
            // With scheduling off, retry albums may run at any time.
            if (!_state.BackgroundWork.BackgroundWorkSchedulingEnabled)
            {
                return true;
            }

            return _state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow;
        }

        /// <summary>
        /// Pulls albums until one is dispatched or a guard stops it. Podcast and audiobook-only
        /// albums are settled inline, and albums with no files are dropped; neither uses a slot.
        /// The loop moves on after both. The chosen album is then sent to the identifier, and its
        /// callback routes each outcome to writing, requeueing, failure recording or halting.
        /// </summary>
        private void _SpinQueue()
        {
            long albumid;
            LibraryAlbum album;
            List<IdentifyFile> files;
            SHA1Hash before_hash;

            while (true)
            {
                // These guards are checked again after each inline album, so a change in halt,
                // backoff or enabled state stops the loop between albums.
                if (_identifications_in_progress >= IDENTIFIER_PARALLELISM)
                    return;

                if (_backoff.IsWaiting)
                    return; // Spin queue will be called once back off has expired

                if (_halted)
                    return;

                if (!_enabled)
                    return;

                if (_firsttime_queue.Count > 0)
                {
                    // Takes whichever key the dictionary yields first; no particular order is
                    // enforced.
                    albumid = _firsttime_queue.Keys.First();
                    album = _firsttime_queue[albumid];
                    _firsttime_queue.Remove(albumid);

                    Log.WriteTrace("[identification] processing first-time album {0}", albumid);
                    try
                    {
                        // The +1 counts the album that was just removed.
                        Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
                        {
                            Type = "core.background_work.identification.started",
                            Properties =
                            {
                                { "mode", "immediate" },
                                { "album_count_in_queue", _firsttime_queue.Count + 1 }
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning($"[identification] failed to report identification started analytics: {e}");
                    }

                    // This "completed" event fires when the last first-time album is dispatched,
                    // before its lookup returns.
                    if (_firsttime_queue.Count == 0)
                    {
                        try
                        {
                            Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
                            {
                                Type = "core.background_work.identification.completed",
                                Properties =
                                {
                                    { "mode", "immediate" },
                                    { "outcome", "complete" },
                                    { "album_count_remaining", 0 }
                                }
                            });
                        }
                        catch (Exception e)
                        {
                            Log.WriteWarning($"[identification] failed to report identification completed analytics: {e}");
                        }
                    }
                }
                else if (_retry_queue.Count > 0)
                {
                    if (!_ShouldProcessRetryQueue())
                    {
                        if (!_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
                        {
                            Log.WriteTrace("[identification] outside window, waiting");
                        }
                        // Returns without a timer; retry work resumes when the scheduler, which
                        // was handed _SpinQueue, calls it again.
                        return;
                    }

                    // Find the first album that's actually due for retry. Albums not yet past
                    // their scheduled retry interval stay in the queue for a later pass.
                    albumid = -1;
                    album = null;
                    // A linear scan, where each candidate costs one database lookup per track in
                    // _IsReadyForRetry.
                    foreach (var kvp in _retry_queue)
                    {
                        if (_IsReadyForRetry(kvp.Value))
                        {
                            albumid = kvp.Key;
                            album = kvp.Value;
                            break;
                        }
                    }
                    if (album == null)
                    {
                        Log.WriteTrace("[identification] retry queue has {0} albums but none ready for retry yet", _retry_queue.Count);
                        // No timer is armed here. Albums that are not yet due wait for the next
                        // spin from a Flush, a finished lookup, a reachability change or the
                        // scheduler.
                        return;
                    }
                    _retry_queue.Remove(albumid);

                    Log.WriteTrace("[identification] processing retry album {0}", albumid);
                    try
                    {
                        Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
                        {
                            Type = "core.background_work.reidentification.started",
                            Properties =
                            {
                                { "mode", "scheduled" },
                                { "album_count_in_queue", _retry_queue.Count + 1 }
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning($"[identification] failed to report reidentification started analytics: {e}");
                    }
                }
                else
                {
                    // Reached on every spin with both queues empty, including the spin after each
                    // finished lookup, so this event can be reported more than once.
                    Log.WriteTrace("[identification] _SpinQueue: both queues empty, nothing to process");
                    try
                    {
                        string mode = _state.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
                        Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
                        {
                            Type = "core.background_work.reidentification.completed",
                            Properties =
                            {
                                { "mode", mode },
                                { "outcome", "complete" },
                                { "album_count_remaining", 0 }
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning($"[identification] failed to report reidentification completed analytics: {e}");
                    }
                    return; // no albums to identify
                }

                // All() is true for an album with no tracks, so such an album also takes this
                // inline path. It writes nothing and only credits progress.
                if (album.Tracks.All(x => x.IsPodcast || x.IsAudioBook))
                {
                    DateTime now_podcast = RealTime.UtcNow;
                    foreach (var track in album.Tracks.ToArray())
                    {
                        LocalTrack localtrack;
                        if (_library.Database.TryGetValue(TinySooid.Get(track.TrackId), out localtrack, true))
                        {
                            localtrack = (LocalTrack)localtrack.Clone();
                            if (localtrack.MetadataLookupStatus != MetadataLookupStatus.Manual)
                            {
                                localtrack.MetadataTrackId = null;
                                localtrack.MetadataLookupStatus = MetadataLookupStatus.NotFound;
                                localtrack.MetadataLookupClumpId = TinySooid.Get(album.AlbumId).GuidData;
                                localtrack.MetadataLookupStatusTimestamp = now_podcast.Ticks;
                                // Attempt count 0 with a timestamp maps to the first tier. Because
                                // the clump id matches, a later load sends the album to the retry
                                // queue, where it waits about 2 days plus jitter.
                                localtrack.MetadataLookupAttemptCount = 0;
                                localtrack.MetadataUpdateTimestamp = null;
                            }
                            _library.UpdateTrack(localtrack, null, null);
                        }
                    }
                    // Progress is credited without touching the slot count, since nothing was
                    // dispatched.
                    _progress.Credit(1);
                    _TryFlushBatch();
                    _UpdateStatus();
                }
                else
                {
                    files = _ComputeFiles(album, out before_hash);
                    // An empty list means none of the tracks are stored. The album has already
                    // been taken off its queue, so it is dropped with no record.
                    if (files.Count > 0)
                        break;
                }
            }

            // From here on, the slot must be released by exactly one path in the callback below.
            _identifications_in_progress++;

            _state.BackgroundWork.MetadataImprovementActivity?.Stamp("MetadataImprovementStatus dispatch");

            Log.WriteTrace("[identification] <{0}> Identifying album [{1} - {2}] with {3} tracks",
                            album.AlbumId,
                            string.Join(", ", from x in album.MainPerformers
                                              select x.Name),
                            album.Title,
                            files.Count);

            // The callback reuses the album and albumid locals of this call. before_hash is the
            // fingerprint taken before the lookup, and it is compared again once the result is in.
            Zalsabex.Metadata.Identifier.Identifier.IdentifyAlbum(files, result =>
                {
                    // After Dispose, the result is ignored.
                    if (!_enabled)
                        return;

                    // The album is reloaded by id, since it may have been removed or changed while
                    // the lookup ran.
                    album = _library.GetAlbumById(albumid, false, false);
                    if (album == null || album.HasReferences == false)
                    {
                        Log.WriteTrace("[identification] album changed out from under us. aborting identification (in _SpinQueue)");
                        _FinishedIdentification();
                        return;
                    }

                    Log.WriteDebug("[identification] <{0}> status: {1}", album.AlbumId, result.Status);

                    switch (result.Status)
                    {
                        case IdentifyStatus.Identified:
                            // A response from the service shows the network works, so the backoff
                            // is cleared before the result is processed.
                            _ResetBackoff();
                            // A successful status needs no action here: the result already sits in
                            // _pendingBatch. The finally block releases the slot, and that release
                            // may flush the batch.
                            _ProcessResult(album, before_hash, result, res =>
                                {
                                    try
                                    {
                                        if (res.IsSuccess == false)
                                        {
                                            // A network failure while fetching metadata puts the
                                            // album back as first-time and backs off. An
                                            // UnexpectedError, including a fetch with missing
                                            // objects, falls to _RecordFailure.
                                            if (res.Status == Status.NetworkError || res.Status == Status.NetworkTimeout)
                                            {
                                                Log.WriteWarning("[identification] requeueing album that failed due to network (processresult)");
                                                _firsttime_queue[album.AlbumId] = album;
                                                _OnTempFailureResponse();
                                            }
                                            else if (res.Status == Status.Canceled)
                                            {
                                                Log.WriteTrace("[identification] ignoring album that was canceled during lookup");
                                            }
                                            else
                                            {
                                                Log.WriteWarning("[identification] ignoring album that failed for other reason " + res.Status);
                                                _RecordFailure(album, RealTime.UtcNow);
                                            }
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        Log.WriteException("[identification] recording failure (processresult)", exp);
                                    }
                                    finally
                                    {
                                        _FinishedIdentification();
                                    }
                                });
                            break;

                        case IdentifyStatus.CouldNotIdentify:
                            _ResetBackoff();

                            SHA1Hash dummy;
                            // Recomputes the fingerprint only to compare it with before_hash; the
                            // file list is discarded.
                            _ComputeFiles(album, out dummy);

                            try
                            {
                                // Equal hashes mean the identifier saw the current tags, so the
                                // tracks are marked NotFound and the album's metadata link is
                                // cleared. Different hashes mean the tags changed during the
                                // lookup, so the album is queued again as first-time.
                                if (before_hash == dummy)
                                {
                                    _RecordFailure(album, RealTime.UtcNow);

                                    LocalAlbum localalbum;
                                    if (!_library.Database.TryGetValue(TinySooid.Get(album.AlbumId), out localalbum, true))
                                    {
                                        // A missing local album throws into the catch below, which
                                        // logs it; the finally still releases the slot.
                                        throw new InvalidOperationException();
                                    }
                                    localalbum = (LocalAlbum)localalbum.Clone();
                                    localalbum.MetadataAlbumId = null;
                                    _library.UpdateAlbum(localalbum, null, null);
                                }
                                else
                                {
                                    _firsttime_queue[album.AlbumId] = album;
                                    Log.WriteTrace("[identification] album hash changed during lookup. Disregarding result (in _SpinQueue)");
                                }
                            }
                            catch (Exception e)
                            {
                                Log.WriteException("[identification] recording failure (couldnotidentify)", e);
                            }
                            finally
                            {
                                _FinishedIdentification();
                            }

                            break;

                        case IdentifyStatus.TemporaryFailure:
                            Log.WriteWarning("[identification] requeueing album that failed in a temporary manner");
                            // Requeued as first-time wherever the album came from, so a retry
                            // album loses its place in the retry schedule. It is then picked as
                            // soon as the backoff allows.
                            _firsttime_queue[album.AlbumId] = album;
                            _OnTempFailureResponse();
                            _FinishedIdentification();
                            break;

                        case IdentifyStatus.NetworkFailure:
                            Log.WriteWarning("[identification] requeueing album that failed due to network (identifyalbum)");
                            _firsttime_queue[album.AlbumId] = album;
                            _OnTempFailureResponse();
                            _FinishedIdentification();
                            break;

                        case IdentifyStatus.Halted:
                            Log.WriteError("[identification] identifier is halted. abandoning identification until next run");
                            // Results already prepared are written before everything else is
                            // dropped. Because _halted is not yet set, the flush goes through
                            // _FlushBatch directly.
                            _FlushBatch();
                            _loadalbums.Clear();
                            _unloadalbums.Clear();
                            _firsttime_queue.Clear();
                            _retry_queue.Clear();
                            // The slot for this identification is released here so the
                            // parallelism count is still correct once the halt is cleared.
                            _identifications_in_progress--;
                            // While this is set, _SpinQueue does nothing. Only
                            // ev_accountstatus_changed clears it, once the account is both logged
                            // in and licensed.
                            _halted = true;
                            _UpdateStatus();
                            break;

                        default:
                            // An unrecognized status only releases the slot. The album is neither
                            // requeued nor marked.
                            Log.WriteError("[identification] unknown status: {0}", result.Status);
                            _FinishedIdentification();
                            break;
                    }
                });
        }

        /// <summary>
        /// Decides which returned objects need downloading, using the library's NeedsUpdate check
        /// on each content hash. The counts below only feed the trace log. Every error path reports
        /// a Status through cb_result, while the success path hands over to _FinishApplyingResult.
        /// </summary>
        private void _ProcessResult(LibraryAlbum album, SHA1Hash before_hash, Zalsabex.Metadata.Identifier.IdentifyAlbumResult result, ResultCallback cb_result)
        {
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                IEnumerable<Sooid> trackids = result.Tracks
                    .Where(h => _library.NeedsUpdate(h.TrackId, h.ContentHash, MetadataObjectType.Track))
                    .Select(h => h.TrackId);
                IEnumerable<Sooid> objectids = result.Metadata
                    .Where(h => _library.NeedsUpdate(h.ObjectId, h.ContentHash, h.ObjectType))
                    .Select(h => h.ObjectId);
                // Distinct drops an id that shows up both as a track and in the metadata list.
                List<Sooid> tofetch = trackids.Concat(objectids).Distinct().ToList();

                int albumcount = result.Metadata.Count(x => Zalsabex.Broker.Api.Utils.IsAlbumId(x.ObjectId));
                int workcount = result.Metadata.Count(x => Zalsabex.Broker.Api.Utils.IsWorkId(x.ObjectId));
                int performancecount = result.Metadata.Count(x => Zalsabex.Broker.Api.Utils.IsPerformanceId(x.ObjectId));
                int lyricscount = result.Metadata.Count(x => Zalsabex.Broker.Api.Utils.IsLyricsId(x.ObjectId));
                int performercount = result.Metadata.Count(x => Zalsabex.Broker.Api.Utils.IsPerformerId(x.ObjectId));
                int trackcount = result.Tracks.Count;
                int albumfetch = tofetch.Count(x => Zalsabex.Broker.Api.Utils.IsAlbumId(x));
                int workfetch = tofetch.Count(x => Zalsabex.Broker.Api.Utils.IsWorkId(x));
                int performancefetch = tofetch.Count(x => Zalsabex.Broker.Api.Utils.IsPerformanceId(x));
                int lyricsfetch = tofetch.Count(x => Zalsabex.Broker.Api.Utils.IsLyricsId(x));
                int performerfetch = tofetch.Count(x => Zalsabex.Broker.Api.Utils.IsPerformerId(x));
                int trackfetch = tofetch.Count(x => Zalsabex.Broker.Api.Utils.IsTrackId(x));

                Log.WriteTrace("[identification]: Identified {12}. Downloading: {0}/{1} tracks {2}/{3} albums {4}/{5} performers {6}/{7} works {8}/{9} performances {10}/{11} lyrics]",
                               trackfetch, trackcount,
                               albumfetch, albumcount,
                               performerfetch, performercount,
                               workfetch, workcount,
                               performancefetch, performancecount,
                               lyricsfetch, lyricscount,
                               album);

                var performermetadata = new List<Performer>();
                var albummetadata = new List<Eldelin.Msg.Metadata.Album>();
                var workmetadata = new List<Work>();
                var performancemetadata = new List<Performance>();
                var lyricsmetadata = new List<Lyrics>();
                var trackmetadata = new List<Eldelin.Msg.Metadata.Track>();

                // When nothing needs fetching, _FinishApplyingResult runs with empty lists and
                // only the track links are written later.
                if (tofetch.Count > 0)
                {
                    _library.LegacyMetadataProxy.GetMetadata(tofetch, getresult =>
                        {
                            if (!_enabled)
                                return;

                            try
                            {
                                if (getresult.IsSuccess)
                                {
                                    var objects = new List<IMessage>();
                                    // Each returned object's id is removed from this set. Any id
                                    // left over throws, and the caller then records a failure
                                    // because the status becomes UnexpectedError.
                                    var missing = new HashSet<Sooid>(tofetch);
                                    foreach (IMessage obj in getresult.Value.Objects)
                                    {
                                        Sooid objectid = LibraryUtils.GetMetadataObjectId(obj);
                                        missing.Remove(objectid);
                                        objects.Add(obj);
                                    }

                                    if (missing.Count > 0)
                                    {
                                        Log.WriteTrace("[identifier] fetch came back incomplete:");
                                        foreach (var requested in tofetch.OrderBy(x => x))
                                        {
                                            Log.WriteTrace("[identifier]     requested {0} {1}", requested, missing.Contains(requested) ? "(missing)" : "");
                                        }
                                        throw new InvalidOperationException("metadata objects missing while fetching metadata for identifier (indicates serverside bug)");
                                    }

                                    // Each object is sorted into its typed list with as-casts. A
                                    // type not listed here is fetched but not applied.
                                    foreach (IMessage obj in objects)
                                    {
                                        var performer = obj as Performer;
                                        if (performer != null)
                                            performermetadata.Add(performer);

                                        var metaalbum = obj as Eldelin.Msg.Metadata.Album;
                                        if (metaalbum != null)
                                            albummetadata.Add(metaalbum);

                                        var work = obj as Work;
                                        if (work != null)
                                            workmetadata.Add(work);

                                        var performance = obj as Performance;
                                        if (performance != null)
                                            performancemetadata.Add(performance);

                                        var lyrics = obj as Lyrics;
                                        if (lyrics != null)
                                            lyricsmetadata.Add(lyrics);

                                        var metatrack = obj as Eldelin.Msg.Metadata.Track;
                                        if (metatrack != null)
                                            trackmetadata.Add(metatrack);
                                    }

                                    _FinishApplyingResult(album, before_hash, result, performermetadata, albummetadata, workmetadata, performancemetadata, trackmetadata, lyricsmetadata, cb_result);
                                }
                                else if (getresult.Status == Status.NetworkError || getresult.Status == Status.NetworkTimeout)
                                {
                                    Log.WriteTrace("[identification] neterror in getmetadata: " + getresult);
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
                {
                    _FinishApplyingResult(album, before_hash, result, performermetadata, albummetadata, workmetadata, performancemetadata, trackmetadata, lyricsmetadata, cb_result);
                }
            }
            catch (Exception e)
            {
                Log.WriteException("identification failed(0)", e);
                cb_result(Status.UnexpectedError);
            }
        }

        /// <summary>
        /// An async void method, so it never throws to its caller; every outcome goes through
        /// cb_result after the catch. It sorts albums and performers into image and no-image lists,
        /// downloads covers and enriches disc titles. It then queues a PreparedResult; all library
        /// writes wait for _FlushBatch.
        /// </summary>
        private async void _FinishApplyingResult(LibraryAlbum album, SHA1Hash before_hash, Zalsabex.Metadata.Identifier.IdentifyAlbumResult result, List<Performer> performermetadata, List<Eldelin.Msg.Metadata.Album> albummetadata, List<Work> workmetadata, List<Performance> performancemetadata, List<Eldelin.Msg.Metadata.Track> trackmetadata, List<Lyrics> lyricsmetadata, ResultCallback cb_result)
        {
            Status musicstatus;
            try
            {
                // we may not have all the metadata objects we need to compute an album cover.
                // but, we are missing enough to enumerate all albums and their performers.
                // so fake it up for the initial set
                HashSet<Sooid> image_performer_ids = [];
                List<Eldelin.Msg.Metadata.Album> noimage_albums = [];
                List<Performer> noimage_performers = [];
                List<Eldelin.Msg.Metadata.Album> image_albums = [];

                foreach (var a in albummetadata)
                {
                    // Only the main performers of returned albums qualify for the image list; any
                    // other performer goes to the no-image list.
                    image_performer_ids.Add(a.MainPerformerId);

                    Eldelin.Msg.Metadata.Album localalbum;
                    // When BeginUpdate returns false, the object is put on neither list and is
                    // never written.
                    if (_library.Database.BeginUpdate(a, out localalbum))
                    {
                        // A null stored copy means the album is new, so its own image list
                        // decides. Otherwise the result of LibraryUtils.CopyImageIds on the stored
                        // and incoming images decides.
                        if (localalbum == null)
                        {
                            if (a.Images.Count > 0)
                            {
                                image_albums.Add(a);
                            }
                            else
                            {
                                noimage_albums.Add(a);
                            }
                        }
                        else
                        {
                            if (LibraryUtils.CopyImageIds(localalbum.Images, a.Images))
                            {
                                image_albums.Add(a);
                            }
                            else
                            {
                                noimage_albums.Add(a);
                            }
                        }
                    }
                }

                List<Performer> image_performers = [];
                foreach (var p in performermetadata)
                {
                    Performer localperformer;
                    if (_library.Database.BeginUpdate(p, out localperformer))
                    {
                        if (localperformer == null)
                        {
                            if (p.Images.Count > 0 && image_performer_ids.Contains(p.PerformerId))
                            {
                                image_performers.Add(p);
                            }
                            else
                            {
                                noimage_performers.Add(p);
                            }
                        }
                        else
                        {
                            if (LibraryUtils.CopyImageIds(localperformer.Images, p.Images) && image_performer_ids.Contains(p.PerformerId))
                            {
                                image_performers.Add(p);
                            }
                            else
                            {
                                noimage_performers.Add(p);
                            }
                        }
                    }
                }

                // Covers are fetched before the result is queued, so the artwork can be written
                // together with the album.
                await LoadFirstAlbumImages(image_albums);

                // Checked again after each await, since Dispose may have run in the meantime.
                if (!_enabled)
                {
                    return;
                }

                ISet<Sooid> unenrichedalbums = await Zalsabex.Broker.Music.DiscEnrichment.EnrichDiscTitlesAsync(_state.Metadata, trackmetadata);

                // Tracks whose albums could not be enriched are collected here, so their update
                // timestamp can be withheld later.
                HashSet<Sooid> unenrichedtracks = new HashSet<Sooid>(
                    trackmetadata.Where(t => unenrichedalbums.Contains(t.AlbumId)).Select(t => t.TrackId));
                if (!_enabled)
                {
                    return;
                }

                // Only queued here. _FinishedIdentification runs from the caller's finally block,
                // so cb_result below leads to _TryFlushBatch.
                _pendingBatch.Add(new PreparedResult
                {
                    UnenrichedTracks = unenrichedtracks,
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
                    ImagePerformerIds = image_performer_ids
                });

                musicstatus = Status.Success;
            }
            catch (Exception e)
            {
                Log.WriteException("identification(2)", e);
                musicstatus = Status.UnexpectedError;
            }
            try
            {
                // An exception from the callback is logged here and never leaves this async void
                // method.
                cb_result(musicstatus);
            }
            catch (Exception exp)
            {
                Log.WriteException("[identification] completion callback", exp);
            }
        }

        // True when the album still has additional images remaining and no cover download
        // failure has been recorded for it.
        internal static bool _CoverDueNow(Eldelin.Msg.Metadata.Album metaalbum)
        {
            if (LibraryAdditionalImages.GetAlbumRemainingAdditionalImageCount(metaalbum) <= 0)
            {
                return false;
            }
            MusicDb.MetadataAlbumUserData userdata = metaalbum.UserData as MusicDb.MetadataAlbumUserData;
            // Missing user data, or user data of another type, counts as due, the same as having
            // no failure timestamp.
            return userdata == null || userdata.CoverFailureTimestamp == null;
        }

        /// <summary>
        /// Downloads covers one album at a time and stores the outcome as new UserData on the
        /// incoming album object. For albums that are already stored, _ApplyPreparedResult later
        /// replaces that UserData with the stored one.
        /// </summary>
        private async Task LoadFirstAlbumImages(List<Eldelin.Msg.Metadata.Album> albums)
        {
            if (_skipimagedownload)
            {
                return;
            }

            foreach (var album in albums)
            {
                Eldelin.Msg.Metadata.Album metaalbum = album;

                if (metaalbum.Images.Count > 0)
                {
                    // Download the cover before applying so the artwork shows up alongside the
                    // metadata.
                    Stopwatch sw = Stopwatch.StartNew();
                    // Awaited in turn, so a slow cover delays the rest of this album's result.
                    Base.Result<Image> result = await _library.Images.GetMetadataAlbumCoverStub(metaalbum.AlbumId);
                    var userdata = new MetadataAlbumUserData();
                    // There are three outcomes: a cover id on success, a not-found flag on
                    // NotFound, and a failure timestamp on any other status.
                    if (result.IsSuccess)
                    {
                        Log.WriteTrace("[identification] downloaded cover for {0} in {1}ms", metaalbum.AlbumId, sw.ElapsedMilliseconds);
                        userdata.CoverId = result.Value.ImageId;
                        userdata.CoverFailureTimestamp = null;
                        userdata.CoverNotFound = null;
                    }
                    else if (result.Status == Status.NotFound)
                    {
                        Log.WriteTrace("[identification] notfound cover for {0} in {1}ms", metaalbum.AlbumId, sw.ElapsedMilliseconds);
                        userdata.CoverId = null;
                        userdata.CoverNotFound = true;
                        userdata.CoverFailureTimestamp = null;
                    }
                    else
                    {
                        Log.WriteWarning("[identification] failed to download album cover: " + result);
                        userdata.CoverId = null;
                        userdata.CoverNotFound = null;
                        userdata.CoverFailureTimestamp = RealTime.UtcNow.Ticks;
                    }
                    metaalbum.UserData = userdata;
                }
            }
        }

        /// <summary>
        /// Everything _ApplyPreparedResult needs to write one album's result later, including the
        /// hash taken before the lookup.
        /// </summary>
        private class PreparedResult
        {
            public LibraryAlbum Album;
            public SHA1Hash BeforeHash;
            public Zalsabex.Metadata.Identifier.IdentifyAlbumResult Result;
            public List<Performer> NoImagePerformers;
            public List<Performer> ImagePerformers;
            public List<Eldelin.Msg.Metadata.Album> NoImageAlbums;
            public List<Eldelin.Msg.Metadata.Album> ImageAlbums;
            public List<Work> WorkMetadata;
            public List<Performance> PerformanceMetadata;
            public List<Eldelin.Msg.Metadata.Track> TrackMetadata;
            public List<Lyrics> LyricsMetadata;
            public HashSet<Sooid> ImagePerformerIds;
            public ISet<Sooid> UnenrichedTracks;
        }

        private void _TryFlushBatch()
        {
            // Flushes at 50 pending results, on halt, or when nothing is in flight. Example: with
            // 3 lookups in flight and 10 results pending, nothing happens until the last lookup
            // finishes and the count reaches 0.
            if (_pendingBatch.Count >= APPLY_BATCH_SIZE || _halted || (_identifications_in_progress == 0 && _pendingBatch.Count > 0))
            {
                _FlushBatch();
            }
        }

        private void _FlushBatch()
        {
            if (_pendingBatch.Count == 0)
            {
                return;
            }

            // The list is copied and cleared before applying, so _pendingBatch is already empty
            // while the results are written.
            var list = new List<PreparedResult>(_pendingBatch);
            _pendingBatch.Clear();

            Log.WriteInfo("[identification] applying batched results for {0} albums", list.Count);

            foreach (var p in list)
            {
                _ApplyPreparedResult(p);
            }
        }

        private const int APPLY_BATCH_SIZE = 50;

        /// <summary>
        /// Writes performers, works, performances, albums, lyrics and metadata tracks first. It
        /// then links the local tracks and album, but only if the album still exists and its hash
        /// still matches. Any exception falls to the catch, which records a failure for the album.
        /// </summary>
        private void _ApplyPreparedResult(PreparedResult p)
        {
            try
            {
                foreach (var perf in p.NoImagePerformers)
                {
                    Performer localperformer;
                    if (_library.Database.TryGetValue(perf.PerformerId, out localperformer, true))
                    {
                        // Keeps the stored user data instead of the incoming one.
                        perf.UserData = localperformer.UserData;
                    }
                    _library.UpdatePerformer(null, perf, null, true);
                }

                foreach (var perf in p.ImagePerformers)
                {
                    Performer localperformer;
                    if (_library.Database.TryGetValue(perf.PerformerId, out localperformer, true))
                    {
                        perf.UserData = localperformer.UserData;
                    }
                    _library.UpdatePerformer(null, perf, null, true);
                }

                foreach (var item in p.WorkMetadata)
                {
                    _library.UpdateWork(null, item, null);
                    p.ImagePerformerIds.Add(item.ComposerId);
                }

                foreach (var item in p.PerformanceMetadata)
                {
                    _library.UpdatePerformance(null, item, null);
                }

                foreach (var a in p.NoImageAlbums)
                {
                    Eldelin.Msg.Metadata.Album localalbum;
                    if (_library.Database.TryGetValue(a.AlbumId, out localalbum, true))
                    {
                        a.UserData = localalbum.UserData;
                    }
                    _library.UpdateAlbum(null, a, null);
                }

                foreach (var a in p.ImageAlbums)
                {
                    Eldelin.Msg.Metadata.Album localalbum;
                    if (_library.Database.TryGetValue(a.AlbumId, out localalbum, true))
                    {
                        a.UserData = localalbum.UserData;
                    }
                    _library.UpdateAlbum(null, a, null);
                }

                foreach (var lyrics in p.LyricsMetadata)
                {
                    _library.UpdateLyrics(null, lyrics, null);
                }

                foreach (var item in p.TrackMetadata)
                {
                    _library.UpdateTrack(null, item, null);
                }

                var albumapi = _library.GetAlbumById(p.Album.AlbumId, false, false);
                // By this point the metadata objects are already written; only the linking of
                // local records is skipped.
                if (albumapi == null || !albumapi.HasReferences)
                {
                    Log.WriteTrace("[identification] album changed out from under us. skipping local record update (in _ApplyPreparedResult)");
                    return;
                }

                SHA1Hash dummy;
                _ComputeFiles(albumapi, out dummy);

                // If the tags changed between the lookup and now, the match is discarded and the
                // album is queued again as first-time.
                if (p.BeforeHash != dummy)
                {
                    _firsttime_queue[albumapi.AlbumId] = albumapi;
                    Log.WriteTrace("[identification] album hash changed during lookup. Disregarding result (in _ApplyPreparedResult)");
                    return;
                }

                var majority = new MajorityVote<Sooid>();
                var trackenrichment = new List<(long, Sooid)>();

                foreach (var track in p.Result.Tracks)
                {
                    // FileId holds the library track id that _ComputeFiles wrapped with
                    // FakeSooid.Get, so it maps back to the local track.
                    var trackidsooid = FakeSooid.Get(track.FileId);
                    var existingtrack = _library.GetTrackById(trackidsooid, false, false);
                    if (existingtrack == null)
                    {
                        Log.WriteWarning("[identification] track id {0} not found", trackidsooid);
                        continue;
                    }

                    LocalTrack localtrack;
                    if (!_library.Database.TryGetValue(TinySooid.Get(trackidsooid), out localtrack, true))
                    {
                        return;
                    }
                    localtrack = (LocalTrack)localtrack.Clone();
                    localtrack.MetadataTrackId = track.TrackId;
                    trackenrichment.Add((trackidsooid, track.TrackId));
                    localtrack.MetadataLookupStatus = MetadataLookupStatus.Success;
                    localtrack.MetadataLookupClumpId = TinySooid.Get(albumapi.AlbumId).GuidData;
                    // A success clears the timestamp and the count. The next load therefore treats
                    // the album as first-time, and any earlier failure history is gone.
                    localtrack.MetadataLookupStatusTimestamp = null;
                    localtrack.MetadataLookupAttemptCount = null;
                    // A null set counts as enriched. Otherwise only tracks whose albums were
                    // enriched get an update timestamp.
                    bool thisalbumenrichedbydisctitle = p.UnenrichedTracks == null || !p.UnenrichedTracks.Contains(track.TrackId);
                    localtrack.MetadataUpdateTimestamp = thisalbumenrichedbydisctitle ? RealTime.UtcNow.Ticks : null;
                    _library.UpdateTrack(localtrack, null, null);

                    bool matched = false;
                    // Each linked track votes for its metadata album. The vote comes from this
                    // batch's tracks when possible, otherwise from the database, and a track found
                    // in neither throws.
                    foreach (var m in p.TrackMetadata)
                    {
                        if (m.TrackId == localtrack.MetadataTrackId)
                        {
                            majority.Add(m.AlbumId);
                            matched = true;
                            break;
                        }
                    }
                    if (!matched)
                    {
                        Eldelin.Msg.Metadata.Track metadatatrack;
                        if (!_library.Database.TryGetValue(track.TrackId, out metadatatrack, true))
                        {
                            throw new InvalidOperationException();
                        }
                        majority.Add(metadatatrack.AlbumId);
                    }

                }

                // No track was linked, so there is nothing to set on the album and the catch
                // records a failure.
                if (majority.Count == 0)
                {
                    throw new InvalidOperationException();
                }

                MusicDb.LocalAlbum localalb2;
                if (!_library.Database.TryGetValue(TinySooid.Get(albumapi.AlbumId), out localalb2, true))
                {
                    throw new InvalidOperationException();
                }
                localalb2 = (LocalAlbum)localalb2.Clone();
                // The local album points at whatever album id MajorityVote settles on from the
                // track votes.
                localalb2.MetadataAlbumId = majority.Value;
                _library.UpdateAlbum(localalb2, null, null);

                Eldelin.Msg.Metadata.Album metadataalbum2;
                // The cover is queued only when images are allowed, the metadata album is stored,
                // and _CoverDueNow agrees.
                if (!_skipimagedownload && _library.Database.TryGetValue(majority.Value, out metadataalbum2, true))
                {
                    if (_CoverDueNow(metadataalbum2))
                    {
                        _library.AdditionalImages.AddAlbumImmediate(albumapi);
                    }
                }

                // Called without await; disc enrichment runs on its own after this method returns.
                Zalsabex.Broker.Music.DiscEnrichment.EnrichLibraryAlbumAsync(_state.Metadata, _library, albumapi, trackenrichment);
            }
            catch (Exception e)
            {
                Log.WriteException("[identification] _ApplyPreparedResult", e);
                try
                {
                    // The album is reloaded for failure marking; if it has gone, nothing is
                    // recorded.
                    var albumapi = _library.GetAlbumById(p.Album.AlbumId, false, false);
                    if (albumapi == null)
                    {
                        return;
                    }
                    _RecordFailure(albumapi, RealTime.UtcNow);
                }
                catch (Exception exp)
                {
                    Log.WriteException("[identification] _ApplyPreparedResult failure-marking", exp);
                }
            }
        }
    }
}
