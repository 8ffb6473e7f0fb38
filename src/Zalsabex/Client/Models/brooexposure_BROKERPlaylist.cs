/*
 * Static functions that each take a Playlist (or, for one of them, a playlist and a folder) as
 * their first argument, and read or change it through the broker's playlist library at
 * RootBase.Instance.Broker.Library.Playlists. The add methods pick one of three paths from
 * capability flags. With SupportsPlaylistInsertionParameters, one InsertMediaUnified call takes a
 * PlaylistInsertionParameters. With only SupportsPlaylistParameters, a type-specific insert call
 * takes a completion callback. Otherwise the request goes out without waiting for its result. On
 * the first two paths, Playlists.Instance.InitSyncItem hands out a Guid before the request, and
 * that same Guid goes back to UpdateSyncItem with the result, so the two calls must stay paired.
 * Results come back to callers as status strings through the cb argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zendazo;
using Zalsabex.Client.Models;
using Zalsabex.Broker.Api;
using Base;

namespace Zalsabex.Client.Models
{
    [ExposeProperty("name", "Name")]
    [ExposeProperty("tags", "Tags")]
    [ExposeProperty("type", "Type")]
    [ExposeProperty("playlist_folder_id", "PlaylistFolderId")]
    [ExposeProperty("has_unplayable_items", "HasUnplayableItems")]
    [ExposeProperty("is_export_supported", "IsExportSupported")]
    [ExposeProperty("contains_library_items", "ContainsLibraryItems")]
    [ExposeProperty("item_count", "ItemCount")]
    [ExposeProperty("is_read_only", "IsReadOnly")]
    [ExposeProperty("is_deletable", "IsDeletable")]
    [ExposeProperty("is_playable", "IsPlayable")]
    [ExposeProperty("length_seconds", "LengthSeconds")]
    [ExposeProperty("images", "Images")]
    [ExposeProperty("profile", "Profile")]
    [ExposeProperty("sample_artist_names", "SampleArtistNames")]
    [ExposeProperty("curated_by", "CuratedBy")]
    [ExposeProperty("description", "Description")]
    [ExposeProperty("external_link", "ExternalLink")]
    [ExposeProperty("genres", "Genres")]
    [ExposeProperty("improver_helper", "ImproverHelper")]
    [ExposeProperty("is_improver_active", "IsImproverActive")]
    [ExposeProperty("album_criteria", "AlbumCriteria")]
    [ExposeProperty("track_criteria", "TrackCriteria")]
    [ExposeProperty("supports_virtual_items_query", "SupportsVirtualItemsQueryV2")]
    [Extension(typeof(Playlist))]
    public static class brooexposure_BROKERPlaylist
    {
        /// <summary>
        /// Returns null for a null playlist, and also when the broker chain is missing or does not
        /// report cover support. The null-propagating chain yields a bool?, so the != true test
        /// covers both null and false.
        /// </summary>
        public static Image property_get_cover_image(Playlist playlist)
        {
            if (playlist == null) return null;
            var supported = RootBase.Instance.Broker?.Library?.Playlists?.SupportsPlaylistCoverImages;
            if (supported != true) return null;
            return playlist.CoverImage;
        }

        /// <summary>
        /// Is true only when property_get_cover_image returns non-null, so it also goes through the
        /// broker's cover-support check.
        /// </summary>
        public static bool property_get_has_custom_cover(Playlist playlist)
        {
            return property_get_cover_image(playlist) != null;
        }

        public static DateTime property_get_modification_time(Playlist playlist)
        {
            // ModificationTime is nullable, and a fixed fallback date stands in when it is absent,
            // so callers always get a DateTime. A null playlist throws here, because nothing
            // checks for it.
            return playlist.ModificationTime ?? new DateTime(2015, 5, 12);
        }

        /// <summary>
        /// Is true when the playlist sits in the given folder or in any folder below it. A playlist
        /// directly in the folder also counts. A null folder gives false.
        /// </summary>
        public static Boolean constmethod_is_in_hierarchy(Playlist playlist, PlaylistFolder folder)
        {
            if (folder == null) return false;
            // Builds a map from each folder id to its parent's id, with null for a top-level
            // folder. The map is rebuilt from AllPlaylistFolders on every call, and if an id
            // repeats, the later folder's entry wins.
            Dictionary<Sooid, Sooid?> parentLookup = new Dictionary<Sooid, Sooid?>();
            foreach (var f in RootBase.Instance.Broker.Library.Playlists.AllPlaylistFolders)
                parentLookup[f.PlaylistFolderId] = f.Parent?.PlaylistFolderId;

            // Walks upward from the playlist's folder. Example: the playlist is in C, C's parent
            // is B, B's parent is A, and the query is for A. The walk checks C (no match), looks
            // up B, then looks up A and returns true. A playlist with no folder id skips the loop
            // and gives false.
            Sooid? p = playlist.PlaylistFolderId;
            while (p != null)
            {
                if (p == folder.PlaylistFolderId) return true;
                // A folder id that is missing from the map ends the walk, and the method returns
                // false.
                if (!parentLookup.TryGetValue(p.Value, out var p2))
                    p = null;
                else
                    p = p2;
            }
            return false;
        }

        public static void method_delete(Playlist playlist, Action<String> cb)
        {
            // Forwards only the result's Status string to cb.
            RootBase.Instance.Broker.Library.Playlists.Delete(playlist, result =>
            {
                cb(result.Status);
            });
        }

        public static void method_add_media(Playlist playlist, IList<Int64> ids, Boolean exclude_duplicates, Action<String> cb)
        {
            // The newest capability is checked first, so a broker that supports both flags always
            // takes the unified-parameters path.
            if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistInsertionParameters)
            {
                Guid sync_id;
                // Opens a sync item keyed by the playlist type. The Guid it returns is captured by
                // the callback below so that the same item is updated once the insert completes.
                Playlists.Instance.InitSyncItem(playlist.Type, out sync_id);

                PlaylistInsertionParameters parameters = new PlaylistInsertionParameters() { ExcludeDuplicates = exclude_duplicates, MediaIds = ids };
                RootBase.Instance.Broker.Library.Playlists.InsertMediaUnified(playlist, parameters, res =>
                {
                    // Updates the sync item before invoking cb, so the sync state is current when
                    // the caller hears the status.
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    cb(res.Status);
                });
                return;
            }
            else if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
            {
                Guid sync_id;
                Playlists.Instance.InitSyncItem(playlist.Type, out sync_id);

                RootBase.Instance.Broker.Library.Playlists.InsertMedia(playlist, ids, InsertionPoint.End, null, res =>
                {
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    cb(res.Status);
                });
                return;
            }

            // The oldest path takes no completion callback. cb gets Success straight away,
            // whatever the insert's real outcome.
            RootBase.Instance.Broker.Library.Playlists.InsertMedia(playlist, ids, InsertionPoint.End, null);
            cb(Status.Success);
            return;
        }

        public static void method_add_performers(Playlist playlist, IList<PerformerBase> performers, Boolean exclude_duplicates, Action<String> cb)
        {
            if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistInsertionParameters)
            {
                Guid sync_id;
                Playlists.Instance.InitSyncItem(playlist.Type, out sync_id);

                PlaylistInsertionParameters parameters = new PlaylistInsertionParameters() { ExcludeDuplicates = exclude_duplicates, Performers = performers };
                RootBase.Instance.Broker.Library.Playlists.InsertMediaUnified(playlist, parameters, res =>
                {
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    // The status comes from the track count, not from res.Status. A null Value or
                    // a TotalTrackCount of 0 makes the comparison false, which yields
                    // "NoTracksAdded" even when the request itself succeeded.
                    var status = res.Value?.TotalTrackCount > 0 ? (string)Status.Success : "NoTracksAdded";
                    cb(status);
                });
                return;
            }
            else if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
            {
                Guid sync_id;
                Playlists.Instance.InitSyncItem(playlist.Type, out sync_id);
                RootBase.Instance.Broker.Library.Playlists.InsertPerformers(playlist, performers, InsertionPoint.End, null, res =>
                {
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    var status = res.Value?.TotalTrackCount > 0 ? (string)Status.Success : "NoTracksAdded";
                    cb(status);
                });
                return;
            }

            // As with media, cb reports Success without waiting for the insert.
            RootBase.Instance.Broker.Library.Playlists.InsertPerformers(playlist, performers, InsertionPoint.End, null);
            cb(Status.Success);
            return;
        }

        /// <summary>
        /// Follows the same three paths as method_add_performers, with the same track-count-based
        /// status, but passes the list as Composers or calls InsertComposers.
        /// </summary>
        public static void method_add_composers(Playlist playlist, IList<PerformerBase> composers, Boolean exclude_duplicates, Action<String> cb)
        {
            if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistInsertionParameters)
            {
                Guid sync_id;
                Playlists.Instance.InitSyncItem(playlist.Type, out sync_id);

                PlaylistInsertionParameters parameters = new PlaylistInsertionParameters() { ExcludeDuplicates = exclude_duplicates, Composers = composers };
                RootBase.Instance.Broker.Library.Playlists.InsertMediaUnified(playlist, parameters, res =>
                {
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    var status = res.Value?.TotalTrackCount > 0 ? (string)Status.Success : "NoTracksAdded";
                    cb(status);
                });
                return;
            }
            else if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
            {
                Guid sync_id;
                Playlists.Instance.InitSyncItem(playlist.Type, out sync_id);
                RootBase.Instance.Broker.Library.Playlists.InsertComposers(playlist, composers, InsertionPoint.End, null, res =>
                {
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    var status = res.Value?.TotalTrackCount > 0 ? (string)Status.Success : "NoTracksAdded";
                    cb(status);
                });
                return;
            }

            RootBase.Instance.Broker.Library.Playlists.InsertComposers(playlist, composers, InsertionPoint.End, null);
            cb(Status.Success);
            return;
        }

        /// <summary>
        /// Follows method_add_media's shape: res.Status is passed through unchanged, and the oldest
        /// path reports Success at once.
        /// </summary>
        public static void method_add_performances(Playlist playlist, IList<PerformanceBase> performances, Boolean exclude_duplicates, Action<String> cb)
        {
            if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistInsertionParameters)
            {
                Guid sync_id;
                Playlists.Instance.InitSyncItem(playlist.Type, out sync_id);

                PlaylistInsertionParameters parameters = new PlaylistInsertionParameters() { ExcludeDuplicates = exclude_duplicates, Performances = performances };
                RootBase.Instance.Broker.Library.Playlists.InsertMediaUnified(playlist, parameters, res =>
                {
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    cb(res.Status);
                });
                return;
            }
            else if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
            {
                Guid sync_id;
                Playlists.Instance.InitSyncItem(playlist.Type, out sync_id);
                RootBase.Instance.Broker.Library.Playlists.InsertPerformances(playlist, performances, InsertionPoint.End, null, res =>
                {
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    cb(res.Status);
                });
                return;
            }

            RootBase.Instance.Broker.Library.Playlists.InsertPerformances(playlist, performances, InsertionPoint.End, null);
            cb(Status.Success);
            return;
        }

        /// <summary>
        /// Unlike the other add methods, this one allows a null cb, which is checked before each
        /// invocation.
        /// </summary>
        public static void method_add_playlists(Playlist playlist, Profile profile, IList<Playlist> playlists, Boolean exclude_duplicates, Action<String> cb)
        {
            if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistInsertionParameters)
            {
                Guid sync_id;
                Playlists.Instance.InitSyncItem(playlist.Type, out sync_id);

                PlaylistInsertionParameters parameters = new PlaylistInsertionParameters() { ExcludeDuplicates = exclude_duplicates, Playlists = playlists, Profile = profile };
                RootBase.Instance.Broker.Library.Playlists.InsertMediaUnified(playlist, parameters, res =>
                {
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    if (cb != null)
                    {
                        cb(res.Status);
                    }
                });
                return;
            }
            else if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
            {
                Guid sync_id;
                Playlists.Instance.InitSyncItem(playlist.Type, out sync_id);

                // On this path the profile comes before the target playlist in the argument order.
                RootBase.Instance.Broker.Library.Playlists.InsertPlaylists(profile, playlist, playlists, InsertionPoint.End, null, res =>
                {
                    Playlists.Instance.UpdateSyncItem(playlist.Type, sync_id, res);

                    if (cb != null)
                    {
                        cb(res.Status);
                    }
                });
                return;
            }

            // The oldest path passes a null profile and still waits for the result through a
            // callback, but it opens no sync item.
            RootBase.Instance.Broker.Library.Playlists.InsertPlaylists(null, playlist, playlists, InsertionPoint.End, null, res =>
            {
                if (cb != null)
                {
                    cb(res.Status);
                }
            });
            return;
        }

        public static void method_add_disc(Playlist pl, Int32 disc, Album album)
        {
            // Keeps only the tracks whose MediaNumber equals disc. For example, for disc 2 of an
            // album with tracks on discs 1 and 2, only disc 2's track ids go through. Duplicates
            // are not excluded, and the no-op callback discards the status.
            method_add_media(pl, album.Tracks.Where(t => (t.MediaNumber == disc)).Select(x => x.TrackId).ToArray(), false, s => { });
        }

        public static PlaylistItemBrowser method_get_item_browser(Playlist pl)
        {
            // Each call creates a new browser bound to RootBase.Instance. Nothing is cached.
            return new PlaylistItemBrowser(RootBase.Instance, pl);
        }

        public static VirtualPlaylistItemBrowser method_get_virtual_item_browser(Playlist pl)
        {
            return new VirtualPlaylistItemBrowser(RootBase.Instance, pl);
        }

        public static void method_remove_items(Playlist pl, IList<PlaylistItem> items)
        {
            // Has no callback, so the caller gets no completion or status.
            RootBase.Instance.Broker.Library.Playlists.RemoveItems(pl, items);
        }

        /// <summary>
        /// newidx 0 maps to Front and the last index maps to Back. Any other target is expressed
        /// relative to the entry currently at newidx.
        /// </summary>
        public static void method_move_item(Playlist pl, PlaylistItemBrowser browser, Int32 idx, Int32 newidx, Action<String> cb)
        {
            // The two branches differ only in the call they make: MoveItem with a single item when
            // playlist parameters are supported, MoveItems with a one-element array otherwise.
            // Both read browser[idx] and browser[newidx], so both indices must be valid for the
            // browser.
            if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters)
            {
                // The endpoint checks come before the idx comparison. For example, idx 0 with
                // newidx 0 still sends a Beginning request instead of short-circuiting.
                if (newidx == 0)
                {
                    RootBase.Instance.Broker.Library.Playlists.MoveItem(pl, browser[idx].Data, InsertionPoint.Beginning, null, res => { cb(res.Status); });
                }
                else if (newidx == (browser.Count - 1))
                {
                    // Example: with Count 5, a newidx of 4 moves the item to End and does not
                    // reference the entry at index 4.
                    RootBase.Instance.Broker.Library.Playlists.MoveItem(pl, browser[idx].Data, InsertionPoint.End, null, res => { cb(res.Status); });
                }
                else
                {
                    // When newidx equals idx, no move request is sent and cb gets Success.
                    if (newidx < idx)
                        RootBase.Instance.Broker.Library.Playlists.MoveItem(pl, browser[idx].Data, InsertionPoint.Before, browser[newidx].Data, res => { cb(res.Status); });
                    else if (newidx > idx)
                        RootBase.Instance.Broker.Library.Playlists.MoveItem(pl, browser[idx].Data, InsertionPoint.After, browser[newidx].Data, res => { cb(res.Status); });
                    else
                        cb(Status.Success);
                }
            }
            else
            {
                if (newidx == 0)
                {
                    RootBase.Instance.Broker.Library.Playlists.MoveItems(pl, new[] { browser[idx].Data }, InsertionPoint.Beginning, null, res => { cb(res.Status); });
                }
                else if (newidx == (browser.Count - 1))
                {
                    RootBase.Instance.Broker.Library.Playlists.MoveItems(pl, new[] { browser[idx].Data }, InsertionPoint.End, null, res => { cb(res.Status); });
                }
                else
                {
                    if (newidx < idx)
                        RootBase.Instance.Broker.Library.Playlists.MoveItems(pl, new[] { browser[idx].Data }, InsertionPoint.Before, browser[newidx].Data, res => { cb(res.Status); });
                    else if (newidx > idx)
                        RootBase.Instance.Broker.Library.Playlists.MoveItems(pl, new[] { browser[idx].Data }, InsertionPoint.After, browser[newidx].Data, res => { cb(res.Status); });
                    else
                        cb(Status.Success);
                }
            }
        }

        public static void method_move_items_to(Playlist pl, Playlist to, IEnumerable<PlaylistItem> items)
        {
            // Appends the items to the end of the target playlist, with no callback or status.
            RootBase.Instance.Broker.Library.Playlists.MoveItemsFromPlaylist(pl, to, items, InsertionPoint.End, null);
        }

        public static String property_get_streaming_service_name(Playlist pl)
        {
            // Only these three playlist types have a display name. Every other type returns null.
            switch (pl.Type)
            {
                case PlaylistType.Tidal: return "TIDAL";
                case PlaylistType.Qobuz: return "Qobuz";
                case PlaylistType.KKBox: return "KKBOX";
                default: return null;
            }
        }

        public static PlaylistFolder property_get_playlist_folder(Playlist pl)
        {
            // Returns null when the broker chain is missing or lacks playlist-parameter support.
            // This way the folder lookup below runs only when folders are available.
            if (RootBase.Instance?.Broker?.Library?.Playlists == null) return null;
            if (!RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistParameters) return null;
            // Also returns null when no folder's id matches, which includes a playlist whose
            // folder id is null.
            return RootBase.Instance.Broker.Library.Playlists.AllPlaylistFolders.FirstOrDefault(f => f.PlaylistFolderId == pl.PlaylistFolderId);
        }

        public static TrackFocus method_get_track_focus(Playlist pl)
        {
            // Wraps the criteria in a new TrackFocus on each call, and returns null when the
            // playlist has no track criteria.
            if (pl.TrackCriteria != null)
                return new TrackFocus(pl.TrackCriteria);
            else
                return null;
        }

        public static AlbumFocus method_get_album_focus(Playlist pl)
        {
            // Wraps the criteria in a new AlbumFocus on each call, and returns null when the
            // playlist has no album criteria.
            if (pl.AlbumCriteria != null)
                return new AlbumFocus(pl.AlbumCriteria);
            else
                return null;
        }
    }
}
