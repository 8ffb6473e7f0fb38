/*
 * Builds listening statistics for one profile from its play history: total seconds played per
 * album, per performer and per top-level genre within a time window, ranked and converted to whole
 * minutes. Compute runs at construction, on EndMutation and on AddReference. It returns early when
 * the history's state token has not changed or when no references remain. If the requested window
 * has no plays, it widens from week to month to year to alltime, and it records which windows
 * contain any play. Scalar results are read through Read, the lists are exposed directly, and
 * Changed fires after each completed recompute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Eldelin.Broker.Api;
using Eldelin.Broker.Api.Local;
using Eldelin.Broker.Metadata;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Music
{
    public class ProfileStats : SharedObject<ProfileStats, MediaThread>, Api.ProfileStats
    {
        static Event<Action<Api.ProfileStats>> ChangedEvent = new Event<Action<Api.ProfileStats>>();
        public event Action<Api.ProfileStats> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        private readonly Library _library;
        private readonly LibraryProfileHistory _history;
        private readonly Api.Profile _profile;
        private string _period;
        /// <summary>
        /// The history state token captured at the end of the last full compute; it is null until
        /// the first one finishes.
        /// </summary>
        private long? _last_statetoken;
        private int _maxperformertime, _maxalbumtime;
        private bool _isprofileempty;
        private readonly SharedList<HistogramItem<PerformerLite>> _topperformers = new SharedList<HistogramItem<PerformerLite>>();
        private readonly SharedList<HistogramItem<AlbumLite>> _topalbums = new SharedList<HistogramItem<AlbumLite>>();
        private readonly SharedList<HistogramItem<BrowserGenre>> _genres = new SharedList<HistogramItem<BrowserGenre>>();
        private readonly SharedList<string> _validperiods = new SharedList<string>();
        /// <summary>
        /// Starts at 1 for the creator's reference; at zero, Compute does nothing.
        /// </summary>
        private int _referencecount = 1;

        public ProfileStats(Library library, LibraryProfileHistory history,
            Api.Profile profile, string period)
        {
            _library = library;
            _history = history;
            _profile = profile;
            _period = period;
            _maxperformertime = _maxalbumtime = 0;
            Compute();
        }

        private void Compute()
        {
            // && binds tighter than ||, so this skips when the token is unchanged or when there
            // are no references.
            if (_last_statetoken != null && _last_statetoken.Value == _history.StateToken || _referencecount == 0)
                return;

            WriteBarrier(false);

            var sw = Stopwatch.StartNew();
            var performers = new Dictionary<PerformerLite, int>();
            var albums = new Dictionary<AlbumLite, int>();
            var genres = new Dictionary<string, int>();
            bool _anyinlastweek = false;
            bool _anyinlastmonth = false;
            bool _anyinlastyear = false;

            // The cutoffs are taken once, so every widening pass and every flag test uses the same
            // instants.
            var weekago = DateTime.UtcNow - TimeSpan.FromDays(7);
            var monthago = DateTime.UtcNow - TimeSpan.FromDays(30);
            var yearago = DateTime.UtcNow - TimeSpan.FromDays(365);
            int count = 0;

            while (true)
            {
                // The dictionaries need no clearing between passes: any pass that adds to them
                // also raises count above zero, and that ends the loop.
                count = 0;

                DateTime end;
                switch (_period)
                {
                    case "week":
                        end = weekago;
                        break;
                    case "month":
                        end = monthago;
                        break;
                    case "year":
                        end = yearago;
                        break;
                    case "alltime":
                        end = DateTime.MinValue;
                        break;
                    // An unrecognised period falls back to week and overwrites _period, so Period
                    // reports "week".
                    default:
                        _period = "week";
                        end = weekago;
                        break;
                }

                foreach (var play in _history.GetAllPlaysInDescendingDateOrderSyncOrFail())
                {
                    // Plays come newest first, so stopping at the first play older than the cutoff
                    // skips every remaining play. A play without a track is skipped.
                    if (play.Track == null)
                        continue;

                    // With "alltime" the cutoff is DateTime.MinValue, so no play ends the scan.
                    if (play.Time < end)
                        break;

                    count++;

                    // The flags only ever go from false to true, and a play exactly at a cutoff
                    // does not set them.
                    if (play.Time > weekago)
                        _anyinlastweek = true;
                    if (play.Time > monthago)
                        _anyinlastmonth = true;
                    if (play.Time > yearago)
                        _anyinlastyear = true;

                    // Prefers the library's current album for the id and falls back to the album
                    // recorded on the track.
                    AlbumLite album = _library.GetAlbumById(play.Track.Album.AlbumId, true, false) ?? play.Track.Album;
                    {
                        var lalbum = album as LibraryAlbum;
                        // A library album without references adds no time, but its play was
                        // already counted. It still keeps the profile non-empty and stops the
                        // window from widening.
                        if (lalbum == null || lalbum.HasReferences)
                        {

                            Increment(albums, album, play.SecondsPlayed);

                            // Pop/Rock itself never gets time. Other genres count only if they are
                            // top-level or direct children of Pop/Rock, so an album tagged
                            // "Pop/Rock" and a child "Indie" credits only Indie.
                            LibraryGenre popgenre = _library.GetGenre("Pop/Rock");
                            foreach (var genrename in album.Genres)
                            {
                                LibraryGenre genre = _library.GetGenre(genrename);

                                if (genre == popgenre)
                                    continue;

                                if (genre.Parent == null || genre.Parent == popgenre)
                                    Increment(genres, genrename, play.SecondsPlayed);
                            }

                            // The set, using PerformerLite equality, credits a performer who is
                            // both a main performer and credited on the track only once per play.
                            var performersoncredits = new HashSet<PerformerLite>();

                            foreach (var performer in album.MainPerformers)
                                performersoncredits.Add(_library.GetPerformerById(performer.PerformerId, true, false) ?? performer);

                            // For albums tagged "Classical", composers and conductors are credited
                            // like performers.
                            bool isclassical = album.Genres.Any(x => x == "Classical");

                            foreach (var credit in play.Track.Credits)
                            {
                                if (credit.Type == CreditType.Performer ||
                                    (isclassical && (credit.Type == CreditType.Composer || credit.Type == CreditType.Conductor)))
                                {
                                    performersoncredits.Add(_library.GetPerformerById(credit.Performer.PerformerId, true, false) ?? credit.Performer);
                                }
                            }
                            foreach (var performer in performersoncredits)
                            {
                                if (!performer.IsNameOnly)
                                    Increment(performers, performer, play.SecondsPlayed);
                            }
                        }
                    }
                }

                _validperiods.Clear();
                if (_anyinlastweek)
                    _validperiods.Add("week");
                if (_anyinlastmonth)
                    _validperiods.Add("month");
                if (_anyinlastyear)
                    _validperiods.Add("year");
                _validperiods.Add("alltime");

                if (count > 0 || _period == "alltime")
                    break;

                switch (_period)
                {
                    case "week":
                        _period = "month";
                        continue;
                    case "month":
                        _period = "year";
                        continue;
                    case "year":
                        _period = "alltime";
                        continue;
                }
            }

            _isprofileempty = count == 0;

            // Entries are ranked by seconds, then reduced to whole minutes by integer division and
            // limited to 50. For example, 119 s and 61 s both show as 1 minute.
            _topperformers.Replace(performers.OrderByDescending(x => x.Value)
                .Select(x => new HistogramItem<PerformerLite>(x.Key, x.Value / 60))
                .Take(50));

            // The maximum is taken over minutes and is 0 when the list is empty.
            _maxperformertime = _topperformers.Count == 0 ? 0 : _topperformers.Max(x => x.Count);

            _topalbums.Replace(albums.OrderByDescending(x => x.Value)
                .Select(x => new HistogramItem<AlbumLite>(x.Key, x.Value / 60))
                .Take(50));

            _maxalbumtime = _topalbums.Count == 0 ? 0 : _topalbums.Max(x => x.Count);

            var p = new GetGenreParameters();
            // Browser genres are matched back by name below, and an unmatched name yields a null
            // item. Unlike performers and albums, the genre list is not cut to 50.
            var bgenres = LibraryGenreUtils.ComputeBrowserGenreList(_library, p,
                genres.Select(x => _library.GetGenre(x.Key)), g => new LibraryBrowserGenre(_library, p, g));

            _genres.Clear();

            foreach (var genre in genres.OrderByDescending(x => x.Value))
            {
                _genres.Add(new HistogramItem<BrowserGenre>(
                    bgenres.Where(x => x.Name == genre.Key).FirstOrDefault(),
                    genre.Value / 60));
            }

            // The token is stored only after all results are updated, so later calls skip work
            // until the history changes.
            _last_statetoken = _history.StateToken;

            Base.Log.WriteDebug($"[music/profilestats] Computed stats in {sw.ElapsedMilliseconds}ms, got {_topalbums.Count} top albums, {_topperformers.Count} top performers, {_genres.Count} genres");

            OnChanged();
        }

        /// <summary>
        /// TryGetValue leaves count at 0 for a missing key, so the first call stores just the
        /// amount.
        /// </summary>
        internal static void Increment<T>(Dictionary<T, int> dict, T item, int amount)
        {
            int count;
            dict.TryGetValue(item, out count);
            dict[item] = count + amount;
        }

        public void EndMutation()
        {
            Compute();
        }

        // Stats API

        public bool IsProfileEmpty
        {
            get { return Read(self => self._isprofileempty); }
        }
        public int MaxPerformerPlayTimeMinutes
        {
            get { return Read(self => self._maxperformertime); }
        }

        /// <summary>
        /// The lists are returned directly rather than through Read, and the same instances are
        /// updated in place by each compute.
        /// </summary>
        public DataList<HistogramItem<PerformerLite>> TopPerformers
        {
            get { return _topperformers; }
        }

        public int MaxAlbumPlayTimeMinutes
        {
            get { return Read(self => self._maxalbumtime); }
        }

        public DataList<HistogramItem<AlbumLite>> TopAlbums
        {
            get { return _topalbums; }
        }

        public DataList<HistogramItem<BrowserGenre>> Genres
        {
            get { return _genres; }
        }

        public string Period
        {
            get { return Read(self => self._period); }
        }

        public DataList<string> ValidPeriods
        {
            get { return _validperiods; }
        }

        // Reference counting

        public void AddReference()
        {
            // This compares the value before the increment. Discard never takes the count below
            // zero, so Compute is always called here, though it returns early if the token is
            // unchanged. Going from zero to one lets it catch up on history changes missed while
            // the object was unreferenced.
            if (_referencecount++ >= 0)
                Compute();
        }

        public void Discard()
        {
            // The count stops at zero, so extra Discard calls have no effect.
            if (_referencecount > 0)
                _referencecount--;
        }

        internal void OnChanged()
        {
            // Each handler receives this instance as the updated stats.
            FireEvent(ChangedEvent, h => h(this));
        }
    }
}
