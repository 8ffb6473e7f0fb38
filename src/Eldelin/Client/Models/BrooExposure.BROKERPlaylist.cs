/*
 * Extension methods on the broker's Playlist type, reached through the attributes below and the
 * property_get_, method_ and constmethod_ prefixes on each member. Every operation goes through
 * RootBase.Instance.Broker.Library.Playlists. Each add method chooses one of three paths from the
 * library's capability flags: a unified insert taking a PlaylistInsertionParameters object, a
 * type-specific insert with a callback, or a call with no callback. The first two paths open a
 * sync item before the insert and update it with the same sync id when the result arrives.
 */
using Zendazo;
using Base;
using System;
using System.Linq;
using Zalsabex.Broker.Api;
using System.Collections.Generic;

namespace Eldelin.Client.Models;

// Each ExposeProperty pairs a snake_case name with a Playlist member through nameof, so renaming a
// member breaks the build instead of the pairing; supports_virtual_items_query maps to the V2
// member.
[Extension(typeof(Playlist))]
[ExposeProperty("name", nameof(Playlist.Name))]
[ExposeProperty("tags", nameof(Playlist.Tags))]
[ExposeProperty("type", nameof(Playlist.Type))]
[ExposeProperty("playlist_folder_id", nameof(Playlist.PlaylistFolderId))]
[ExposeProperty("has_unplayable_items", nameof(Playlist.HasUnplayableItems))]
[ExposeProperty("is_export_supported", nameof(Playlist.IsExportSupported))]
[ExposeProperty("contains_library_items", nameof(Playlist.ContainsLibraryItems))]
[ExposeProperty("item_count", nameof(Playlist.ItemCount))]
[ExposeProperty("is_read_only", nameof(Playlist.IsReadOnly))]
[ExposeProperty("is_deletable", nameof(Playlist.IsDeletable))]
[ExposeProperty("is_playable", nameof(Playlist.IsPlayable))]
[ExposeProperty("length_seconds", nameof(Playlist.LengthSeconds))]
[ExposeProperty("images", nameof(Playlist.Images))]
[ExposeProperty("profile", nameof(Playlist.Profile))]
[ExposeProperty("sample_artist_names", nameof(Playlist.SampleArtistNames))]
[ExposeProperty("curated_by", nameof(Playlist.CuratedBy))]
[ExposeProperty("description", nameof(Playlist.Description))]
[ExposeProperty("external_link", nameof(Playlist.ExternalLink))]
[ExposeProperty("genres", nameof(Playlist.Genres))]
[ExposeProperty("improver_helper", nameof(Playlist.ImproverHelper))]
[ExposeProperty("is_improver_active", nameof(Playlist.IsImproverActive))]
[ExposeProperty("album_criteria", nameof(Playlist.AlbumCriteria))]
[ExposeProperty("track_criteria", nameof(Playlist.TrackCriteria))]
[ExposeProperty("supports_virtual_items_query", nameof(Playlist.SupportsVirtualItemsQueryV2))]
public static class brooexposure_BROKERPlaylist
{
    // Substitutes a fixed constant date when the broker has no modification time, so callers
    // always get a DateTime and never have to handle null.
    public static DateTime property_get_modification_time(this Zalsabex.Broker.Api.Playlist playlist)
    {
        if (!playlist.ModificationTime.HasValue)
            return new(2015, 5, 12);
        return playlist.ModificationTime.Value;
    }

    // Walks upward from the playlist's own folder through each parent, so a folder matches whether
    // it holds the playlist directly or is any ancestor. For example, with the playlist in C, C
    // inside B and B inside A, asking about A checks C, then B, then A and returns true. A null
    // folder or a playlist with no folder gives false.
    public static bool constmethod_is_in_hierarchy(this Playlist playlist, PlaylistFolder folder)
    {
        if (folder == null)
            return false;
        // Rebuilt from all folders on every call, mapping each folder id to its parent's id; a
        // top-level folder maps to null.
        var folderLookup = new Dictionary<Sooid, Sooid?>();
        foreach (var f in RootBase.Instance.Broker.Library.Playlists.AllPlaylistFolders)
        {
            folderLookup[f.PlaylistFolderId] = f.Parent?.PlaylistFolderId;
        }
        var id = playlist.PlaylistFolderId;
        while (id != null)
        {
            if (id == folder.PlaylistFolderId)
                return true;
            // A root folder's null parent, or an id missing from the lookup, ends the walk with
            // false.
            if (!folderLookup.TryGetValue(id.Value, out id))
                id = null;
        }
        return false;
    }


