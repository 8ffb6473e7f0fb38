using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Base;
using MusicDb;
using Meltelio;
using PribeNia;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.Media;
using Zalsabex.Metadata;
using Zalsabex.Platform;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.MetadataService2;
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Storage;
using CalriRio;
using Base;
using Sqlite.Kv;
using System;
using PlaylistType = Zalsabex.Broker.Api.PlaylistType;

namespace Zalsabex.Broker.Music;

public partial class PlaylistManagerV2
{
    public void CreateServicePlaylist(PlaylistParameters parameters, ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
    {
        void work(ClientContext clientcx)
        {
            Log.WriteDebug($"[music_playlist_api_v2.cs] album criteria: {parameters.AlbumCriteria}, track criteria: {parameters.TrackCriteria}");
            // A missing folder id falls back to the root playlist folder. The folder id must be
            // set before the folder type is looked up.
            if (parameters.PlaylistFolderId == null)
            {
                Log.WriteDebug("[playlistcollection] playlistfolderid does not exist in parameters, using root playlist folder");
                parameters.PlaylistFolderId = _rootplaylistfolder.PlaylistFolderId;
            }
            var playlist_folder_type_or_null = FolderIdToPlaylistType(parameters.PlaylistFolderId);
            // Folders belonging to a streaming service need the playlist to be created at that
            // service first, so these requests are handed off and return early.
            if (playlist_folder_type_or_null == PlaylistType.Tidal || playlist_folder_type_or_null == PlaylistType.Qobuz || playlist_folder_type_or_null == PlaylistType.KKBox)
            {
                CreateStreamingServicePlaylist(parameters, result =>
                {
                    if (cb_result != null)
                    {
                        // The result is posted to the client context, so the callback runs there
                        // and not on the thread that completed the service request.
                        clientcx.Post(() =>
                        {
                            cb_result.Invoke(result);
                        });
                    }
                });
                return;
            }
            // The local playlist is created with an empty item list. Its tracks are added by a
            // later update, while the album and track criteria are stored now.
            var ret = CreatePlaylist((Profile)parameters.Profile, PlaylistType.Eldelin, parameters.Name, parameters.Description, new List<PlaylistItem>() /* actual tracks will go in the update */, storagebackendid:null, filekey:null, ctime:null, mtime:null, usermtime:null, syncinfo: null, playlistid: parameters.PlaylistId, playlistfolderid: parameters.PlaylistFolderId, isreadonly: false, albumcriteria: parameters.AlbumCriteria, trackcriteria: parameters.TrackCriteria);
            if (cb_result != null)
            {
                clientcx.Post(() =>
                {
                    cb_result.Invoke(ret);
                });
            }
        }
        Post(work);
    }

    /// <summary>
    /// Builds playlist entries in the same order as the given track ids. It fetches missing track
    /// details first, reuses entry ids from existing_items, and removes each reused entry from that
    /// list, so the caller's list is changed. Null existing_items means every entry gets a new id.
    /// </summary>
    public async Task<List<PlaylistItem>> GetStreamingItemsAsync(IEnumerable<Sooid> tracksooids, IList<PlaylistItem> existing_items = null
        /* if we already know the list of items (like in a refresh scenario */, Guid? storagebackendid = null)
    {
        var refoftrackids = new List<long>();
        var dict_id_track = new Dictionary<Sooid, TrackLite>();
        // The set removes duplicate ids, so only unique ids are fetched. For ids A, B, A the log
        // reports 2 missing out of 3 total, and three entries are still built.
        var missingidsenum = new HashSet<Sooid>(); // missing metadata
        foreach (var trackid in tracksooids)
        {
            var trackidfile = TinySooid.Get(trackid);
            _state.Metadata.GetCachedTrackLite(trackidfile);
            missingidsenum.Add(trackid);
            refoftrackids.Add(trackidfile);
        }
        // The fetch runs only when at least one streaming collection is present. Otherwise every
        // id is looked up in the cache alone, and any that are not found there are treated as
        // unresolved.
        if (missingidsenum.Count > 0 && (_state.Metadata.StreamingContext.Collections.Count > 0))
        {
            // if we want to get the metadata "differently" here we should make a StreamingContext for all the collections we have
            Log.WriteDebug($"[playlistcollection] fetching {missingidsenum.Count} missing tracks (total {refoftrackids.Count} if we include duplicates)");
            await _state.Metadata.GetTrackLitesAsync(missingidsenum, _state.Metadata.StreamingContext, null);
        }
        var items = new List<PlaylistItem>();
        // just iterate through refoftrackids
        foreach(var trackid in refoftrackids)
        {
            var tracklite = _state.Metadata.GetCachedTrackLite(trackid);
            if (tracklite is not null)
            {
                var existingItem = existing_items?.FirstOrDefault(x => x.TrackId == tracklite.TrackId);
                if (existingItem != null)
                {
                    items.Add(new PlaylistItem(_library.Env, tracklite, TinySooid.Get(existingItem.PlaylistItemId) /* optional playlistitemid */));
                    // Removing the matched entry means a track id that appears twice in the list
                    // takes a different existing entry id each time, instead of both reusing the
                    // first one.
                    existing_items.Remove(existingItem);
                }
                else
                {
                    items.Add(new PlaylistItem(_library.Env, tracklite, null));
                }
            }
            else
            {
                Log.WriteTrace($"[playlistcollection] failed to resolve track {trackid}");
                // metadata always says we have this track id in their db, even if it can't resolve the track later on
                // so, we put this dummy entry into the playlist so it doesn't break. problably in all scenarios, this is a bug in metadata where streaming tracks get "leaked" into our cache

                // only if we're streaming though - because the storagebackendid backmeans streaming is the source of the playlist
                if (storagebackendid is not null)
                {
                    // An unresolved track has no TrackId to compare, so the existing entry is
                    // matched on its file key. When none matches, the placeholder gets no entry
                    // id.
                    var existingItem = existing_items?.FirstOrDefault(x => x.FileKey == trackid);
                    items.Add(new PlaylistItem(_library.Env, trackid, TinySooid.Get(existingItem?.PlaylistItemId)));
                }
            }
        }
        return items;
    }
}
