/*
 * Builds the discovery data for one library and profile: about fifteen lists of featured works,
 * performers, albums, labels, styles, decades and tracks. Init fills each list once from the
 * library index and, for two of them, from the profile's play history. Most lists are picked by
 * sampling candidates without replacement until MaxCount is reached or the candidates run out.
 * Some draws are uniform and some use NextLeanTowardsFront over a list ranked by descending count.
 * EndMutation later drops entries whose library objects no longer have references and raises
 * Changed. Dispose clears the lists through a delegate passed to Post.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Meltelio;
using Messaging;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.Kv;
using Zalsabex.Logging;
using Eldelin;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Holds the result lists as SharedList fields and exposes them read-only through the DataList
    /// properties; subscribers learn of later pruning through the Changed event.
    /// </summary>
    public class DiscoverResult : SharedObject<DiscoverResult,MediaThread>, Zalsabex.Broker.Api.DiscoverResult, IDisposable
	{
        private readonly Library _library;
        private bool _isdisposed;
        /// <summary>
        /// Request settings read by Init and the helpers: MaxCount caps every list, ProfileId
        /// selects the play history, and BirthYear enables the blast-from-past list.
        /// </summary>
        private GetDiscoverDataParameters _params;

        public DataList<FeaturedWork> Works => _works;
        public DataList<FeaturedPerformer> MainPerformers => _mainperformers;
        public DataList<AlbumReleaseInThePast> AlbumsReleasedInThePast => _albumsreleasedinthepast;
        public DataList<FeaturedAlbum> RecentlyImportedAlbums => _recentlyimportedalbums;
        public DataList<FeaturedAlbum> RecentlyReleasedAlbums => _recentlyreleasedalbums;
        public DataList<FeaturedAlbum> BlastFromPastAlbums => _blastfrompastalbums;
        public DataList<FromMuchPlayedStyle> AlbumsFromMuchPlayedStyle => _albumsfrommuchplayedstyle;
        public DataList<TrackCollaboration> TrackCollaborations => _trackcollaborations;
        public DataList<FeaturedPerformer> Collaborators => _collaborators;
        public DataList<FeaturedLabel> Labels => _labels;
        public DataList<FeaturedStyleDecade> StyleDecades => _styledecades;
        public DataList<FeaturedLabelDecade> LabelDecades => _labeldecades;
        public DataList<FeaturedStyle> Styles => _styles;        
        public DataList<FeaturedDecade> Decades => _decades;        
        public DataList<FeaturedTrack> HotTracks => _hottracks;

        private readonly SharedList<FeaturedWork> _works = new SharedList<FeaturedWork>();
        private readonly SharedList<FeaturedPerformer> _mainperformers = new SharedList<FeaturedPerformer>();
        private readonly SharedList<AlbumReleaseInThePast> _albumsreleasedinthepast = new SharedList<AlbumReleaseInThePast>();
        private readonly SharedList<FeaturedAlbum> _recentlyimportedalbums = new SharedList<FeaturedAlbum>();
        private readonly SharedList<FeaturedAlbum> _recentlyreleasedalbums = new SharedList<FeaturedAlbum>();
        private readonly SharedList<FeaturedAlbum> _blastfrompastalbums = new SharedList<FeaturedAlbum>();
        private readonly SharedList<FromMuchPlayedStyle> _albumsfrommuchplayedstyle = new SharedList<FromMuchPlayedStyle>();
        private readonly SharedList<TrackCollaboration> _trackcollaborations = new SharedList<TrackCollaboration>();
        private readonly SharedList<FeaturedPerformer> _collaborators = new SharedList<FeaturedPerformer>();
        private readonly SharedList<FeaturedLabel> _labels = new SharedList<FeaturedLabel>();
        private readonly SharedList<FeaturedStyleDecade> _styledecades = new SharedList<FeaturedStyleDecade>();
        private readonly SharedList<FeaturedLabelDecade> _labeldecades = new SharedList<FeaturedLabelDecade>();
        private readonly SharedList<FeaturedStyle> _styles = new SharedList<FeaturedStyle>();
        private readonly SharedList<FeaturedDecade> _decades = new SharedList<FeaturedDecade>();
        private readonly SharedList<FeaturedTrack> _hottracks = new SharedList<FeaturedTrack>();
        /// <summary>
        /// Handler list behind the public Changed event; OnChanged invokes it with this instance.
        /// </summary>
        private Event<Action<Zalsabex.Broker.Api.DiscoverResult>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.DiscoverResult>>();

        /// <summary>
        /// Upper bound on the number of qualifying plays Discover_GetHotTracks counts before it
        /// stops walking the history.
        /// </summary>
        private const int HotnessPlayCount = 200;

        public DiscoverResult(Library library, GetDiscoverDataParameters p)
        {
            _params = p;
            _library = library;
        }

        /// <summary>
        /// Each list is computed in full before Replace stores it. The two history-based lists are
        /// awaited, so the lists fill one after another. Call this once before reading the
        /// properties.
        /// </summary>
        public async Task Init() 
        {
            _works.Replace(Discover_GetWorks(_library, _params.MaxCount));
            _mainperformers.Replace(Discover_GetMainPerformers(_library, _params.MaxCount));
            _albumsreleasedinthepast.Replace(Discover_GetAlbumsReleasedInThePast(_library, _params.MaxCount));
            _recentlyimportedalbums.Replace(Discover_GetRecentlyImportedAlbums(_library, _params.MaxCount));
            _recentlyreleasedalbums.Replace(Discover_GetRecentlyReleasedAlbums(_library, _params.MaxCount));
            _albumsfrommuchplayedstyle.Replace(await Discover_GetAlbumsFromMuchPlayedStyle(_library, _params.ProfileId, _params.MaxCount));
            _trackcollaborations.Replace(Discover_GetTrackCollaborations(_library, _params.MaxCount));
            _collaborators.Replace(Discover_GetCollaborators(_library, _params.MaxCount));
            _labels.Replace(Discover_GetLabels(_library, _params.MaxCount));
            _styledecades.Replace(Discover_GetStyleDecades(_library, _params.MaxCount));
            _labeldecades.Replace(Discover_GetLabelDecades(_library, _params.MaxCount));
            _styles.Replace(Discover_GetStyles(_library, _params.MaxCount));
            _decades.Replace(Discover_GetDecades(_library, _params.MaxCount));
            _hottracks.Replace(await Discover_GetHotTracks(_library, _params.ProfileId, _params.MaxCount));

            // A BirthYear of 0 means no birth year was given, so the blast-from-past list keeps
            // whatever it held before, which is empty after construction.
            if(_params.BirthYear != 0) 
            {
                // The range is inclusive at both ends and spans eleven years: a BirthYear of 1980
                // selects albums dated 1980 through 1990.
                _blastfrompastalbums.Replace(Discover_GetAlbumsBetweenYears(_library, _params.BirthYear, _params.BirthYear + 10, _params.MaxCount));
            }
        }

        /// <summary>
        /// Removes entries whose underlying work, performer, album, track or label no longer has
        /// references. Does nothing after Dispose has run.
        /// </summary>
        public void EndMutation() 
        {
            // _isdisposed is set inside the delegate queued by Dispose, so calls that arrive after
            // that delegate has run exit here.
            if(_isdisposed)
                return;

            // The removal counts of all lists are summed so that a single Changed event fires when
            // anything was removed, and none fires when nothing was. Each cast assumes the item
            // wraps a Library* object. The first label predicate looks the label up by name
            // through _library.GetLabel.
            if(   _works.RemoveAll(x => !((LibraryWork)x.Work).HasReferences) 
                + _mainperformers.RemoveAll(x => !((LibraryPerformer)x.Performer).HasReferences)
                + _albumsreleasedinthepast.RemoveAll(x => !((LibraryAlbum)x.FeaturedAlbum.Album).HasReferences)
                + _recentlyimportedalbums.RemoveAll(x => !((LibraryAlbum)x.Album).HasReferences)
                + _recentlyreleasedalbums.RemoveAll(x => !((LibraryAlbum)x.Album).HasReferences)
                + _blastfrompastalbums.RemoveAll(x => !((LibraryAlbum)x.Album).HasReferences)
                + _albumsfrommuchplayedstyle.RemoveAll(x => !((LibraryAlbum)x.FeaturedAlbum.Album).HasReferences)
                + _trackcollaborations.RemoveAll(x => !((LibraryTrack)x.FeaturedTrack.Track).HasReferences)
                + _collaborators.RemoveAll(x => !((LibraryPerformer)x.Performer).HasReferences)
                + _labels.RemoveAll(x => !_library.GetLabel(x.Label).HasReferences)
                + _styledecades.RemoveAll(x => !((LibraryAlbum)x.FeaturedAlbum.Album).HasReferences)
                + _labeldecades.RemoveAll(x => !((LibraryAlbum)x.FeaturedAlbum.Album).HasReferences)
                + _decades.RemoveAll(x => !((LibraryAlbum)x.FeaturedAlbum.Album).HasReferences)
                + _styles.RemoveAll(x => !((LibraryAlbum)x.FeaturedAlbum.Album).HasReferences)
                + _labels.RemoveAll(x => !((LibraryAlbum)x.FeaturedAlbum.Album).HasReferences)
                + _hottracks.RemoveAll(x => !((LibraryTrack)x.Track).HasReferences) > 0)
            {
                // Raised at most once per call, after every list has been pruned.
                OnChanged();
            }                
        }

        public void Dispose()
        {
            // The clearing runs inside the delegate handed to Post rather than on the calling
            // thread, and the disposed flag is set in that same delegate before the lists are
            // emptied.
            Post((Action)delegate
            {
                _isdisposed = true;
                _works.Clear();
                _mainperformers.Clear();
                _albumsreleasedinthepast.Clear();
                _recentlyimportedalbums.Clear();
                _recentlyreleasedalbums.Clear();
                _blastfrompastalbums.Clear();
                _trackcollaborations.Clear();
                _collaborators.Clear();
                _labels.Clear();
                _styledecades.Clear();
                _labeldecades.Clear();
                _styles.Clear();
                _hottracks.Clear();
            });
        }

        /// <summary>
        /// Samples up to maxretcount distinct works from those with DataQuality above 50.
        /// </summary>
        private List<FeaturedWork> Discover_GetWorks(Library library, int maxretcount)
        {
            var _poss = new List<WorkLite>();
            foreach (var work in library.Index.Works)
            {
                if(work.DataQuality > 50)
                {
                    _poss.Add(work);
                }
            }

            var _favs = new List<FeaturedWork>();
            var rnd = new Random();
            // Each pick removes the chosen candidate, so no work repeats. The loop ends when the
            // list is full or the candidates run out; with MaxCount 0 it returns an empty list.
            while(_favs.Count < maxretcount && _poss.Count > 0) 
            {
                var _ix = rnd.Next(_poss.Count);
                var _fav = _poss[_ix];
                _poss.RemoveAt(_ix);
                _favs.Add(library.GetFeaturedWork(_fav));
            }
            return _favs;
        }

        /// <summary>
        /// Candidates are performers with popularity above 0.7, at least one album as main
        /// performer, and images according to HasImagesFalseNegativesOk. Up to maxretcount are
        /// drawn uniformly without repeats.
        /// </summary>
        private List<FeaturedPerformer> Discover_GetMainPerformers(Library library, int maxretcount)
        {
            var _poss = new List<LibraryPerformer>();
            foreach (var performer in library.Index.Performers)
            {
                if(performer.PerformerPopularity > 0.7 && performer.MainPerformerAlbumCount > 0 && performer.HasImagesFalseNegativesOk())
                {
                    _poss.Add(performer);
                }
            }

            var _favs = new List<FeaturedPerformer>();
            var rnd = new Random();
            while(_favs.Count < maxretcount && _poss.Count > 0) 
            {
                var _ix = rnd.Next(_poss.Count);
                var _fav = _poss[_ix];
                _poss.RemoveAt(_ix);
                _favs.Add(library.GetFeaturedPerformer(_fav));
            }
            return _favs;
        }

        /// <summary>
        /// Finds popular, visible albums with a main image whose release day falls near today's
        /// date in an earlier year. The week set holds albums released within 7 days of today's
        /// day-of-year; the month set holds the remaining albums released in the current month.
        /// </summary>
        private List<AlbumReleaseInThePast> Discover_GetAlbumsReleasedInThePast(Library library, int maxretcount)
        {
            var _currentdayofyear = DateTime.Now.DayOfYear;
            var _currentmonth = DateTime.Now.Month;
            var _weekset = new HashSet<LibraryAlbum>();
            var _monthset = new HashSet<LibraryAlbum>();
            
            foreach (var album in library.Index.Albums)
            {
                DateTime adt = default;

                // TryGetDateTime fills adt through ref; albums whose default date cannot be turned
                // into a DateTime are skipped.
                if (album.Popularity > 0.7 && album.MainImage != null  && album.DefaultDate().TryGetDateTime(ref adt) && !album.IsHidden)
                {
                    // Example: if today is day 100, a release on day 95 or day 107 lands in the
                    // week set. A release on day 80 in the same month lands in the month set
                    // instead.
                    if (Math.Abs(adt.DayOfYear - _currentdayofyear) <= 7)
                    {
                        _weekset.Add(album);
                    }
                    else if (adt.Month == _currentmonth)
                    {
                        _monthset.Add(album);
                    }
                }
            }
    
            var _favs = new List<AlbumReleaseInThePast>();
            var rnd = new Random();
            // Every week-set album is drawn before any month-set album, so month albums appear
            // only when the week set is smaller than maxretcount. Each entry records which period
            // matched.
            while(_favs.Count < maxretcount && _weekset.Count + _monthset.Count > 0) 
            {
                if (_weekset.Count != 0)
                {
                    var _ix = rnd.Next(_weekset.Count);
                    // HashSet has no indexer, so ElementAt walks the set to reach the random
                    // position. The chosen album is then removed so it cannot repeat.
                    var _fav = _weekset.ElementAt(_ix);
                    _weekset.Remove(_fav);
                    _favs.Add(new AlbumReleaseInThePast { FeaturedAlbum = library.GetFeaturedAlbum(_fav), Period = AlbumReleaseInThePastPeriod.Week });
                }    
                else
                {
                    var _ix = rnd.Next(_monthset.Count);
                    var _fav = _monthset.ElementAt(_ix);
                    _monthset.Remove(_fav);
                    _favs.Add(new AlbumReleaseInThePast { FeaturedAlbum = library.GetFeaturedAlbum(_fav), Period = AlbumReleaseInThePastPeriod.Month });
                }
            }
            return _favs;
        }

        /// <summary>
        /// Candidates are popular, visible albums with a main image that were imported within the
        /// last 30 days. Up to maxretcount are drawn uniformly without repeats.
        /// </summary>
        private List<FeaturedAlbum> Discover_GetRecentlyImportedAlbums(Library library, int maxretcount)
        {
            var _poss = new List<LibraryAlbum>();
            var _threshold = DateTime.Now - TimeSpan.FromDays(30);
            foreach (var album in library.Index.Albums)
            {
                if (album.Popularity > 0.7 && album.MainImage != null && album.ImportDate > _threshold && !album.IsHidden)
                {
                    _poss.Add(album);
                }
            }

            var _favs = new List<FeaturedAlbum>();
            var rnd = new Random();
            while (_favs.Count < maxretcount && _poss.Count > 0)
            {
                var _ix = rnd.Next(_poss.Count);
                var _fav = _poss[_ix];
                _poss.RemoveAt(_ix);
                _favs.Add(library.GetFeaturedAlbum(_fav));
            }
            return _favs;
        }

        /// <summary>
        /// Same sampling as the imported list, but filtered on the album's default release date
        /// being within the last 14 days.
        /// </summary>
        private List<FeaturedAlbum> Discover_GetRecentlyReleasedAlbums(Library library, int maxretcount)
        {
            var _poss = new List<LibraryAlbum>();
            var _threshold = DateTime.Now - TimeSpan.FromDays(14);
            // Shared across iterations. TryGetDateTime overwrites it for each album before dt is
            // compared.
            DateTime dt = default;

            foreach (var album in library.Index.Albums)
            {
                if (album.Popularity > 0.7 && album.MainImage != null && album.DefaultDate().TryGetDateTime(ref dt) && dt > _threshold && !album.IsHidden)
                {
                    _poss.Add(album);
                }
            }

            var _favs = new List<FeaturedAlbum>();
            var rnd = new Random();
            while (_favs.Count < maxretcount && _poss.Count > 0)
            {
                var _ix = rnd.Next(_poss.Count);
                var _fav = _poss[_ix];
                _poss.RemoveAt(_ix);
                _favs.Add(library.GetFeaturedAlbum(_fav));
            }
            return _favs;
        }

        /// <summary>
        /// Selects popular, visible albums with a main image whose default-date year lies between
        /// startyear and endyear inclusive. Albums that carry a genre named Classical are left out.
        /// </summary>
        private List<FeaturedAlbum> Discover_GetAlbumsBetweenYears(Library library, int startyear, int endyear, int maxretcount)
        {
            var _poss = new List<LibraryAlbum>();
            foreach (var album in library.Index.Albums)
            {
                if (album.Popularity > 0.7 && album.MainImage != null && album.DefaultDate() != null && album.DefaultDate().Year >= startyear && album.DefaultDate().Year <= endyear  && !album.IsHidden)
                {
                    // All is true for an album with no genres, so such albums stay candidates.
                    if(album.Genres.All(x => x.Name != "Classical"))
                    {
                        _poss.Add(album);
                    }                    
                }
            }

            var _favs = new List<FeaturedAlbum>();
            var rnd = new Random();
            while (_favs.Count < maxretcount && _poss.Count > 0)
            {
                var _ix = rnd.Next(_poss.Count);
                var _fav = _poss[_ix];
                _poss.RemoveAt(_ix);
                _favs.Add(library.GetFeaturedAlbum(_fav));
            }
            return _favs;
        }

        /// <summary>
        /// Per-genre tally for the much-played-style search: Count is the number of qualifying
        /// plays for the genre, and Albums is a lazily built pool of that genre's albums not played
        /// in the last week.
        /// </summary>
        public class FromMuchPlayedCount
        {
            public int Count;
            public HashSet<LibraryAlbum> Albums;
        }
         
        /// <summary>
        /// Walks the profile's history newest first and stops at the first play older than seven
        /// days. Every album played in that week is excluded from the suggestions. Genre tallies
        /// come only from plays between three and seven days old. Returns albums from the genres
        /// that dominate those tallies.
        /// </summary>
        private async Task<IEnumerable<FromMuchPlayedStyle>> Discover_GetAlbumsFromMuchPlayedStyle(Library library, Sooid profileid, int maxretcount)
        {
            var _history = library.GetHistory(profileid.ToProfileGuid());
            var _counts = new Dictionary<LibraryGenre, FromMuchPlayedCount>();
            var _albumsplayed = new HashSet<LibraryAlbum>();
            var _plays = 0;
            var _weekago = DateTime.Now - TimeSpan.FromDays(7);
            var _threedaysago = DateTime.Now - TimeSpan.FromDays(3);

            await foreach (var p in _history.GetPlaysInDescendingDateOrder())
            {
                if(p.Time < _weekago)
                {
                    // Breaking here is only correct because GetPlaysInDescendingDateOrder yields
                    // newest first; every later play is older still.
                    break;
                }

                // Only plays of visible library albums that still have references count. Such an
                // album is marked as played even if the play is too recent to be tallied.
                if(p.Track.Album is LibraryAlbum fromalbum && fromalbum.HasReferences && !fromalbum.IsHidden)
                {
                    _albumsplayed.Add(fromalbum);
                    
                    if(p.Time < _threedaysago)
                    {
                        // Only non-top-level genres are tallied. _plays grows once per genre, so a
                        // play on an album with two sub-genres adds 2 to _plays.
                        foreach (var g in fromalbum.Genres.Where(x => !x.IsToplevel))
                        {
                            if(!_counts.TryGetValue(g, out var count))
                            {
                                _counts[g] = count = new FromMuchPlayedCount { Count = 1 };
                            }
                            else
                            {
                                count.Count++;
                            }
                            _plays ++;
                        }
                    }
                }
            }
        
            var _favs = new List<FromMuchPlayedStyle>();
            // Fewer than 50 tallied genre hits is treated as too little history, and the method
            // returns no suggestions.
            if(_plays < 50)
            {
                return _favs;
            }

            // A genre must account for more than half of all tallied hits. Example: with _plays
            // 60, a genre needs a Count of 31 or more. The list keeps the dictionary's order.
            var _mp = _counts.Where(x => x.Value.Count > (_plays / 2)).ToList();
            var rnd = new Random();
            while (_favs.Count < maxretcount && _mp.Count > 0)
            {
                var _ix = rnd.NextLeanTowardsFront(_mp.Count);
                var _fav = _mp[_ix];

                var rfav = new FromMuchPlayedStyle();
                rfav.Style = _fav.Key.Name;

                // The album pool is built the first time a genre is picked and then reused. Later
                // picks of the same genre draw from what remains, so a style can appear several
                // times with different albums.
                if(_fav.Value.Albums == null)
                {
                    _fav.Value.Albums = new HashSet<LibraryAlbum>();
                    foreach (var album in _fav.Key.Albums)
                    {
                        if(!_albumsplayed.Contains(album))
                        {
                            _fav.Value.Albums.Add(album);
                        }
                    }
                }

                // A genre whose albums were all played this week yields nothing and is dropped.
                // continue then retries without adding an entry.
                if(_fav.Value.Albums.Count == 0)
                {
                    _mp.Remove(_fav);
                    continue;
                }

                var _ix2 = rnd.Next(_fav.Value.Albums.Count);
                var _fav2 = _fav.Value.Albums.ElementAt(_ix2);
                _fav.Value.Albums.Remove(_fav2);
                // Removing the genre once its pool is empty guarantees the loop ends, because
                // every pass either shrinks a pool or removes a genre.
                if(_fav.Value.Albums.Count == 0)
                {
                    _mp.Remove(_fav);
                }

                rfav.FeaturedAlbum = library.GetFeaturedAlbum(_fav2);
                
                _favs.Add(rfav);                    
            }
            return _favs;
        }

        /// <summary>
        /// Finds visible tracks on visible albums with a main image whose own main performers form
        /// a different group from the album's main performers.
        /// </summary>
        private List<TrackCollaboration> Discover_GetTrackCollaborations(Library library, int maxretcount)
        {
            var _poss = new List<TrackCollaboration>();
            foreach (var track in library.Index.Tracks)
            {
                if(track.Album.MainImage != null && !track.IsHidden && !track.Album.IsHidden)
                {
                    // A collaboration needs at least two main performers on the track.
                    var set = track.Performers.Where(x => x.IsMainPerformer).ToSet();
                    if(set.Count >= 2)
                    {
                        // Iterates over a copy because the set is modified inside the loop.
                        // Removing each performer's members collapses a group and its own members
                        // into the group. Example: main performers {G, M, N}, where M is a member
                        // of G, become {G, N}.
                        foreach (var p in set.ToList())
                        {
                            foreach (var m in p.Members)
                            {
                                set.Remove(m);
                            }
                        }

                        // is there any diff from the album's main performer and to the track's main performers then this track is "interesting"
                        if(set.Count >= 2 && !set.SetEquals(track.Album.MainPerformers.ToSet()))
                        {
                            // The candidate stores the reduced performer set, not the track's full
                            // performer list.
                            _poss.Add(new TrackCollaboration { FeaturedTrack = library.GetFeaturedTrack(track), Performers = set.Select<LibraryPerformer, PerformerLite>(x => x).ToDataList() });
                        }
                    }
                }
            }

            var _favs = new List<TrackCollaboration>();
            var rnd = new Random();
            // Drawn uniformly without repeats; the candidates are already TrackCollaboration
            // objects, so no further lookup is needed.
            while(_favs.Count < maxretcount && _poss.Count > 0) 
            {
                var _ix = rnd.Next(_poss.Count);
                var _fav = _poss[_ix];
                _poss.RemoveAt(_ix);
                _favs.Add(_fav);
            }
            return _favs;
        }

        /// <summary>
        /// A HashSet that can itself be a dictionary or set key. Equality is set equality, and the
        /// hash XORs the element hashes, so the same members in any order compare equal and hash
        /// alike. The hash is computed from the current contents, so a SetKey must not change after
        /// it is inserted.
        /// </summary>
        private class SetKey<T> : HashSet<T>
        {
            public SetKey(IEnumerable<T> items) : base(items) {}

            public override int GetHashCode()
            {
                var _hash = 0;
                foreach (var c in this)
                {
                    _hash ^= c.GetHashCode();
                }
                return _hash;
            }

            public override bool Equals(object other)
            {
                return other is SetKey<T> set && set.SetEquals(this);
            }
        }

        /// <summary>
        /// Ranks performers who appear as performer or composer on albums they are not main
        /// performer of. Each such performer is scored by the distinct main-performer groups they
        /// have worked with. The performer must have images by HasImagesFalseNegativesOk.
        /// </summary>
        private List<FeaturedPerformer> Discover_GetCollaborators(Library library, int maxretcount)
        {
            var _dic = new Dictionary<LibraryPerformer, HashSet<SetKey<LibraryPerformer>>>();
            
            foreach (var album in library.Index.Albums)
            {
                if(!album.IsHidden)
                {
                    var _performers = new HashSet<LibraryPerformer>();

                    foreach (var credit in album.Credits)
                    {
                        if(credit.Type == CreditType.Performer || credit.Type == CreditType.Composer)
                        {
                            _performers.Add(credit.Performer);
                        }
                    }

                    foreach (var track in album.Tracks)
                    {
                        foreach (var credit in track.Credits)
                        {
                            if(credit.Type == CreditType.Performer || credit.Type == CreditType.Composer)
                            {
                                _performers.Add(credit.Performer);
                            }
                        }
                    }

                    // Removing the album's own main performers leaves only guest contributors. A
                    // performer credited on an album where they are main performer does not count
                    // for that album.
                    foreach (var p in album.MainPerformers)
                    {
                        _performers.Remove(p);
                    }

                    foreach (var performer in _performers)
                    {
                        if(performer.HasImagesFalseNegativesOk())
                        {
                            if(!_dic.TryGetValue(performer, out var _hs))
                            {
                                _dic[performer] = _hs = new HashSet<SetKey<LibraryPerformer>>();
                            }

                            // Because SetKey compares by members, two albums with the same
                            // main-performer group add only one entry for this performer.
                            _hs.Add(new SetKey<LibraryPerformer>(album.MainPerformers));
                        }
                    }
                }
            }

            var _dicc = new Dictionary<LibraryPerformer, int>();
            foreach (var kvp in _dic)
            {
                var _perf = kvp.Key;
                var _sets = kvp.Value;
                // Groups of one performer are flattened into _singles. Groups of two or more stay
                // as _multis.
                var _singles = _sets.Where(x => x.Count == 1).Select(x => x.First()).ToSet();
                var _multis = _sets.Where(x => x.Count > 1).ToList();

                var c = 0;
                foreach (var m in _multis)
                {
                    // A multi-performer group adds one to the score unless every member already
                    // appears as a single group. When it counts, it is passed to RemoveAll on
                    // _singles before the remaining singles are added. Example: groups {A}, {B}
                    // and {C} with no multis give a score of 3.
                    if(!m.All(x => _singles.Contains(x)))
                    {
                        _singles.RemoveAll(m);
                        c ++;
                    }
                }

                c += _singles.Count;

                _dicc[_perf] = c;
            }

            var _ranked = new List<Tuple<LibraryPerformer,int>>();
            foreach (var p in library.Index.Performers)
            {
                // Only performers with at most two main albums are considered, together with
                // popularity of at least 0.7 and a score of at least 3.
                if(p.MainAlbums.Count <= 2)
                {
                    if(p.PerformerPopularity >= 0.7 && _dicc.TryGetValue(p, out var val) && val >= 3)
                    {
                        _ranked.Add(Tuple.Create(p, val));
                    }
                }
            }

            var _favs = new List<FeaturedPerformer>();
            var rnd = new Random();
            // Negating CompareTo sorts by descending score, so the highest-scoring performers sit
            // at the front for NextLeanTowardsFront.
            _ranked.Sort((a, b) => -a.Item2.CompareTo(b.Item2));
            while (_favs.Count < maxretcount && _ranked.Count > 0) 
            {
                var _ix = rnd.NextLeanTowardsFront(_ranked.Count);
                var _fav = _ranked[_ix].Item1;
                _ranked.RemoveAt(_ix);
                _favs.Add(library.GetFeaturedPerformer(_fav));
            }
            return _favs;
        }

        /// <summary>
        /// Lowercases the name and then tests ordinal substrings, so the match ignores case. Any
        /// name containing one of the fixed substrings, even inside a longer word, is rejected.
        /// </summary>
        private bool IsBadLabel(string label) 
        {
            var lab = label.ToLower();
            return    lab.Contains("universal", StringComparison.Ordinal)
                   || lab.Contains("sony", StringComparison.Ordinal)
                   || lab.Contains("emi", StringComparison.Ordinal)
                   || lab.Contains("warner", StringComparison.Ordinal)
                   || lab.Contains("columbia", StringComparison.Ordinal)
                   || lab.Contains("elektra", StringComparison.Ordinal)
                   || lab.Contains("atlantic", StringComparison.Ordinal)
                   || lab.Contains("bmg", StringComparison.Ordinal)
                   || lab.Contains("polygram", StringComparison.Ordinal)
                   || lab.Contains("cbs", StringComparison.Ordinal)
                   || lab.Contains("umg", StringComparison.Ordinal)
                   || lab.Contains("sme", StringComparison.Ordinal)
                   || lab.Contains("mca", StringComparison.Ordinal)
                   || lab.Contains("wmg", StringComparison.Ordinal)
                   || lab.Contains("capitol", StringComparison.Ordinal);
        }

        /// <summary>
        /// Counts visible albums per label and keeps labels with at least 3 that pass IsBadLabel.
        /// It then draws labels by NextLeanTowardsFront from a list ordered by descending album
        /// count. Each drawn label gets one album.
        /// </summary>
        private List<FeaturedLabel> Discover_GetLabels(Library library, int maxretcount)
        {
            var _counts = new Dictionary<LibraryLabel, int>();

            foreach (var album in library.Index.Albums)
            {
                if(!album.IsHidden)
                {
                    foreach (var label in album.Labels)
                    {
                        // TryGetValue leaves count at 0 for a new label, so a label's first album
                        // stores 1.
                        _counts.TryGetValue(label, out var count);
                        _counts[label] = count + 1;
                    }
                }
            }

            // ToArray snapshots the pairs so entries can be removed from the dictionary during the
            // loop.
            foreach (var kvp in _counts.ToArray())
            {
                if(kvp.Value < 3 || IsBadLabel(kvp.Key.Name))
                {
                    _counts.Remove(kvp.Key);
                }
            }

            var _labels = _counts.OrderByDescending(x => x.Value).Select(x => x.Key).ToList();

            var rnd = new Random();

            var _favs = new List<FeaturedLabel>();
            while(_favs.Count < maxretcount && _labels.Count > 0) 
            {
                var _ix = rnd.NextLeanTowardsFront(_labels.Count);
                var _label = _labels[_ix];
                _labels.RemoveAt(_ix);

                var _albs = new List<LibraryAlbum>();
                // Albums are matched by label name rather than by LibraryLabel instance. This scan
                // does not test IsHidden.
                foreach (var a in library.Index.Albums)
                {
                    if(a.Labels.Any(x => x.Name == _label.Name))
                    {
                        _albs.Add(a);
                    }
                }

                if(_albs.Count != 0)
                {
                    // Random.Next's upper bound is exclusive; with a single album, Next(0, 0)
                    // returns 0.
                    _favs.Add(new FeaturedLabel { Label = _label.Name, FeaturedAlbum = library.GetFeaturedAlbum(_albs[rnd.Next(0, _albs.Count -1)]) });
                }
            }
            return _favs;
        }

        /// <summary>
        /// Per-genre accumulator: the number of qualifying albums tagged with the genre, and those
        /// albums grouped by decade.
        /// </summary>
        private class StyleDecade
        {
            public LibraryGenre Style;
            public int Count;
            public Dictionary<int, Decade> Decades = new Dictionary<int, Decade>();
        }

        /// <summary>
        /// One decade bucket, keyed by Dec, for example 1980, with the albums that fall in it. It
        /// is shared by the style and label groupings.
        /// </summary>
        private class Decade
        {
            public int Dec;
            public List<AlbumLite> Albums = new List<AlbumLite>();
        }

        private class StyleDecadeResult
        {
            public LibraryGenre Style;
            public int Decade;
            public AlbumLite Album;
        }

        /// <summary>
        /// Pairs sub-genres with decades in which they are well represented, and gives one album
        /// for each pair. Only popular, visible albums with a main image and a default date take
        /// part.
        /// </summary>
        private List<FeaturedStyleDecade> Discover_GetStyleDecades(Library library, int maxretcount)
        {
            var _counts = new Dictionary<LibraryGenre, StyleDecade>();

            foreach (var album in library.Index.Albums)
            {
                if(album.Popularity >= 0.7 && album.MainImage != null && album.DefaultDate() != null && !album.IsHidden)
                {
                    foreach (var g in album.Genres.Where(x => !x.IsToplevel))
                    {
                        if(!_counts.TryGetValue(g, out var count))
                        {
                            _counts[g] = count = new StyleDecade { Style = g };
                        }
                        count.Count++;
                        // An album with several sub-genres is added to each of them. decade maps a
                        // missing year to decade 0.
                        var d = decade(album.DefaultDate().Year);
                        if(!count.Decades.TryGetValue(d, out var dec))
                        {
                            count.Decades[d] = dec = new Decade { Dec = d };
                        }
                        dec.Albums.Add(album);
                    }
                }                
            }

            var _favs = new List<FeaturedStyleDecade>();
            // Styles with more than 10 albums, largest first. Fewer than six such styles ends the
            // method with an empty list.
            var _filteredcounts = _counts.Values.Where(x => x.Count > 10).OrderByDescending(x => x.Count).ToList();
            if(_filteredcounts.Count < 6)
            {
                return _favs;
            }

            // remove half the styles..
            for(var i = _filteredcounts.Count / 2; i < _filteredcounts.Count;)
            {
                var kvp = _filteredcounts[i++];
                _counts.Remove(kvp.Style);
            }

            foreach (var style in _counts.Values)
            {
                foreach (var d in style.Decades.Values.ToList())
                {
                    // Integer division: for a style with 20 albums, decades holding 5 or fewer
                    // albums are dropped, so only a decade above a quarter of the style's albums
                    // survives.
                    if(d.Albums.Count <= style.Count / 4)
                    {
                        style.Decades.Remove(d.Dec);
                    }
                }
            }

            var rnd = new Random();
            var _list = new List<StyleDecadeResult>();
            foreach (var style in _counts.Values)
            {
                foreach (var d in style.Decades.Values.ToList())
                {
                    // One style-decade entry per surviving decade, each with a randomly chosen
                    // album from that bucket.
                    _list.Add(new StyleDecadeResult { Style = style.Style, Decade = d.Dec, Album = d.Albums[rnd.Next(0, d.Albums.Count -1)] });
                }
            }

            // Pairs are drawn uniformly without repeats, and each is turned into a featured genre
            // and featured album.
            while (_favs.Count < maxretcount && _list.Count > 0)
            {
                var _ix = rnd.Next(_list.Count);
                var _q = _list[_ix];
                _list.RemoveAt(_ix);
                _favs.Add(new FeaturedStyleDecade { FeaturedGenre = library.GetFeaturedGenre(_params, _q.Style.Name), Decade = _q.Decade, FeaturedAlbum = library.GetFeaturedAlbum(_q.Album) });
            }

            return _favs;
        }

        /// <summary>
        /// Rounds a year down to its decade. Example: 1987 gives 1980; an unknown year gives 0.
        /// </summary>
        private int decade(int? year)
        {
            var d = year ?? 0;
            return d - (d % 10);
        }

        /// <summary>
        /// Per-label accumulator with the same shape as StyleDecade: the label, its qualifying
        /// album count, and its albums grouped by decade.
        /// </summary>
        private class LabelDecade
        {
            public LibraryLabel Label;
            public int Count;
            public Dictionary<int, Decade> Decades = new Dictionary<int, Decade>();
        }

        private class LabelDecadeResult
        {
            public string Label;
            public int Decade;
            public AlbumLite Album;
        }

        /// <summary>
        /// Mirrors the style-decade logic for labels. It groups popular, visible albums with a main
        /// image and a date by label and decade, skips labels rejected by IsBadLabel, needs six
        /// labels with more than 10 albums, and then applies the same halving and quarter rules.
        /// </summary>
        private List<FeaturedLabelDecade> Discover_GetLabelDecades(Library library, int maxretcount)
        {
            var _counts = new Dictionary<LibraryLabel, LabelDecade>();

            foreach (var album in library.Index.Albums)
            {
                if(album.Popularity >= 0.7 && album.MainImage != null && album.DefaultDate() != null && !album.IsHidden)                {
                    foreach (var l in album.Labels)
                    {
                        if(!IsBadLabel(l.Name))
                        {
                            if(!_counts.TryGetValue(l, out var count))
                            {
                                _counts[l] = count = new LabelDecade { Label = l };
                            }
                            count.Count++;
                            var d = decade(album.DefaultDate().Year);
                            if(!count.Decades.TryGetValue(d, out var dec))
                            {
                                count.Decades[d] = dec = new Decade { Dec = d };
                            }
                            dec.Albums.Add(album);
                        }
                    }
                }
            }

            var _favs = new List<FeaturedLabelDecade>();

            // Sorted by descending album count so the halving below keeps the larger labels.
            var _filteredcounts = _counts.Values.Where(x => x.Count > 10).OrderByDescending(x => x.Count).ToList();
            if(_filteredcounts.Count < 6)
            {
                return _favs;
            }

            // remove half the labels..
            for(var i = _filteredcounts.Count / 2; i < _filteredcounts.Count;)
            {
                var kvp = _filteredcounts[i++];
                _counts.Remove(kvp.Label);
            }

            foreach (var label in _counts.Values)
            {
                foreach (var d in label.Decades.Values.ToList())
                {
                    // With a label Count of 40, a decade needs at least 11 albums to stay.
                    if(d.Albums.Count <= label.Count / 4)
                    {
                        label.Decades.Remove(d.Dec);
                    }
                }
            }

            var rnd = new Random();
            var _list = new List<LabelDecadeResult>();
            foreach (var label in _counts.Values)
            {
                foreach (var d in label.Decades.Values.ToList())
                {
                    _list.Add(new LabelDecadeResult { Label = label.Label.Name, Decade = d.Dec, Album = d.Albums[rnd.Next(0, d.Albums.Count -1)] });
                }
            }

            while (_favs.Count < maxretcount && _list.Count > 0)
            {
                var _ix = rnd.Next(_list.Count);
                var _q = _list[_ix];
                _list.RemoveAt(_ix);
                _favs.Add(new FeaturedLabelDecade { Label = _q.Label, Decade = _q.Decade, FeaturedAlbum = library.GetFeaturedAlbum(_q.Album) });
            }

            return _favs;
        }        

        /// <summary>
        /// Groups visible albums by sub-genre and features up to maxretcount genres, each with a
        /// random album. It requires at least 12 genres holding more than 5 albums.
        /// </summary>
        private List<FeaturedStyle> Discover_GetStyles(Library library, int maxretcount)
        {
            var _counts = new Dictionary<LibraryGenre, List<AlbumLite>>();

            foreach (var album in library.Index.Albums)
            {
                if(!album.IsHidden)
                {
                    foreach (var g in album.Genres.Where(x => !x.IsToplevel))
                    {
                        if(!_counts.TryGetValue(g, out var albs))
                        {
                            _counts[g] = albs = new List<AlbumLite>();
                        }
                        albs.Add(album);
                    }
                }                
            }

            var _favs = new List<FeaturedStyle>();
            // Ordered by descending album count so NextLeanTowardsFront is applied to the largest
            // genres first in the list.
            var _counts2 = _counts.Where(kvp => kvp.Value.Count > 5).OrderByDescending(kvp => kvp.Value.Count).ToList();
            if(_counts2.Count < 12)
            {
                return _favs;
            }

            var rnd = new Random();

            while (_favs.Count < maxretcount && _counts2.Count > 0)
            {
                var _ix = rnd.NextLeanTowardsFront(_counts2.Count);
                var kvp = _counts2[_ix];
                var _style = kvp.Key;
                var _albs = kvp.Value;
                // The genre is removed once drawn, so each appears at most once in the result.
                _counts2.RemoveAt(_ix);
                var _ix2 = rnd.Next(_albs.Count); 
                var _alb = _albs[_ix2];
                _albs.RemoveAt(_ix2);
                _favs.Add(new FeaturedStyle { FeaturedGenre = library.GetFeaturedGenre(_params, kvp.Key.Name), FeaturedAlbum = library.GetFeaturedAlbum(_alb) });
            }

            return _favs;
        }

        /// <summary>
        /// Buckets visible albums with a nonzero year by decade. Then it features albums drawn from
        /// the decades holding more than 10 albums.
        /// </summary>
        private List<FeaturedDecade> Discover_GetDecades(Library library, int maxretcount)
        {
            var _counts = new Dictionary<int, List<AlbumLite>>();

            foreach (var album in library.Index.Albums)
            {
                if(!album.IsHidden && album.DefaultDate() != null && album.DefaultDate().Year != 0)
                {
                    if(!_counts.TryGetValue(decade(album.DefaultDate().Year), out var albs))
                    {
                        _counts[decade(album.DefaultDate().Year)] = albs = new List<AlbumLite>();
                    }
                    albs.Add(album);
                }                
            }

            var _favs = new List<FeaturedDecade>();
            // The qualifying decades are flattened into one album list. Each album is equally
            // likely, so decades with more albums come up more often, and a decade can appear
            // several times.
            var _list = _counts.Where(kvp => kvp.Value.Count > 10).SelectMany(x => x.Value).ToList();
            // The minimum of 3 counts albums in the flattened list, not decades.
            if(_list.Count < 3)
            {
                return _favs;
            }

            var rnd = new Random();

            while (_favs.Count < maxretcount && _list.Count > 0)
            {
                var _ix = rnd.Next(_list.Count);
                var _alb = _list[_ix];
                _list.RemoveAt(_ix);
                _favs.Add(new FeaturedDecade { Decade = decade(_alb.DefaultDate().Year), FeaturedAlbum = library.GetFeaturedAlbum(_alb) });
            }

            return _favs;
        }

        /// <summary>
        /// Counts the profile's most recent qualifying plays, newest first, up to HotnessPlayCount.
        /// It features tracks played more than 5 times in that window and needs at least 5 such
        /// tracks.
        /// </summary>
        private async Task<IEnumerable<FeaturedTrack>> Discover_GetHotTracks(Library library, Sooid profileid, int maxretcount)
        {
            var _history = library.GetHistory(profileid.ToProfileGuid());
            var _counts = new Dictionary<TrackLite, int>();
            var _plays = 0;

            await foreach (var p in _history.GetPlaysInDescendingDateOrder())
            {
                // Only visible library tracks that still have references count toward the play
                // cap. Skipped plays do not use up the 200-play window.
                if(p.Track is LibraryTrack track && track.HasReferences && !track.IsHidden)
                {
                    _counts.TryGetValue(p.Track, out var count);
                    _counts[p.Track] = count + 1;
                    if(++_plays == HotnessPlayCount)
                    {
                        break;
                    }
                }
            }

            // Ordered by descending play count so the most played tracks sit at the front for
            // NextLeanTowardsFront.
            var _filteredcounts = _counts.Where(x => x.Value > 5).OrderByDescending(x => x.Value).Select(x => x.Key).ToList();

            var _favs = new List<FeaturedTrack>();
            if(_filteredcounts.Count < 5)
            {
                return _favs;
            }

            var rnd = new Random();

            while (_favs.Count < maxretcount && _filteredcounts.Count > 0)
            {
                var _ix = rnd.NextLeanTowardsFront(_filteredcounts.Count);
                _favs.Add(library.GetFeaturedTrack(_filteredcounts[_ix]));
                _filteredcounts.RemoveAt(_ix);
            }

            return _favs;
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the same list instances, library and event
        /// object as the original.
        /// </summary>
        protected override DiscoverResult Copy() => (DiscoverResult)MemberwiseClone();

        /// <summary>
        /// WriteBarrier is called before the handlers run. Each handler registered on ChangedEvent
        /// is then invoked through FireEvent with this instance.
        /// </summary>
        internal void OnChanged()
        {
            WriteBarrier(false);
            FireEvent(ChangedEvent, delegate (Action<Zalsabex.Broker.Api.DiscoverResult> h)
            {
                h(this);
            });
        }

        /// <summary>
        /// Subscription goes through AddHandler and RemoveHandler on ChangedEvent rather than a
        /// compiler-generated backing delegate.
        /// </summary>
        public event Action<Zalsabex.Broker.Api.DiscoverResult> Changed
        {
            add
            {
                AddHandler(ChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ChangedEvent, value);
            }
        }
    }
}
