/*
 * Filters and orders a library's tracks for a focus view, using either track criteria or album
 * criteria, never both. The constructors build a shared SortEnv first; the comparer and the
 * matcher both read it. Perform walks the index in comparer order and keeps each track that
 * Accepts approves. In album mode, per-album results are cached until NotifyEndUpdates clears
 * them. The index-of and next-char methods switch on the track ordering to map a typed number,
 * prefix or string to a position, and return null where that ordering has no usable key.
 */
using System;
using System.Linq;
using Zalsabex.BitsManagement;
using System.Collections.Generic;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    internal class LibraryTrackFocusQuery : IQueryCriteria<LibraryTrack>, IQueryAlphaIndexOf<LibraryTrack>, 
                                  IQueryNumericIndexOf<LibraryTrack>, IFilteredOrderedQueryCriteria<LibraryTrack>, 
                                  IDiagKeyedCriteria
    {
        /// <summary>
        /// Source of the ordered track index and of the API object used for the track count
        /// estimate.
        /// </summary>
        private readonly Library _library;
        
        /// <summary>
        /// Built from _env and the ordering, so it depends on _env being assigned first in each
        /// constructor.
        /// </summary>
        private readonly IMutationAwareComparerProvider<ISortableTrack> _comparer;
        /// <summary>
        /// Profile in Guid form for per-profile track reads (bans, play counts), while
        /// _env.ProfileId keeps the original Sooid.
        /// </summary>
        private readonly Guid _profileid;
        
        /// <summary>
        /// Set only by the track-criteria constructor; it selects the branch in the index-of and
        /// next-char switches.
        /// </summary>
        private readonly TrackOrdering _ordering; 
        
        /// <summary>
        /// Exactly one of _matcher and _albummatcher is set, depending on the constructor, and
        /// Accepts branches on which one is non-null.
        /// </summary>
        private readonly LibraryTrackMatcher _matcher;
        private readonly TrackQueryCriteria _criteria;
        
        private readonly LibraryAlbumMatcher _albummatcher;
        private readonly AlbumQueryCriteria _albumcriteria;
        
        private readonly SortEnv _env;
        /// <summary>
        /// When true, each cached answer is checked against a fresh uncached one, and a mismatch
        /// throws.
        /// </summary>
        private readonly bool _cache_test;
        private readonly bool _use_cache;
        /// <summary>
        /// Optional; when present it changes Accepts and turns off SortKeyChanged.
        /// </summary>
        private readonly QueryPerformanceSimulator _simulator;
        
        
        /// <summary>
        /// Both overloads ignore library and profileid and read _env instead, so _env must be built
        /// before either one is called.
        /// </summary>
        private IMutationAwareComparerProvider<ISortableTrack> GetComparer(Library library, Sooid profileid, TrackQueryOrdering ordering)
        {        
            return ComparerFactory.CreateTrackComparer(_env, ordering.Ordering, ordering.Direction);
        }
        
        private IMutationAwareComparerProvider<ISortableTrack> GetComparer(Library library, Sooid profileid, AlbumQueryOrdering ordering)
        {        
            return ComparerFactory.CreateTrackComparer(_env, ordering.Ordering, ordering.Direction);
        }
        
        /// <summary>
        /// The initializer is overwritten by both constructors with the comparer's real direction.
        /// </summary>
        private readonly bool _asc = true;
        
        /// <summary>
        /// Maps AlbumId to the album matcher's verdict, so tracks on the same album skip
        /// re-matching until NotifyEndUpdates clears it.
        /// </summary>
        private readonly Dictionary<long, bool> _album_cache = new Dictionary<long, bool>();
        
        public LibraryTrackFocusQuery(Library library, Sooid profileid, TrackQueryCriteria criteria)
        {
            // The cache flags are read only here, so in album mode both stay false.
            _cache_test = Bits.Get("zalsabex.broker.core.library_track_query_cache_test").GetBool(false);
            _use_cache = Bits.Get("zalsabex.broker.core.library_track_query_use_cache").GetBool(false);

            _library = library;
            _profileid = profileid.ToProfileGuid();
            
            _env = new SortEnv
            {
                Language = criteria.UiLanguage,
                Library = library,
                OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
                OrderComposersByLastFirstName = criteria.Ordering.OrderComposersByLastFirstName,
                ProfileId = profileid,
                LanguagePreferences = criteria.LanguagePreferences,
                RandomSeed = SortEnv.NormalizeSeed(criteria.Ordering.Ordering == TrackOrdering.Random,
                    criteria.Ordering.RandomSeed)
            }; 
            
            // Must follow the _env initializer because GetComparer reads _env.
            _comparer = GetComparer(library, profileid, criteria.Ordering);
            _asc = ComparerFactory.GetTrackComparerIsAscending(criteria.Ordering.Ordering, criteria.Ordering.Direction);
            _ordering = criteria.Ordering.Ordering;
            
            // The matcher gets the same _env as the comparer, so both use the same language and
            // name-order settings.
            _matcher = new LibraryTrackMatcher(library, profileid, criteria, _env, true);
            _criteria = criteria;
        }
        
        public LibraryTrackFocusQuery(Library library, Sooid profileid, AlbumQueryCriteria albumcriteria)
        {
            _library = library;
            _profileid = profileid.ToProfileGuid();

            _env = new SortEnv
            {
                Language = albumcriteria.UiLanguage,
                Library = _library,
                OrderByLastFirstName = albumcriteria.Ordering.OrderByLastFirstName,
                OrderComposersByLastFirstName = albumcriteria.Ordering.OrderComposersByLastFirstName,
                ProfileId = profileid,
                AlbumDatePreference = albumcriteria.Ordering.AlbumDatePreference,
                OrderVariousArtistsByAlbumTitle = albumcriteria.Ordering.OrderVariousArtistsByAlbumTitle,
                LanguagePreferences = albumcriteria.LanguagePreferences,
                RandomSeed = SortEnv.NormalizeSeed(albumcriteria.Ordering.Ordering == AlbumOrdering.Random,
                    albumcriteria.Ordering.RandomSeed)
            };

            // Album criteria still yield a track comparer, because the query returns tracks
            // ordered by album-level keys.
            _comparer = GetComparer(library, profileid, albumcriteria.Ordering);
            _asc = ComparerFactory.GetAlbumComparerIsAscending(albumcriteria.Ordering.Ordering, albumcriteria.Ordering.Direction);

            _albummatcher = new LibraryAlbumMatcher(library, profileid, albumcriteria, _env, true);
            _albumcriteria = albumcriteria;
        }

        /// <summary>
        /// Chains to the track-criteria constructor and only adds the simulator, so simulation is
        /// available only with track criteria.
        /// </summary>
        public LibraryTrackFocusQuery(Library library, Sooid profileid, TrackQueryCriteria criteria,
            QueryPerformanceSimulator? simulator)
            : this(library, profileid, criteria)
        {
            _simulator = simulator;
        }

        public byte[] BuildDiagKeyBytes()
        {
            // A null _criteria means the album constructor was used, so the key is built from the
            // album criteria with an extra tag string.
            if (_criteria == null)
                return MusicQueryShareKeys.Album(_library, "track/albumcriteria", _env.ProfileId, _albumcriteria);

            return MusicQueryShareKeys.Track(_library, _env.ProfileId, _criteria);
        }

        /// <summary>
        /// Album-mode descriptions get an "alb " prefix so they can be told apart from track-mode
        /// ones.
        /// </summary>
        public string DiagDescription =>
            _criteria == null
                ? "alb " + MusicQueryShareKeys.Describe(_albumcriteria.Ordering.Ordering, _albumcriteria.Ordering.Direction,
                    _albumcriteria)
                : MusicQueryShareKeys.Describe(_criteria.Ordering.Ordering, _criteria.Ordering.Direction, _criteria);
        
        /// <summary>
        /// The library's total track count, which bounds the result because filtering can only
        /// remove tracks; the cast requires LibraryApi to be the concrete API Library type.
        /// </summary>
        public int? EstimatedMaximumCount
        {
            get { return ((Zalsabex.Broker.Api.Library)_library.LibraryApi).TrackCount; }
        }
        
        /// <summary>
        /// Clears the album cache after a batch of updates, because album data may have changed;
        /// then it forwards the notice to the track matcher when one exists.
        /// </summary>
        public void NotifyEndUpdates()
        {
            this._album_cache.Clear();

            this._matcher?.NotifyEndUpdates();
        }
        
        /// <summary>
        /// Passes the growing result list into Accepts so a simulator can compare the count so far
        /// with its ElementCount.
        /// </summary>
        public List<LibraryTrack> Perform()
        {
            List<LibraryTrack> items = new List<LibraryTrack>();
 
            foreach(LibraryTrack track in _library.Index.GetOrderedTracks(_comparer))
            {
                if (Accepts(track, items)) items.Add(track);
            }
            
            return items;
        }
        
        /// <summary>
        /// Since &amp;&amp; binds tighter than ?:, an accepted track is kept outright while the
        /// list is below ElementCount. After that, with IncludeHitRate, it is kept only when a
        /// random draw falls under HitRate. Otherwise the plain verdict stands. Example:
        /// ElementCount 50, HitRate 0.3, and 50 items already gathered means each later accepted
        /// track survives about 30% of the time. With no simulator, have_elements and hit_rate are
        /// both false, so the plain verdict is returned.
        /// </summary>
        public bool Accepts(LibraryTrack track, List<LibraryTrack> current_items)
        {
            bool accepted = Accepts(track);
            // The null checks make have_elements false when there is no simulator or no
            // ElementCount.
            bool have_elements = _simulator?.ElementCount != null && current_items.Count < _simulator?.ElementCount;
            bool hit_rate = _simulator != null && _simulator.IncludeHitRate;
            bool hit = _simulator?.HitRate != null && _simulator.HitRate > new Random().NextDouble();
            
            
            return accepted && have_elements ? true : (hit_rate ? accepted && hit : accepted);
        }

        public bool Accepts(LibraryTrack track)
        {
            if (_matcher != null)
            {
                bool accept = _matcher.Accepts(track, _use_cache);
                // Cross-check mode: it evaluates the track again without the cache and throws if
                // the two answers differ.
                if (_cache_test && accept != _matcher.Accepts(track, false)) throw new Exception("cached value does not match value from track matcher");
                return accept;
            }
            if (_albummatcher != null)
            {
                // These ban and availability checks depend on the single track, not its album, so
                // they must run before the per-album cache, which stores only the album verdict.
                if ((_albumcriteria.RequireIsBannedTrack && !track.GetIsBanned(_profileid))) return false;
                if ((_albumcriteria.ExcludeIsBannedTrack && track.GetIsBanned(_profileid))) return false;
                if ((_albumcriteria.RequireIsAvailableTrack && !track.IsPlayable)) return false;
                if ((_albumcriteria.ExcludeIsAvailableTrack && track.IsPlayable)) return false;
        
                bool cached;
                // Lookup happens only with _use_cache, but the store below always runs, so the
                // dictionary fills either way.
                if (_use_cache && this._album_cache.TryGetValue(track.Album.AlbumId, out cached)) {
                    if (_cache_test && cached != _albummatcher.Accepts(track.Album)) throw new Exception("cached value does not match value from album matcher");
                    return cached;
                }

                bool accept = _albummatcher.Accepts(track.Album);
                this._album_cache[track.Album.AlbumId] = accept;
                return accept;
            }
            
            // Reached only if neither matcher was built, which the three constructors as written
            // do not allow.
            throw new InvalidOperationException("librarytrackfocusquery must have exactly one of track criteria or album criteria");
        }

        public IComparer<LibraryTrack> Ordering
        {
            // Exposed as the raw comparer; callers use it to order the same tracks the index
            // yields.
            get{ return _comparer; }
        }

        #region IIncrementalCriteria<LibraryTrack>
        /// <summary>
        /// Null while simulating, which gives callers no way to detect sort-key changes. Otherwise
        /// it is the compiled comparer's change test.
        /// </summary>
        public Func<LibraryTrack, bool> SortKeyChanged
        {
            get { return _simulator == null ? _comparer.CompiledComparer.HasChanged : (Func<LibraryTrack, bool>?)null; }
        }
        
        /// <summary>
        /// True only when the comparer type declares IPositionStableOnMutation.
        /// </summary>
        public bool SortIsPositionStable { get => _comparer is IPositionStableOnMutation; }
        
        /// <summary>
        /// The full, unfiltered track sequence in comparer order, the same one Perform walks.
        /// </summary>
        public IEnumerable<LibraryTrack> SortedBase => _library.Index.GetOrderedTracks(_comparer);
        #endregion
        
        /// <summary>
        /// Only PlayCount and TrackLength have an integer key to search. Every other known ordering
        /// returns null, and an unknown value throws. _asc tells the helper which way the sequence
        /// runs.
        /// </summary>
        public int? NumericIndexOf(IEnumerable<LibraryTrack> nodes, int value)
        {
            switch(_ordering)
            {
                case TrackOrdering.ImportDate:
                    return null;
                case TrackOrdering.Date:
                    return null;
                case TrackOrdering.PlayCount:
                    return FocusUtil.NumericIndexOfHelper<LibraryTrack>(nodes, value, _asc, track => track.GetPlayCount(_profileid));
                case TrackOrdering.LastPlayed:
                    return null;
                case TrackOrdering.AlbumPerformedBy:
                    return null;
                case TrackOrdering.AlbumTitle:
                    return null;
                case TrackOrdering.TrackTitle:
                    return null;
                case TrackOrdering.TrackLength:
                    // Length is compared in whole seconds, using integer division, so 185999 ms
                    // becomes 185 and matches a typed 185.
                    return FocusUtil.NumericIndexOfHelper<LibraryTrack>(nodes, value, _asc, track => track.LengthMs/1000);
                case TrackOrdering.Year:
                    return null;
                case TrackOrdering.HighestBitrate:
                    return null;
                case TrackOrdering.MinRating:
                    return null;
                case TrackOrdering.TrackMainPerformer:
                    return null;
                case TrackOrdering.TrackComposer:
                    return null;
                case TrackOrdering.ComposersAndMainPerformers:
                    return null;
                default:
                    throw new InvalidOperationException();
            }
        }
        
        /// <summary>
        /// Finds a position from a multi-character prefix, with a set of allowed characters per
        /// position, for orderings keyed by text or by dates rendered as text.
        /// </summary>
        public int? AlphaNavIndexOf(IEnumerable<LibraryTrack> nodes, IList<IList<char>> prefix)
        {
            switch(_ordering)
            {
                case TrackOrdering.ImportDate:
                    return FocusUtil.AlphaNavIndexOfHelper<LibraryTrack>(nodes, prefix, _asc, track => FocusUtil.DateToStringForIndexOf(track.ImportDate));
                case TrackOrdering.Date:
                    // Reads _criteria, so this branch needs the track-criteria constructor.
                    return FocusUtil.AlphaNavIndexOfHelper<LibraryTrack>(nodes, prefix, _asc, track => FocusUtil.DateToStringForIndexOf(track.Album.GetDate(_criteria.Ordering.AlbumDatePreference)));
                case TrackOrdering.PlayCount:
                    return null;
                case TrackOrdering.LastPlayed:
                    return null;
                case TrackOrdering.AlbumPerformedBy:
                    // Albums with no main performer get the empty string, so they form one group
                    // under that key.
                    return FocusUtil.AlphaNavIndexOfHelper<LibraryTrack>(nodes, prefix, _asc, track => track.Album.MainPerformers.Count > 0 ? track.Album.MainPerformers.First.GetLocalizedSortKey(_env) : "");
                case TrackOrdering.AlbumTitle:
                    return FocusUtil.AlphaNavIndexOfHelper<LibraryTrack>(nodes, prefix, _asc, track => track.Album.GetLocalizedSortKey(_env));
                case TrackOrdering.TrackTitle:
                    return FocusUtil.AlphaNavIndexOfHelper<LibraryTrack>(nodes, prefix, _asc, track => track.SortKey);
                case TrackOrdering.TrackLength:
                    return null;
                case TrackOrdering.Year:
                    return null;
                case TrackOrdering.HighestBitrate:
                    return null;
                case TrackOrdering.MinRating:
                    return null;
                case TrackOrdering.TrackMainPerformer:
                    // The cast to ISortableTrack reaches the sort-key method the comparer itself
                    // uses, keeping the search key consistent with the order.
                    return FocusUtil.AlphaNavIndexOfHelper<LibraryTrack>(nodes, prefix, _asc, track => ((ISortableTrack)track).GetMainPerformersSortKey(_env));
                case TrackOrdering.TrackComposer:
                    return FocusUtil.AlphaNavIndexOfHelper<LibraryTrack>(nodes, prefix, _asc, track => ((ISortableTrack)track).GetComposersSortKey(_env));
                case TrackOrdering.ComposersAndMainPerformers:
                    return null;
                default:
                    throw new InvalidOperationException();
            }
        }
        
        
        /// <summary>
        /// Same key choices as AlphaNavIndexOf, but it searches for a single string, with the match
        /// rule chosen by mode.
        /// </summary>
        public int? AlphaIndexOf(IEnumerable<LibraryTrack> nodes, AlphaIndexOfMode mode, string value)
        {
            switch(_ordering)
            {
                case TrackOrdering.ImportDate:
                    return FocusUtil.AlphaIndexOfHelper<LibraryTrack>(nodes, value, _asc, mode, track => FocusUtil.DateToStringForIndexOf(track.ImportDate));
                case TrackOrdering.Date:
                    return FocusUtil.AlphaIndexOfHelper<LibraryTrack>(nodes, value, _asc, mode, track => FocusUtil.DateToStringForIndexOf(track.Album.GetDate(_criteria.Ordering.AlbumDatePreference)));
                case TrackOrdering.PlayCount:
                    return null;
                case TrackOrdering.LastPlayed:
                    return null;
                case TrackOrdering.AlbumPerformedBy:
                    return FocusUtil.AlphaIndexOfHelper<LibraryTrack>(nodes, value, _asc, mode, track => track.Album.MainPerformers.Count > 0 ? track.Album.MainPerformers.First.GetLocalizedSortKey(_env) : "");
                case TrackOrdering.AlbumTitle:
                    return FocusUtil.AlphaIndexOfHelper<LibraryTrack>(nodes, value, _asc, mode, track => track.Album.GetLocalizedSortKey(_env));
                case TrackOrdering.TrackTitle:
                    return FocusUtil.AlphaIndexOfHelper<LibraryTrack>(nodes, value, _asc, mode, track => track.SortKey);
                case TrackOrdering.TrackLength:
                    return null;
                case TrackOrdering.Year:
                    return null;
                case TrackOrdering.HighestBitrate:
                    return null;
                case TrackOrdering.MinRating:
                    return null;
                case TrackOrdering.TrackMainPerformer:
                    return FocusUtil.AlphaIndexOfHelper<LibraryTrack>(nodes, value, _asc, mode, track => ((ISortableTrack)track).GetMainPerformersSortKey(_env));
                case TrackOrdering.TrackComposer:
                    return FocusUtil.AlphaIndexOfHelper<LibraryTrack>(nodes, value, _asc, mode, track => ((ISortableTrack)track).GetComposersSortKey(_env));
                case TrackOrdering.ComposersAndMainPerformers:
                    return null;
                default:
                    throw new InvalidOperationException();
            }
        }
         
        
        /// <summary>
        /// Builds a character histogram of what can follow the prefix. No direction flag is passed.
        /// Unlike the index-of methods, it also returns null for TrackMainPerformer and
        /// TrackComposer.
        /// </summary>
        public IList<HistogramItem<char>> AlphaNavNextChars(IEnumerable<LibraryTrack> nodes, IList<IList<char>> prefix)
        {
            switch(_ordering)
            {
                case TrackOrdering.ImportDate:
                    return FocusUtil.AlphaNavNextCharsHelper<LibraryTrack>(nodes, prefix, track => FocusUtil.DateToStringForIndexOf(track.ImportDate));
                case TrackOrdering.Date:
                    return FocusUtil.AlphaNavNextCharsHelper<LibraryTrack>(nodes, prefix, track => FocusUtil.DateToStringForIndexOf(track.Album.GetDate(_criteria.Ordering.AlbumDatePreference)));
                case TrackOrdering.PlayCount:
                    return null;
                case TrackOrdering.LastPlayed:
                    return null;
                case TrackOrdering.AlbumPerformedBy:
                    return FocusUtil.AlphaNavNextCharsHelper<LibraryTrack>(nodes, prefix, track => track.Album.MainPerformers.Count > 0 ? track.Album.MainPerformers.First.GetLocalizedSortKey(_env) : "");
                case TrackOrdering.AlbumTitle:
                    return FocusUtil.AlphaNavNextCharsHelper<LibraryTrack>(nodes, prefix, track => track.Album.GetLocalizedSortKey(_env));
                case TrackOrdering.TrackTitle:
                    return FocusUtil.AlphaNavNextCharsHelper<LibraryTrack>(nodes, prefix, track => track.SortKey);
                case TrackOrdering.TrackLength:
                    return null;
                case TrackOrdering.Year:
                    return null;
                case TrackOrdering.HighestBitrate:
                    return null;
                case TrackOrdering.MinRating:
                    return null;
                case TrackOrdering.TrackMainPerformer:
                    return null;
                case TrackOrdering.TrackComposer:
                    return null;
                case TrackOrdering.ComposersAndMainPerformers:
                    return null;
                default:
                    // Any ordering not listed above throws rather than returning null.
                    throw new InvalidOperationException();
            }            
        }
    }
}
