/*
 * Filters and sorts a fixed list of editorial playlist items. The constructor takes a snapshot of
 * the items, builds one sort environment and picks the comparer. It also prepares any text filters
 * once, from the criteria. Perform keeps the items that pass Accepts and then sorts them with that
 * comparer. A text filter whose field is left null adds no check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using System.Text.RegularExpressions;
using Eldelin.Broker;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    ///   - performs filtered and sorted queries on the
    ///   items of an editorial playlist.
    /// </summary>
    class ZalsabexEditorialPlaylistItemsQuery :
      IQueryCriteria<ZalsabexEditorialPlaylistItem>
    {
        /// <summary>
        /// Uses an empty profile id and default criteria, so no text filter is set unless the
        /// default criteria supply one.
        /// </summary>
        public ZalsabexEditorialPlaylistItemsQuery(ZalsabexEditorialPlaylist playlist,
          IEnumerable<ZalsabexEditorialPlaylistItem> items) :
          this(playlist, items, Sooid.Empty, new PlaylistItemQueryCriteria())
        {
        }

        public ZalsabexEditorialPlaylistItemsQuery(ZalsabexEditorialPlaylist playlist,
          IEnumerable<ZalsabexEditorialPlaylistItem> items, Sooid profileid,
          PlaylistItemQueryCriteria criteria)
        {
            _playlist = playlist;
            _criteria = criteria;
            // ToList copies the sequence now, so later changes to the caller's source are not seen
            // by Perform.
            _items = items.ToList();
            // Both the track comparer and the sort-key lookups in Accepts use this environment.
            // Filters therefore match the same localized keys that sorting uses.
            _sortenv = new SortEnv
            {
                Language = criteria.UiLanguage,
                ProfileId = profileid,
                OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
                OrderComposersByLastFirstName =
                  criteria.Ordering.OrderComposersByLastFirstName,
                AlbumDatePreference = criteria.Ordering.AlbumDatePreference
            };

            // Index ordering sorts by each item's position in the playlist. Every other ordering
            // hands the tracks to a track comparer through the adapter.
            if (criteria.Ordering.Ordering == PlaylistItemOrdering.PlaylistItemIndex)
            {
                bool reverse = criteria.Ordering.Direction ==
                  OrderingDirection.Descending;
                // For descending order, the reversed form of the index comparer is used instead of
                // the shared instance.
                _ordering = reverse ? _Ordering.Instance.Reverse() as IComparer<ZalsabexEditorialPlaylistItem> :
                  _Ordering.Instance;
            }
            else
            {
                // When the criteria give no track ordering, it falls back to TrackNumber.
                _ordering = new ZalsabexEditorialPlaylistItemComparerAdapter(
                    ComparerFactory.CreateTrackComparer(_sortenv,
                      criteria.Ordering.TrackOrdering ?? TrackOrdering.TrackNumber,
                      criteria.Ordering.Direction));
            }

            // A filter is built only for non-empty text. Its field stays null otherwise, and
            // Accepts then skips that check.
            if (!String.IsNullOrEmpty(_criteria.TrackTitleTextFilter))
            {
                _keytextfilter_tracktitle =
                  TextFilterHelper.GenerateKeyTextFilter(
                    _criteria.TrackTitleTextFilter, true);
            }
            if (!String.IsNullOrEmpty(_criteria.AlbumTitleTextFilter))
            {
                _keytextfilter_albumtitle =
                  TextFilterHelper.GenerateKeyTextFilter(
                    _criteria.AlbumTitleTextFilter, true);
            }
            if (!String.IsNullOrEmpty(_criteria.AlbumPerformedByTextFilter))
            {
                _keytextfilter_albumperformedby =
                  TextFilterHelper.GenerateKeyTextFilter(
                    _criteria.AlbumPerformedByTextFilter, true);
            }
            if (!String.IsNullOrEmpty(_criteria.TrackMainPerformerTextFilter))
            {
                _keytextfilter_trackmainperformer =
                  TextFilterHelper.GenerateKeyTextFilter(
                    _criteria.TrackMainPerformerTextFilter, true);
            }
            if (!String.IsNullOrEmpty(_criteria.TrackComposerTextFilter))
            {
                _keytextfilter_trackcomposer =
                  TextFilterHelper.GenerateKeyTextFilter(
                    _criteria.TrackComposerTextFilter, true);
            }
            if (!String.IsNullOrEmpty(_criteria.PathTextFilter))
            {
                // The path filter is kept as a plain sort-key string, not a Regex, because Accepts
                // compares it with an exact match.
                _keytextfilter_path = KeyNameHelper.DefaultSortKey(
                        _criteria.PathTextFilter, true);
            }
        }

        #region IQueryCriteria<ZalsabexEditorialPlaylistItem> Members

        /// <summary>
        /// Returns a new list on each call. An empty snapshot gives an empty list.
        /// </summary>
        public List<ZalsabexEditorialPlaylistItem> Perform()
        {
            var res = new List<ZalsabexEditorialPlaylistItem>();
            foreach (var item in _items)
            {
                if (Accepts(item))
                {
                    res.Add(item);
                }
            }
            // List.Sort is not stable, so items that compare equal may come out in any relative
            // order.
            res.Sort(_ordering);
            return res;
        }

        /// <summary>
        /// All checks must pass, and the first one that fails returns false. Cheap rejections come
        /// before any sort-key lookup.
        /// </summary>
        public bool Accepts(ZalsabexEditorialPlaylistItem item)
        {
            // The object casts force a reference comparison, so only items belonging to this exact
            // playlist instance pass.
            if ((object)item.Playlist != (object)_playlist)
            {
                return false;
            }
            // Rejecting tracks that are not ISortableTrack matters because the adapter casts Track
            // directly. Only accepted items reach Sort, so that cast holds there.
            var t = item.Track as ISortableTrack;
            if (t == null)
            {
                return false;
            }
            if (_keytextfilter_tracktitle != null && !LibraryUtils.MatchKeyTextFilterFast(
                  _keytextfilter_tracktitle, t.SortKey))
            {
                return false;
            }
            if (_keytextfilter_albumtitle != null && !LibraryUtils.MatchKeyTextFilterFast(
                  _keytextfilter_albumtitle, t.Album.GetLocalizedSortKey(_sortenv)))
            {
                return false;
            }
            if (_keytextfilter_albumperformedby != null &&
                !LibraryUtils.MatchKeyTextFilterFast(
                  _keytextfilter_albumperformedby,
                  t.Album.GetPerformedBySortKey(_sortenv)))
            {
                return false;
            }
            // Unlike the other filters, the path must match the track's path sort key exactly
            // rather than by pattern.
            if (_keytextfilter_path != null &&
                !LibraryUtils.ExactMatchKeyTextFilterFast(_keytextfilter_path,
                  t.GetPathSortKey(_sortenv)))
            {
                return false;
            }
            if (_keytextfilter_trackcomposer != null &&
                !LibraryUtils.MatchKeyTextFilterFast(
                  _keytextfilter_trackcomposer, t.GetComposersSortKey(_sortenv)))
            {
                return false;
            }
            if (_keytextfilter_trackmainperformer != null &&
                !LibraryUtils.MatchKeyTextFilterFast(
                  _keytextfilter_trackmainperformer,
                  t.GetMainPerformersSortKey(_sortenv)))
            {
                return false;
            }
            return true;
        }

        public IComparer<ZalsabexEditorialPlaylistItem> Ordering => _ordering;

        /// <summary>
        /// Null means no estimate is offered.
        /// </summary>
        public int? EstimatedMaximumCount => null;

        /// <summary>
        /// Nothing is buffered, so there is nothing to finish.
        /// </summary>
        public void NotifyEndUpdates()
        {
        }

        #endregion

        class _TrackOrdering : IComparer<ZalsabexEditorialPlaylistItem>
        {
            public static readonly _Ordering Instance = new _Ordering();

            public int Compare(ZalsabexEditorialPlaylistItem x, ZalsabexEditorialPlaylistItem y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }

        class _Ordering : IComparer<ZalsabexEditorialPlaylistItem>
        {
            public static readonly _Ordering Instance = new _Ordering();

            /// <summary>
            /// Compares by Index. For example, indices 3 and 5 give a negative result, so index 3
            /// sorts first.
            /// </summary>
            public int Compare(ZalsabexEditorialPlaylistItem x, ZalsabexEditorialPlaylistItem y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }



        readonly ZalsabexEditorialPlaylist _playlist;
        readonly PlaylistItemQueryCriteria _criteria;
        readonly SortEnv _sortenv;
        /// <summary>
        /// The snapshot taken at construction; Perform reads only this list.
        /// </summary>
        readonly List<ZalsabexEditorialPlaylistItem> _items;
        readonly IComparer<ZalsabexEditorialPlaylistItem> _ordering;
        /// <summary>
        /// These filters are null when the matching criteria text is null or empty.
        /// </summary>
        internal Regex _keytextfilter_tracktitle;
        internal Regex _keytextfilter_albumtitle;
        internal Regex _keytextfilter_albumperformedby;
        internal Regex _keytextfilter_trackmainperformer;
        internal Regex _keytextfilter_trackcomposer;
        internal string _keytextfilter_path;
    }

    /// <summary>
    /// Lets a comparer over ISortableTrack sort playlist items by comparing their tracks.
    /// </summary>
    class ZalsabexEditorialPlaylistItemComparerAdapter :
      IComparer<ZalsabexEditorialPlaylistItem>
    {
        public ZalsabexEditorialPlaylistItemComparerAdapter(IComparer<ISortableTrack> comp)
        {
            _comp = comp;
        }

        public int Compare(ZalsabexEditorialPlaylistItem x, ZalsabexEditorialPlaylistItem y)
        {
            // The direct casts throw if a track is not ISortableTrack. Perform avoids this because
            // it sorts only items that passed Accepts.
            return _comp.Compare((ISortableTrack)x.Track, (ISortableTrack)y.Track);
        }

        /// <summary>
        /// Two adapters are equal when their wrapped comparers are equal. GetHashCode uses the same
        /// wrapped comparer, so equal adapters get equal hash codes.
        /// </summary>
        public override bool Equals(object o)
        {
            var comp = o as ZalsabexEditorialPlaylistItemComparerAdapter;
            if (comp == null)
            {
                return false;
            }
            return comp._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }

        readonly IComparer<ISortableTrack> _comp;
    }
}
