/*
 * Keeps library playlists in step with the playlist files that storage backends expose. These are
 * either streaming-service playlists (Tidal, Qobuz, KKBox), whose JSON and track list are stored
 * in file tags, or read-only file-key lists. A backend file is matched to an existing playlist by
 * backend id and file key, and is then either refreshed field by field or created in a
 * service-specific folder. A refresh is skipped while the playlist's sync queue holds pending
 * changes. A streaming read that looks falsely empty keeps the old items and triggers a repair
 * re-sync, attempted once per playlist and file mtime. Public entry points post their work to the
 * manager's thread, and item removal feeds both the streaming sync queue and analytics.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Base;
using Messaging;
using CalriRio;
using Zalsabex.BitsManagement;
using Zalsabex.Storage;
using MusicDb;
using Zalsabex.Tidal;
using Zalsabex.Qobuz;
using Zalsabex.Concurrency;

using System;
using Zalsabex.Broker.Api;
using System.Linq;
using Zalsabex.Analytics;
using Eldelin.Broker.Music;
using PlaylistType = Zalsabex.Broker.Api.PlaylistType;

namespace Zalsabex.Broker.Music
{
  public partial class PlaylistManagerV2 : SharedObject<PlaylistManagerV2, MediaThread>, Playlists, IPlaylistManager
  {
    /// <summary>
    /// Does a linear scan over every loaded playlist. The first one whose backend id and file key
    /// both match the file is refreshed, and a new playlist is created only when none match.
    /// </summary>
    internal void CreateOrUpdateStorageBackendPlaylist(IStorageBackend backend, MediaFile file)
    {
      // The TinySooid form of the file key, which is the form compared against playlist.FileKey.
      var tsooid = TinySooid.Get(file.Key);

      foreach(var i in _playlists)
      {
        var playlist = i.Value;

        if(playlist.StorageBackendId == backend.UniqueId && playlist.FileKey == tsooid)
        {
          UpdateStorageBackendPlaylist(playlist, backend, file);
          return;
        }
      }
      _CreateStorageBackendPlaylist(backend, file);
    }

    /// <summary>
    /// Lazily turns newline-separated encoded track ids into playlist items bound to the given
    /// backend. Blank lines are dropped and each remaining line goes through Sooid.Decode, so a bad
    /// line throws only when the sequence is enumerated. For example, two ids with an empty line
    /// between them yield two items.
    /// </summary>
    IEnumerable<PlaylistItem> GetFileKeyItems(string tracks, Guid storagebackendid)
    {
      foreach(var sooid in tracks.Split(_newline_separators, StringSplitOptions.RemoveEmptyEntries).Select(x => Sooid.Decode(x)))
        yield return new PlaylistItem(_library.Env, storagebackendid, TinySooid.Get(sooid), null);
    }

    /// <summary>
    /// Refreshes an existing playlist from its backend file. Because the method is async void,
    /// callers regain control at the first await and cannot observe completion or errors, so the
    /// whole body sits in a try that logs any exception.
    /// </summary>
    public async void UpdateStorageBackendPlaylist(Playlist playlist, IStorageBackend backend, MediaFile file)
    {
      try
      {
      List<PlaylistItem> items;
      var readonly_override = false;
      var usermtime = GetUserModificationTime(file);
      // The track count the service reports for the playlist. It stays null for file-key lists, so
      // the hold-items policy below gets no count from them.
      int? tracks = null;
      // A non-null sync queue means local changes are still being pushed, so the backend copy is
      // ignored until the queue is empty.
      if (!playlist.IsSyncQueueNull)
      {
        Log.WriteDebug("[music/playlist/api] Change detected for playlist with changes still syncing, ignoring change until the queue is empty, name: {0}, backend: {1}", playlist.Name, backend.DisplayName);
        return;
      }

      Log.WriteDebug("[music/playlist/api] Updating playlist " + playlist.Name + " from " + backend.DisplayName);

      string name, description;
      if (file.Type == MediaFileType.Playlist_Tidal)
      {
        // Each streaming branch reads the service's playlist JSON from the "playlist" tag and the
        // encoded track ids from "playlisttracks".
        var tplaylist = Zalsabex.Tidal.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist")));

        var ttracks = file.Tags.First("playlisttracks");
        var tracksooids = ttracks.Split(_newline_separators, StringSplitOptions.RemoveEmptyEntries).Select(x => Sooid.Decode(x));

        name = tplaylist.Title;
        description = tplaylist.Description;

        // Resolves the decoded ids into items, passing a snapshot copy of the current items along
        // with the backend id.
        items = await GetStreamingItemsAsync(tracksooids, playlist.Items.ToList(), backend.UniqueId);

        // Read-only status is judged against the signed-in user id of that service.
        readonly_override = tplaylist.GetIsReadOnly(_state.Tidal.UserId);
        tracks = tplaylist.NumberOfTracks;
      }
      else if (file.Type == MediaFileType.Playlist_Qobuz)
      {
        var tplaylist = Zalsabex.Qobuz.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist")));

        var ttracks = file.Tags.First("playlisttracks");
        var tracksooids = ttracks.Split(_newline_separators, StringSplitOptions.RemoveEmptyEntries).Select(x => Sooid.Decode(x));

        name = tplaylist.Name;
        description = tplaylist.Description;

        items = await GetStreamingItemsAsync(tracksooids, playlist.Items.ToList(), backend.UniqueId);

        readonly_override = tplaylist.GetIsReadOnly(_state.Qobuz.UserId);
        tracks = tplaylist.TrackCount;
      }
      else if (file.Type == MediaFileType.Playlist_KKBox)
      {
        var tplaylist = Zalsabex.KKBox.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist")));

        var ttracks = file.Tags.First("playlisttracks");
        var tracksooids = ttracks.Split(_newline_separators, StringSplitOptions.RemoveEmptyEntries).Select(x => Sooid.Decode(x));

        name = tplaylist.Title;
        description = tplaylist.Description;

        items = await GetStreamingItemsAsync(tracksooids, playlist.Items.ToList(), backend.UniqueId);

        readonly_override = tplaylist.GetIsReadOnly(_state.KKBox.UserId);
        tracks = tplaylist.NumberOfTracks;
      }
      else if (file.Type == MediaFileType.Playlist_FileKeyList)
      {
        // A null result means required tags are missing, and error names them for the log.
        var tags = PlaylistTagUtils.ReadFileKeyListTags(file, out var error);
        if (tags == null)
        {
          Log.WriteWarning("[playlistcollection] filekeylist playlist '{0}' on {1} is missing the {2} tag(s), ignoring update", file.UserVisiblePath, backend.DisplayName, error);
          return;
        }

        name = tags.Name;
        // File-key lists carry no description, so any description set earlier is cleared by the
        // comparison below.
        description = null;
        items = GetFileKeyItems(tags.Tracks, backend.UniqueId).ToList();
        readonly_override = true; // local/read-only
      }
      else
        return;

      // Items count as changed if the length differs or any position differs in TrackId, FileKey
      // or Track. Comparison is positional, so the same tracks in a new order also count as a
      // change.
      var itemsdidchange = false;
      if(items.Count != playlist.Items.Count)
      {
        itemsdidchange = true;
      }
      else
      {
        for(var i=0; i<items.Count; i++)
          if(playlist.Items[i].TrackId != items[i].TrackId || playlist.Items[i].FileKey != items[i].FileKey || playlist.Items[i].Track != items[i].Track)
          {
            itemsdidchange = true;
            break;
          }
      }

      Log.WriteDebug("[playlist] syncing playlist {0} from {1} with {2} items, itemsdidchange={3}", name, backend.DisplayName, items.Count, itemsdidchange);

      // Records whether any field was updated, which decides whether SetTimestamp runs at the end.
      var changed = false;

      // A file without a playlistmtime tag leaves the stored user modification time as it is
      // instead of clearing it.
      if (usermtime != null && playlist.UserModificationTime != usermtime)
      {
        changed = true;
        playlist.UpdateUserModificationTime(_library.Env, usermtime);
      }

      if(playlist.Name != name)
      {
        changed = true;
        playlist.UpdateName(_library.Env, name);
      }

      if(playlist.Description != description)
      {
        changed = true;
        playlist.UpdateDescription(_library.Env, description!);
      }

      // When the policy says to keep the held items, the replacement is cancelled even if
      // itemsdidchange was set, and a repair re-sync is requested. Per the log, this happens when
      // the read produced no items while the source reports tracks. Name, description and
      // read-only updates still apply.
      if (PlaylistStoragePolicy.KeepsHeldItems(items.Count, playlist.Items.Count, tracks))
      {
        Log.WriteWarning("[playlist] refusing to empty playlist {0}: computed 0 items but source reports {1} tracks (stale/mid-sync cache read); keeping {2} existing items",
                         name, tracks, playlist.Items.Count);
        itemsdidchange = false;
        _RequestPoisonedPlaylistRepair(playlist, file);
      }
      else if (items.Count > 0)
      {
        // A healthy read resolved the repair; clear any previously-granted marker.
        _poison_repair_attempts.Remove(playlist.PlaylistId);
      }

      // Placed after the hold check so that a suppressed change never reaches SetItems.
      if (itemsdidchange)
      {
        changed = true;
        playlist.SetItems(_library.Env, items);
      }

      if(playlist.IsReadOnly != readonly_override)
      {
        changed = true;
        playlist.UpdateIsReadOnly(_library.Env, readonly_override);
      }

      // Storage timestamps follow the file whenever the policy sees them move. This alone does not
      // set changed, so it does not bump the playlist timestamp.
      if (PlaylistStoragePolicy.StampsMoved(playlist.CreationTime, playlist.ModificationTime, file.CreationTime, file.ModificationTime))
      {
        playlist.SetStorageTimestamps(file.CreationTime, file.ModificationTime);
      }

      // Only content or metadata changes bump the playlist timestamp.
      if (changed)
        playlist.SetTimestamp();
      }
      catch (Exception ex)
      {
        // An exception stops the update partway through, and fields already applied before it stay
        // applied.
        Log.WriteWarning("[music/playlist/api] Failed to update playlist: " + ex);
      }
    }

    /// <summary>
    /// A streaming playlist file on disk reports tracks but yielded none, so its cached contents look
    /// poisoned. Re-sync it from the import; one-shot per (playlist, source mtime) so we never loop.
    /// </summary>
    private void _RequestPoisonedPlaylistRepair(Playlist playlist, MediaFile file)
    {
      // _poison_repair_attempts maps a playlist id to the file mtime a repair was last requested
      // for. For example, a poisoned read at mtime 500 records 500 and re-syncs, and a later
      // poisoned read at 500 returns here. Once the file's mtime becomes 600, a new repair is
      // allowed.
      if (_poison_repair_attempts.TryGetValue(playlist.PlaylistId, out var attemptedmtime) && attemptedmtime == file.ModificationTime)
        return;
      // The mtime is recorded before the sync starts, so another update arriving while the re-sync
      // runs does not start a second one.
      _poison_repair_attempts[playlist.PlaylistId] = file.ModificationTime;

      Log.WriteInfo("[playlist] re-syncing playlist {0} to repair a poisoned cache entry", playlist.Name);
      // The callback only logs failures, and the marker is kept either way, so a failed repair is
      // not retried for the same mtime.
      playlist.SyncPlaylist(res =>
      {
        if (res.IsFailure)
          Log.WriteWarning("[playlist] repair re-sync for playlist {0} failed: {1}", playlist.Name, res.Status);
      });
    }

    /// <summary>
    /// Parses the playlistmtime tag with DateTime.Parse in the current culture, converts it to UTC
    /// and returns its ticks. A value without an offset has Kind Unspecified, which ToUniversalTime
    /// treats as local time. Unparsable text throws to the caller, and an absent tag gives null.
    /// </summary>
    private long? GetUserModificationTime(MediaFile file)
    {
      if (file.Tags.ContainsKey("playlistmtime"))
      {
        var dt = DateTime.Parse(file.Tags.First("playlistmtime"));
        dt = dt.ToUniversalTime();
        return dt.Ticks;
      }
      return null;
    }

    /// <summary>
    /// Creates a new playlist from a backend file. Like the update path it is async void and
    /// returns to its caller at the first await. Each streaming branch catches and logs its own
    /// failure, and unrecognised file types create nothing.
    /// </summary>
    private async void _CreateStorageBackendPlaylist(IStorageBackend backend, MediaFile file)
    {
      string name, description;
      Sooid playlistfolderid;

      if (file.Type == MediaFileType.Playlist_Tidal)
      {
        try
        {
          var playlist = Zalsabex.Tidal.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist")));

          var ttracks = file.Tags.First("playlisttracks");
          var tracksooids = ttracks.Split(_newline_separators, StringSplitOptions.RemoveEmptyEntries).Select(x => Sooid.Decode(x));

          name = playlist.Title;
          description = playlist.Description;
          // Called without the existing-items argument that the update path supplies.
          var items = await GetStreamingItemsAsync(tracksooids);

          playlistfolderid = TidalFolderId;

          // Stores the same TinySooid form of the file key that
          // CreateOrUpdateStorageBackendPlaylist compares against, together with the backend id.
          CreatePlaylist(null, _GetPlaylistType(file.Tags, backend.Type), name, description, items,
                         backend.UniqueId, TinySooid.Get(file.Key),
                         file.CreationTime, file.ModificationTime, GetUserModificationTime(file),
                         playlistfolderid: playlistfolderid,
                         isreadonly: playlist.GetIsReadOnly(_state.Tidal.UserId),
                         albumcriteria: null, trackcriteria: null);
        }
        catch (Exception e)
        {
          Log.WriteWarning("[playlistcollection] Failed to create tidal playlist: " + e);
        }
      }
      else if (file.Type == MediaFileType.Playlist_Qobuz)
      {
        try
        {
          var playlist = Zalsabex.Qobuz.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist")));

          var ttracks = file.Tags.First("playlisttracks");
          var tracksooids = ttracks.Split(_newline_separators, StringSplitOptions.RemoveEmptyEntries).Select(x => Sooid.Decode(x));

          name = playlist.Name;
          description = playlist.Description;
          playlistfolderid = QobuzFolderId;
          var items = await GetStreamingItemsAsync(tracksooids);

          CreatePlaylist(null, _GetPlaylistType(file.Tags, backend.Type), name, description, items,
                         backend.UniqueId, TinySooid.Get(file.Key),
                         file.CreationTime, file.ModificationTime, GetUserModificationTime(file),
                         playlistfolderid: playlistfolderid,
                         isreadonly: playlist.GetIsReadOnly(_state.Qobuz.UserId),
                         albumcriteria: null, trackcriteria: null);
        }
        catch (Exception e)
        {
          Log.WriteWarning("[playlistcollection] Failed to create qobuz playlist: " + e);
        }
      }
      else if(file.Type == MediaFileType.Playlist_KKBox)
      {
        try
        {
          var playlist = Zalsabex.KKBox.Playlist.Parse(Base.JSON.JsonDecode(file.Tags.First("playlist")));

          var ttracks = file.Tags.First("playlisttracks");
          var tracksooids = ttracks.Split(_newline_separators, StringSplitOptions.RemoveEmptyEntries).Select(x => Sooid.Decode(x));

          name = playlist.Title;
          description = playlist.Description;
          playlistfolderid = KKBoxFolderId;
          var items = await GetStreamingItemsAsync(tracksooids);

          CreatePlaylist(null, _GetPlaylistType(file.Tags, backend.Type), name, description, items,
                         backend.UniqueId, TinySooid.Get(file.Key),
                         file.CreationTime, file.ModificationTime, GetUserModificationTime(file),
                         playlistfolderid: playlistfolderid,
                         isreadonly: playlist.GetIsReadOnly(_state.KKBox.UserId),
                         albumcriteria: null, trackcriteria: null);
        }
        catch (Exception e)
        {
          Log.WriteWarning("[playlistcollection] Failed to create kkbox playlist: " + e);
        }
      }
      else if(file.Type == MediaFileType.Playlist_FileKeyList)
      {
        // This tag read sits outside the try below, so anything it throws is not caught here.
        var tags = PlaylistTagUtils.ReadFileKeyListTags(file, out var errortag);
        if (tags == null)
        {
          Log.WriteWarning("[playlistcollection] filekeylist playlist '{0}' on {1} is missing the {2} tag(s), not creating one", file.UserVisiblePath, backend.DisplayName, errortag);
          return;
        }

        var playlisttype = _GetPlaylistType(file.Tags, backend.Type);
        // iTunes-typed file-key lists go to the iTunes folder, and every other type goes to the
        // imported folder.
        var folderid = (playlisttype == PlaylistType.ITunes) ? ITunesFolderId : ImportedFolderId;

        try
        {
          // GetFileKeyItems is passed unmaterialised, so track-id decoding is deferred until
          // CreatePlaylist enumerates it.
          CreatePlaylist(null, playlisttype, tags.Name,
                         null, GetFileKeyItems(tags.Tracks, backend.UniqueId),
                         backend.UniqueId, TinySooid.Get(file.Key),
                         file.CreationTime, file.ModificationTime, GetUserModificationTime(file),
                         playlistfolderid: folderid,
                         isreadonly: true, // local/read-only
                         albumcriteria: null, trackcriteria: null);
        }
        catch (Exception e)
        {
          Log.WriteWarning("[playlistcollection] Failed to create readonly filekeylist playlist: " + e);
        }
      }
    }

    /// <summary>
    /// Imports one backend file as a playlist on the manager thread. It looks up the backend,
    /// fetches the single media file by key, then posts again to run the create-or-update step.
    /// Both StorageBackendId and MediaFileKey must be set; otherwise the posted work throws.
    /// </summary>
    public void CreatePlaylistFromParameters(PlaylistParameters parameters, Base.ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
    {
      Post(clientcx =>
      {
        if (parameters.StorageBackendId != null && parameters.MediaFileKey != null)
        {
          // importing from storage backend
          var playlist_backend = _state.Storage.GetStorageBackendById(parameters.StorageBackendId!.Value);
          // Assumes the lookup returns at least one file for the single key requested. The result
          // is posted back onto the manager thread before any playlist is touched.
          playlist_backend!.GetMediaFiles(new[] { parameters.MediaFileKey!.Value }, playlist_files =>
            Post(() => CreateOrUpdateStorageBackendPlaylist(playlist_backend, playlist_files[0])));
        }
        else
          throw new Exception("PlaylistManager.CreatePlaylistFromParameters failed - bad parameters");
      });
    }

    /// <summary>
    /// Maps the target folder to a streaming service and asks that service to create the playlist
    /// as a media file. Back on the manager thread, it builds the local playlist on success.
    /// cb_result receives the service's result either way, and because
    /// _CreateStorageBackendPlaylist is async void, items may still be resolving when cb_result
    /// runs.
    /// </summary>
    public void CreateStreamingServicePlaylist(PlaylistParameters parameters, Base.ResultCallback<Zalsabex.Broker.Api.Playlist> cb_result)
    {
      var playlist_type = FolderIdToPlaylistType(parameters.PlaylistFolderId);
      if (playlist_type == PlaylistType.Tidal)
      {   
        _state.Tidal.CreateNewPlaylistMediaFile(parameters, (mediafile) =>
        {
          Post(f =>
          {
            if(mediafile.IsSuccess)
            {
              // The service's storage backend id must be set, since Value on a null nullable
              // throws.
              var backend = _state.Storage.GetStorageBackendById(_state.Tidal.StorageBackendId.Value);
              _CreateStorageBackendPlaylist(backend, mediafile.Value);
            }

            cb_result(new Result<Zalsabex.Broker.Api.Playlist>(mediafile));
          });
        });
      }
      else if(playlist_type == PlaylistType.Qobuz)
      {
        _state.Qobuz.CreateNewPlaylistMediaFile(parameters, (mediafile) =>
        {
          Post(f =>
          {
            if (mediafile.IsSuccess)
            {
              var backend = _state.Storage.GetStorageBackendById(_state.Qobuz.StorageBackendId.Value);
              _CreateStorageBackendPlaylist(backend, mediafile.Value);
            }

            cb_result(new Result<Zalsabex.Broker.Api.Playlist>(mediafile));
          });
        });
      }
      else if(playlist_type == PlaylistType.KKBox)
      {
        _state.KKBox.CreateNewPlaylistMediaFile(parameters, (mediafile) =>
        {
          Post(f =>
          {
            if (mediafile.IsSuccess)
            {
              var backend = _state.Storage.GetStorageBackendById(_state.KKBox.StorageBackendId.Value);
              _CreateStorageBackendPlaylist(backend, mediafile.Value);
            }

            cb_result(new Result<Zalsabex.Broker.Api.Playlist>(mediafile));
          });
        });
      }
      else
      {
        // Folders with no streaming mapping get NotImplemented at once, without contacting any
        // service.
        Log.WriteWarning($"Playlist Type {playlist_type} not associated with a known streaming service");
        cb_result(new Result<Zalsabex.Broker.Api.Playlist>(Status.NotImplemented));
      }
    }

    /// <summary>
    /// Removes items by playlist item id on the manager thread; library folder playlists return
    /// before anything is posted. For streaming playlists the removal is also queued for sync, and
    /// an analytics event is reported when the type maps to an analytics name.
    /// </summary>
    public void RemoveItems(Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<Zalsabex.Broker.Api.PlaylistItem> items)
    {
      // Library folder playlists return here without removing anything.
      if (apiplaylist.Type == PlaylistType.LibraryFolder)
        return;

      Post(clientcx =>
      {
        var playlist = (Playlist)apiplaylist;
        var itemids = items.Select(x => x.PlaylistItemId).ToList();
        // Captured before RemoveItems so the sync queue receives the list as it was before
        // removal. This before-list includes only items with a TrackId, while the after-list below
        // falls back to FileKey.
        var trackids = playlist.Items.Where(x => x.TrackId != null).Select(x => TinySooid.Get(x.TrackId!.Value)).ToList();
        // The removed items are kept so their QueryIndex values can be forwarded to the sync
        // queue.
        var removed = playlist.RemoveItems(_library.Env, itemids);
        playlist.SetTimestamp();

        if (playlist.IsStreaming)
        {
          // Passes the earlier ids, then the remaining ids (TrackId, else FileKey, skipping items
          // with neither), then the removed items' query indexes.
          playlist.SyncQueue.QueueRemove(_library.State, trackids, playlist.Items.Select(x => (x.TrackId ?? x.FileKey)).Where(x => x != null).Select(x => TinySooid.Get((long)x!)).ToList(), removed.Select(x => x.QueryIndex).ToList());
        }

        // A null result means the playlist type has no analytics name, so no event is sent.
        var playlisttype = LibraryUtils.PlaylistTypeToAnalytics(playlist.Type);
        if (playlisttype != null)
        {
          var events = EventManager.Instance;
          events.Report(new Zalsabex.Analytics.Event()
          {
            Type = "core.library.playlist.tracks_removed",
            Properties =
            {
              {"playlist_name", playlist.Name},
              {"playlist_type", playlisttype},
              {"playlist_id", playlist.PlaylistId},
              {"playlist_item_removed_count",itemids.Count},
              {"playlist_item_count_after", playlist.ItemCount ?? (PropertyValue)null}
            }
          });
        }
      });
    }

    /// <summary>
    /// Materialises the items once and reports success at once when there is nothing to insert.
    /// Otherwise it passes the playlist, the items and the relative item's id (null when there is
    /// no relative item) to _TranslateTracksAndInsert, together with cb_result.
    /// </summary>
    private void _FinishInsert(Zalsabex.Broker.Api.Playlist apiplaylist, IEnumerable<PlaylistItem> etoinsert, Zalsabex.Broker.Api.InsertionPoint insertionpoint, Zalsabex.Broker.Api.PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result)
    {
      List<PlaylistItem> list = etoinsert.ToList();
      if(list.Count == 0) {
        cb_result(Status.Success);
        return;
      }

      Playlist playlist = (Playlist)apiplaylist;
      long? relative_to_item_id = relative_to_item == null ? (long?)null : relative_to_item.PlaylistItemId;

      _TranslateTracksAndInsert(playlist, list, insertionpoint, relative_to_item_id, cb_result);
    }
  }
}
