/*
 * Filters and orders the items of one Tidal playlist for the broker's query machinery. The
 * constructor copies the items, builds a SortEnv from the criteria, picks the comparer and turns
 * each non-empty text filter into a key filter. Perform then keeps the items that Accepts passes
 * and sorts them with that comparer. The adapter class lets the broker's track comparers, which
 * work on ISortableTrack, order playlist items by their tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Tidal;

namespace Zalsabex.Broker.Tidal
{
    internal class TidalPlaylistItemComparerAdapter : IComparer<TidalPlaylistItem>
    {
        private readonly IComparer<ISortableTrack> _comp;

        public TidalPlaylistItemComparerAdapter(IComparer<ISortableTrack> comp)
        {
            _comp = comp;
        }

        /// <summary>
        /// The cast throws if a track is not an ISortableTrack. In Perform this cannot arise,
        /// because Accepts has already dropped such items before sorting.
        /// </summary>
        public int Compare(TidalPlaylistItem x, TidalPlaylistItem y)
        {
            return _comp.Compare((ISortableTrack)x.Track, (ISortableTrack)y.Track);
        }

        public override bool Equals(object o)
        {
            var tpi = o as TidalPlaylistItemComparerAdapter;
            if (tpi == null)
                return false;

            // Equality and hashing delegate to the wrapped comparer, so two adapters over equal
            // track comparers count as equal orderings.
            return tpi._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }
    }

    /// <summary>
    /// Implements an IQueryCriteria that filters a list of playlist items
    /// based on the criteria provided.
    /// </summary>
    internal class TidalPlaylistItemsQuery : Eldelin.Broker.IQueryCriteria<TidalPlaylistItem>
    {
        /// <summary>
        /// The short form uses an empty profile id and fresh criteria. Its ordering and filters
        /// therefore follow whatever a new PlaylistItemQueryCriteria holds by default.
        /// </summary>
        public TidalPlaylistItemsQuery(TidalPlaylist playlist, IEnumerable<TidalPlaylistItem> items)
            :
            this(playlist, items, System.Sooid.Empty, new PlaylistItemQueryCriteria())
        {
        }

        public TidalPlaylistItemsQuery(TidalPlaylist playlist, IEnumerable<TidalPlaylistItem> items, System.Sooid profileid, PlaylistItemQueryCriteria criteria)
        {
            _playlist = playlist;
            _criteria = criteria;
            // ToList copies the sequence once, so a lazy source such as the Select in TidalMix is
            // enumerated here and not again on each Perform.
            _items = items.ToList();
            _sortenv = new SortEnv()
            {
                Language = criteria.UiLanguage,
                ProfileId = profileid,
                OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
                OrderComposersByLastFirstName = criteria.Ordering.OrderComposersByLastFirstName,
                AlbumDatePreference = criteria.Ordering.AlbumDatePreference,
                LanguagePreferences = criteria.LanguagePreferences
            };
            // Default ordering sorts by mix position, reversed for Descending. Any other ordering
            // uses a track comparer built from the sort environment, with TrackOrdering.AlbumPerformedBy
            // when no track ordering is given.
            if (criteria.Ordering.Ordering == PlaylistItemOrdering.PlaylistItemIndex)
            {
                _ordering = criteria.Ordering.Direction == OrderingDirection.Descending ? _Ordering.Instance.Reverse() : (IComparer<TidalPlaylistItem>)_Ordering.Instance;
            }
            else
            {
                _ordering = new TidalPlaylistItemComparerAdapter(ComparerFactory.CreateTrackComparer(_sortenv, (TrackOrdering)(criteria.Ordering.TrackOrdering ?? TrackOrdering.AlbumPerformedBy), criteria.Ordering.Direction));
            }

            // Setup filters

            if (!String.IsNullOrEmpty(_criteria.TrackTitleTextFilter))
            {
                // Each non-empty filter yields a regex. A null or empty filter leaves its field
                // null, which Accepts treats as no restriction.
                _keytextfilter_tracktitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackTitleTextFilter, true);
            }
            if (!String.IsNullOrEmpty(_criteria.AlbumTitleTextFilter))
            {
                _keytextfilter_albumtitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.AlbumTitleTextFilter, true);
            }
            if (!String.IsNullOrEmpty(_criteria.AlbumPerformedByTextFilter))
            {
                _keytextfilter_albumperformedby = TextFilterHelper.GenerateKeyTextFilter(_criteria.AlbumPerformedByTextFilter, true);
            }
            if (!String.IsNullOrEmpty(_criteria.TrackMainPerformerTextFilter))
            {
                _keytextfilter_trackmainperformer = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackMainPerformerTextFilter, true);
            }
            if (!String.IsNullOrEmpty(_criteria.TrackComposerTextFilter))
            {
                _keytextfilter_trackcomposer = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackComposerTextFilter, true);
            }
            if (!String.IsNullOrEmpty(_criteria.PathTextFilter))
            {
                // The path filter is kept as a sort-key string rather than a regex. Accepts
                // compares it against the track's path sort key with ExactMatchKeyTextFilterFast
                // instead of the regex matcher.
                _keytextfilter_path = KeyNameHelper.DefaultSortKey(_criteria.PathTextFilter, true);
            }
        }

        public List<TidalPlaylistItem> Perform()
        {
            var ret = new List<TidalPlaylistItem>();
            foreach (var item in _items)
            {
                if (Accepts(item))
                    ret.Add(item);
            }
            // List.Sort is not stable, so items that the track comparer ranks equal may come out
            // in any order. Under the index ordering the positions are distinct, so the order is
            // fully determined.
            ret.Sort(_ordering);
            return ret;
        }

        public bool Accepts(TidalPlaylistItem item)
        {
            // Items are matched by reference to the playlist object they were built for. Items
            // built for another instance, including one made by Copy, are rejected.
            if (!ReferenceEquals(item.Playlist, _playlist))
                return false;

            // Tracks that are not ISortableTrack are rejected here. This also ensures that the
            // adapter's casts succeed for every item that Perform sorts.
            var track = item.Track as ISortableTrack;
            if (track == null)
                return false;

            // The filters are checked in turn, and the first mismatch rejects the item, so an item
            // passes only if it matches every active filter.
            if (_keytextfilter_tracktitle != null && !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_tracktitle, track.FilterKey))
                return false;
            if (_keytextfilter_albumtitle != null && !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_albumtitle, track.Album.GetFilterKey(_sortenv)))
                return false;
            if (_keytextfilter_albumperformedby != null && !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_albumperformedby, track.Album.GetPerformedByFilterKey(_sortenv)))
                return false;
            if (_keytextfilter_path != null && !LibraryUtils.ExactMatchKeyTextFilterFast(_keytextfilter_path, track.GetPathSortKey(_sortenv)))
                return false;
            if (_keytextfilter_trackcomposer != null && !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_trackcomposer, track.GetComposersFilterKey(_sortenv)))
                return false;
            if (_keytextfilter_trackmainperformer != null && !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_trackmainperformer, track.GetMainPerformersFilterKey(_sortenv)))
                return false;

            return true;
        }

        public int? EstimatedMaximumCount
        {
            get
            {
                // No estimate of the result size is offered; the value is null for every query.
                return null;
            }
        }

        public void NotifyEndUpdates()
        {
        }

        public IComparer<TidalPlaylistItem> Ordering
        {
            get { return _ordering; }
        }

        private class _TrackOrdering : IComparer<TidalPlaylistItem>
        {
            public static readonly _Ordering Instance = new _Ordering();

            public int Compare(TidalPlaylistItem x, TidalPlaylistItem y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }

        private class _Ordering : IComparer<TidalPlaylistItem>
        {
            public static readonly _Ordering Instance = new _Ordering();

            public int Compare(TidalPlaylistItem x, TidalPlaylistItem y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }

        private readonly TidalPlaylist _playlist;
        private readonly PlaylistItemQueryCriteria _criteria;
        private readonly SortEnv _sortenv;
        private readonly List<TidalPlaylistItem> _items;
        private readonly IComparer<TidalPlaylistItem> _ordering;
        /// <summary>
        /// A null filter field means that filter is inactive; only the constructor sets these
        /// fields.
        /// </summary>
        internal System.Text.RegularExpressions.Regex _keytextfilter_tracktitle;
        internal System.Text.RegularExpressions.Regex _keytextfilter_albumtitle;
        internal System.Text.RegularExpressions.Regex _keytextfilter_albumperformedby;
        internal System.Text.RegularExpressions.Regex _keytextfilter_trackmainperformer;
        internal System.Text.RegularExpressions.Regex _keytextfilter_trackcomposer;
        internal string _keytextfilter_path;
    }
}
