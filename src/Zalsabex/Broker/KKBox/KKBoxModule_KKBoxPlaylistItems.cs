/*
 * Builds the KKBox playlist kinds (stations, radio categories and seed-track playlists) and the
 * query that filters and sorts a playlist's items. Each playlist kind fills its id, name, filter
 * and sort keys and availability in a private _Load. The constructor calls _Load directly, while
 * the internal Load wraps it in WriteBarrier and OnChanged. Images arrive through a module
 * callback that repeats that barrier-and-notify pair. KKBoxPlaylistItemsQuery turns criteria into
 * a comparer and key filters once, then Perform keeps the items Accepts passes and sorts them.
 * KKBoxPlaylistItemComparerAdapter lets track comparers order playlist items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Base;
using Messaging;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Music;
using Zalsabex.KKBox;
using Zalsabex.Media;
using Zalsabex.Storage;
using Zalsabex;
using Sqlite.Kv;
using Track = Zalsabex.KKBox.Track;

namespace Zalsabex.Broker.KKBox
{
    using Image = Zalsabex.Broker.Api.Image;

    class KKBoxStation : KKBoxPlaylist
    {
        public KKBoxStation(Module module, Zalsabex.KKBox.Station station, PlaylistCategory category) : base(module)
        {
            // _Load reads the category to build the playlist id and the image lookup, so it must
            // be set before _Load runs.
            this._playlistcategory = category;
            this._Load(station);
        }

        /// <summary>
        /// Refreshes this station from new data: WriteBarrier runs before any field changes and
        /// OnChanged runs once, after every field is set.
        /// </summary>
        internal void Load(Zalsabex.KKBox.Station station)
        {
            WriteBarrier();
            this._Load(station);
            OnChanged();
        }

        private void _Load(Zalsabex.KKBox.Station station)
        {
            _playlistid = KKBoxUtils.ToKKBoxStationSooid(station.StationId, _playlistcategory);
            _name = station.Name;
            _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
            _sortkey = KeyNameHelper.DefaultSortKey(_name, false);
            // The callback sets _images with its own WriteBarrier and OnChanged, since the pair
            // around _Load in Load does not cover it. A station keeps every image returned, while
            // the category and seed kinds keep only the first.
            _module.GetImageForStation(station.StationId, _playlistcategory, new ResultCallback<DataList<Image>>(result =>
            {
                WriteBarrier();
                _images = result.Value;
                OnChanged();
            }));
            // Both flags take the same value, read from the module state for KKBox media.
            _isavailable = _isplayable = _module.State.GetIsMediaAvailable(Broker.BrokerId, Locations.KKBox);
        }

        protected override KKBoxPlaylist Copy()
        {
            // MemberwiseClone is a shallow copy, so the clone shares _module, _images and every
            // other reference field with this instance.
            return (KKBoxPlaylist)MemberwiseClone();
        }
    }

    class KKBoxRadioCategory : KKBoxPlaylist
    {
        public KKBoxRadioCategory(Module module, Zalsabex.KKBox.Category radio_category, PlaylistCategory playlist_category) : base(module)
        {
            this._playlistcategory = playlist_category;
            this._Load(radio_category);
        }

        internal void Load(Zalsabex.KKBox.Category radio_category)
        {
            WriteBarrier();
            _Load(radio_category);
            OnChanged();
        }

        private void _Load(Zalsabex.KKBox.Category radio_category)
        {
            // A radio category builds its id with the same station helper as a station, from
            // CategoryId and the playlist category.
            _playlistid = KKBoxUtils.ToKKBoxStationSooid(radio_category.CategoryId, _playlistcategory);
            _name = radio_category.Title;
            _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
            _sortkey = KeyNameHelper.DefaultSortKey(_name, false);

            // Unlike the station lookup, this image lookup takes only CategoryId. Take(1) keeps at
            // most the first image, so an empty result stays an empty list.
            _module.GetImageForCategory(radio_category.CategoryId, new ResultCallback<DataList<Image>>(result =>
            {
                WriteBarrier();
                _images = result.Value.Take(1).ToDataList();
                OnChanged();
            }));

            _isavailable = _isplayable = _module.State.GetIsMediaAvailable(Broker.BrokerId, Locations.KKBox);
        }

        protected override KKBoxPlaylist Copy()
        {
            return (KKBoxPlaylist)MemberwiseClone();
        }
    }

    class KKBoxSeedPlaylist : KKBoxPlaylist
    {
        public KKBoxSeedPlaylist(Module module, Zalsabex.KKBox.Track seed_track, DataList<Image> images, PlaylistCategory playlist_category) : base(module)
        {
            this._playlistcategory = playlist_category;
            _Load(seed_track, images);
        }

        internal void Load(Zalsabex.KKBox.Track seed_track, DataList<Image> images)
        {
            WriteBarrier();
            _Load(seed_track, images);
            OnChanged();
        }

        private void _Load(Zalsabex.KKBox.Track seed_track, DataList<Image> images)
        {
            // Seed playlists use the playlist id helper with the seed track's TrackId and take
            // their name from the track.
            _playlistid = KKBoxUtils.ToKKBoxPlaylistSooid(seed_track.TrackId, _playlistcategory);
            _name = seed_track.Name;
            _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
            _sortkey = KeyNameHelper.DefaultSortKey(_name, false);

            // As with categories, only the first image returned for the seed track is kept.
            _module.GetImageForSeed(seed_track.TrackId, new ResultCallback<DataList<Image>>(result =>
            {
                WriteBarrier();
                _images = result.Value.Take(1).ToDataList();
                OnChanged();
            }));

            _isavailable = _isplayable = _module.State.GetIsMediaAvailable(Broker.BrokerId, Locations.KKBox);
        }

        protected override KKBoxPlaylist Copy()
        {
            return (KKBoxPlaylist)MemberwiseClone();
        }
    }

    /// <summary>
    /// Runs one filter-and-sort pass over a fixed snapshot of a playlist's items, with the filters
    /// and comparer prepared once in the constructor.
    /// </summary>
    class KKBoxPlaylistItemsQuery : Eldelin.Broker.IQueryCriteria<KKBoxPlaylistItem>
    {
        private readonly List<KKBoxPlaylistItem> _items;
        private readonly KKBoxPlaylist _playlist;
        private readonly IComparer<KKBoxPlaylistItem> _ordering;
        private readonly PlaylistItemQueryCriteria _criteria;
        private readonly SortEnv _sortenv;
        internal Regex _keytextfilter_tracktitle;
        internal Regex _keytextfilter_albumtitle;
        internal Regex _keytextfilter_albumperformedby;
        internal Regex _keytextfilter_trackmainperformer;
        internal Regex _keytextfilter_trackcomposer;
        internal string _keytextfilter_path;

        /// <summary>
        /// Convenience form that passes an empty profile id and a default-built criteria object.
        /// </summary>
        public KKBoxPlaylistItemsQuery(KKBoxPlaylist playlist, IEnumerable<KKBoxPlaylistItem> items) : this(playlist, items, Sooid.Empty, new PlaylistItemQueryCriteria())
        {
        }

        public KKBoxPlaylistItemsQuery(KKBoxPlaylist playlist, IEnumerable<KKBoxPlaylistItem> items, Sooid profileid, PlaylistItemQueryCriteria criteria)
        {
            this._playlist = playlist;
            this._criteria = criteria;
            // ToList takes a snapshot, so the source sequence is enumerated once here, and later
            // changes to it are not seen by Perform.
            _items = items.ToList();

            // The comparer uses this sort environment, and Accepts passes it to every album,
            // composer, performer and path key lookup.
            _sortenv = new SortEnv
                {
                    Language = criteria.UiLanguage,
                    ProfileId = profileid,
                    OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
                    OrderComposersByLastFirstName = criteria.Ordering.OrderComposersByLastFirstName,
                    AlbumDatePreference = criteria.Ordering.AlbumDatePreference,
                    LanguagePreferences = criteria.LanguagePreferences
                };

            // PlaylistItemIndex keeps playlist position (Index), reversed for Descending. Any other ordering
            // compares tracks, with TrackTitle used when no track ordering is given.
            if (criteria.Ordering.Ordering == PlaylistItemOrdering.PlaylistItemIndex)
                _ordering = criteria.Ordering.Direction == OrderingDirection.Descending ? _Ordering.Instance.Reverse() : _Ordering.Instance;
            else
                _ordering = new KKBoxPlaylistItemComparerAdapter(ComparerFactory.CreateTrackComparer(_sortenv, criteria.Ordering.TrackOrdering ?? TrackOrdering.TrackTitle, criteria.Ordering.Direction));

            // A text filter is built only when its criterion is non-empty. A filter left null is
            // skipped in Accepts, so null and empty criteria both let every item through.
            if (!String.IsNullOrEmpty(this._criteria.TrackTitleTextFilter))
                this._keytextfilter_tracktitle = TextFilterHelper.GenerateKeyTextFilter(this._criteria.TrackTitleTextFilter);

            if (!String.IsNullOrEmpty(this._criteria.AlbumTitleTextFilter))
                this._keytextfilter_albumtitle = TextFilterHelper.GenerateKeyTextFilter(this._criteria.AlbumTitleTextFilter);

            if (!String.IsNullOrEmpty(this._criteria.AlbumPerformedByTextFilter))
                this._keytextfilter_albumperformedby = TextFilterHelper.GenerateKeyTextFilter(this._criteria.AlbumPerformedByTextFilter);

            if (!String.IsNullOrEmpty(this._criteria.TrackMainPerformerTextFilter))
                this._keytextfilter_trackmainperformer = TextFilterHelper.GenerateKeyTextFilter(this._criteria.TrackMainPerformerTextFilter);

            if (!String.IsNullOrEmpty(this._criteria.TrackComposerTextFilter))
                this._keytextfilter_trackcomposer = TextFilterHelper.GenerateKeyTextFilter(this._criteria.TrackComposerTextFilter);

            // The path filter is a sort key, not a regex. Accepts tests it with
            // ExactMatchKeyTextFilterFast against the track's path sort key rather than a filter
            // key.
            if (!String.IsNullOrEmpty(this._criteria.PathTextFilter))
                this._keytextfilter_path = KeyNameHelper.DefaultSortKey(this._criteria.PathTextFilter, true);
        }

        private class _TrackOrdering : IComparer<KKBoxPlaylistItem>
        {
            public static readonly _Ordering Instance = new _Ordering();
            public int Compare(KKBoxPlaylistItem x, KKBoxPlaylistItem y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }

        /// <summary>
        /// Orders by playlist position. Items with equal Index compare equal, and List.Sort is not
        /// stable, so their relative order is not kept.
        /// </summary>
        private class _Ordering : IComparer<KKBoxPlaylistItem>
        {
            public static readonly _Ordering Instance = new _Ordering();
            public int Compare(KKBoxPlaylistItem x, KKBoxPlaylistItem y)
            {
                return x.Index.CompareTo(y.Index);
            }
        }

        /// <summary>
        /// Filters, then sorts. For example, with items at Index 3, 1, 2, all accepted, and
        /// ascending PlaylistItemIndex ordering, the result is 1, 2, 3. Only accepted items reach
        /// Sort, so within Perform the adapter's casts to ISortableTrack always succeed.
        /// </summary>
        public List<KKBoxPlaylistItem> Perform()
        {
            var res = new List<KKBoxPlaylistItem>();

            foreach (var item in this._items)
            {
                if (this.Accepts(item))
                {
                    res.Add(item);
                }
            }
            res.Sort(this._ordering);
            return res;
        }

        public bool Accepts(KKBoxPlaylistItem item)
        {
            // Only items whose Playlist is this very instance pass. An item pointing at a copy
            // made by Copy is rejected even though its fields match.
            if (!ReferenceEquals(item.Playlist, this._playlist))
                return false;

            // Tracks that are not ISortableTrack are dropped, since every key checked below comes
            // from that interface.
            var track = item.Track as ISortableTrack;
            if (track == null)
                return false;

            // The filters run in this order and stop at the first miss, so an item must pass every
            // filter that was built.
            if (this._keytextfilter_tracktitle != null && !LibraryUtils.MatchKeyTextFilterFast(this._keytextfilter_tracktitle, track.FilterKey))
                return false;

            if (this._keytextfilter_albumtitle != null && !LibraryUtils.MatchKeyTextFilterFast(this._keytextfilter_albumtitle, track.Album.GetFilterKey(this._sortenv)))
                return false;

            if (this._keytextfilter_albumperformedby != null && !LibraryUtils.MatchKeyTextFilterFast(this._keytextfilter_albumperformedby, track.Album.GetPerformedByFilterKey(this._sortenv)))
                return false;

            if (this._keytextfilter_path != null && !LibraryUtils.ExactMatchKeyTextFilterFast(this._keytextfilter_path, track.GetPathSortKey(this._sortenv)))
                return false;

            if (this._keytextfilter_trackcomposer != null && !LibraryUtils.MatchKeyTextFilterFast(this._keytextfilter_trackcomposer, track.GetComposersFilterKey(this._sortenv)))
                return false;

            if (this._keytextfilter_trackmainperformer != null && !LibraryUtils.MatchKeyTextFilterFast(this._keytextfilter_trackmainperformer, track.GetMainPerformersFilterKey(this._sortenv)))
                return false;

            return true;
        }

        /// <summary>
        /// Returning null gives callers no size estimate for this query.
        /// </summary>
        public int? EstimatedMaximumCount
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The query holds no state that changes with updates, so there is nothing to do here.
        /// </summary>
        public void NotifyEndUpdates()
        {
        }

        /// <summary>
        /// This is the same comparer Perform sorts with, chosen once in the constructor.
        /// </summary>
        public IComparer<KKBoxPlaylistItem> Ordering
        {
            get
            {
                return this._ordering;
            }
        }
    }

    /// <summary>
    /// Adapts a track comparer to playlist items by comparing their Track values.
    /// </summary>
    class KKBoxPlaylistItemComparerAdapter : IComparer<KKBoxPlaylistItem>
    {
        private readonly IComparer<ISortableTrack> _comp;

        public KKBoxPlaylistItemComparerAdapter(IComparer<ISortableTrack> comp)
        {
            this._comp = comp;
        }

        public int Compare(KKBoxPlaylistItem x, KKBoxPlaylistItem y)
        {
            // These casts throw InvalidCastException if a Track is not ISortableTrack. Perform
            // avoids this by sorting only items that Accepts passed.
            return this._comp.Compare((ISortableTrack)x.Track, (ISortableTrack)y.Track);
        }

        /// <summary>
        /// Two adapters are equal when their wrapped comparers are equal. GetHashCode uses the same
        /// comparer, so equal adapters hash alike.
        /// </summary>
        public override bool Equals(object o)
        {
            var rhs = o as KKBoxPlaylistItemComparerAdapter;
            if (rhs == null)
                return false;

            return rhs._comp.Equals(this._comp);
        }

        public override int GetHashCode()
        {
            return this._comp.GetHashCode();
        }
    }
}
