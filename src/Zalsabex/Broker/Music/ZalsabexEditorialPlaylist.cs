/*
 * Wraps one discover-service playlist record as a read-only editorial playlist whose state lives
 * in a SharedObject tied to the MediaThread. The constructor copies the record's fields through
 * _Load. Getters go through Read, and each later field write is preceded by WriteBarrier and
 * followed by OnChanged, which raises the static Changed event. Both GetItems overloads fetch
 * tracks through _once_playlistitems, wrap each track in a ZalsabexEditorialPlaylistItem numbered
 * by position, register the resulting query with the QueryManager and correct the cached item
 * count. GetItemsForPlayback calls the library API directly, and every result is posted back to
 * the caller's context.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin;
using Zalsabex.Concurrency;

using System.Linq;
using Zalsabex;


namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;
    using Image = Zalsabex.Broker.Api.Image;
	public sealed class ZalsabexEditorialPlaylist : SharedObject<ZalsabexEditorialPlaylist, MediaThread>, Api.Playlist, IComparable<ZalsabexEditorialPlaylist>
	{
		/// <summary>
		/// Static, so one event object serves every instance; AddHandler, RemoveHandler and
		/// FireEvent all key on it, and the handler receives the playlist that fired it.
		/// </summary>
		static Event<Action<Api.Playlist>> ChangedEvent = new Event<Action<Api.Playlist>>();

		private readonly Library _library;
		private Sooid _playlistid;
		private string _name;
		private string _sortkey;
		private int? _itemcount;
		private string _description;
		private string _curatedBy;
		private string _externalLink;
		private DataList<string> _genres;
		private int? _duration;
		private DataList<Image> _images;
		private bool _isavailable;

		/// <summary>
		/// The track-list fetch is shared by both GetItems overloads; GetItemsForPlayback does not
		/// use it.
		/// </summary>
		readonly Once<IList<TrackLite>> _once_playlistitems = new Once<IList<TrackLite>>();

		public ZalsabexEditorialPlaylist(Library library, Zalsabex.ServiceProxies.DiscoverService.Playlist playlist,IList<TrackLite> tracks = null)
		{
			_library = library;

			_Load(playlist, tracks);
		}

		private void _Load(Zalsabex.ServiceProxies.DiscoverService.Playlist playlist,IList<TrackLite> tracks = null)
		{
			_playlistid = new Sooid(playlist.playlistId);

			_name = playlist.name;
			// The sort key is derived from the name here and used by both CompareTo methods.
			_sortkey = Zalsabex.KeyNameHelper.DefaultSortKey(_name, false);
			_duration = playlist.lengthSeconds;

			_description = playlist.description;
			_curatedBy = playlist.curatedBy;
			_externalLink = playlist.externalLink;
			// A null genres array becomes an empty list, so Genres does not return null for a
			// missing array.
			_genres = (playlist.genres ?? new string[]{}).ToDataList();

			_itemcount   = playlist.trackCount;
			// At most one image is kept, and only when the record has an image URI; otherwise the
			// empty list instance is used.
			if ( playlist.imageUri != null )
			{
				_images   = new Api.Image[] { ImageCollection.GetApiImageFromUrl(playlist.imageUri) }.ToDataList();
			}
			else
			{
				_images = EmptyDataList<Api.Image>.Instance;
			}
			// A playlist counts as available, and also as playable, only when the recommendation
			// context holds at least one collection.
			_isavailable = _library.State.Metadata.RecommendationContext.Collections.Count > 0;
		}

		protected override ZalsabexEditorialPlaylist Copy()
		{
			// MemberwiseClone is shallow, so the copy shares the same DataList and string
			// references as the original.
			return (ZalsabexEditorialPlaylist)MemberwiseClone();
		}

		/// <summary>
		/// Recomputes availability with the same rule as _Load and acts only on a change; for
		/// example, if the collections went from 0 to 2, _isavailable flips from false to true and
		/// Changed fires once.
		/// </summary>
		internal void OnThreadExit()
		{
			bool isavailable = _library.State.Metadata.RecommendationContext.Collections.Count > 0;
			if (_isavailable != isavailable)
			{
				// Every field write after construction in this class is preceded by WriteBarrier,
				// and the write comes before OnChanged so that handlers read the new value.
				WriteBarrier();
				_isavailable = isavailable;
				OnChanged();
			}
		}

		internal void OnChanged()
		{
			FireEvent<Action<Api.Playlist>>(ChangedEvent, h =>
			{
				h(this);
			});
		}

        #region Event hookups

        /// <summary>
        /// Handlers attach to the static ChangedEvent, not to a per-instance list.
        /// </summary>
        event Action<Api.Playlist>  Api.Playlist.Changed
        {
			add    { AddHandler   (ChangedEvent, value);              }
			remove { RemoveHandler(ChangedEvent, value);              }
        }

        #endregion

        #region PlaylistBase members

        public Sooid PlaylistId                { get { return _playlistid; } }
        public Api.Broker  Broker              { get { return Modules.Core.Api; } }
        public MediaSource  Source             { get { return MediaSource.MetadataService; } }

        public string Name                                          { get { return Read(self => self._name    ); } }
        public string SortKey                                       { get { return Read(self => self._sortkey); } }
        public PlaylistType  Type              { get { return PlaylistType.ZalsabexEditorial; } }
        public bool IsReadOnly                 { get { return true; } }
        public bool IsDeletable                { get { return false; } }
        
        #endregion

        #region Playlist members

        public int?                       ItemCount                 { get { return Read(self => self._itemcount); } }
        public string                Description                    { get { return Read(self => self._description); } }
        public string                ExternalLink                   { get { return Read(self => self._externalLink); } }
        public string                CuratedBy                      { get { return Read(self => self._curatedBy); } }
        public DataList<string>      Genres                         { get { return Read(self => self._genres); } }
        public Profile               Profile                        { get { return null; } }
        public DateTime?              ModificationTime              { get { return null; } }
        public Guid?                                  LocationId    { get { return Locations.Internet; } }
        public bool                                   ContainsLibraryItems    { get { return false; } }
        public bool                                   IsExportSupported    { get { return false; } }
        public bool                                   IsDownloadSupported    { get { return false; } }

        public int?                       AlbumCount                { get{ return null; } }
        public int?                       MainPerformerCount        { get{ return null; } }
        /// <summary>
        /// TrackCount reads ItemCount, so a count correction made in GetItems changes both.
        /// </summary>
        public int?                       TrackCount                { get{ return ItemCount; }}
        public int?                       LengthSeconds             { get { return Read(self => self._duration); } }
        public DataList<Image>            Images                    { get { return Read(self => self._images); } }
        public Image                      CoverImage                { get { return null; } }
        public DataList<TagLite>          Tags                      { get { return EmptyDataList<TagLite>.Instance; } }
        public DataList<string>           SampleArtistNames         { get { return EmptyDataList<string>.Instance; } }
        public bool                       IsAvailable               { get {  return Read(self => self._isavailable); } }
        public bool                       IsPlayable                { get {  return Read(self => self._isavailable); } }
        public Sooid?                     PlaylistFolderId          { get {  return null; } }
        public bool                       HasUnplayableItems        { get {  return false; } }
        public Api.PlaylistImproverHelper ImproverHelper            { get { return null; } }
        public bool                       IsImproverActive          { get { return false; } }
        public AlbumQueryCriteria         AlbumCriteria             { get { return null; } }
        public TrackQueryCriteria         TrackCriteria             { get { return null; } }

        public bool                       SupportsVirtualItemsQuery { get { return false; } }
        public bool                       SupportsVirtualItemsQueryV2  { get { return false; } }
        public void VirtualItemsQuery(Sooid profileid, PlaylistItemQueryCriteria criteria,
                                      VirtualQueryParameters queryparams,
                                      ResultCallback<Api.VirtualPlaylistItemQuery> cb_result)
        {
        }

        /// <summary>
        /// Runs on the owning thread through Post. A failed fetch is wrapped in a Result of the
        /// callback's type. A successful fetch becomes a query that carries the profile id and
        /// criteria and is owned by the caller's token.
        /// </summary>
        public void GetItems(Sooid profileid, PlaylistItemQueryCriteria criteria,
                             ResultCallback<Query<Api.PlaylistItem>> cb_result)
        {
            Post(clientcx =>
            {
                _once_playlistitems.Do(cb =>
                {
                    _library.LibraryApi.GetZalsabexEditorialPlaylistTracks(_playlistid, cb);
                }, result =>
                {
                    if (!result.IsSuccess)
                    {
                        clientcx.Post(()=>cb_result(new Result<Query<Api.PlaylistItem>>(result)));
                    }
                    else
                    {
                        // Select is lazy, so each enumeration of items, including the Count()
                        // calls below, builds new item objects with indexes 0 to n-1.
                        var items = result.Value.Select((x, index) => new ZalsabexEditorialPlaylistItem(this, index, x));

                        var criteriaV1 = new ZalsabexEditorialPlaylistItemsQuery(this, items, profileid, criteria);

                        var query1 = new Query<ZalsabexEditorialPlaylistItem, Api.PlaylistItem, MediaThread>(criteriaV1,
                            clientcx.OwnerToken);

                        // A null _itemcount always differs from a count. For example, if the
                        // record said 25 tracks and the fetch returned 23, _itemcount becomes 23
                        // and Changed fires.
                        if (_itemcount != items.Count())
                        {
                            WriteBarrier();
                            _itemcount = items.Count();
                            OnChanged();
                        }

                        // The query is registered with the QueryManager before the caller sees it.
                        _library.QueryManager.Manage(query1);

                        // The callback runs on the caller's context, not inside the fetch
                        // continuation.
                        clientcx.Post(() => cb_result(query1));
                    }
                });
            });
        }

        /// <summary>
        /// Same flow without profile or criteria; the count check here uses query1.Count instead of
        /// enumerating items.
        /// </summary>
        public void GetItems(ResultCallback<Query<Api.PlaylistItem>> cb_result)
        {
            Post(clientcx =>
            {
                _once_playlistitems.Do(cb =>
                {
                    _library.LibraryApi.GetZalsabexEditorialPlaylistTracks(_playlistid, cb);
                }, result =>
                {
                    if (!result.IsSuccess)
                    {
                        clientcx.Post(()=>cb_result(new Result<Query<Api.PlaylistItem>>(result)));
                    }
                    else
                    {
                        var items = result.Value.Select((x, index) => new ZalsabexEditorialPlaylistItem(this, index, x));
                        var criteriaV1 = new ZalsabexEditorialPlaylistItemsQuery(this, items);
                        var query1 = new Query<ZalsabexEditorialPlaylistItem, Api.PlaylistItem, MediaThread>(criteriaV1,
                            clientcx.OwnerToken);

                        if (_itemcount != query1.Count)
                        {
                            WriteBarrier();
                            _itemcount = query1.Count;
                            OnChanged();
                        }

                        _library.QueryManager.Manage(query1);

                        clientcx.Post(() => cb_result(query1));
                    }
                });
            });
        }

        public void GetItemsForPlayback(Api.PlaylistItem from_item, ResultCallback<IList<Api.PlaylistItem>> cb_result)
        {
            Post(clientcx =>
            {
                // Calls the library API on each invocation, bypassing _once_playlistitems.
                _library.LibraryApi.GetZalsabexEditorialPlaylistTracks(_playlistid, result =>
                {
                    if (!result.IsSuccess)
                        clientcx.Post(()=>cb_result(new Result<IList<Api.PlaylistItem>>(result)));
                    else
                    {
                        var ret = result.Value.Select((x, index) => new ZalsabexEditorialPlaylistItem(this, index, x));
                        // SkipWhile drops items until the first one whose TrackId matches
                        // from_item. For tracks A, B, C with from_item B, the list is B, C, and B
                        // keeps its original index 1. If no track matches, the list is empty.
                        if (from_item != null)
                            ret = ret.SkipWhile(x => from_item.Track.TrackId != x.Track.TrackId);

                        // ToList forces the lazy sequence here, before the callback is posted to
                        // the caller's context.
                        var list = ret.Select(x => (Api.PlaylistItem) x).ToList();

                        clientcx.Post(() => cb_result(list));
                    }
                });
            });
        }
        #endregion
        #region .NET code

        /// <summary>
        /// Orders by sort key. Ties are broken by PlaylistId with the operands swapped, so equal
        /// names sort by descending id.
        /// </summary>
        public int CompareTo(ZalsabexEditorialPlaylist other)
        {
            var ret = _sortkey.CompareTo(other._sortkey);
            return ret !=0 ?  ret : other.PlaylistId.CompareTo(PlaylistId);
        }

        /// <summary>
        /// Same ordering as above, but it reads SortKey through the interface, so it works against
        /// any Api.Playlist.
        /// </summary>
        public int CompareTo(Api.Playlist other)
        {
            var ret = SortKey.CompareTo(other.SortKey);
            return ret !=0 ?  ret : other.PlaylistId.CompareTo(PlaylistId);
        }
        #endregion
        #region Following members exists for compatibility only

        /// <summary>
        /// Adding or removing a handler does nothing, so Deleted never reaches any handler; this
        /// matches IsDeletable returning false.
        /// </summary>
        event Action<Api.Playlist> Api.Playlist.Deleted { add{/*noop*/} remove{/*noop*/} }

        #endregion
    }

    /// <summary>
    /// An immutable wrapper that pairs a track with its owning playlist and its zero-based position
    /// in the fetched list.
    /// </summary>
    public class ZalsabexEditorialPlaylistItem : Api.PlaylistItem
    {
        public long PlaylistItemId { get; private set; }

        public TrackLite Track { get; private set; }

        internal ZalsabexEditorialPlaylist Playlist { get; private set; }
        internal int Index { get; private set; }

        #region PlaylistItemBase Members

        /// <summary>
        /// These explicit interface members expose the concrete track and playlist through the base
        /// interfaces.
        /// </summary>
        TrackBase PlaylistItemBase.Track { get { return Track; } }
        int Api.PlaylistItem.Index { get { return this.Index; } }
        Api.Playlist PlaylistItemBase.Playlist { get { return Playlist; } }

        #endregion

        #region .net code

        public ZalsabexEditorialPlaylistItem(ZalsabexEditorialPlaylist playlist, int index, TrackLite track)
        {
            Playlist = playlist;

            Track = track;
            // The item id is the position plus one, so index 0 gives id 1 and the ids within one
            // fetch are unique.
            this.PlaylistItemId = index + 1;
            Index = index;
        }

        #endregion
        #region Following members exists for compatibility only

        /// <summary>
        /// Adding or removing a handler does nothing, so Changed never reaches any handler for an
        /// item.
        /// </summary>
        public event Action<Api.PlaylistItem> Changed		{ add{/*noop*/} remove{/*noop*/} }

        #endregion
    }
}
