/*
 * Presents a Tidal mix as a playlist. The mix metadata is copied into the inherited playlist
 * fields, and the tracks are fetched only when items are requested. Each item request runs inside
 * Post, fetches the mix's track list from the module and wraps each track with its position in the
 * mix. The caller gets its result through the client context's Post, on success and on failure
 * alike. The item count and total duration start unknown and are set by a successful GetItems,
 * with a change notification whenever either value differs from the cached one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.Tidal;

namespace Zalsabex.Broker.Tidal
{
    using Mix = Zalsabex.Tidal.Mix;
    using PlaylistItem = Zalsabex.Broker.Api.PlaylistItem;
    internal class TidalMix : TidalPlaylist
    {
        /// <summary>
        /// Construction fills the fields directly through _Load, without the WriteBarrier and
        /// OnChanged pair that Load uses when it refreshes an existing instance.
        /// </summary>
        public TidalMix(Module module, Mix mix)
            :
            base(module)
        {
            _Load(mix);
        }
        internal void Load(Mix mix)
        {
            // The reload sits between WriteBarrier and OnChanged, the same pairing that GetItems
            // uses for every later field change.
            WriteBarrier();

            _Load(mix);

            OnChanged();
        }

        private void _Load(Mix mix)
        {
            _playlistid = TidalUtils.ToTidalMixSooid(mix.MixId);
            _name = mix.Title;
            _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
            _sortkey = KeyNameHelper.DefaultSortKey(_name, false);
            // Count, description and duration are reset to null, so a reload forgets values
            // computed by an earlier GetItems until the next call fills them again.
            _itemcount = null;
            _description = null;
            _duration = null;
            _sample_artist_names = mix.Artists.Select(x => x.Name).ToDataList();
            // Only one image is kept. The large URL is preferred, then the medium, then the small
            // one; with no URL the list is empty rather than null.
            if (mix.LargeImageUrl != null)
                _images = new Api.Image[] { ImageCollection.GetApiImageFromUrl(mix.LargeImageUrl) }.ToDataList();
            else if (mix.MediumImageUrl != null)
                _images = new Api.Image[] { ImageCollection.GetApiImageFromUrl(mix.MediumImageUrl) }.ToDataList();
            else if (mix.SmallImageUrl != null)
                _images = new Api.Image[] { ImageCollection.GetApiImageFromUrl(mix.SmallImageUrl) }.ToDataList();
            else
                _images = EmptyDataList<Api.Image>.Instance;

            // Availability and playability both take the module's media-availability flag for the
            // Tidal location, so a mix is never reported available but unplayable.
            _isavailable = _isplayable = _module.State.GetIsMediaAvailable(Broker.BrokerId, Locations.Tidal);
        }

        public override DataList<String> SampleArtistNames
        {
            // Read hands the getter an instance that is cast back to TidalMix. Copy uses
            // MemberwiseClone, which keeps the runtime type, so the cast also holds for copies.
            get { return Read(self => ((TidalMix)self)._sample_artist_names); }
        }
        private DataList<string> _sample_artist_names = EmptyDataList<string>.Instance;

        protected override TidalPlaylist Copy()
        {
            return (TidalPlaylist)MemberwiseClone();
        }

        public override void GetItems(System.Sooid profileid, PlaylistItemQueryCriteria criteria, Base.ResultCallback<Query<PlaylistItem>> cb_result)
        {
            Post(clientcx =>
                {
                    // The fetch goes through _once_playlistitems, while GetItemsForPlayback calls
                    // GetMixTrackLites directly on every call.
                    _once_playlistitems.Do(cb => _module.GetMixTrackLites(_playlistid, cb),
                        result =>
                        {
                            if (result.IsSuccess)
                            {
                                // Each track is paired with its zero-based position in the mix,
                                // which the default ordering in TidalPlaylistItemsQuery sorts by.
                                // library_items is a lazy sequence: the query constructor copies
                                // it to a list, and the Count and Sum below enumerate it again.
                                var library_items = result.Value.Select((x, index) => new TidalPlaylistItem(this, index, x));
                                var items_query = new TidalPlaylistItemsQuery(this, library_items, profileid, criteria);
                                var query = new Query<TidalPlaylistItem, PlaylistItem, MediaThread>(items_query, clientcx.OwnerToken, null, null, null);

                                int? count = _itemcount;
                                // The count is taken over all tracks, not over the filtered query.
                                // For example, a cached null differs from a 25-track mix, so 25 is
                                // stored and OnChanged fires; a later call that again finds 25
                                // tracks changes nothing.
                                int total = library_items.Count();
                                if (total != count)
                                {
                                    WriteBarrier();
                                    _itemcount = total;
                                    OnChanged();
                                }

                                // The total is taken over the whole mix, so a text filter
                                // does not shrink the stored duration.
                                int duration = library_items.Select(x => x.Track.LengthSeconds).Sum();
                                if (_duration != duration)
                                {
                                    WriteBarrier();
                                    _duration = duration;
                                    OnChanged();
                                }

                                // The query is handed to the QueryManager before the callback is
                                // posted, so it is already managed when the caller receives it.
                                _module.QueryManager.Manage(query);
                                clientcx.Post(() => cb_result(query));
                            }
                            else
                            {
                                // A failed fetch is forwarded as a new result built from the
                                // failed one, and the cached count and duration stay as they were.
                                clientcx.Post(() => cb_result(new(result)));
                            }
                        });
                });
        }

        public override void GetItems(Base.ResultCallback<Query<PlaylistItem>> cb_result)
        {
            Post(clientcx =>
                {
                    _once_playlistitems.Do(cb => _module.GetMixTrackLites(_playlistid, cb),
                        result =>
                        {
                            if (result.IsSuccess)
                            {
                                var library_items = result.Value.Select((x, index) => new TidalPlaylistItem(this, index, x));
                                var items_query = new TidalPlaylistItemsQuery(this, library_items);
                                var query = new Query<TidalPlaylistItem, PlaylistItem, MediaThread>(items_query, clientcx.OwnerToken, null, null, null);

                                int? count = _itemcount;
                                // In this overload the count and duration come from the query's
                                // items rather than from the raw track list.
                                if (query.Count != count)
                                {
                                    WriteBarrier();
                                    _itemcount = query.Count;
                                    OnChanged();
                                }

                                int duration = query.Select(x => x.Track.LengthSeconds).Sum();
                                if (_duration != duration)
                                {
                                    WriteBarrier();
                                    _duration = duration;
                                    OnChanged();
                                }

                                _module.QueryManager.Manage(query);
                                clientcx.Post(() => cb_result(query));
                            }
                            else
                            {
                                clientcx.Post(() => cb_result(new(result)));
                            }
                        });
                });
        }

        public override void GetItemsForPlayback(PlaylistItem from_item, Base.ResultCallback<System.Collections.Generic.IList<PlaylistItem>> cb_result)
        {
            Post(clientcx =>
            {
                _module.GetMixTrackLites(_playlistid, result =>
                {
                    if (result.IsSuccess)
                    {
                        var library_items = result.Value.Select((x, index) => new TidalPlaylistItem(this, index, x));
                        // SkipWhile drops tracks until the first one whose TrackId matches
                        // from_item. For example, a mix A, B, C with from_item B gives B, C. If no
                        // track matches, the list is empty, and a null from_item returns the whole
                        // mix in order.
                        if (from_item != null)
                            library_items = library_items.SkipWhile(x => from_item.Track.TrackId != x.Track.TrackId);

                        var ret = library_items.Select(x => (PlaylistItem)x).ToList();
                        clientcx.Post(() => cb_result(ret));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new(result)));
                    }
                });
            });
        }
    }
}
