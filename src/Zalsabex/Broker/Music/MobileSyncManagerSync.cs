/*
 * Computes incremental sync deltas for a mobile client across playlists, tags, recents,
 * listen-later items and locations. Each method compares the library's current data with the
 * snapshot kept in MobileSyncClientState and fills the matching added/updated/removed lists of
 * MobileSyncResponse. It then overwrites that snapshot so the next call diffs against what was
 * just sent, which means the diff must be computed before the snapshot is replaced. Each method
 * returns true when its part of the response has any entries. The async methods call CheckYield
 * inside their loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Zalsabex.Broker.Api;
using Zalsabex.Broker.Mobile;
using Zalsabex.Logging;

using Base;

namespace Zalsabex.Broker.Music;

public partial class MobileSyncManager : IDisposable
{
    /// <summary>
    /// Playlists are matched by API id. A playlist absent from the snapshot is added, and one whose
    /// Timestamp differs is updated. Ids still left in clientplaylistids after the loop belong to
    /// playlists the client has that the library no longer lists, so they are reported as removed.
    /// </summary>
    internal async Task<bool> SyncPlaylists(MobileSyncClientState clientstate, MobileSyncRequest req,
        MobileSyncResponse response)
    {
        // Working copy of the client's ids; each library playlist found strikes its id, so the
        // leftovers are the deletions.
        var clientplaylistids = clientstate.playlists.Select(x => x.playlistId).ToList();
        var allplaylists = _library.PlaylistManager.AllPlaylists.Select(x => (Playlist)x).ToList();
        foreach (var b in allplaylists)
        {
            var   playlistidstring = b.PlaylistId.SooidToApi();
            var existing = clientstate.playlists.Where(x => x.playlistId == playlistidstring)
                .FirstOrDefault();

            // Runs before the conversion and the timestamp comparison below, so both see the
            // playlist after its pending changes are applied.
            b.ApplyPendingSmartPlaylistChanges();

            var mb = ToMobileSyncPlaylist(b);
            // The focus filter blob is only sent to clients that declare smart playlist support.
            if (req.supportsSmartPlaylists) {
                mb.focusFilterBlob = b.GetFocusBlob();
            }

            if (existing == null)
                response.playlists.added.Add(mb);
            else if (existing.timestamp != b.Timestamp)
                response.playlists.updated.Add(mb);

            // List.Remove drops only the first occurrence, so an id duplicated in the snapshot
            // leaves a copy behind that is then reported as removed.
            clientplaylistids.Remove(playlistidstring);

            await CheckYield();
        }

        // The snapshot is rebuilt from every playlist, unchanged ones included, not just from the
        // ones sent.
        clientstate.playlists = allplaylists.Select(x =>
                new MobileSyncClientStatePlaylist { playlistId = x.PlaylistId.SooidToApi(), timestamp = x.Timestamp })
            .ToList();
        response.playlists.removed.AddAll(clientplaylistids);

        Log.WriteTrace($"        {response.playlists.added.Count} added, {response.playlists.updated.Count} updated, {response.playlists.removed.Count} removed");

        return response.playlists.added.Count + response.playlists.removed.Count + response.playlists.updated.Count > 0;
    }

    /// <summary>
    /// Only available explicit tags are considered. A known tag is resent as updated when force is
    /// set, when its timestamp changed, or when its expansion hash changed even though the
    /// timestamp did not.
    /// </summary>
    async Task<bool> SyncTags(MobileSyncClientState clientstate, MobileSyncResponse response, string language, bool force)
    {
        var clienttagids = clientstate.tags.Select(x => x.tagId).ToList();
        var localDict = LocalizationDict.Instance;

        var allTags = _library.TagManager.Tags
            .Where(x => x.IsAvailable && x.IsExplicit)
            .Select(x => (LibraryExplicitTag)x)
            .ToList();

        // TryAdd keeps the first entry for a duplicated tag id instead of throwing as Add would.
        var existingByTagId = new Dictionary<string, MobileSyncClientStateTag>(clientstate.tags.Count);
        foreach (var t in clientstate.tags)
        {
            existingByTagId.TryAdd(t.tagId, t);
        }

        var newClientStateTags = new List<MobileSyncClientStateTag>(allTags.Count);

        foreach (var tag in allTags)
        {
            // A deleted tag is left out of the new snapshot and its id stays in clienttagids, so
            // the client receives it as removed.
            if (tag.IsDeleted)
                continue;

            var tagIdApi = tag.TagId.SooidToApi();

            var (expansion, expansionHash) = GetOrComputeExpansionCached(tag, tagIdApi);
            existingByTagId.TryGetValue(tagIdApi, out var existing);

            if (existing == null)
                response.tags.added.Add(ToMobileApi(tag, expansion, localDict));
            else if (force || existing.timestamp != tag.Timestamp || existing.expansionHash != expansionHash)
                response.tags.updated.Add(ToMobileApi(tag, expansion, localDict));

            newClientStateTags.Add(new MobileSyncClientStateTag
            {
                tagId = tagIdApi,
                timestamp = tag.Timestamp,
                expansionHash = expansionHash
            });

            clienttagids.Remove(tagIdApi);
            await CheckYield();
        }

        clientstate.tags = newClientStateTags;

        // Evicts cached expansions for tags not in the new snapshot (deleted, unavailable or no
        // longer explicit), keeping the cache limited to current tags. Keys are copied with ToList
        // so the loop does not enumerate the collection it modifies.
        var currentTagIds = new HashSet<string>(newClientStateTags.Select(x => x.tagId));
        foreach (var cachedId in _expansionCache.Keys.ToList())
        {
            if (!currentTagIds.Contains(cachedId))
                _expansionCache.Remove(cachedId);
        }

        response.tags.removed.AddAll(clienttagids);

        Log.WriteTrace($"        {response.tags.added.Count} added, {response.tags.updated.Count} updated, {response.tags.removed.Count} removed");

        return response.tags.added.Count + response.tags.removed.Count + response.tags.updated.Count > 0;
    }

    /// <summary>
    /// Merges the 500 most recently imported visible albums with stored play, radio and search
    /// recents. Those recents must belong to an existing profile, must not be genres, and must
    /// realize to an item whose playlist, if any, is available. The merged list is cut to the
    /// newest 500. Items are compared by id only, so there is no updated list.
    /// </summary>
    bool SyncRecents(MobileSyncClientState clientstate, MobileSyncResponse response, string uiLanguage, bool force, bool supportsShows)
    {
        var sortenv = new SortEnv { Language = uiLanguage };
        var recentAlbums = _library.Index.GetOrderedAlbums(new AlbumImportDateOrdering(sortenv, false))
            .Where(a => !a.IsHidden)
            .Take(500)
            .Select(a => new RecentItem
            {
                DataType = "album",
                Type = "add_to_library",
                Time = a.ImportDate,
                Album = (AlbumLite)a,
                Count = 1,
                ZalsabexMobileRecentId = a.AlbumIdForMobile().TinySooidToApi()
            });
        var profileDb = _library.ProfileDb;
        var recents = profileDb.LoadRecents()
            .Where(x => x.Type == "play" || x.Type == "radio" || x.Type == "search")
            .Where(x => _library.Env.GetProfile(new Sooid(63, x.ProfileId)) != null)
            .Where(x => x.DataType != "genre")
            .Select(x => _library.RealizeRecent(_library.Env.GetProfile(new Sooid(63, x.ProfileId)), x))
            .Where(x => x != null)
            .Where(x => x.Playlist == null || x.Playlist.IsAvailable)
            .Concat(recentAlbums);

        // Clients without show support lose TV-season albums and tracks whose album is a TV
        // season.
        if (!supportsShows)
        {
            recents = recents.Where(x => x.Album == null || x.Album.Type != AlbumType.TvSeason);
            recents = recents.Where(x => x.Track == null || x.Track.Album == null || x.Track.Album.Type != AlbumType.TvSeason);
        }

        // Materializing matters: the loop below assigns ids to these objects, and a lazy query
        // would re-run Select and RealizeRecent on every later enumeration.
        recents = recents.OrderByDescending(x => x.Time)
            .Take(500)
            .ToList();

        foreach (var r in recents)
        {
            // Album entries already carry an id; every other recent gets one derived from its
            // RecentId.
            if (r.ZalsabexMobileRecentId == null)
                r.ZalsabexMobileRecentId = new Sooid(5, r.RecentId).SooidToApi();
        }
        var newIdsList = recents.Select(x => x.ZalsabexMobileRecentId).ToList();

        // A null snapshot counts as empty, so a new client gets every recent as added and nothing
        // removed.
        var oldIds = (clientstate.recentIds ?? []).ToSet();

        // Example: old ids {a,b}, new [b,c]. Normally added is [c] and removed is [a]; with force,
        // added is [b,c] and removed is [a,b].
        if (force)
        {
            response.recents.added = recents.Select(recent =>
                    recent.RecentItemToApi(uiLanguage).ToMessagePack())
                .ToList();
            response.recents.removed = oldIds.ToList();
        }
        else
        {
            response.recents.added = recents.Where(recent => !oldIds.Contains(recent.ZalsabexMobileRecentId))
                .Select(recent => recent.RecentItemToApi(uiLanguage).ToMessagePack()).ToList();
            response.recents.removed = oldIds.Except(newIdsList).ToList();
        }

        Log.WriteTrace($"        {response.recents.added.Count} added");
        Log.WriteTrace($"        {response.recents.removed.Count} removed");

        clientstate.recentIds = newIdsList;

        return response.recents.added.Count + response.recents.removed.Count > 0;
    }

    /// <summary>
    /// Besides diffing items, appends one MobileSyncProfileSettings per account profile with up to
    /// four cover images. Items count only if not cleared, owned by an existing profile, realizable
    /// and accepted by ListenLaterList.
    /// </summary>
    async Task<bool> SyncListenLaterItems(MobileSyncClientState clientstate, MobileSyncRequest req, MobileSyncResponse response)
    {
        var profileDb = _library.ProfileDb;
        var alldata = profileDb.LoadProfileListenLaterData();
        var validitems = alldata.Where(x => x.State != ProfileListenState.Cleared)
            .Where(x => _library.Env.GetProfile(new Sooid(63, x.ProfileId)) != null)
            .Select(x => _library.RealizeListenLaterItem(_library.Env.GetProfile(new Sooid(63, x.ProfileId)), x, true))
            .Where(x => x != null && LibraryApi.ListenLaterList.Accepts(x));
        if (!req.supportsShows)
        {
            validitems = validitems.Where(x => x.Album == null || x.Album.Type != AlbumType.TvSeason);
            validitems = validitems.Where(x => x.Track == null || x.Track.Album == null || x.Track.Album.Type != AlbumType.TvSeason);
        }
        // Materialized because the list is enumerated once per profile and again in the diff loop.
        validitems = validitems.OrderByDescending(x => x.Timestamp).ToList();
        await CheckYield();

        // Working copy of client items; matched entries are struck so the leftovers become
        // removals. Matching uses objectId and profileId, not objectType.
        var clientobjectids = clientstate.listenLaterItems?.Select(x => new ObjectIdProfile { objectId = x.objectId, objectType = x.objectType, profileId = x.profileId }).ToList() ?? [];
        var clientlistenlateritems = new List<MobileSyncClientStateListenLater>();
        await CheckYield();

        // Without an account no profile settings are written, but items are still diffed.
        var profiles = _library.State.Accounts.Account?.Profiles.ToList();
        if (profiles != null)
        {
            foreach (var profile in profiles)
            {
                // Reads alldata, so cleared items and items that failed to realize still count as
                // use.
                var hasUsedListenLater = alldata.Any(x => x.ProfileId == profile.ProfileId.GuidData);

                var unplayed_items = new List<ListenLaterItem>();
                var unplayed_artistonly = new List<ListenLaterItem>();
                var played_items = new List<ListenLaterItem>();
                var played_artistonly = new List<ListenLaterItem>();

                foreach (var item in validitems)
                {
                    if (item.ProfileId != profile.ProfileId) continue;
                    // Image-less items only miss the cover art selection; they are still synced
                    // below. Items in states other than Pending or Played are ignored here too.
                    if (item.Image == null) continue;

                    if (item.State == ListenLaterState.Pending)
                    {
                        if (item.DataType != "performer")
                        {
                            unplayed_items.Add(item);
                        }
                        else
                        {
                            unplayed_artistonly.Add(item);
                        }
                    }
                    else if (item.State == ListenLaterState.Played)
                    {
                        if (item.DataType != "performer")
                        {
                            played_items.Add(item);
                        }
                        else
                        {
                            played_artistonly.Add(item);
                        }
                    }
                    await CheckYield();
                }

                // Order sets priority: unplayed non-performer, played non-performer, unplayed
                // performer, then played performer, each newest first. Example: three unplayed
                // albums sharing one image plus five played ones give that image plus up to three
                // played images.
                var coverartforstockpix = unplayed_items.Concat(played_items).Concat(unplayed_artistonly).Concat(played_artistonly).Select(x => x.Image.ImageToApi()).Distinct().Take(4).ToList();

                var profileData = new MobileSyncProfileSettings
                {
                    profileId = profile.ProfileId.GuidData.ToString(),
                    hasUsedListenLater = hasUsedListenLater,
                    listenLaterImageUris = coverartforstockpix
                };

                response.profileSettings.Add(profileData);
            }
        }

        foreach (var listenLaterItemTemp in validitems)
        {
            var i = ToMobileSyncListenLaterItem(listenLaterItemTemp);
            // An item that fails conversion is neither sent nor kept in the snapshot; if the
            // client had it, it stays in clientobjectids and is reported as removed.
            if (i != null)
            {
                var same = clientstate.listenLaterItems?.FirstOrDefault(x => x.objectId == i.objectId && x.profileId == i.profileId);
                if (same == null) response.listenLaterItems.added.Add(i);
                else if (same.timestamp != listenLaterItemTemp.Timestamp.Ticks) response.listenLaterItems.updated.Add(i);

                var same2 = clientobjectids.FirstOrDefault(x => x.objectId == i.objectId && x.profileId == i.profileId);
                if (same2 != null) clientobjectids.Remove(same2);

                clientlistenlateritems.Add(new MobileSyncClientStateListenLater
                {
                    objectType = i.objectType,
                    objectId = i.objectId,
                    profileId = i.profileId,
                    state = i.status,
                    timestamp = listenLaterItemTemp.Timestamp.Ticks,
                });
            }
            await CheckYield();
        }

        clientstate.listenLaterItems = clientlistenlateritems;
        response.listenLaterItems.removed.AddAll(clientobjectids);

        Log.WriteTrace($"{response.listenLaterItems.added.Count} added, {response.listenLaterItems.updated.Count} updated, {response.listenLaterItems.removed.Count} removed");

        return response.listenLaterItems.added.Count + response.listenLaterItems.removed.Count + response.listenLaterItems.updated.Count > 0;
    }

    /// <summary>
    /// Diffs locations by locationId; a known location is updated when its name, availability or
    /// unavailable reason changed. The name falls back to the configured display path, then to a
    /// fixed label.
    /// </summary>
    bool SyncLocations(MobileSyncClientState clientstate, MobileSyncResponse response)
    {
        // Build current locations list from library state
        var locations = _state.Locations.Locations.Select(loc => loc as Api.Location).Select(loc => new MobileSyncClientStateLocation
        {
            locationId = loc!.LocationId.ToString(),
            name = loc.Name ?? loc.Config?.Location?.DisplayPath ?? "Unnamed Location",
            isAvailable = loc.IsOnline,
            unavailableReason = loc.OfflineReason
        }).ToList();

        // Initialize client state locations if null
        clientstate.locations ??= [];

        // Build lookup for existing locations and IDs
        var existingLookup = clientstate.locations.ToDictionary(loc => loc.locationId, loc => loc);
        var existingIds = clientstate.locations.Select(loc => loc.locationId).ToSet();

        // Compute what's changed
        var addedLocations = locations.Where(loc => !existingIds.Contains(loc.locationId));
        // Snapshot ids with no current location, found by scanning the current list for each id.
        var removedIds = existingIds.Where(id => !locations.Any(loc => loc.locationId == id));
        var updatedLocations = locations.Where(loc => existingIds.Contains(loc.locationId) &&
            (existingLookup[loc.locationId].name != loc.name ||
             existingLookup[loc.locationId].isAvailable != loc.isAvailable ||
             existingLookup[loc.locationId].unavailableReason != loc.unavailableReason));

        // Unlike the other methods, this replaces response.locations outright instead of appending
        // to existing lists.
        response.locations = new MobileSyncLocations
        {
            updated = updatedLocations.Select(loc => new MobileSyncLocation
            {
                locationId = loc.locationId,
                isAvailable = loc.isAvailable,
                name = loc.name,
                unavailableReason = loc.unavailableReason
            }).ToList(),
            added = addedLocations.Select(loc => new MobileSyncLocation
            {
                locationId = loc.locationId,
                isAvailable = loc.isAvailable,
                name = loc.name,
                unavailableReason = loc.unavailableReason
            }).ToList(),
            removed = removedIds.ToList()
        };

        // Logs only when something changed, unlike the other methods.
        if (response.locations.updated.Count + response.locations.added.Count + response.locations.removed.Count > 0)
        {
            Log.WriteTrace($"        {response.locations.added.Count} added, {response.locations.updated.Count} updated, {response.locations.removed.Count} removed");
        }

        // The lazy queries were already materialized by the ToList calls above, so replacing the
        // snapshot now cannot alter the response.
        clientstate.locations = locations;

        return response.locations.added.Count + response.locations.removed.Count + response.locations.updated.Count > 0;
    }
}
