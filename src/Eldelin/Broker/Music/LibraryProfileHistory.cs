/*
 * Keeps the play history of one profile, read from the library's profile database, newest first.
 * The full list is loaded lazily by EnsurePlaysLoaded and cached. Until then the enumerators read
 * straight from the database; afterwards they and the Get methods return the cached list.
 * NotifyPlayRecorded, NotifyPlayUpdated and NotifyPlaysDeleted keep the cache and the QueryManager
 * in step with database changes, and EndMutation tells the query manager a batch of updates is
 * over. StateToken takes a new value from a shared counter on construction, after a load and after
 * each accepted notification.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Music
{
    public class LibraryProfileHistory
    {
        readonly Guid _profileid;
        readonly Library _library;
        Task _loadplaystask;
        List<LibraryPlay> _plays;

        /// <summary>
        /// Shared by all histories, so tokens differ across instances: the first history
        /// constructed gets 1, and its first completed load takes the next unused value.
        /// </summary>
        static long __tokengen;
        long _statetoken;

        public QueryManager QueryManager { get { return _querymanager; } }
        readonly QueryManager _querymanager = new QueryManager(false, false);

        public LibraryProfileHistory(Library library, Guid profileid)
        {
            _library = library;
            _profileid = profileid;
            _statetoken = ++__tokengen;
        }

        public IEnumerable<LibraryPlay> GetPlaysInDescendingDateOrderSync()
        {
            // Once the full history is cached it is returned as is, already sorted newest first.
            if (_plays != null)
            {
                foreach (var p in _plays)
                    yield return p;
                yield break;
            }

            var sw = Stopwatch.StartNew();
            int count = 0;

            // All stored plays for the profile are loaded and sorted in memory before the first
            // yield; deleted plays and plays TryGetPlay rejects are skipped.
            foreach (var p in _library.ProfileDb.LoadPlays(_profileid).OrderByDescending(x => x.Time))
            {
                if (!p.Deleted && _library.TryGetPlay(p, out var lp))
                {
                    yield return lp;
                    count++;
                    // The count rises after each yield, so the loop stops once 1001 plays have
                    // been returned, logging a warning that points to the async variant.
                    if (count > 1000)
                    {
                        Log.WriteWarning("[library/history] tried to GetPlaysInDescendingDateOrderSync for >1000 plays. Use the async variant.");
                        break;
                    }
                }
            }
        }

        public async IAsyncEnumerable<LibraryPlay> GetPlaysInDescendingDateOrder()
        {
            if (_plays != null)
            {
                foreach (var p in _plays)
                    yield return p;
                yield break;
            }

            var sw = Stopwatch.StartNew();

            // Same order and filtering as the sync variant, but with no cap on the number of
            // plays.
            foreach (var p in _library.ProfileDb.LoadPlays(_profileid).OrderByDescending(x => x.Time))
            {
                if (!p.Deleted)
                {
                    if (_library.TryGetPlay(p, out var lp))
                        yield return lp;
                    // After more than 150 ms of work, Task.Yield hands control back to the caller,
                    // and the timer restarts.
                    if (sw.ElapsedMilliseconds > 150)
                    {
                        await Task.Yield();
                        sw.Restart();
                    }
                }
            }
        }



        public async Task<IEnumerable<LibraryPlay>> GetAllPlaysInDescendingDateOrder()
        {
            // Returns the cached list object itself.
            await EnsurePlaysLoaded();
            return _plays;
        }

        public IEnumerable<LibraryPlay> GetAllPlaysInDescendingDateOrderSyncOrFail()
        {
            // For callers that cannot await: this throws unless a load has already set the cached
            // list.
            if (_plays == null)
                throw new InvalidOperationException("plays are not loaded, read the docs");
            return _plays;
        }

        public async Task EnsurePlaysLoaded(Dictionary<long, TrackLite> cache = null)
        {
            // Waiting on the stored task first keeps a new call from starting a load while an
            // earlier one is still pending; if that load succeeded, the new task returns at once
            // because the list is set.
            if (_loadplaystask != null)
            {
                try
                {
                    await _loadplaystask;
                }
                catch (Exception)
                {
                    // an earlier load failed; the load below tries again
                }
            }
            // The task is stored before it is awaited so that later callers wait on it.
            await (_loadplaystask = EnsurePlaysLoadedInternal(cache));
        }

        public async Task EnsurePlaysLoadedInternal(Dictionary<long, TrackLite> cache = null)
        {
            // Already loaded: nothing is read and the state token stays as it is.
            if (_plays != null)
                return;

            if (_profileid != Guid.Empty)
                Debug.WriteDebug("[history] loading history for " + _profileid.ToString());

            var sw = Stopwatch.StartNew();

            Log.WriteTrace("[history] Loading plays");

            int count = 0;
            int okcount = 0;
            int libcount = 0;
            int nonlibcount = 0;

            // The cache maps track ids to tracks and is handed to every TryGetPlay call of this
            // load; NotifyPlaysDeleted passes in the tracks of the previous list.
            cache = cache ?? new Dictionary<long, TrackLite>();

            var plays = new List<LibraryPlay>();
            var yieldsw = Stopwatch.StartNew();
            foreach (var p in _library.ProfileDb.LoadPlays(_profileid))
            {
                if (!p.Deleted)
                {
                    if (_library.TryGetPlay(p, out var lp, cache))
                    {
                        plays.Add(lp);
                        if (lp.Track != null)
                        {
                            okcount++;
                            if (lp.Track is LibraryTrack)
                                libcount++;
                            else
                                nonlibcount++;
                        }
                    }

                    // count covers every non-deleted play, including those TryGetPlay rejects;
                    // okcount counts only plays with a track, split into library and non-library
                    // tracks.
                    count++;
                    if (count % 10000 == 0)
                        Log.WriteTrace($"[history]    loaded {count} plays, {okcount} have tracks, {libcount} lib plays, {nonlibcount} non-lib plays");

                    if (yieldsw.ElapsedMilliseconds > 150)
                    {
                        await Task.Yield();
                        yieldsw.Restart();
                    }
                }
            }

            Log.WriteTrace($"[history]    loaded {count} plays, {okcount} have tracks, {libcount} lib plays, {nonlibcount} non-lib plays");

            // Swapping x and y in the comparison sorts newest first.
            plays.Sort((x, y) => y.Time.CompareTo(x.Time));
            // Assigned only after sorting, so the enumerators keep reading from the database until
            // the full list is ready.
            _plays = plays;

            Debug.WriteTrace($"[history] history loaded in {sw.ElapsedMilliseconds}ms");

            _statetoken = ++__tokengen;
        }

        public Guid ProfileId { get { return _profileid; } }

        internal void NotifyPlayRecorded(Play play)
        {
            // Deleted plays and plays of other profiles are ignored and leave the state token
            // unchanged.
            if (play.Deleted)
                return;

            if (play.ProfileId != _profileid)
                return;

            if (_library.TryGetPlay(play, out var lp))
            {
                // The new play goes to the front, where the newest play sits; if the history is
                // not loaded, nothing is cached or sent to the query manager, but the token still
                // changes.
                if (_plays != null)
                    _plays.Insert(0, lp);
                if (_plays != null)
                    _querymanager.NotifyAdded(lp);
            }

            _statetoken = ++__tokengen;
        }

        internal void NotifyPlayUpdated(Play play)
        {
            if (play.Deleted)
                return;

            if (play.ProfileId != _profileid)
                return;

            if (_plays != null)
            {
                // A play is matched by play id and broker id together; only its seconds are
                // updated, through UpdateSeconds, which also raises the play's Changed event.
                var libaryPlay = _plays.FirstOrDefault(p => p.HistoryPlayId == play.PlayId && p.BrokerId == play.BrokerId);
                if (libaryPlay != null)
                {
                    libaryPlay.UpdateSeconds(play.Seconds);
                    _querymanager.NotifyUpdated(libaryPlay);
                }
                else
                {
                    Debug.WriteDebug($"[history] NotifyPlayUpdated: play not found in cache, playId={play.PlayId}");
                }
            }

            _statetoken = ++__tokengen;
        }

        internal void EndMutation()
        {
            _querymanager.NotifyEndUpdates();
        }
        
        internal void NotifyPlaysDeleted()
        {
            if (_plays == null)
                return;

            // we need to know what these tracks used to be.
            var cache = _plays.Where(x => x.Track != null).Select(x => x.Track).ToDictionaryDupsOk(x => x.TrackId);

            _plays = null;

            if (_profileid != Guid.Empty)
                Debug.WriteDebug("[history] re-loading history after delete for " + _profileid.ToString());

            // reload the whole history
            _plays = [];

            // This reload runs synchronously, without the periodic yields of
            // EnsurePlaysLoadedInternal.
            foreach (var p in _library.ProfileDb.LoadPlays(_profileid))
            {
                if (!p.Deleted && _library.TryGetPlay(p, out var lp, cache))
                    _plays.Add(lp);
            }

            _plays.Sort((x, y) => y.Time.CompareTo(x.Time));

            // Existing query results are invalidated rather than patched, since any number of
            // plays may be gone.
            _querymanager.Invalidate();
            _querymanager.NotifyEndUpdates();
            _statetoken = ++__tokengen;
        }

        /// <summary>
        /// A value differing from one read earlier means the history was loaded, reloaded or
        /// notified of a change in between.
        /// </summary>
        public long StateToken => _statetoken;

    }
}