    // The delete result's Status string is handed to the callback unchanged.
    public static void method_delete(this Playlist playlist, Action<string> cb)
    {
        RootBase.Instance.Broker.Library.Playlists.Delete(
            playlist,
            result => cb(result.Status));
    }

    // exclude_duplicates is only placed in the parameters object, so only the first path applies
    // it.
    public static void method_add_media(this Playlist playlist, IList<long> ids, bool exclude_duplicates, Action<string> cb)
    {
        if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistInsertionParameters)
        {
            // The sync id produced here is captured by the callback below so that UpdateSyncItem
            // records the result on the same entry, keyed by playlist type.
            Playlists.Instance.InitSyncItem(playlist.Type, out var sync_id);

            var insertion_parameters = new PlaylistInsertionParameters
            {
                ExcludeDuplicates = exclude_duplicates,
                MediaIds = ids,
            };
            RootBase.Instance.Broker.Library.Playlists.InsertMediaUnified(playlist, insertion_parameters, res => {
                Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                cb(res.Status);
            });
        }
        else if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
        {
            Playlists.Instance.InitSyncItem(playlist.Type, out var sync_id);
            RootBase.Instance.Broker.Library.Playlists.InsertMedia(playlist, ids, InsertionPoint.BeforePlaylistEnd, null, res => {
                Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                cb(res.Status);
            });
        }
        else
        {
            // This overload takes no callback, so Success is reported right away, whatever the
            // insert's outcome turns out to be.
            RootBase.Instance.Broker.Library.Playlists.InsertMedia(playlist, ids, InsertionPoint.BeforePlaylistEnd, null);
            cb(Status.Success);
        }
    }

    // Unlike add_media, the result is judged by track count rather than by Status, because a
    // performer can resolve to no tracks.
    public static void method_add_performers(this Playlist playlist, IList<PerformerBase> performers, bool exclude_duplicates, Action<string> cb)
    {
        if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistInsertionParameters)
        {
            Playlists.Instance.InitSyncItem(playlist.Type, out var sync_id);
            var insertion_parameters = new PlaylistInsertionParameters
            {
                ExcludeDuplicates = exclude_duplicates,
                Performers = performers,
            };

            RootBase.Instance.Broker.Library.Playlists.InsertMediaUnified(playlist, insertion_parameters, res => {
                Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                // A null Value makes the lifted comparison false, so a missing result and a count
                // of zero both report "NoTracksAdded".
                cb(res.Value?.TotalTrackCount > 0 ? Status.Success : "NoTracksAdded");
            });
        }
        else if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
        {
            Playlists.Instance.InitSyncItem(playlist.Type, out var sync_id);
            RootBase.Instance.Broker.Library.Playlists.InsertPerformers(playlist, performers, InsertionPoint.BeforePlaylistEnd, null, res => {
                Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                cb(res.Value?.TotalTrackCount > 0 ? Status.Success : "NoTracksAdded");
            });
        }
        else
        {
            RootBase.Instance.Broker.Library.Playlists.InsertPerformers(playlist, performers, InsertionPoint.BeforePlaylistEnd, null);
            cb(Status.Success);
        }
    }

    // Mirrors add_performers: success depends on TotalTrackCount being above zero, and the last
    // path reports Success without waiting.
    public static void method_add_composers(this Playlist playlist, IList<PerformerBase> composers, bool exclude_duplicates, Action<string> cb)
    {
        if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistInsertionParameters)
        {
            Playlists.Instance.InitSyncItem(playlist.Type, out var sync_id);
            var insertion_parameters = new PlaylistInsertionParameters
            {
                ExcludeDuplicates = exclude_duplicates,
                Composers = composers,
            };

            RootBase.Instance.Broker.Library.Playlists.InsertMediaUnified(playlist, insertion_parameters, res => {
                Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                cb(res.Value?.TotalTrackCount > 0 ? Status.Success : "NoTracksAdded");
            });
        }
        else if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
        {
            Playlists.Instance.InitSyncItem(playlist.Type, out var sync_id);
            RootBase.Instance.Broker.Library.Playlists.InsertComposers(playlist, composers, InsertionPoint.BeforePlaylistEnd, null, res => {
                Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                cb(res.Value?.TotalTrackCount > 0 ? Status.Success : "NoTracksAdded");
            });
        }
        else
        {
            RootBase.Instance.Broker.Library.Playlists.InsertComposers(playlist, composers, InsertionPoint.BeforePlaylistEnd, null);
            cb(Status.Success);
        }
    }

    // Reports the broker's Status as add_media does, not a track count.
    public static void method_add_performances(this Playlist playlist, IList<PerformanceBase> performances, bool exclude_duplicates, Action<string> cb)
    {
        if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistInsertionParameters)
        {
            Playlists.Instance.InitSyncItem(playlist.Type, out var sync_id);
            var insertion_parameters = new PlaylistInsertionParameters
            {
                ExcludeDuplicates = exclude_duplicates,
                Performances = performances,
            };

            RootBase.Instance.Broker.Library.Playlists.InsertMediaUnified(playlist, insertion_parameters, res => {
                Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                cb(res.Status);
            });
        }
        else if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
        {
            Playlists.Instance.InitSyncItem(playlist.Type, out var sync_id);
            RootBase.Instance.Broker.Library.Playlists.InsertPerformances(playlist, performances, InsertionPoint.BeforePlaylistEnd, null, res => {
                Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                cb(res.Status);
            });
        }
        else
        {
            RootBase.Instance.Broker.Library.Playlists.InsertPerformances(playlist, performances, InsertionPoint.BeforePlaylistEnd, null);
            cb(Status.Success);
        }
    }

    // The callback may be null here, unlike the other add methods, hence the null-conditional
    // invokes. The profile reaches the broker on the first two paths only.
    public static void method_add_playlists(this Playlist playlist, Profile profile, IList<Playlist> playlists, bool exclude_duplicates, Action<string> cb)
    {
        if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistInsertionParameters)
        {
            Playlists.Instance.InitSyncItem(playlist.Type, out var sync_id);
            var insertion_parameters = new PlaylistInsertionParameters
            {
                ExcludeDuplicates = exclude_duplicates,
                Playlists = playlists,
                Profile = profile,
            };

            RootBase.Instance.Broker.Library.Playlists.InsertMediaUnified(playlist, insertion_parameters,
                res => {
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    cb?.Invoke(res.Status);
                });
            return;
        }
        else if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
        {
            Playlists.Instance.InitSyncItem(playlist.Type, out var sync_id);
            RootBase.Instance.Broker.Library.Playlists.InsertPlaylists(profile, playlist, playlists, InsertionPoint.BeforePlaylistEnd, null, res => {
                Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                cb?.Invoke(res.Status);
            });
            return;
        }

        // The last path passes a null profile and opens no sync item, but unlike the other add
        // methods it still waits for the broker's callback.
        RootBase.Instance.Broker.Library.Playlists.InsertPlaylists(null, playlist, playlists, InsertionPoint.BeforePlaylistEnd, null,
            res => {
                cb?.Invoke(res.Status);
            });
    }

    // Keeps only the album tracks whose MediaNumber equals the disc number, appends them with
    // duplicates allowed and discards the resulting status.
    public static void method_add_disc(this Playlist pl, int disc, Album album)
    {
        pl.method_add_media(album.Tracks.Where(t => t.MediaNumber == disc).Select(x => x.TrackId).ToArray(), false, s => { });
    }

    // The browser is bound to the shared root instance and to this playlist.
    public static PlaylistItemBrowser method_get_item_browser(this Playlist pl) => new PlaylistItemBrowser(RootBase.Instance, pl);

    public static VirtualPlaylistItemBrowser method_get_virtual_item_browser(this Playlist pl) => new(RootBase.Instance, pl);

    // Removal has no callback, so callers get no status back.
    public static void method_remove_items(this Playlist pl, IList<PlaylistItem> items)
    {
        RootBase.Instance.Broker.Library.Playlists.RemoveItems(pl, items);
    }

    // Turns a target index into an insertion point relative to a neighbouring item. Moving to 0
    // begins the playlist and moving to the last index goes before the end. Moving up goes after
    // the item at newidx-1, so moving 3 to 1 lands after item 0. Moving down goes before the item
    // at newidx+1, so moving 1 to 3 lands before item 4, which is index 3 once the item leaves
    // index 1. When newidx equals idx at a middle index, no branch runs and the callback is never
    // called.
    public static void method_move_item(this Playlist pl, PlaylistItemBrowser browser, int idx, int newidx, Action<string> cb)
    {
        if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
        {
            if (newidx == 0)
                RootBase.Instance.Broker.Library.Playlists.MoveItem(pl, browser[idx].Data, InsertionPoint.BeginPlaylist, null, res => cb(res.Status));
            else if (newidx == browser.Count - 1)
                RootBase.Instance.Broker.Library.Playlists.MoveItem(pl, browser[idx].Data, InsertionPoint.BeforePlaylistEnd, null, res => cb(res.Status));
            else if (newidx < idx) //moving up, insert after the prev item
                RootBase.Instance.Broker.Library.Playlists.MoveItem(pl, browser[idx].Data, InsertionPoint.AfterPlaylistItem, browser[newidx - 1].Data, res => cb(res.Status));
            else if (newidx > idx) //moving down, insert before the next item
                RootBase.Instance.Broker.Library.Playlists.MoveItem(pl, browser[idx].Data, InsertionPoint.BeforePlaylistItem, browser[newidx + 1].Data, res => cb(res.Status));
        }
        else
        {
            // Same index mapping, sending the single item as a one-element array to MoveItems.
            if (newidx == 0)
                RootBase.Instance.Broker.Library.Playlists.MoveItems(pl, new[] { browser[idx].Data }, InsertionPoint.BeginPlaylist, null, res => cb(res.Status));
            else if (newidx == browser.Count - 1)
                RootBase.Instance.Broker.Library.Playlists.MoveItems(pl, new[] { browser[idx].Data }, InsertionPoint.BeforePlaylistEnd, null, res => cb(res.Status));
            else if (newidx < idx) //moving up, insert after the prev item
                RootBase.Instance.Broker.Library.Playlists.MoveItems(pl, new[] { browser[idx].Data }, InsertionPoint.AfterPlaylistItem, browser[newidx - 1].Data, res => cb(res.Status));
            else if (newidx > idx) //moving down, insert before the next item
                RootBase.Instance.Broker.Library.Playlists.MoveItems(pl, new[] { browser[idx].Data }, InsertionPoint.BeforePlaylistItem, browser[newidx + 1].Data, res => cb(res.Status));
        }
    }

    // The items are appended at the end of the target playlist, and no status is returned.
    public static void method_move_items_to(this Playlist pl, Playlist to, IEnumerable<PlaylistItem> items)
    {
        RootBase.Instance.Broker.Library.Playlists.MoveItemsFromPlaylist(pl, to, items, InsertionPoint.BeforePlaylistEnd, null);
    }

    // Returns a display name for the three streaming playlist types and null for every other type.
    public static string property_get_streaming_service_name(this Playlist pl)
    {
        switch (pl.Type)
        {
            case PlaylistType.Tidal:
                return "TIDAL";

            case PlaylistType.Qobuz:
                return "Qobuz";

            case PlaylistType.Kkbox:
                return "KKBOX";

            default:
                return null;
        }
    }

    public static PlaylistFolder property_get_playlist_folder(this Playlist pl)
    {
        // Returns null when the library does not support playlist parameters; otherwise finds the
        // folder whose id equals the playlist's, or null when none matches.
        if (!RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters || RootBase.Instance?.Broker?.Library?.Playlists == null)
            return null;

        return RootBase.Instance.Broker.Library.Playlists.AllPlaylistFolders.FirstOrDefault(f => f.PlaylistFolderId == pl.PlaylistFolderId);
    }

    // Wraps the playlist's track criteria in a focus object, or returns null when there are none.
    public static TrackFocus method_get_track_focus(this Playlist pl)
    {
        if (pl.TrackCriteria != null)
            return new TrackFocus(pl.TrackCriteria);
        return null;
    }

    // Same as the track focus, built from the album criteria.
    public static AlbumFocus method_get_album_focus(this Playlist pl)
    {
        if (pl.AlbumCriteria != null)
            return new AlbumFocus(pl.AlbumCriteria);
        return null;
    }
}
