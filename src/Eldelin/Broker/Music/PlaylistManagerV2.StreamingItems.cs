/*
 * Turns a list of track ids into playlist items by fetching streaming track metadata in one remote
 * call and then resolving each track from the metadata cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Messaging;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Search.Utils;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.Storage.Core;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Eldelin.Msg.Metadata;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Music
{
    public partial class PlaylistManagerV2 : SharedObject<PlaylistManagerV2, MediaThread>, Eldelin.Broker.Api.Playlists, IPlaylistManager
    {
        /// <summary>
        /// Builds items in input order, duplicates included. An existing item matched by track id
        /// lends its playlist item id and is removed from existing_items, the caller's list, so a
        /// track listed twice reuses two different existing items in turn. Tracks still missing
        /// from the cache are kept only when storagebackendid is set, and are then matched by file
        /// key.
        /// </summary>
        internal async Task<List<PlaylistItem>> GetStreamingItemsAsync(IEnumerable<System.Sooid> tracksooids, IList<PlaylistItem> existing_items, Guid? storagebackendid)
        {
            var trackIds = new List<long>();
            var cached = new Dictionary<System.Sooid, TrackLite>();
            var fetch = new HashSet<System.Sooid>();
            var items = new List<PlaylistItem>();

            foreach (var sooid in tracksooids)
            {
                long track_id = TinySooid.Get(sooid);
                TrackLite tracklite = this._state.Metadata.GetCachedTrackLite(track_id);
                // fetch is a set, so a repeated track is requested once while trackIds keeps every
                // occurrence.
                fetch.Add(sooid);
                trackIds.Add(track_id);
            }

            // The remote fetch runs only when the streaming context has at least one collection;
            // otherwise resolution uses whatever is already cached.
            if (fetch.Count > 0 && _state.Metadata.StreamingContext.Collections.Count > 0)
            {
                Log.WriteDebug($"[playlistcollection] fetching {fetch.Count} missing tracks (total {trackIds.Count} if we include duplicates)");
                await _state.Metadata.GetTrackLitesAsync(fetch, _state.Metadata.StreamingContext, null);
            }

            // now we resolve -- we do this after we made the remote call above, as that could take a while.
            foreach (var trackid in trackIds)
            {
                var tracklite = _state.Metadata.GetCachedTrackLite(trackid);
                if (tracklite != null)
                {
                    // we pass in the existing_item if we have one -- but usually, we wouldn't have one. we get called to add something new to a playlist.
                    var existing_item = existing_items?.FirstOrDefault(x => x.TrackId == tracklite.TrackId);
                    if (existing_item != null)
                    {
                        items.Add(new PlaylistItem(_library.Env, tracklite, TinySooid.Get(existing_item.PlaylistItemId)));
                        existing_items.Remove(existing_item);
                    }
                    else
                    {
                        items.Add(new PlaylistItem(_library.Env, tracklite));
                    }
                }
                else
                {
                    Log.WriteTrace($"[playlistcollection] failed to resolve track {trackid}");

                    if (storagebackendid.HasValue)
                    {
                        var existing_item = existing_items?.FirstOrDefault(x => x.FileKey == trackid);
                        items.Add(new PlaylistItem(_library.Env, trackid, TinySooid.Get(existing_item?.PlaylistItemId)));
                    }
                }
            }

            return items;
        }

    }
}
