/*
 * Works out what changed between the library's current state and the snapshot a mobile client last
 * received, and fills the added, updated and removed lists of a sync response for profiles,
 * playlist folders, playlists, tags, recents, listen-later items and locations. Each of these Sync
 * methods compares the stored MobileSyncClientState with live data and writes the differences into
 * the response. It then overwrites its part of the client state with the current data, so the next
 * call diffs against what was just sent, and it returns true when any of its lists is non-empty.
 * Two methods apply changes sent by the client to the library instead: a recent-activity report
 * and a tag deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Broker.Mobile;

namespace Eldelin.Broker.Music
{
    public partial class MobileSyncManager : IDisposable
    {
        /// <summary>
        /// Applies one client-reported recent activity to the library. The timestamp is converted
        /// to UTC, and the objectType string selects which named ReportRecent argument carries the
        /// object's id while all the others stay null. An objectType not listed in the switch
        /// matches no case, so nothing is reported.
        /// </summary>
        void SyncRecentMutation(RecentMutation mutation)
        {
            // A null profileId gives a null Sooid here, and the profid!.Value calls below then
            // throw InvalidOperationException, so every handled mutation must carry a profile id.
            var profid = GetProfileId(mutation.profileId);
            // DateTimeOffset.Parse keeps any offset in the string, and UtcDateTime shifts it:
            // 10:00+02:00 becomes 08:00 UTC. A malformed timestamp throws FormatException before
            // anything is reported.
            var time = DateTimeOffset.Parse(mutation.timestamp).UtcDateTime;

            Log.WriteTrace($"        syncing recent {mutation.type} for {mutation.objectType} {mutation.objectId}");

            switch (mutation.objectType)
            {
                // Album, track, composition and artist ids are decoded with TinySooidFromApi,
                // while tag, playlist, mix and station ids below go through SooidFromApi; the
                // decoder has to match the id form the client sends for each type.
                case "album":
                    _library.LibraryApi.ReportRecent(profid!.Value, mutation.type, null, null, null, null, null, null, null, null, null,
                        album: mutation.objectId.TinySooidFromApi(),
                        track: null, composition: null, artist: null, genre: null, text: null, tag: null, playlist: null, mix: null, station: null, adjusting: null, time: time);
                    break;
                case "track":
                    _library.LibraryApi.ReportRecent(profid!.Value, mutation.type, null, null, null, null, null, null, null, null, null,
                        album: null,
                        track: mutation.objectId.TinySooidFromApi(), composition: null, artist: null, genre: null, text: null, tag: null, playlist: null, mix: null, station: null, adjusting: null, time: time);
                    break;
                case "composition":
                    _library.LibraryApi.ReportRecent(profid!.Value, mutation.type, null, null, null, null, null, null, null, null, null,
                        album: null, track: null,
                        composition: mutation.objectId.TinySooidFromApi(), artist: null, genre: null, text: null, tag: null, playlist: null, mix: null, station: null, adjusting: null, time: time);
                    break;
                case "artist":
                    _library.LibraryApi.ReportRecent(profid!.Value, mutation.type, null, null, null, null, null, null, null, null, null,
                        album: null, track: null, composition: null,
                        artist: mutation.objectId.TinySooidFromApi(), genre: null, text: null, tag: null, playlist: null, mix: null, station: null, adjusting: null, time: time);
                    break;
                case "genre":
                    _library.LibraryApi.ReportRecent(profid!.Value, mutation.type, null, null, null, null, null, null, null, null, null,
                        album: null, track: null, composition: null, artist: null,
                        genre: mutation.objectId, text: null, tag: null, playlist: null, mix: null, station: null, adjusting: null, time: time);
                    break;
                case "text":
                    _library.LibraryApi.ReportRecent(profid!.Value, mutation.type, null, null, null, null, null, null, null, null, null,
                        album: null, track: null, composition: null, artist: null, genre: null,
                        text: mutation.text, tag: null, playlist: null, mix: null, station: null, adjusting: null, time: time);
                    break;
                case "tag":
                    _library.LibraryApi.ReportRecent(profid!.Value, mutation.type, null, null, null, null, null, null, null, null, null,
                        album: null, track: null, composition: null, artist: null, tag: mutation.objectId.SooidFromApi(), genre: null, text: null, playlist: null, mix: null, station: null, adjusting: null, time: time);
                    break;
                case "playlist":
                    _library.LibraryApi.ReportRecent(profid!.Value, mutation.type, null, null, null, null, null, null, null, null, null,
                        album: null, track: null, composition: null, artist: null, tag: null, genre: null, playlist: mutation.objectId.SooidFromApi(), text: null, mix: null, station: null, adjusting: null, time: time);
                    break;
                case "mix":
                    _library.LibraryApi.ReportRecent(profid!.Value, mutation.type, null, null, null, null, null, null, null, null, null,
                        album: null, track: null, composition: null, artist: null, tag: null, genre: null, playlist: null, text: null, mix: mutation.objectId.SooidFromApi(), station: null, adjusting: null, time: time);
                    break;
                case "station":
                    _library.LibraryApi.ReportRecent(profid!.Value, mutation.type, null, null, null, null, null, null, null, null, null,
                        album: null, track: null, composition: null, artist: null, tag: null, genre: null, playlist: null, text: null, mix: null, station: mutation.objectId.SooidFromApi(), adjusting: null, time: time);
                    break;
            }
        }

        /// <summary>
        /// Deletes a tag the client removed. If the decoded id does not resolve to a local tag, the
        /// mutation is ignored without error. The callback passed to Delete does nothing.
        /// </summary>
        void SyncDeleteTagMutation(DeleteTagMutation mutation)
        {
            Log.WriteTrace("    syncing delete tag mutation for " + mutation.tagId);
            var tagId = mutation.tagId.SooidFromApi();

            if (_library.TagManager.TryGetTag(tagId, out var tag))
            {
                _library.TagManager.Delete(new[] { tag }, _ => { });
            }
        }

        /// <summary>
        /// Turns a client profile id into a Sooid of Type.None wrapping the parsed GUID; null in
        /// gives null out, and a string that is not a GUID makes Guid.Parse throw FormatException.
        /// </summary>
        Eldelin.Sooid? GetProfileId(string? profileId)
        {
            return profileId != null ? new Eldelin.Sooid(Eldelin.Sooid.Type.None, Guid.Parse(profileId)) : null;
        }

        /// <summary>
        /// Builds the same Type.None Sooid as GetProfileId and resolves it through the environment;
        /// a null profileId passes a null id to GetProfile.
        /// </summary>
        Profile? GetProfile(string? profileId)
        {
            Eldelin.Sooid? profileAccountId = profileId != null ? new Eldelin.Sooid(Eldelin.Sooid.Type.None, Guid.Parse(profileId)) : null;
            return _library.Env.GetProfile(profileAccountId);
        }

        /// <summary>
        /// Diffs account profiles against the client's list by GUID string. Every client id starts
        /// in localProfileIds and each id still on the account is struck out, so the ids left over
        /// are reported as removed. For example, client {A, B} against account {A renamed, C} gives
        /// updated A, added C and removed B.
        /// </summary>
        bool SyncProfiles(MobileSyncClientState clientstate, MobileSyncResponse response)
        {
            var profiles = _state.Accounts.Account.Profiles;
            var localProfileIds = clientstate.profiles.Select(x => x.profileId).ToList();

            foreach (var profile in profiles)
            {
                var profileidstring = profile.ProfileId.GuidData.ToString();
                // Matching compares the profile GUID's ToString() text with the client's string
                // exactly, so both must use the same formatting.
                var existingProfile = clientstate.profiles.Where(x => x.profileId == profileidstring).FirstOrDefault();

                if (existingProfile == null)
                {
                    response.profiles.added.Add(profile.ToApi());
                }
                else if (existingProfile.name != profile.Name || existingProfile.imageUri != profile.Image.ToApi())
                {
                    response.profiles.updated.Add(profile.ToApi());
                }

                localProfileIds.Remove(profileidstring);
            }

            // The snapshot is replaced only after the comparison above has read the old one.
            clientstate.profiles = profiles.Select(x => x.ToApi()).ToList();

            response.profiles.removed.AddAll(localProfileIds);

            Log.WriteTrace($"        {response.profiles.added.Count()} added, {response.profiles.updated.Count()} updated, {response.profiles.removed.Count()} removed");

            return response.profiles.added.Count() + response.profiles.removed.Count() + response.profiles.updated.Count() > 0;
        }

        /// <summary>
        /// Diffs playlist folders. The folder tree is first flattened into a map by id, and then
        /// each folder the client saved is looked up in it. Saved folders that still exist are
        /// checked for a name or modified-time change, and saved ids that are not found are
        /// reported as removed.
        /// </summary>
        async Task<bool> SyncPlaylistFolders(MobileSyncClientState clientstate, MobileSyncResponse response)
        {
            var folders = await _library.PlaylistManager.GetFolders();
            var localPlaylistFolderIds = clientstate.playlistFolders.Select(x => x.mobileFolderId.SooidFromApi()).ToHashSet();

            var items = new Dictionary<Eldelin.Sooid, PlaylistFolderApi>();
            // Depth-first walk using an explicit stack. TryAdd fails for an id already seen, and
            // in that case the folder's children are not pushed again, so a folder reachable twice
            // is visited once and the loop ends even if the tree repeats an id.
            var toVisit = new Stack<PlaylistFolderApi>(folders.Folders);
            while (toVisit.TryPop(out var item))
            {
                if (items.TryAdd(item.Id, item))
                {
                    foreach (var subitem in item.Children)
                        toVisit.Push(subitem);
                }
            }

            foreach (var savedFolder in clientstate.playlistFolders)
            {
                if (items.TryGetValue(savedFolder.mobileFolderId.SooidFromApi(), out var currFolder))
                {
                    // The saved modifiedTime string is parsed back with DateTime.Parse and must
                    // equal the library's value exactly; any difference in the round-tripped value
                    // counts as an update.
                    if (currFolder.Name != savedFolder.name || currFolder.ModifiedTime != DateTime.Parse(savedFolder.modifiedTime))
                        response.playlistfolders.updated.Add(currFolder.ToApi());
                    // Removing the id of each folder that still exists leaves only vanished
                    // folders in localPlaylistFolderIds for the removal loop below.
                    localPlaylistFolderIds.Remove(currFolder.Id);
                }
            }

            // The new snapshot is built from the top-level folders only, and any ToClientState
            // result that is not a MobileSyncClientStatePlaylistFolder is dropped by OfType.
            clientstate.playlistFolders = folders.Folders.Select(x => x.ToClientState()).OfType<MobileSyncClientStatePlaylistFolder>().ToList();

            foreach (var each in localPlaylistFolderIds)
                response.playlistfolders.removed.Add(each.ToApi());

            Log.WriteTrace($"playlistFolders: {response.playlistfolders.added.Count()} added, {response.playlistfolders.updated.Count()} updated, {response.playlistfolders.removed.Count()} removed");

            return response.playlistfolders.added.Count() + response.playlistfolders.removed.Count() + response.playlistfolders.updated.Count() > 0;
        }

        async Task<bool> SyncPlaylists(MobileSyncClientState clientstate, MobileSyncRequest req, MobileSyncResponse response)
        {
            // When the client asks for all playlists, GetPlaylists is called with false and
            // PlaylistTypes.UserPlaylists; otherwise it is called with true and no type filter. A
            // null getAllPlaylists counts as not asking.
            var playlistsIds = await _library.PlaylistManager.GetPlaylists(req.getAllPlaylists == true ? false : true, req.getAllPlaylists == true ? PlaylistTypes.UserPlaylists : null);
            var localPlaylistIds = clientstate.playlists.Select(x => x.mobileId.SooidFromApi()).ToHashSet();

            foreach (var savedPlaylist in clientstate.playlists)
            {
                // Each saved playlist is resolved again by id; one that no longer resolves to a
                // PlaylistApi stays in localPlaylistIds and is reported as removed.
                if (_library.GetPlaylistApi(savedPlaylist.mobileId.SooidFromApi()) is PlaylistApi currPlaylist)
                {
                    // A playlist counts as updated if its name, image URI, modified time or
                    // availability differs from the saved copy.
                    if (currPlaylist.Name != savedPlaylist.name || currPlaylist.Image.ToApi() != savedPlaylist.imageUri ||
                        currPlaylist.ModifiedTime != DateTime.Parse(savedPlaylist.modifiedTime) ||
                        currPlaylist.IsAvailable != savedPlaylist.isAvailable)
                        response.playlists.updated.Add(currPlaylist.ToApi());
                    localPlaylistIds.Remove(currPlaylist.Id);
                }
            }

            // Only playlists whose Child is null go into the new snapshot, and ToClientState
            // results of another type are dropped.
            clientstate.playlists = playlistsIds.Where(x => x.Child == null).Select(x => x.ToClientState()).OfType<MobileSyncClientStatePlaylist>().ToList();

            foreach (var each in localPlaylistIds)
                response.playlists.removed.Add(each.ToApi());

            Log.WriteTrace($"playlists: {response.playlists.added.Count()} added, {response.playlists.updated.Count()} updated, {response.playlists.removed.Count()} removed");

            return response.playlists.added.Count() + response.playlists.removed.Count() + response.playlists.updated.Count() > 0;
        }

        /// <summary>
        /// Diffs library tags against the client's tags in one of two ways that give the same three
        /// sets. With force, it walks the library tags and looks each one up in the client's list;
        /// without force, it walks the client's list and looks each entry up in the library. In
        /// both modes, a tag in both lists is updated when its name, art-image flag or
        /// cPickComments differs.
        /// </summary>
        async Task<bool> SyncTags(MobileSyncClientState clientstate, MobileSyncResponse response, string language, bool force)
        {
            var libtags = await _library.TagManager.GetLocalTags();
            // Tags are keyed by Id, so two library tags with the same Id would make ToDictionary
            // throw ArgumentException.
            var apitags = libtags.Select(x => _library.TagToApi(x, language)).ToDictionary(x => x.Id);

            Log.WriteTrace("    total library tags " + apitags.Count);

            if (force)
            {
                // Client tags are keyed by their API id string; any entry still in this lookup
                // after the loop exists only on the client.
                var lookup = clientstate.tags.ToDictionary(x => x.tagId);

                foreach (var each in apitags)
                {
                    if (lookup.TryGetValue(each.Value.Id.ToApi(), out var found))
                    {
                        // Art.Files?.Count > 0 is false when Files is null, so a tag with no file
                        // list compares as having no art image.
                        if (found.name != each.Value.Name ||
                            found.hasArtImage != (each.Value.Art.Files?.Count > 0) ||
                            found.cPickComments != each.Value.CPickComments)
                        {
                            var item = each.Value.ToApi();
                            response.tags.updated.Add(item);
                        }

                        lookup.Remove(each.Key.ToApi());
                    }
                    else
                    {
                        var item = each.Value.ToApi();
                        response.tags.added.Add(item);
                    }
                }

                response.tags.removed = lookup.Keys.ToList();
            }
            else
            {
                foreach (var added in clientstate.tags)
                {
                    if (apitags.TryGetValue(added.tagId.SooidFromApi(), out var tag))
                    {
                        if (added.name != tag.Name ||
                            added.hasArtImage != (tag.Art.Files?.Count > 0) ||
                            added.cPickComments != tag.CPickComments)
                        {
                            var item = tag.ToApi();
                            response.tags.updated.Add(item);
                        }

                        // Removing each matched tag from apitags leaves only tags the client has
                        // never seen, and the loop below adds those.
                        apitags.Remove(added.tagId.SooidFromApi());
                    }
                    else
                    {
                        response.tags.removed.Add(added.tagId);
                    }
                }

                foreach (var kvp in apitags)
                {
                    var item = kvp.Value.ToApi();
                    response.tags.added.Add(item);
                }
            }

            Log.WriteTrace($"        {response.tags.added.Count()} added, {response.tags.updated.Count()} updated, {response.tags.removed.Count()} removed");

            // The snapshot is rebuilt from libtags rather than apitags, so it still holds every
            // tag even though apitags had entries removed above.
            clientstate.tags = libtags.Select(x => _library.TagToClientState(x)).OfType<MobileSyncClientStateTag>().ToList();

            return response.tags.added.Count + response.tags.removed.Count + response.tags.updated.Count > 0;
        }

        /// <summary>
        /// Builds the client's recents feed from two sources: recently imported albums and stored
        /// play, radio and search recents. These are merged, sorted newest first and capped at 500.
        /// The new list is then diffed against the ids the client already holds, or resent in full
        /// when force is set.
        /// </summary>
        bool SyncRecents(MobileSyncClientState clientstate, MobileSyncResponse response, string uiLanguage, bool force, bool supportsShows)
        {
            // The album candidates are the first 500 non-hidden albums in the order
            // AlbumImportDateOrdering gives with isDescending false and the UI language. Each
            // becomes an add_to_library album recent stamped with its import date and keyed by its
            // mobile album id.
            var comparer = new AlbumImportDateOrdering(new() { Language = uiLanguage }, isDescending: false);
            var newAlbums = _library.Index.GetOrderedAlbums(comparer)
                .Where(a => !a.IsHidden)
                .Take(500)
                .Select(a => new RecentItem()
                {
                    DataType = "album",
                    Type = "add_to_library",
                    Time = a.ImportDate,
                    Album = a,
                    Count = 1,
                    ZalsabexMobileRecentId = a.AlbumIdForMobile().ToApi()
                });

            // Only play, radio and search recents whose profile still exists are kept, genre
            // recents are dropped, and playlist recents are kept only while the playlist is
            // available. The query is deferred, so none of this runs until the ToList below.
            var recents = _library.ProfileDb.LoadRecents()
                .Where(x => x.Type == "play" || x.Type == "radio" || x.Type == "search")
                .Where(x => _library.Env.GetProfile(new(Sooid.Type.None, x.ProfileId)) != null)
                .Where(x => x.DataType != "genre")
                .Select(x => _library.RealizeRecent(_library.Env.GetProfile(new(Sooid.Type.None, x.ProfileId)), x)).OfType<RecentItem>()
                .Where(x => x.Playlist == null || x.Playlist.IsAvailable)
                .Concat(newAlbums);

            // Clients without show support get no recents for show albums, whether the item is the
            // album itself or a track on one.
            if (!supportsShows)
                recents = recents
                    .Where(x => x.Album == null || x.Album.Type != AlbumType.Show)
                    .Where(x => x.Track == null || x.Track.Album == null || x.Track.Album.Type != AlbumType.Show);

            var recentsList = recents
                .OrderByDescending(x => x.Time)
                .Take(500)
                .ToList();

            // Items that have no mobile id yet, such as stored recents, get one built from
            // Sooid.Type.Recent and their RecentId, so every item in the list can be diffed by id.
            foreach (var recent in recentsList)
            {
                if (recent.ZalsabexMobileRecentId == null)
                    recent.ZalsabexMobileRecentId = new(Sooid.Type.Recent, recent.RecentId).ToApi();
            }

            var lookup = recentsList.Select(x => x.ZalsabexMobileRecentId).ToList();

            // A client with no recentIds is treated as holding none, so every current item is new
            // to it.
            var oldIds = (clientstate.recentIds ?? Array.Empty<string>()).ToSet();
            // With force, the client is told to drop every id it had and receives the whole list.
            // For example, old ids {a, b} and current [b, c] give added b, c and removed a, b,
            // whereas the incremental branch gives added c and removed a.
            if (force)
            {
                response.recents.added = recentsList
                  .Select(recent => MobileApiHelperExtensions.RecentItemToApi(recent, uiLanguage!).ToMessagePack()).ToList();
                response.recents.removed = oldIds.ToList();
            }
            else
            {
                response.recents.added = recentsList
                    .Where(recent => !oldIds.Contains(recent.ZalsabexMobileRecentId))
                    .Select(recent => MobileApiHelperExtensions.RecentItemToApi(recent, uiLanguage!).ToMessagePack()).ToList();
                response.recents.removed = oldIds.Except(lookup).ToList();
            }

            Log.WriteTrace($"        {response.recents.added.Count()} added");
            Log.WriteTrace($"        {response.recents.removed.Count()} removed");

            // The stored ids keep the newest-first order of recentsList.
            clientstate.recentIds = lookup;

            return response.recents.added.Count + response.recents.removed.Count > 0;
        }

        /// <summary>
        /// Diffs the listen-later list. The first loop checks each item the client saved: if its
        /// object still resolves in the library, its id is recorded in that type's set, and the
        /// item counts as kept only when the current list has an entry with the same mobileId. An
        /// entry whose timestamp changed is reported as updated. The second loop reports every
        /// current item whose id is not in its type's set as added.
        /// </summary>
        async Task<bool> SyncListenLaterItems(MobileSyncClientState clientstate, MobileSyncRequest req, MobileSyncResponse response)
        {
            var savedAlbumItems = new HashSet<Eldelin.Sooid>();
            var savedArtistItems = new HashSet<Eldelin.Sooid>();
            var savedCompositionItems = new HashSet<Eldelin.Sooid>();
            var savedPlaylistsItems = new HashSet<Eldelin.Sooid>();
            var savedMixesItems = new HashSet<Eldelin.Sooid>();
            var savedStationsItems = new HashSet<Eldelin.Sooid>();

            // A true getAllListenLaterItems requests all items, and anything else requests only
            // available ones.
            var listenLaterItems = (await _library.GetListenLaterItems(req.getAllListenLaterItems == true ? LibraryManager.ListenItemsToGet.AllItems : LibraryManager.ListenItemsToGet.OnlyAvailable)).ToHashSet();
            var lookup = listenLaterItems.Select(i => i.ToMobileSyncClientState()).OfType<MobileSyncClientStateListenLaterItem>().ToList();

            // sortindex starts at the item count. The second loop hands it out in descending
            // order, so with three items the added ones get 3, 2 and 1 in list order. In the first
            // loop it is never decremented, so updated items all carry the full count.
            var sortindex = listenLaterItems.Count();

            // The client-state form is reversed, so the snapshot stored at the end lists items in
            // the opposite order to listenLaterItems.
            lookup.Reverse();

            foreach (var savedItem in clientstate.listenLaterItems)
            {
                bool found = false;
                switch(savedItem.type)
                {
                    case ZalsabexMobileApiConstants.listenLaterTypes.album:
                        {
                            var mobileId = savedItem.objectId.SooidFromApi();
                            
                            if(_library.GetAlbumApi(mobileId) is AlbumApi _)
                            {
                                savedAlbumItems.Add(mobileId);
                                var lookupitem = lookup.FirstOrDefault(x => x.mobileId == savedItem.mobileId);
                                if (lookupitem != null)
                                {
                                    if (lookupitem.timestamp != savedItem.timestamp)
                                        response.listenlater.updated.Add(lookupitem.ToApi(sortindex));
                                    found = true;
                                }
                            }
                            break;
                        }
                    case ZalsabexMobileApiConstants.listenLaterTypes.artist:
                        {
                            var mobileId = savedItem.objectId.SooidFromApi();

                            if (_library.GetArtistApi(mobileId) is ArtistApi _)
                            {
                                savedArtistItems.Add(mobileId);
                                var lookupitem = lookup.FirstOrDefault(x => x.mobileId == savedItem.mobileId);
                                if (lookupitem != null)
                                {
                                    if (lookupitem.timestamp != savedItem.timestamp)
                                        response.listenlater.updated.Add(lookupitem.ToApi(sortindex));
                                    found = true;
                                }
                            }
                            break;
                        }
                    case ZalsabexMobileApiConstants.listenLaterTypes.composition:
                        {
                            var mobileId = savedItem.objectId.SooidFromApi();

                            if (_library.GetCompositionApi(mobileId) is CompositionApi _)
                            {
                                savedCompositionItems.Add(mobileId);
                                var lookupitem = lookup.FirstOrDefault(x => x.mobileId == savedItem.mobileId);
                                if (lookupitem != null)
                                {
                                    if (lookupitem.timestamp != savedItem.timestamp)
                                        response.listenlater.updated.Add(lookupitem.ToApi(sortindex));
                                    found = true;
                                }
                            }
                            break;                            
                        }
                    case ZalsabexMobileApiConstants.listenLaterTypes.playlist:
                        {
                            var mobileId = savedItem.objectId.SooidFromApi();

                            if (_library.GetPlaylistApi(mobileId) is PlaylistApi _)
                            {
                                savedPlaylistsItems.Add(mobileId);
                                var lookupitem = lookup.FirstOrDefault(x => x.mobileId == savedItem.mobileId);
                                if (lookupitem != null)
                                {
                                    if (lookupitem.timestamp != savedItem.timestamp)
                                        response.listenlater.updated.Add(lookupitem.ToApi(sortindex));
                                    found = true;
                                }
                            }
                            break;
                        }
                    case ZalsabexMobileApiConstants.listenLaterTypes.mix:
                        {
                            var mobileId = savedItem.objectId.SooidFromApi();

                            if (_library.GetMixApi(mobileId) is MixApi _)
                            {
                                savedMixesItems.Add(mobileId);
                                var lookupitem = lookup.FirstOrDefault(x => x.mobileId == savedItem.mobileId);
                                if (lookupitem != null)
                                {
                                    if (lookupitem.timestamp != savedItem.timestamp)
                                        response.listenlater.updated.Add(lookupitem.ToApi(sortindex));
                                    found = true;
                                }
                            }
                            break;
                        }
                    case ZalsabexMobileApiConstants.listenLaterTypes.station:
                        {
                            var mobileId = savedItem.objectId.SooidFromApi();
                            
                            if (_library.GetStationApi(mobileId) is StationApi _)
                            {
                                savedStationsItems.Add(mobileId);
                                var lookupitem = lookup.FirstOrDefault(x => x.mobileId == savedItem.mobileId);
                                if (lookupitem != null)
                                {
                                    if (lookupitem.timestamp != savedItem.timestamp)
                                        response.listenlater.updated.Add(lookupitem.ToApi(sortindex));
                                    found = true;
                                }
                            }
                            break;
                        }
                    // A saved item of an unrecognised type leaves found false and is reported as
                    // removed.
                    default:
                        break;
                }

                // Items whose object no longer resolves, or which are absent from the current
                // list, are reported as removed by their mobileId.
                if (!found)
                {
                    response.listenlater.removed.Add(savedItem.mobileId);
                }
            }

            foreach (var item in listenLaterItems)
            {
                var found = false;

                // Item kinds not matched here leave found false, so they are always reported as
                // added.
                switch (item.Item)
                {
                    case AlbumApi x:
                        {
                            found = savedAlbumItems.Contains(x.Id);
                            break;
                        }
                    case ArtistApi x:
                        {
                            found = savedArtistItems.Contains(x.Id);
                            break;
                        }
                    case PlaylistApi x:
                        {
                            found = savedPlaylistsItems.Contains(x.Id);
                            break;
                        }
                    case MixApi x:
                        {
                            found = savedMixesItems.Contains(x.Id);
                            break;
                        }
                    case StationApi x:
                        {
                            found = savedStationsItems.Contains(x.Id);
                            break;
                        }
                    case CompositionApi x:
                        {
                            found = savedCompositionItems.Contains(x.Id);
                            break;
                        }
                    default:
                        break;
                }

                if (!found)
                {
                    response.listenlater.added.Add(item.ToApi(sortindex));
                }

                sortindex--;
            }

            Log.WriteTrace($"        {response.listenlater.added.Count()} added, {response.listenlater.removed.Count()} removed, {response.listenlater.updated.Count()} updated");

            clientstate.listenLaterItems = lookup;

            return response.listenlater.added.Count + response.listenlater.removed.Count + response.listenlater.updated.Count > 0;

        }

        /// <summary>
        /// Diffs storage locations by locationId. A location only on the server is added, one only
        /// on the client is removed, and one on both is updated when its name, availability or
        /// unavailable reason differs. Unlike the other methods, this one replaces
        /// response.locations as a whole instead of appending to existing lists.
        /// </summary>
        bool SyncLocations(MobileSyncClientState clientstate, MobileSyncResponse response)
        {
            // The name falls back from the location's own Name to its configured display path, and
            // then to "Unnamed Location" when both are null.
            var locations = _state.Locations.Locations.Select(loc => loc).Select(loc => new MobileSyncClientStateLocation()
            {
                locationId = loc.LocationId.ToString(),
                name = loc.Name ?? loc.Config?.Location?.DisplayPath ?? "Unnamed Location",
                isAvailable = loc.IsOnline,
                unavailableReason = loc.OfflineReason,
            }).ToList();

            // A client state with no locations list is treated as empty, so every current location
            // is reported as added.
            if (clientstate.locations == null)
            {
                clientstate.locations = new List<MobileSyncClientStateLocation>();
            }

            // ToDictionary throws ArgumentException if the client state holds the same locationId
            // twice.
            var existingLookup = clientstate.locations.ToDictionary(loc => loc.locationId, loc => loc);
            var existingIds = clientstate.locations.Select(loc => loc.locationId).ToSet();

            var diffLocations = locations.Where(loc => !existingIds.Contains(loc.locationId));

            var removedIds = existingIds.Where(id => !locations.Any(loc => loc.locationId == id));

            var updatedLocations = locations.Where(loc => existingIds.Contains(loc.locationId) && (existingLookup[loc.locationId].name != loc.name || existingLookup[loc.locationId].isAvailable != loc.isAvailable || existingLookup[loc.locationId].unavailableReason != loc.unavailableReason));

            // The deferred diff queries are run by ToList inside this initializer, before the
            // snapshot is replaced below.
            response.locations = new MobileSyncLocations()
            {
                updated = updatedLocations.Select(loc => new MobileSyncLocation() { locationId = loc.locationId, isAvailable = loc.isAvailable, name = loc.name, unavailableReason = loc.unavailableReason }).ToList(),
                added = diffLocations.Select(loc => new MobileSyncLocation() { locationId = loc.locationId, isAvailable = loc.isAvailable, name = loc.name, unavailableReason = loc.unavailableReason }).ToList(),
                removed = removedIds.ToList(),
            };

            // The trace is written only when something changed.
            if (response.locations.updated.Count + response.locations.added.Count + response.locations.removed.Count > 0)
            {
                Log.WriteTrace($"        {response.locations.added.Count()} added, {response.locations.updated.Count()} updated, {response.locations.removed.Count()} removed");
            }

            clientstate.locations = locations;

            return response.locations.added.Count + response.locations.removed.Count + response.locations.updated.Count > 0;
        }
    }
}
