/*
 * Filters and sorts the items of one focusable playlist against a set of query criteria. The
 * constructor does all preparation: it builds a sort environment from the criteria, picks the
 * comparer, and turns each non-empty text filter into a matcher. Perform then walks the playlist's
 * items, keeps those that Accepts passes, and sorts the kept items with that comparer. Accepts can
 * also be called alone, and it uses the same sort environment as the comparer, so filtering and
 * ordering read the same language, library, profile and name-order settings.
 */
using System.Collections.Generic;
using System;
using Zalsabex.Broker.Api;
using System.Linq;
using Zalsabex;
using Zalsabex;
using Zalsabex.Logging;
using System.Text.RegularExpressions;
using Eldelin.Broker;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    internal class PlaylistItemFocusQuery : IQueryCriteria<PlaylistItem>
    {
        private static readonly Logger Log = Playlist.Log.WithPrefix("itemfocusquery");

        private readonly IFocusablePlaylist _playlist;
        private readonly PlaylistItemQueryCriteria _criteria;
        private readonly SortEnv _sortenv;
        private readonly IComparer<PlaylistItem> _ordering;

        /// <summary>
        /// Each regex stays null when its criterion is null or empty, and Accepts skips a null
        /// filter. That means an unset filter accepts every item.
        /// </summary>
        internal Regex _keytextfilter_tracktitle;
        internal Regex _keytextfilter_albumtitle;
        internal Regex _keytextfilter_albumperformedby;
        internal Regex _keytextfilter_trackmainperformer;
        internal Regex _keytextfilter_trackcomposer;
        /// <summary>
        /// Unlike the other filters, the path filter is kept as a plain sort-key string and
        /// compared by exact match rather than as a regex.
        /// </summary>
        internal String _keytextfilter_path;

        /// <summary>
        /// Uses an empty profile id and default criteria.
        /// </summary>
        public PlaylistItemFocusQuery(Library library, IFocusablePlaylist playlist) : this(library, playlist, Sooid.Empty, new PlaylistItemQueryCriteria())
        {
        }

        public PlaylistItemFocusQuery(Library library, IFocusablePlaylist playlist, Sooid profileid, PlaylistItemQueryCriteria criteria)
        {
            _playlist = playlist;
            _criteria = criteria;
            _sortenv = new SortEnv
            {
                Language = criteria.UiLanguage,
                Library = library, 
                ProfileId = profileid,
                OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
                OrderComposersByLastFirstName = criteria.Ordering.OrderComposersByLastFirstName,
                AlbumDatePreference = criteria.Ordering.AlbumDatePreference,
            };

            // The PlaylistItemIndex ordering compares items by QueryIndex, reversed for
            // Descending. Every other ordering adapts a track comparer and uses TrackNumber when
            // the criteria give no TrackOrdering.
            switch (criteria.Ordering.Ordering)
            {
                case PlaylistItemOrdering.PlaylistItemIndex:
                    _ordering = criteria.Ordering.Direction == OrderingDirection.Descending ?
                        _Ordering.Instance.Reverse() : _Ordering.Instance;
                    break;
                default:
                    _ordering = new PlaylistItemComparerAdapter(
                        ComparerFactory.CreateTrackComparer(_sortenv, criteria.Ordering.TrackOrdering ?? TrackOrdering.TrackNumber, criteria.Ordering.Direction)
                    );
                    break;
            }

            // Only non-empty filters are built, so an empty string behaves the same as null.
            if (!String.IsNullOrEmpty(_criteria.TrackTitleTextFilter))
                _keytextfilter_tracktitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackTitleTextFilter);
            if (!String.IsNullOrEmpty(_criteria.AlbumTitleTextFilter))
                _keytextfilter_albumtitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.AlbumTitleTextFilter);
            if (!String.IsNullOrEmpty(_criteria.AlbumPerformedByTextFilter))
                _keytextfilter_albumperformedby = TextFilterHelper.GenerateKeyTextFilter(_criteria.AlbumPerformedByTextFilter);
            if (!String.IsNullOrEmpty(_criteria.TrackMainPerformerTextFilter))
                _keytextfilter_trackmainperformer = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackMainPerformerTextFilter);
            if (!String.IsNullOrEmpty(_criteria.TrackComposerTextFilter))
                _keytextfilter_trackcomposer = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackComposerTextFilter);
            if (!String.IsNullOrEmpty(_criteria.PathTextFilter))
                _keytextfilter_path = KeyNameHelper.DefaultSortKey(_criteria.PathTextFilter, true);
        }
        
        /// <summary>
        /// Returns a new list and leaves the playlist's own item list as it is. List.Sort is not
        /// stable, so items the comparer rates equal may come out in any relative order.
        /// </summary>
        public List<PlaylistItem> Perform()
        {
            var newpypli = new List<PlaylistItem>();
            foreach (var pli in _playlist.Items)
            {
                if (Accepts(pli))
                    newpypli.Add(pli);
            }
            newpypli.Sort(_ordering);
            return newpypli;
        }

        public Boolean Accepts(PlaylistItem item)
        {
            
            // Checks run from cheapest to costliest, and the first failing check rejects the item.
            // An item must pass every set filter to be kept.
            if (!item.IsValid)
                return false;

            // This is a reference comparison, so an item that belongs to another playlist instance
            // is rejected even if its content is the same.
            if (item.Playlist != _playlist)
                return false;

            // When duplicates are required, the duplicate set is computed afresh on each call.
            // Perform makes one such call per playlist item.
            if (_criteria.RequireDuplicates && !_playlist.ComputeDuplicates().Contains(item))
                return false;

            // The text filters need the track's sort keys, so a track that does not implement
            // ISortableTrack is always rejected.
            var track = item.Track as ISortableTrack;
            if (track == null)
                return false;

            if (_keytextfilter_tracktitle != null && !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_tracktitle, track.SortKey))
                return false;
            if (_keytextfilter_albumtitle != null && !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_albumtitle, track.Album.GetLocalizedSortKey(_sortenv)))
                return false;
            if (_keytextfilter_albumperformedby != null && !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_albumperformedby, track.Album.GetPerformedBySortKey(_sortenv)))
                return false;
            // The path filter needs an exact key match, while the other filters use the regex
            // match.
            if (_keytextfilter_path != null && !LibraryUtils.ExactMatchKeyTextFilterFast(_keytextfilter_path, track.GetPathSortKey(_sortenv)))
                return false;
            if (_keytextfilter_trackcomposer != null && !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_trackcomposer, track.GetComposersSortKey(_sortenv)))
                return false;
            if (_keytextfilter_trackmainperformer != null && !LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_trackmainperformer, track.GetMainPerformersSortKey(_sortenv)))
                return false;
            return true;
        }

        /// <summary>
        /// Orders items ascending by QueryIndex.
        /// </summary>
        private class _TrackOrdering : IComparer<PlaylistItem>
        {
            public static readonly _Ordering Instance = new _Ordering();

            public int Compare(PlaylistItem x, PlaylistItem y)
            {
                return x.QueryIndex.CompareTo(y.QueryIndex);
            }
        }

        /// <summary>
        /// Shared comparer that orders items ascending by QueryIndex. The constructor uses it
        /// directly or in reversed form.
        /// </summary>
        private class _Ordering : IComparer<PlaylistItem>
        {
            public static readonly _Ordering Instance = new _Ordering();
            public int Compare(PlaylistItem x, PlaylistItem y)
            {
                return x.QueryIndex.CompareTo(y.QueryIndex);
            }
        }

        public IComparer<PlaylistItem> Ordering => _ordering;
        
        /// <summary>
        /// Null means no upper bound on the result count is offered.
        /// </summary>
        public int? EstimatedMaximumCount => null;

        public void NotifyEndUpdates()
        {
        }
    }
}
