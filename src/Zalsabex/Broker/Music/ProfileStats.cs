/*
 * Computes one profile's listening statistics for a period: up to 50 top performers and albums
 * plus a genre list, ranked by seconds played and reported in whole minutes. Compute reads the
 * play history newest first and totals time per album, per counted genre and per performer. If the
 * chosen period has no plays, it widens from week to month, then year, then alltime. Results go
 * into shared lists and fields read through Read, and Changed fires after each recompute.
 * Recomputing happens at construction, on AddReference and on EndMutation, and is skipped when the
 * history state token is unchanged or no references are held.
 */
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Zalsabex.Broker.Music
{
    public class ProfileStats : SharedObject<ProfileStats, MediaThread>, Zalsabex.Broker.Api.ProfileStats, IConnectionScopedShared
    {
        private readonly Library _library;
        private readonly LibraryProfileHistory _history;
        private readonly Zalsabex.Broker.Api.Profile _profile;

        /// <summary>
        /// Compute may rewrite this: an unknown value becomes "week", and a period without plays is
        /// widened.
        /// </summary>
        private String _period;
        /// <summary>
        /// History state token from the last completed computation; Compute does no work while it
        /// still matches.
        /// </summary>
        private Int64? _last_statetoken;
        /// <summary>
        /// Highest minute count among the top performers, or 0 when that list is empty.
        /// </summary>
        private int _maxperformertime;
        private int _maxalbumtime;

        private readonly ConnectionScopedRefs<MediaThread> _refs;

        private bool _isprofileempty;

        public ProfileStats(Library library, LibraryProfileHistory history, Zalsabex.Broker.Api.Profile profile, String period, Object owner)
        {
            _library = library;
            _history = history;
            _profile = profile;
            _period = period;
            _maxperformertime = _maxalbumtime = 0;
            // The owner is retained before Compute, because Compute returns at once when the
            // reference total is zero.
            _refs = new ConnectionScopedRefs<MediaThread>(Post, () => $"ProfileStats({_period})");
            _refs.Retain(owner);

            Compute();
        }

        private readonly SharedList<HistogramItem<PerformerLite>> _topperformers = new SharedList<HistogramItem<PerformerLite>>();
        private readonly SharedList<HistogramItem<AlbumLite>> _topalbums = new SharedList<HistogramItem<AlbumLite>>();
        private readonly SharedList<HistogramItem<BrowserGenre>> _genres = new SharedList<HistogramItem<BrowserGenre>>();

        private readonly SharedList<String> _validperiods = new SharedList<String>();


        private void Compute()
        {
            if (_last_statetoken == _history.StateToken || _refs.Total == 0)
                return;

            WriteBarrier(false);

            var sw = Stopwatch.StartNew();

            // PerformerLite objects may become outdated, so we use PerformerId when generating our histogram.
            var performers = new Dictionary<PerformerLite, Int32>();

            // AlbumLite objects may become outdated, so we use AlbumId when generating our histogram.
            var albums = new Dictionary<AlbumLite, Int32>();

            // genre names are stable
            var genres = new Dictionary<string, Int32>();

            // Per-computation caches, so each id or name is looked up in the library at most once
            // per Compute; null results are stored too, so they are not looked up again.
            var albumcache = new Dictionary<Int64, LibraryAlbum>();
            var performercache = new Dictionary<Int64, LibraryPerformer>();
            var genrecache = new Dictionary<String, LibraryGenre>();

            LibraryAlbum GetAlbumById(Int64 id)
            {
                LibraryAlbum v;
                if (!albumcache.TryGetValue(id, out v))
                {
                    v = _library.GetAlbumById(id, true, false);
                    albumcache[id] = v;
                }
                return v;
            }
            LibraryPerformer GetPerformerById(Int64 id)
            {
                LibraryPerformer v;
                if (!performercache.TryGetValue(id, out v))
                {
                    v = _library.GetPerformerById(id, true, false);
                    performercache[id] = v;
                }
                return v;
            }
            LibraryGenre GetGenre(String name)
            {
                // A null name is returned early, since a Dictionary cannot take a null key.
                if (name == null)
                    return null;
                LibraryGenre v;
                if (!genrecache.TryGetValue(name, out v))
                {
                    v = _library.GetGenre(name);
                    genrecache[name] = v;
                }
                return v;
            }

            // Plays tagged with Pop/Rock itself add nothing to genre totals, and its direct
            // children are counted as if they were top-level.
            var pop = GetGenre("Pop/Rock");

            // Reused for each play, so a performer named both on the album and in the track
            // credits is counted once per play.
            var performers_for_track = new HashSet<PerformerLite>();
            bool haspastweekdata = false;
            bool haspastmonthdata = false;
            bool haspastyeardata = false;

            // One week
            DateTime seek_limit_perweek = DateTime.UtcNow - TimeSpan.FromDays(7);
            // One month
            DateTime seek_limit_permonth = DateTime.UtcNow - TimeSpan.FromDays(30);
            // One year
            DateTime seek_limit_peryear = DateTime.UtcNow - TimeSpan.FromDays(365);

            // Declared outside the loop so that, after the loop, it holds the play count for the
            // final period.
            int played = 0;

            while (true)
            {
                // The totals dictionaries need no reset here: a pass is only retried when it
                // counted zero plays, and every add happens after the count is incremented.
                played = 0;

                DateTime seek_limit;
                // For example, a period of "day" becomes "week" and uses the seven-day limit.
                switch (_period)
                {
                    case "week":
                        seek_limit = seek_limit_perweek;
                        break;
                    case "month":
                        seek_limit = seek_limit_permonth;
                        break;
                    case "year":
                        seek_limit = seek_limit_peryear;
                        break;
                    case "alltime":
                        seek_limit = DateTime.MinValue;
                        break;
                    default:
                        _period = "week";
                        seek_limit = seek_limit_perweek;
                        break;
                }
                foreach (var play in _history.GetAllPlaysInDescendingDateOrderSyncOrFail())
                {
                    // Plays are read newest first, so the first play older than the limit ends the
                    // scan; a play without a track is skipped.
                    if (play.Track == null)
                        continue;

                    // Plays arrive newest first, so with "month" a play from 31 days ago ends the
                    // scan.
                    if (play.Time < seek_limit)
                        break;

                    played++;

                    // These flags only see plays inside the current period. With "week", any
                    // counted play is also within 30 and 365 days, so all three flags are set
                    // together.
                    if (play.Time > seek_limit_perweek)
                        haspastweekdata = true;

                    if (play.Time > seek_limit_permonth)
                        haspastmonthdata = true;

                    if (play.Time > seek_limit_peryear)
                        haspastyeardata = true;
                    // The library's current album is preferred, and the play's own album object is
                    // used when the lookup returns null.
                    AlbumLite album = GetAlbumById(play.Track.Album.AlbumId);
                    album = album ?? play.Track.Album;

                    var be = album as LibraryAlbum;
                    // The play has already been counted in played, but it adds no time anywhere.
                    if (be != null && !be.HasReferences)
                        continue;

                    AddSecondsPlayed(albums, album, play.SecondsPlayed);

                    bool isclassical = false;
                    foreach (var g in album.Genres)
                    {
                        if (g == "Classical")
                            isclassical = true;
                        var genre = GetGenre(g);
                        if (genre != pop)
                        {
                            // Only top-level genres and direct children of Pop/Rock are totalled,
                            // keyed by name. A genre under any other parent is ignored.
                            if (genre.Parent == null || genre.Parent == pop)
                                AddSecondsPlayed(genres, g, play.SecondsPlayed);
                        }
                    }

                    performers_for_track.Clear();
                    foreach (PerformerLite p in album.MainPerformers)
                        performers_for_track.Add(GetPerformerById(p.PerformerId) ?? p);
                    foreach (var c in play.Track.Credits)
                    {
                        // For classical albums, Performer and Ensemble credits also count, not
                        // just main performers.
                        if (c.Type == CreditType.MainPerformer || (isclassical && (c.Type == CreditType.Performer || c.Type == CreditType.Ensemble)))
                            performers_for_track.Add(GetPerformerById(c.Performer.PerformerId) ?? c.Performer);
                    }

                    foreach (var p in performers_for_track)
                    {
                        // Name-only performers are left out of the performer totals.
                        if (!p.IsNameOnly)
                            AddSecondsPlayed(performers, p, play.SecondsPlayed);
                    }
                }

                // Rebuilt on each pass; "alltime" is always present.
                _validperiods.Clear();
                if (haspastweekdata)
                    _validperiods.Add("week");
                if (haspastmonthdata)
                    _validperiods.Add("month");
                if (haspastyeardata)
                    _validperiods.Add("year");
                _validperiods.Add("alltime");

                // Stops at the first period with plays, or at "alltime" even when it is empty.
                if (played > 0 || _period == "alltime")
                    break;

                switch (_period)
                {
                    case "week":
                        _period = "month";
                        break;
                    case "month":
                        _period = "year";
                        break;
                    case "year":
                        _period = "alltime";
                        break;
                }
            }
            // Can only be true when even "alltime" had no plays.
            _isprofileempty = played == 0;

            // Ranked by seconds before the cut to 50. Integer division to minutes truncates, so
            // 119 seconds becomes 1.
            _topperformers.Replace(performers.OrderByDescending(x => x.Value).Select(x => new HistogramItem<PerformerLite>(x.Key, x.Value / 60)).Take(50));
            _maxperformertime = _topperformers.Count == 0 ? 0 : _topperformers.Max(x => x.Count);

            _topalbums.Replace(albums.OrderByDescending(x => x.Value).Select(x => new HistogramItem<AlbumLite>(x.Key, x.Value / 60)).Take(50));
            _maxalbumtime = _topalbums.Count == 0 ? 0 : _topalbums.Max(x => x.Count);

            var parameters = new GetGenreParameters();
            // Browser genre objects are built only for the genre names that were counted.
            var genreLibrary = LibraryGenreUtils.ComputeBrowserGenreList(_library, parameters, genres.Select(x => _library.GetGenre(x.Key)), g => new LibraryBrowserGenre(_library, parameters, g));

            _genres.Clear();
            // Not capped at 50. Each entry is matched by name, and gets null when no browser genre
            // has that name.
            foreach (var g in genres.OrderByDescending(x => x.Value))
                _genres.Add(new HistogramItem<BrowserGenre>(genreLibrary.Where(x => x.Name == g.Key).FirstOrDefault(), g.Value / 60));

            // The token is stored only after all lists are updated, so a later call with the same
            // token skips the work.
            _last_statetoken = _history.StateToken;

            Base.Log.WriteDebug($"[music/profilestats] Computed stats in {sw.ElapsedMilliseconds}ms, got {_topalbums.Count} top albums, {_topperformers.Count} top performers, {_genres.Count} genres");

            OnChanged();
        }

        /// <summary>
        /// Recomputes after history changes; this does nothing if the history token has not moved.
        /// </summary>
        public void EndMutation()
        {
            Compute();
        }

        /// <summary>
        /// Scalar fields are read through Read, while the list properties below return the shared
        /// lists directly.
        /// </summary>
        public bool IsProfileEmpty { get { return Read(self => self._isprofileempty); } }

        public Int32 MaxPerformerPlayTimeMinutes { get { return Read(self => self._maxperformertime); } }
        public DataList<HistogramItem<PerformerLite>> TopPerformers { get { return _topperformers; } }

        public Int32 MaxAlbumPlayTimeMinutes { get { return Read(self => self._maxalbumtime); } }
        public DataList<HistogramItem<AlbumLite>> TopAlbums { get { return _topalbums; } }

        public DataList<HistogramItem<BrowserGenre>> Genres { get { return _genres; } }

        public String Period { get { return Read(self => self._period); } }

        public DataList<String> ValidPeriods { get { return _validperiods; } }

        /// <summary>
        /// If references had dropped to zero and Compute had been skipping, stats are brought up to
        /// date here.
        /// </summary>
        public void AddReference(Object owner)
        {
            _refs.Retain(owner);
            Compute();
        }

        /// <summary>
        /// Only the current owner's reference is released; cached stats are kept.
        /// </summary>
        public void Discard()
        {
            _refs.ReleaseForCurrentOwner();
        }

        public void ReleaseAllForOwner(Object owner)
        {
            _refs.ReleaseAllForOwner(owner);
        }


        #region Changed

        /// <summary>
        /// Static, so one event object serves every instance; OnChanged passes the firing instance
        /// to handlers.
        /// </summary>
        private static Event<Action<Zalsabex.Broker.Api.ProfileStats>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.ProfileStats>>();

        internal void OnChanged() { FireEvent(ChangedEvent, h => h(this)); }
        public event Action<Zalsabex.Broker.Api.ProfileStats> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

        #endregion

        private string DebugDump()
        {
            return "ProfileStats(" + _period + ")";
        }

        #region Utility methods

        /// <summary>
        /// A missing key reads as 0 from TryGetValue, so adding 200 and then 100 stores 300.
        /// </summary>
        internal static void AddSecondsPlayed<T>(Dictionary<T, int> dict, T item, int amount)
        {
            int value1;
            dict.TryGetValue(item, out value1);
            dict[item] = (value1 + amount);
        }

        #endregion
    }
}
