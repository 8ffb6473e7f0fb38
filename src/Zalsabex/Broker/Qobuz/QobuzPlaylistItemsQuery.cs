/*
 * Filters a snapshot of Qobuz playlist items against the text filters in a playlist-item query
 * criteria and returns the matching items sorted. The constructor copies the items, builds a sort
 * environment from the criteria, picks a comparer, and compiles each non-empty text filter once.
 * Perform runs Accepts over the current snapshot and then sorts with that comparer. ReplaceItems
 * swaps the snapshot for later calls. Both Accepts and the track comparer depend on each item's
 * Track being a Music.ISortableTrack.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Api=Zalsabex.Broker.Api;
using Music=Zalsabex.Broker.Music;


namespace Zalsabex.Broker.Qobuz
{
    internal class QobuzPlaylistItemsQuery : Eldelin.Broker.IQueryCriteria<QobuzPlaylistItem>
    {
        private readonly QobuzPlaylist _playlist;
        private readonly Api.PlaylistItemQueryCriteria _criteria;
        private readonly Music.SortEnv _sortenv;
        /// <summary>
        /// Not readonly because ReplaceItems swaps it, and Perform reads whichever list is current.
        /// </summary>
        private List<QobuzPlaylistItem> _items;
        private readonly IComparer<QobuzPlaylistItem> _ordering;

        /// <summary>
        /// Compiled key-text filters, set only in the constructor; a null field means that filter
        /// is off and Accepts skips it.
        /// </summary>
        internal Regex _keytextfilter_tracktitle;
        internal Regex _keytextfilter_albumtitle;
        internal Regex _keytextfilter_albumperformedby;
        internal Regex _keytextfilter_trackmainperformer;
        internal Regex _keytextfilter_trackcomposer;
        /// <summary>
        /// Kept as a sort-key string rather than a regex because Accepts tests the path with an
        /// exact key match.
        /// </summary>
        internal string _keytextfilter_path;

        /// <summary>
        /// Uses an empty profile id and default criteria, so no filters apply and ordering follows
        /// the default criteria.
        /// </summary>
        public QobuzPlaylistItemsQuery(QobuzPlaylist playlist, IEnumerable<QobuzPlaylistItem> items)
            : this(playlist, items, Sooid.Empty, new Api.PlaylistItemQueryCriteria())
        {
        }

        public QobuzPlaylistItemsQuery(QobuzPlaylist playlist, IEnumerable<QobuzPlaylistItem> items, Sooid profileid, Api.PlaylistItemQueryCriteria criteria)
        {
            _playlist = playlist;
            _criteria = criteria;
            _items = new List<QobuzPlaylistItem>(items);

            // Shared by the track comparer and by the album, performer, path and composer keys in
            // Accepts, so language and name-order preferences affect both filtering and sorting.
            _sortenv = new Music.SortEnv() {Language=criteria.UiLanguage, ProfileId=profileid,
                OrderByLastFirstName=criteria.Ordering.OrderByLastFirstName,
                OrderComposersByLastFirstName=criteria.Ordering.OrderComposersByLastFirstName,
                AlbumDatePreference=criteria.Ordering.AlbumDatePreference,
                LanguagePreferences=criteria.LanguagePreferences};

            // Index ordering compares Index alone: indices 3, 1, 2 sort as 1, 2, 3, or as 3, 2, 1
            // when the descending direction applies Reverse().
            if (criteria.Ordering.Ordering==Api.PlaylistItemOrdering.PlaylistItemIndex) {
                _ordering = criteria.Ordering.Direction==Broker.Api.OrderingDirection.Descending ? _Ordering.Instance.Reverse() :
                    (IComparer<QobuzPlaylistItem>)_Ordering.Instance;
            }
            else {
                // A missing TrackOrdering falls back to Api.TrackOrdering.AlbumPerformedBy, and the chosen
                // direction is passed into the comparer factory rather than reversed here.
                _ordering = new QobuzPlaylistItemComparerAdapter(Music.ComparerFactory.CreateTrackComparer(_sortenv, criteria.Ordering.TrackOrdering??Api.TrackOrdering.AlbumPerformedBy, criteria.Ordering.Direction));
            }

            // Each filter is compiled once here instead of once per item; null or empty criteria
            // strings leave the field null.
            if (!string.IsNullOrEmpty(_criteria.TrackTitleTextFilter))
                _keytextfilter_tracktitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackTitleTextFilter, true);
            if (!string.IsNullOrEmpty(_criteria.AlbumTitleTextFilter))
                _keytextfilter_albumtitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.AlbumTitleTextFilter, true);
            if (!string.IsNullOrEmpty(_criteria.AlbumPerformedByTextFilter))
                _keytextfilter_albumperformedby = TextFilterHelper.GenerateKeyTextFilter(_criteria.AlbumPerformedByTextFilter, true);
            if (!string.IsNullOrEmpty(_criteria.TrackMainPerformerTextFilter))
                _keytextfilter_trackmainperformer = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackMainPerformerTextFilter, true);
            if (!string.IsNullOrEmpty(_criteria.TrackComposerTextFilter))
                _keytextfilter_trackcomposer = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackComposerTextFilter, true);

            // The path text is turned into the same default sort-key form that GetPathSortKey is
            // compared against.
            if (!string.IsNullOrEmpty(_criteria.PathTextFilter))
                _keytextfilter_path=KeyNameHelper.DefaultSortKey(_criteria.PathTextFilter, true);
        }

        /// <summary>
        /// Only the snapshot changes; filters, ordering and sort environment stay as the
        /// constructor built them.
        /// </summary>
        internal void ReplaceItems(IEnumerable<QobuzPlaylistItem> items)
        {
            _items=new List<QobuzPlaylistItem>(items);
        }

        /// <summary>
        /// A new list is built on each call, so the snapshot itself is never reordered. Rejected
        /// items are dropped before sorting, which keeps non-sortable tracks away from the
        /// adapter's casts.
        /// </summary>
        public List<QobuzPlaylistItem> Perform()
        {
            List<QobuzPlaylistItem> list = new List<QobuzPlaylistItem>();
            foreach (QobuzPlaylistItem item in _items) {
                if (Accepts(item)) {
                    list.Add(item);
                }
            }

            list.Sort(_ordering);
            return list;
        }

        /// <summary>
        /// The first failing check rejects the item: playlist identity, then a sortable track, then
        /// each active filter. Reference equality means that an item belonging to an equal but
        /// distinct playlist object is rejected.
        /// </summary>
        public bool Accepts(QobuzPlaylistItem item)
        {
            if (!object.ReferenceEquals(item.Playlist, _playlist)) {
                return false;
            }

            Music.ISortableTrack track=item.Track as Music.ISortableTrack;
            if (track==null)
                return false;

            if (_keytextfilter_tracktitle!=null) {
                if (!Music.LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_tracktitle, track.FilterKey))
                    return false;
            }
            if (_keytextfilter_albumtitle!=null) {
                if (!Music.LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_albumtitle, track.Album.GetFilterKey(_sortenv)))
                    return false;
            }
            if (_keytextfilter_albumperformedby!=null) {
                if (!Music.LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_albumperformedby, track.Album.GetPerformedByFilterKey(_sortenv)))
                    return false;
            }
            // Unlike the other filters, the path must match exactly, not by the fast partial
            // match.
            if (_keytextfilter_path!=null) {
                if (!Music.LibraryUtils.ExactMatchKeyTextFilter(_keytextfilter_path, track.GetPathSortKey(_sortenv)))
                    return false;
            }
            if (_keytextfilter_trackcomposer!=null) {
                if (!Music.LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_trackcomposer, track.GetComposersFilterKey(_sortenv)))
                    return false;
            }
            if (_keytextfilter_trackmainperformer!=null) {
                if (!Music.LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_trackmainperformer, track.GetMainPerformersFilterKey(_sortenv)))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returning null gives no count estimate.
        /// </summary>
        public int? EstimatedMaximumCount
        {
            get { return null; }
        }

        public void NotifyEndUpdates()
        {
        }

        public IComparer<QobuzPlaylistItem> Ordering
        {
            get { return _ordering; }
        }

        private class _TrackOrdering : IComparer<QobuzPlaylistItem>
        {
            public static readonly _Ordering Instance=new _Ordering();

            public int Compare(QobuzPlaylistItem x, QobuzPlaylistItem y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }

        /// <summary>
        /// Items with equal Index compare as equal, and List.Sort is not stable, so their relative
        /// order is unspecified.
        /// </summary>
        private class _Ordering : IComparer<QobuzPlaylistItem>
        {
            public static readonly _Ordering Instance=new _Ordering();

            public int Compare(QobuzPlaylistItem x, QobuzPlaylistItem y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }
    }

    /// <summary>
    /// Lets a comparer over ISortableTrack sort playlist items. Each item's Track is cast directly,
    /// which throws InvalidCastException if Track is not an ISortableTrack.
    /// </summary>
    internal class QobuzPlaylistItemComparerAdapter : IComparer<QobuzPlaylistItem>
    {
        private readonly IComparer<Music.ISortableTrack> _comp;

        public QobuzPlaylistItemComparerAdapter(IComparer<Music.ISortableTrack> comp)
        {
            _comp=comp;
        }

        public int Compare(QobuzPlaylistItem x, QobuzPlaylistItem y)
        {
            return _comp.Compare((Music.ISortableTrack)x.Track, (Music.ISortableTrack)y.Track);
        }

        /// <summary>
        /// Equality and GetHashCode both defer to the wrapped comparer, so two adapters around
        /// equal comparers count as equal and hash alike.
        /// </summary>
        public override bool Equals(object o)
        {
            QobuzPlaylistItemComparerAdapter lhs=o as QobuzPlaylistItemComparerAdapter;
            if (lhs==null)
                return false;
            return lhs._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }
    }
}
