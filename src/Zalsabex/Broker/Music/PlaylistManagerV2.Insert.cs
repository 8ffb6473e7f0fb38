/*
 * Adds, replaces, moves and copies playlist items. Each public Insert overload copies its input
 * into a list right away and posts the work. Inside, _GetPlaylistItems turns the input into
 * playlist items and _FinishInsert receives them. The result goes back through the posted client
 * context, and only when the caller gave a callback. CopyItemsFromPlaylist goes through
 * _TranslateTracksAndInsert, which translates items into the playlist type's metadata context,
 * reports counts, inserts, and queues sync work for streaming playlists. ReplaceTracksForMobile
 * merges a client's edit into the current items and expresses the change to the sync queue as one
 * insert followed by one remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using LevelDb;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex;
using PribeNia;
using Zalsabex.Storage;
using Meta = Zalsabex.Broker.Metadata;
using ServiceProxies = Zalsabex.ServiceProxies;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music {
 public partial class PlaylistManagerV2 : SharedObject<PlaylistManagerV2, MediaThread>, Zalsabex.Broker.Api.Playlists, IPlaylistManager {
  /// <summary>
  /// Drops invalid items and translates the rest when the playlist type's context is not the
  /// generic one. It then calls cb_result with counts before the playlist is changed, so the
  /// callback never reflects the insertion itself. If translation fails, the failure status is
  /// passed on and nothing is inserted or reported.
  /// </summary>
  async void _TranslateTracksAndInsert (Playlist playlist, IList<PlaylistItem> toinsert, InsertionPoint insertionpoint, long? relative_to_item_id, ResultCallback<PlaylistInsertionResult> cb_result) {

   var valid_playlistitems = toinsert.Where (x => x.IsValid).ToList ();
   // Items with no Zalsabex track id are skipped here. This means they are never offered for
   // translation and end up counted as untranslated.
   var roontrackids = valid_playlistitems.Select (x => x.Track.TryGetZalsabexTrackId ()).Where (x => x != null).Select (x => TinySooid.Get (x.Value));


   // roontrackids is a deferred query, so the Count() here and the later translation each
   // enumerate it separately.
   Log.WriteDebug ($"[playlistcollection] toinsert count={toinsert.Count} valid_playlistitems count={valid_playlistitems.Count} roontrackids count={roontrackids.Count()}");


   // The context is looked up by the lowercased name of the playlist's type.
   var type = playlist.Type.ToString ().ToLowerInvariant ();
   var context = _state.Metadata.GetContextByKeyName (type);
   IList<PlaylistItem> items_to_insert = valid_playlistitems;

   // In the generic context no translation happens, so the valid items are inserted as they are
   // and UntranslatedTrackCount is 0.
   if (context != _state.Metadata.GenericContext) {
    var translate = await TranslatePlaylistItems (roontrackids, context);
    if (translate.IsSuccess) {
     items_to_insert = translate.Value;
    } else {
     // The early return skips the insert, the timestamp reset, the sync queue and the analytics
     // event.
     cb_result (translate.Status);
     return;
    }
   }

   Log.WriteDebug ($"[playlistcollection] translated count to insert={items_to_insert.Count}");
   // Example: 10 items to insert, 8 of them valid, and translation returns 6, giving
   // TotalTrackCount 8 and UntranslatedTrackCount 2.
   PlaylistInsertionResult result = new PlaylistInsertionResult {
    TotalTrackCount = valid_playlistitems.Count,
    UntranslatedTrackCount = valid_playlistitems.Count - items_to_insert.Count,
   };
   cb_result (result);


   // InsertItems returns the position where the items went in. That position is passed on as the
   // insert index for the streaming sync queue.
   int index = playlist.InsertItems (_library.Env, insertionpoint, relative_to_item_id, items_to_insert);
   // The timestamp is cleared after every change here. Move and copy do the same for each playlist
   // they touch.
   playlist.SetTimestamp (null);
   if (playlist.IsStreaming) {
    // The first list is the playlist's full id sequence after the insert, taking TrackId or else
    // FileKey and skipping items that have neither. The second list holds only the inserted items
    // that have a TrackId, so it can be shorter than items_to_insert.
    playlist.SyncQueue.QueueInsert (_library.State, index,
     playlist.Items.Select (x => x.TrackId ?? x.FileKey).Where (x => x != null).Select (x => TinySooid.Get (x.Value)).ToList (),
     items_to_insert.Where (x => x.TrackId != null).Select (x => TinySooid.Get (x.TrackId.Value)).ToList ()
    );
   }
   // The event is only sent for playlist types with an analytics mapping. Its added count is
   // toinsert.Count, which includes invalid and untranslated items, not the number actually
   // inserted.
   var type_for_analytics = LibraryUtils.PlaylistTypeToAnalytics (playlist.Type);
   if (type_for_analytics != null) {
    EventManager.Instance.Report (
     new Zalsabex.Analytics.Event {
      Type = "core.library.playlist.tracks_added",
      Properties = {
       { "playlist_name", playlist.Name },
       { "playlist_type", type_for_analytics },
       { "playlist_id", playlist.PlaylistId },
       { "playlist_item_added_count", toinsert.Count },
       { "playlist_item_count_after", playlist.ItemCount },
      },
     }
    );
   }
  }

  /// <summary>
  /// Wraps the callback-based GetTrackLitesInternal in a task, using Search translate mode. Each
  /// returned track becomes a new PlaylistItem and a failure status becomes a failed result. The
  /// task only completes when the callback is invoked.
  /// </summary>
  internal Task<Result<IList<PlaylistItem>>> TranslatePlaylistItems (
   IEnumerable<Sooid> toinsert, Meta.Context context) {

   var tcs = new TaskCompletionSource<Result<IList<PlaylistItem>>> ();
   _state.Metadata.GetTrackLitesInternal (toinsert, context, null, ServiceProxies.MetadataService2.TranslateMode.Search,
    res => {
     if (res.IsSuccess) {
      tcs.SetResult (res.Value.Select (x => new PlaylistItem (_library.Env, x)).ToList ());
     } else {
      tcs.SetResult (res.Status);
     }
    });

   return tcs.Task;
  }

  ///<Summary>
  /// Replaces items in the given playlist with a new set of items from a companion client.
  ///
  /// This in-progress method is specifically for the updated companion playlist management feature.
  ///</Summary>
  public void ReplaceTracksForMobile (Playlist playlist, IList<PlaylistItem> oldItems, IList<PlaylistItem> newItems) {
   // Picks the id the sync queue uses for an item: FileKey when there is no track, ServiceTrackId
   // for a LibraryTrack, otherwise TrackId. Null results are filtered out by the callers.
   static long? _get_track_sooid (PlaylistItem pli) {
    if (pli.Track == null) {
     return pli.FileKey;
    } else if (pli.Track is LibraryTrack libtrack) {
     return libtrack.ServiceTrackId;
    } else {
     return pli.TrackId;
    }
   }

   // The current items are captured before SetItems replaces them, because the sync operations
   // below are computed against this old order.
   var oldItemsList = playlist.Items.ToList ();

   var updatedItems = PlaylistMergeHelper.Merge (oldItemsList, oldItems, newItems, new PlaylistItemIdComparer ());

   playlist.SetItems (_library.Env, updatedItems);

   if (playlist.IsStreaming) {
    // Counts the common leading run of identical PlaylistItemIds. Example: old ids [1,2,3,4] and
    // updated ids [1,2,5] give 2.
    int numMatchesAtStart = 0;
    {
     int lenUntilStartMatches = Math.Min (oldItemsList.Count, updatedItems.Count);

     for (int i = 0; i < lenUntilStartMatches; i++) {
      if (oldItemsList[i].PlaylistItemId != updatedItems[i].PlaylistItemId) {
       break;
      }

      numMatchesAtStart++;
     }
    }

    // These lists skip items whose id is null, so their positions line up with item positions only
    // when every item yields an id.
    var oldSids = oldItemsList.Select (_get_track_sooid).Where (x => x != null).Select (x => TinySooid.Get (x.Value)).ToList ();
    var newSids = updatedItems.Select (_get_track_sooid).Where (x => x != null).Select (x => TinySooid.Get (x.Value)).ToList ();

    // Example: old [A,B,C,D], prefix 2, new [A,B,E]. sidsNew is [E] and sidsToUseForInsert is
    // [A,B,C,D,E].
    var sidsNew = newSids.Skip (numMatchesAtStart).ToList ();
    var sidsToUseForInsert = oldSids.Concat (sidsNew).ToList ();

    // Indices of the old tail after the shared prefix; with the example above, [2,3].
    var indicesToRemove = Enumerable.Range (numMatchesAtStart, oldItemsList.Count - numMatchesAtStart).ToList ();

    // The new tail is appended after the whole old list at index oldItemsList.Count. Removing the
    // old tail then leaves [A,B,E], which equals newSids, so the insert must be queued before the
    // remove.
    playlist.SyncQueue.QueueInsert (_state, oldItemsList.Count, sidsToUseForInsert, sidsNew);
    playlist.SyncQueue.QueueRemove (_state, sidsToUseForInsert, newSids, indicesToRemove);
   }
  }
  /// <summary>
  /// Each overload without a callback forwards null, so the insert still runs and no result is
  /// delivered.
  /// </summary>
  public void InsertAlbums (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<AlbumBase> ealbums,
   InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item) {
   InsertAlbums (apiplaylist, ealbums, insertionpoint, relative_to_item, null);
  }
  ///This is supplied for C# Clients that want to get feedback on untranslated tracks.  In another add an extension
  ///method to IPlaylistManager.
  public void InsertAlbums (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<AlbumBase> ealbums,
   InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
   // The enumerable is copied on the caller's side at call time, so changes to the source after
   // this call do not affect the insert.
   var albums = new List<AlbumBase>(ealbums);
   // The posted action receives the caller's context. The result is posted back through it, so
   // cb_result runs there rather than on the thread doing the insert.
   Post (clientcx => {
    _GetPlaylistItems (albums, items => {
     _FinishInsert (apiplaylist, items, insertionpoint, relative_to_item, res => {
      if (cb_result != null)
       clientcx.Post (() => cb_result (res));
     });
    });
   });
  }

  public void InsertTracks (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<TrackBase> etracks,
   InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item) {
   InsertTracks (apiplaylist, etracks, insertionpoint, relative_to_item, null);
  }
  public void InsertTracks (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<TrackBase> etracks,
   InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
   var tracks = new List<TrackBase>(etracks);
   Post (clientcx => {
    _GetPlaylistItems (tracks, items => {
     _FinishInsert (apiplaylist, items, insertionpoint, relative_to_item, res => {
      if (cb_result != null)
       clientcx.Post (() => cb_result (res));
     });
    });
   });
  }

  public void InsertWorks (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<WorkBase> eworks, InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item) {
   InsertWorks (apiplaylist, eworks, insertionpoint, relative_to_item, null);
  }
  public void InsertWorks (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<WorkBase> eworks, InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
   var works = new List<WorkBase> (eworks);
   Post (clientcx => {
    _GetPlaylistItems (works, items => {
     _FinishInsert (apiplaylist, items, insertionpoint, relative_to_item, res => {
      if (cb_result != null)
       clientcx.Post (() => cb_result (res));
     });
    });
   });
  }

  public void InsertPerformances (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<PerformanceBase> eperformances, InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item) {
   InsertPerformances (apiplaylist, eperformances, insertionpoint, relative_to_item, null);
  }
  public void InsertPerformances (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<PerformanceBase> eperformances,
        InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
   var performances = new List<PerformanceBase> (eperformances);
   Post (clientcx => {
    _GetPlaylistItems (performances, items => {
     _FinishInsert (apiplaylist, items, insertionpoint, relative_to_item, res => {
      if (cb_result != null)
       clientcx.Post (() => cb_result (res));
     });
    });
   });
  }

  public void InsertPerformers (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<PerformerBase> eperformers,
        InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item) {
   InsertPerformers (apiplaylist, eperformers, insertionpoint, relative_to_item, null);
  }
  public void InsertPerformers (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<PerformerBase> eperformers,
        InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
   var performers = new List<PerformerBase> (eperformers);
   Post (clientcx => {
    // Unlike most Insert methods, this passes false as the extra argument to _GetPlaylistItems.
    // InsertComposers passes true for the same PerformerBase input.
    _GetPlaylistItems (performers, items => {
     _FinishInsert (apiplaylist, items, insertionpoint, relative_to_item, res => {
      if (cb_result != null)
       clientcx.Post (() => cb_result (res));
     });
    }, false);
   });
  }

  public void InsertPlaylists (
   Zalsabex.Broker.Api.Playlist apiplaylist,
   IEnumerable<Zalsabex.Broker.Api.Playlist> eplaylists,
   InsertionPoint insertionpoint,
   Zalsabex.Broker.Api.PlaylistItem relative_to_item) {
   // No profile is given here, so no editorial-copy analytics event is reported.
   InsertPlaylists (null, apiplaylist, eplaylists, insertionpoint, relative_to_item, null);
  }

  public void InsertPlaylists (
   Zalsabex.Broker.Api.Profile profile,
   Zalsabex.Broker.Api.Playlist apiplaylist,
   IEnumerable<Zalsabex.Broker.Api.Playlist> eplaylists,
   InsertionPoint insertionpoint,
   Zalsabex.Broker.Api.PlaylistItem relative_to_item,
   ResultCallback<PlaylistInsertionResult> cb_result) {

   var playlists = new List<Zalsabex.Broker.Api.Playlist> ();
   // Events are reported right away, before the insert is posted, for each
   // ZalsabexEditorialPlaylist when a profile is given. They are sent even if the insert later
   // fails.
   foreach (var playlist in eplaylists) {
    if (playlist is ZalsabexEditorialPlaylist && profile != null) {
     EventManager.Instance.Report (new Zalsabex.Analytics.Event {
      Type = "core.music.zalsabex_playlist_copied_to_library",
      Properties = {
       { "profile_id", profile.ProfileId.GuidData.ToString () },
       { "zalsabex_playlist_name", playlist.Name },
       { "zalsabex_playlist_id", playlist.PlaylistId.ToString () },
      },
     });
    }
    playlists.Add (playlist);
   }

   Post (clientcx => {
    _GetPlaylistItems (playlists, items => {
     _FinishInsert (apiplaylist, items, insertionpoint, relative_to_item, res => {
      if (cb_result != null)
       clientcx.Post (() => cb_result (res));
     });
    });
   });
  }

  public void InsertComposers (
   Zalsabex.Broker.Api.Playlist apiplaylist,
   IEnumerable<PerformerBase> ecomposers,
   InsertionPoint insertionpoint,
   Zalsabex.Broker.Api.PlaylistItem relative_to_item) {
   InsertComposers (apiplaylist, ecomposers, insertionpoint, relative_to_item, null);
  }
  public void InsertComposers (
   Zalsabex.Broker.Api.Playlist apiplaylist,
   IEnumerable<PerformerBase> ecomposers,
   InsertionPoint insertionpoint,
   Zalsabex.Broker.Api.PlaylistItem relative_to_item,
   ResultCallback<PlaylistInsertionResult> cb_result) {
   var composers = new List<PerformerBase> (ecomposers);
   Post (clientcx => {
    _GetPlaylistItems (composers, items => {
     _FinishInsert (apiplaylist, items, insertionpoint, relative_to_item, res => {
      if (cb_result != null)
       clientcx.Post (() => cb_result (res));
     });
    }, true);
   });
  }

  public void InsertMedia (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<long> emediaids,
        InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item) {
   InsertMedia (apiplaylist, emediaids, insertionpoint, relative_to_item, null);
  }
  public void InsertMedia (Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<long> emediaids,
        InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
   // Media ids are copied before posting, as in the other Insert methods.
   var mediaids = new List<long> (emediaids);
   Post (clientcx => {
    _GetPlaylistItems (mediaids, items => {
     _FinishInsert (apiplaylist, items, insertionpoint, relative_to_item, res => {
      if (cb_result != null)
       clientcx.Post (() => cb_result (res));
     });
    });
   });
  }

  /// <summary>
  /// Returns silently, without any callback, when either playlist is RecentlyPlayed or the target
  /// is read-only.
  /// </summary>
  public void MoveItemsFromPlaylist (Zalsabex.Broker.Api.Playlist from_playlist, Zalsabex.Broker.Api.Playlist to_playlist, IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items, InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item) {
   if (from_playlist.Type == PlaylistType.RecentlyPlayed ||
    to_playlist.Type == PlaylistType.RecentlyPlayed) {
    return;
   }

   if (to_playlist.IsReadOnly) {
    Log.WriteWarning ("[playlist] attempting to move items to a read only playlist, this should not happen");
    return;
   }

   // Moves bypass _TranslateTracksAndInsert, so there is no translation, no sync queue update and
   // no analytics event.
   Post (() => {
    var from = (Playlist) from_playlist;
    var to = (Playlist) to_playlist;
    // Unlike the Insert methods, items is enumerated inside the posted action, at run time rather
    // than at call time.
    var itemids = items.Select (x => x.PlaylistItemId).ToList ();
    // Items are copied before RemoveItems runs, so their data is captured while it still exists in
    // the source.
    var copiedItems = from.CopyItems (_library.Env, itemids);

    long? relative_itemid = relative_to_item == null ? (long?) null : relative_to_item.PlaylistItemId;
    from.RemoveItems (_library.Env, itemids);
    to.InsertItems (_library.Env, insertionpoint, relative_itemid, copiedItems);
    from.SetTimestamp (null);
    to.SetTimestamp (null);
   });
  }

  public void CopyItemsFromPlaylist (Zalsabex.Broker.Api.Playlist from_playlist, Zalsabex.Broker.Api.Playlist to_playlist, IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items, InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item) {
   CopyItemsFromPlaylist (from_playlist, to_playlist, items, insertionpoint, relative_to_item, null);
  }
  /// <summary>
  /// The RecentlyPlayed rejection invokes cb_result directly on the calling thread, not through a
  /// posted context.
  /// </summary>
  public void CopyItemsFromPlaylist (Zalsabex.Broker.Api.Playlist from_playlist, Zalsabex.Broker.Api.Playlist to_playlist, IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items, InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result) {
   if (from_playlist.Type == PlaylistType.RecentlyPlayed ||
    to_playlist.Type == PlaylistType.RecentlyPlayed) {
    cb_result?.Invoke (Status.InvalidOperation);
    return;
   }

   Post (clientcx => {
    var from = (Playlist) from_playlist;
    var to = (Playlist) to_playlist;
    var itemids = items.Select (x => x.PlaylistItemId).ToList ();
    var copiedItems = from.CopyItems (_library.Env, itemids);
    long? relative_itemid = relative_to_item == null ? (long?) null : relative_to_item.PlaylistItemId;
    // Copies go through translation, so items copied into a playlist whose type has a non-generic
    // context are translated. Any that fail to translate are counted as untranslated.
    _TranslateTracksAndInsert (to, copiedItems, insertionpoint, relative_itemid, res => {
     if (cb_result != null)
      clientcx.Post (() => cb_result (res));
    });
   });
  }
 }
}
