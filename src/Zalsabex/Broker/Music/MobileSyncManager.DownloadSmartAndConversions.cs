/*
 * Picks which albums and playlists a mobile device should download or remove under smart
 * downloading, and converts library profiles, playlist folders, playlists, tags and listen-later
 * items into the shapes the mobile sync protocol sends. DownloadSmart loads the device's saved
 * state from its token and scores albums and playlists into one dictionary. It builds a download
 * queue, best first, and a remove queue of smart downloads, worst first. Depending on the free
 * storage the device reports, it then frees space, fills space or rotates items, sizing each item
 * through GetAllowedDownloadSize. Ids move between objects and strings through ObjectIdString,
 * GetObjectForId and ObjectForObject. Tag expansions are cached in _expansionCache and hashed so
 * the client can tell when they change.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PribeNia;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Mobile;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.Http;
using Zalsabex.Logging;
using Eldelin;
using Zalsabex.Storage;
using Zalsabex;

namespace Zalsabex.Broker.Music;

public partial class MobileSyncManager : IDisposable
{
    /// <summary>
    /// Returns the ids to fetch and to drop for one device and profile. A response carrying only a
    /// status comes back when the token does not parse or no saved state exists for it. The success
    /// response is built fresh at the end, with just the two arrays.
    /// </summary>
    public async Task<DownloadSmartResponse> DownloadSmart(DownloadSmartRequest req)
    {
        DownloadSmartResponse ret = new DownloadSmartResponse();
        MobileSyncToken token = MobileSyncToken.Parse(req.token);
        MobileSyncClientState client_state = token != null ? LoadClientState(token) : null;
        if (client_state == null)
        {
            ret.status = "unknownToken";
            return ret;
        }
        // Keys are ObjectIdString forms, the same strings used to look up sizes and candidates
        // below.
        var downloads = client_state.DownloadsById;
        var userRemovedDownloadIds = client_state.userRemovedDownloadIds;

        Profile profile = GetProfile(req.profileId);

        Log.WriteTrace("DownloadSmart");
        Log.WriteTrace($"  I have {downloads.Count} pre-existing downloads for profile {req.profileId}");
        Log.WriteTrace($"  I have {userRemovedDownloadIds.Count} banned items for profile {req.profileId}");

        if (userRemovedDownloadIds.Count > 0)
        {
            Log.WriteTrace("  Banned items: " + String.Join(", ", userRemovedDownloadIds));
        }

        // Used only to estimate sizes of items the device does not hold yet.
        var quality = req.downloadQuality.ParseQuality();

        // Keyed by the album or playlist object itself. Both scorers fill the same dictionary and
        // receive the device state.
        var scores_by_object = new Dictionary<object, SmartDownloadScore>();
        ScoreAlbumsForDownloadSmart(scores_by_object, profile, client_state);
        ScorePlaylistsForDownloadSmart(scores_by_object, profile, client_state);

        // ToDictionary throws if two scored objects give the same id string.
        var scores_by_id = scores_by_object.ToDictionary(x => ObjectIdString(x.Key), x => x.Value.Score);

        Log.WriteTrace($"  Computed {scores_by_object.Count} scores");

        // Highest score first. Only items the device lacks and that can be downloaded are kept,
        // and ties keep the scorers' insertion order because the sort is stable.
        Queue<object> download_queue = new Queue<object>(scores_by_object.OrderByDescending(x => x.Value.Score).Select(x => x.Key).Where(x => IsPlayableId(ref downloads, ObjectIdString(x))));
        // Only downloads in "smart" mode can be removed here, lowest score first. Ids no longer
        // scored count as 0, so they lead the queue.
        Queue<string> remove_queue = new Queue<string>(downloads.Where(x => x.Value.downloadMode == "smart").Select(x => x.Key).OrderBy(x => ScoreForId(scores_by_id, x)));

        Log.WriteTrace($"  Download queue has {download_queue.Count} items;");
        {
            // Traces at most the first ten entries. Enumerating a queue does not dequeue, so the
            // queues are untouched.
            int i = 1;
            foreach (var item in download_queue)
            {
                if (i > 10)
                {
                    break;
                }

                ObjectId id = ObjectForObject(item);
                Log.WriteTrace($"  > {i} {ObjectIdentity(id)} {item} - score: {ScoreForId(scores_by_id, ObjectIdString(item))}");
                i++;
            }
        }
        Log.WriteTrace($"  Remove queue has {remove_queue.Count} items");
        {
            int i = 1;
            foreach (var itemId in remove_queue)
            {
                if (i > 10)
                {
                    break;
                }

                var item = GetObjectForId(itemId);
                Log.WriteTrace($"  > {i} {itemId} {item} - score {ScoreForId(scores_by_id, itemId)}");
                i++;
            }
        }

        // Bytes chosen in this request, capped by AllowedBytesPerSmartDownloadRequest so one
        // response does not ask for too much at once.
        long download_queue_size_bytes = 0;
        List<ObjectId> to_download = new List<ObjectId>();
        List<ObjectId> to_remove = new List<ObjectId>();
        // A negative value means the device is over its quota and leads to removals. A positive
        // value leads to downloads. Exactly 0 does neither and falls through to rotation.
        long available = req.availableStorageBytes;

        if (available < 0)
        {
            while (available < 0 && remove_queue.Count > 0)
            {
                string itemId = remove_queue.Peek();
                // Small excess is tolerated: at -30 MiB this breaks at once and nothing is
                // removed. The break ends the whole loop, not just this item.
                if (available > -50 * 1024 * 1024)
                {
                    Log.WriteTrace("  Avoided removal of " + itemId + " due to small quota excess");
                    break;
                }
                // Between 50 and 100 MiB over, an item downloaded less than 24 hours ago stops
                // removal. For example, at -70 MiB with a 5-hour-old head item nothing more is
                // removed. A negative age protects nothing, and past 100 MiB over, age is ignored.
                if (available > -100 * 1024 * 1024)
                {
                    var time_diff = GetDownloadedItemAge(downloads, itemId);
                    if (time_diff >= 0 && time_diff < 24)
                    {
                        Log.WriteTrace($"  Avoided removal of {itemId} due to small quota excess and age of {time_diff} hours");
                        break;
                    }
                }
                remove_queue.Dequeue();
                var item = GetObjectForId(itemId);
                Log.WriteTrace($"  Removing {itemId} {item} album:{item is LibraryAlbum} playlist:{item is Playlist} track:{item is LibraryTrack}");

                // For a held item this is its recorded download size. An item gone from the
                // library gives 0: it is dequeued but not listed, and frees nothing in the count.
                long allowed_size = await GetAllowedDownloadSize(downloads, quality, item);
                if (allowed_size != 0)
                {
                    to_remove.Add(ObjectForObject(item));
                    Log.WriteTrace($"  Removing {itemId} {item} with score {ScoreForId(scores_by_id, itemId)} (normal, {allowed_size} bytes)");
                    available += allowed_size;
                }
            }
        }
        else if (available > 0)
        {
            // Only entered with free space. The loop ends when space runs out or the queue
            // empties, so every check below that breaks also ends filling.
            while (available > 0 && download_queue.Count > 0)
            {
                var item = download_queue.Dequeue();
                long allowed_size = await GetAllowedDownloadSize(downloads, quality, item);

                // Zero-sized items are skipped and the next item is tried.
                if (allowed_size != 0)
                {
                    // The first item that does not fit, or that scores 0, ends filling. Smaller
                    // items further down are not tried.
                    if (allowed_size > available || ScoreForId(scores_by_id, ObjectIdString(item)) == 0)
                    {
                        break;
                    }
                    download_queue_size_bytes += allowed_size;
                    // For the first item taken, the running total equals its own size, so
                    // exceeding the cap means the item alone is larger than the cap. That item is
                    // still taken. Any later item that pushes past the cap stops the loop.
                    if (download_queue_size_bytes > AllowedBytesPerSmartDownloadRequest)
                    {
                        Log.WriteTrace($"  Bundle size exceeded");
                        // Stop unless this is the first download in queue, in which case the download takes priority
                        if (to_download.Count > 0 || allowed_size < AllowedBytesPerSmartDownloadRequest)
                        {
                            break;
                        }
                        else
                        {
                            Log.WriteTrace($"  The current item size is larger than bundle size; download anyway to avoid stalling the process");
                        }
                    }
                    var id = ObjectForObject(item);
                    to_download.Add(id);
                    Log.WriteTrace($"  Downloading {ObjectIdentity(id)} {item} with score {ScoreForId(scores_by_id, ObjectIdString(item))} (normal, {allowed_size} bytes)");
                    available -= allowed_size;
                    // Stops once the space left is smaller than the item just taken. From 3 GB, a
                    // 1 GB item leaves 2 GB and filling continues. A following 1.5 GB item leaves
                    // 0.5 GB and filling stops.
                    if (available < allowed_size) // close to quota
                    {
                        Log.WriteTrace($"  Close to quota");
                        break;
                    }
                }
            }
        }

        // When nothing was chosen, smart downloads are rotated: older low scorers give way to new
        // high scorers. Only downloads timestamped within the last 24 hours count, and future
        // timestamps are excluded.
        if (to_download.Count + to_remove.Count == 0)
        {
            var now = DateTime.UtcNow;
            var bytes_downloaded_last_24hrs = downloads.Values.Where(x => (now - x.UtcTimestamp).TotalHours < 24 && (now - x.UtcTimestamp).TotalHours > 0).Select(x => x.downloadSizeBytes).Sum();
            Log.WriteTrace($"  Trying to rotate, {bytes_downloaded_last_24hrs} downloaded in last 24hrs");

            // Rotation is limited to 100 MiB of downloads per 24 hours. It uses whatever the
            // download queue still holds after the passes above.
            while (bytes_downloaded_last_24hrs < 100 * 1024 * 1024 && download_queue.Count > 0)
            {
                var item = download_queue.Dequeue();
                long item_to_download_size = await GetAllowedDownloadSize(downloads, quality, item);

                if (item_to_download_size == 0)
                {
                    continue;
                }
                // Frees room by removing from the lowest scores up. The first item younger than 48
                // hours stops removal, even if older items lie behind it, because the queue is
                // ordered by score, not age.
                while (available < item_to_download_size && remove_queue.Count > 0)
                {
                    string itemId = remove_queue.Peek();
                    var item_to_remove = ObjectForObject(GetObjectForId(itemId));
                    var time_diff = GetDownloadedItemAge(downloads, itemId);
                    if (time_diff >= 0 && time_diff < 48)
                    {
                        Log.WriteTrace($"  Rotation delayed; avoided removal of {ObjectIdentity(item_to_remove)} due to age of {time_diff} hours");
                        break;
                    }
                    remove_queue.Dequeue();

                    // The item is on the device, so this is its recorded size.
                    long allowed_size = await GetAllowedDownloadSize(downloads, quality, itemId);
                    if (allowed_size != 0)
                    {
                        to_remove.Add(item_to_remove);
                        Log.WriteTrace($"  Removing {ObjectIdentity(item_to_remove)} (rotation, {allowed_size} bytes)");
                        available += allowed_size;
                    }
                }

                // Ends all rotation, not just this item, since later candidates would face the
                // same stuck remove queue.
                if (available < item_to_download_size)
                {
                    Log.WriteTrace("  Stop rotation; not enough space and nothing else to remove");
                    break;
                }

                var id = ObjectForObject(item);
                to_download.Add(id);
                available -= item_to_download_size;
                // Counts toward the 24-hour budget, checked at the loop head. With 90 MiB already
                // downloaded, a 30 MiB item is still taken, reaching 120 MiB, and then rotation
                // ends.
                bytes_downloaded_last_24hrs += item_to_download_size;
                Log.WriteTrace($"  Downloading {ObjectIdentity(id)} {item} (rotation, {item_to_download_size} bytes)");
            }
        }

        Log.WriteTrace("  Done");
        Log.WriteTrace($"    {to_download.Count} items to download");
        Log.WriteTrace($"    {to_remove.Count} items to remove");
        Log.WriteTrace($"    {req.availableStorageBytes} bytes available before");
        Log.WriteTrace($"    {available} bytes available after");

        return new DownloadSmartResponse { download = to_download.ToArray(), remove = to_remove.ToArray() };
    }

    /// <summary>
    /// Trace output from this file goes through this logger, gated by the mobile sync debug bit.
    /// </summary>
    private static readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("library/mobilesync", "mobilesyncdebug", Zalsabex.BitsManagement.Bits.Gate(new[] { "zalsabex.broker.core.mobilesync_debug" }));
    /// <summary>
    /// Read with GetBool on every expansion request, so expansion stays off unless the bit is set.
    /// </summary>
    private static readonly Bit _enableTagExpansionBit = Bits.Get("zalsabex.broker.core.mobilesync.enable_tag_expansion");

    /// <summary>
    /// The CSV bit is read only here. When it is on, a single dump runs once on the calling
    /// thread's timer about a second later.
    /// </summary>
    private void InitDownloads()
    {
        Log.WriteInfo("in InitDownloads");

        // Write out CSVs of smart downloads decisions, when the bit is on
        var dump_csvs = Bits.Get("zalsabex.broker.core.enable_mobile_smart_downloads_csv").GetBool(false);
        if (dump_csvs)
        {
            CallingThread.Current.AddOneShotTimer(1000, () =>
            {
                WriteOutCSVs();
            });
        }
    }

    public partial class SmartDownloadScore
    {
        public object Item { get; set; }
        /// <summary>
        /// Orders both queues and the CSV rows. In this file, Category, BaseScore and Bonus are
        /// read only by the CSV dump.
        /// </summary>
        public double Score { get; set; }
        public string Category { get; set; }
        public double BaseScore { get; set; }
        public double Bonus { get; set; }
    }

    /// <summary>
    /// Scores every profile with no device state and writes one CSV per profile into a Temp folder
    /// under local application data, rows ordered by score. The try wraps the whole loop, so one
    /// failure, including an item that is neither album nor playlist, logs a warning and skips the
    /// remaining profiles.
    /// </summary>
    void WriteOutCSVs()
    {
        Log.WriteInfo($"Writing out smart downloads CSVs");

        try
        {
            var temp_path = Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Temp");
            foreach (var profile in _library.State.Accounts.Account.Profiles)
            {
                var scores_by_object = new Dictionary<object, SmartDownloadScore>();
                ScoreAlbumsForDownloadSmart(scores_by_object, (Profile)profile, null);
                ScorePlaylistsForDownloadSmart(scores_by_object, (Profile)profile, null);

                // Spaces and dots in the cleaned name become underscores. For example, "Mix Vol.
                // 2" becomes "Mix_Vol__2".
                var filename = Path.Combine(temp_path, $"smart_downloads_{profile.ProfileId.GuidData}_{CleanFileName(profile.Name).Replace(' ', '_').Replace('.', '_')}.csv");

                Log.WriteInfo($"Writing {scores_by_object.Count} smart downloads scores for profile {profile.ProfileId.GuidData}");

                // Declared inside the loop, so each profile's writer is disposed at the end of its
                // iteration.
                using var csv = new Base.CSVWriter(new StreamWriter(filename), ',');

                csv.WriteLine("type", "description", "category", "score", "base_score", "bonus");
                foreach (var kv in scores_by_object.OrderByDescending(x => x.Value.Score))
                {
                    string description;
                    string type;
                    if (kv.Value.Item is LibraryAlbum album)
                    {
                        description = album.PerformedBy + " - " + album.Title;
                        type = "album";
                    }
                    else if (kv.Value.Item is Playlist playlist)
                    {
                        description = playlist.Name;
                        type = "playlist";
                    }
                    else
                    {
                        throw new InvalidOperationException($"Unexpected type {kv.Value.Item.GetType()}");
                    }

                    csv.WriteLine(type, description, kv.Value.Category, kv.Value.Score.ToString("F3"), kv.Value.BaseScore.ToString("F3"), kv.Value.Bonus.ToString("F3"));
                }
            }
        }
        catch (Exception e)
        {
            Log.WriteWarning($"Error writing smart downloads csv: {e}");
        }
    }

    /// <summary>
    /// Replaces every character the platform forbids in file names or paths with '_'. Regex.Escape
    /// keeps those characters literal inside the character class.
    /// </summary>
    static string CleanFileName(string input)
    {
        string invalidCharsPattern = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
        string regexPattern = $"[{Regex.Escape(invalidCharsPattern)}]";
        return Regex.Replace(input, regexPattern, "_");
    }

    /// <summary>
    /// Both capture the hexadecimal part of a mobilesync file name. The second also captures its
    /// decimal sequence number.
    /// </summary>
    static readonly Regex MobileSyncNoSeqFileNameRegex = new Regex(@"mobilesync_([a-f0-9]+).dat");
    static readonly Regex MobileSyncFileNameRegex = new Regex(@"mobilesync_([a-f0-9]+)_([0-9]+).dat");
    /// <summary>
    /// Converts a loosely typed map to T by serializing it with MessagePack and deserializing the
    /// bytes as T.
    /// </summary>
    internal static T MobileSyncMessagePackAdapterDeserialize<T>(IDictionary<object, object> m)
    {
        return MessagePack.MessagePackSerializer.Deserialize<T>(MessagePack.MessagePackSerializer.Serialize(m));
    }
    internal static MobileSyncProfile ToMobileSyncProfile(Zalsabex.Broker.Api.Profile profile)
    {
        return new MobileSyncProfile { name = profile.Name, profileId = profile.ProfileId.GuidData.ToString(), imageUri = MobileApiHelperExtensions.ImageToApi(profile.Image) };
    }

    /// <summary>
    /// The folder ids of children come first in childrenIds, followed by the playlist ids. Edit,
    /// delete and subfolder rights follow IsZalsabexFolder. A missing modification time is sent as
    /// DateTime.MinValue in round-trip form.
    /// </summary>
    private MobileSyncPlaylistFolder ToMobileSyncPlaylistFolder(PlaylistFolder playlist_folder)
    {
        return new MobileSyncPlaylistFolder()
        {
            playlistFolderId = MobileApiHelperExtensions.SooidToApi(playlist_folder.PlaylistFolderId),
            parentId = playlist_folder.Parent?.PlaylistFolderId.ToString(),
            childrenIds = playlist_folder.Children.Select(x => MobileApiHelperExtensions.SooidToApi(x.PlaylistFolderId)).Concat(playlist_folder.Playlists.Select(x => MobileApiHelperExtensions.SooidToApi(x.PlaylistId))).ToList(),
            name = playlist_folder.Name,
            folderType = MobileApiHelperExtensions.PlaylistFolderTypeToApi(playlist_folder.FolderType),
            modificationTime = (((Broker.Api.PlaylistFolder)playlist_folder).ModificationTime ?? DateTime.MinValue).ToString("o"),
            canEdit = playlist_folder.IsZalsabexFolder,
            canDelete = playlist_folder.IsZalsabexFolder,
            allowSubFolders = playlist_folder.IsZalsabexFolder,
            canAddContent = !(playlist_folder.FolderType == PlaylistFolderType.Tidal || playlist_folder.FolderType == PlaylistFolderType.Tidal),
            isVisible = (playlist_folder.IsZalsabexFolder ||
                    (playlist_folder.FolderType == PlaylistFolderType.Tidal && playlist_folder.Playlists.Count > 0) ||
                    (playlist_folder.FolderType == PlaylistFolderType.Tidal && playlist_folder.Playlists.Count > 0) ||
                    (playlist_folder.FolderType == PlaylistFolderType.Qobuz && _state.Tidal.IsLoggedIn) ||
                    (playlist_folder.FolderType == PlaylistFolderType.Qobuz && _state.Qobuz.IsLoggedIn) ||
                    (playlist_folder.FolderType == PlaylistFolderType.KKBox && _state.KKBox.IsLoggedIn)),
        };
    }

    /// <summary>
    /// Sends at most four images. Items without a track are dropped, so items can be shorter than
    /// itemCount. Null counts become 0 and a null modification time becomes DateTime.MinValue.
    /// </summary>
    internal static MobileSyncPlaylist ToMobileSyncPlaylist(Playlist playlist)
    {
        return new MobileSyncPlaylist
        {
            playlistId = MobileApiHelperExtensions.SooidToApi(playlist.PlaylistId),
            name = playlist.Name,
            imageUris = playlist.Images.Take(4).Select(x => MobileApiHelperExtensions.ImageToApi(x)).ToArray(),
            coverImageUri = MobileApiHelperExtensions.ImageToApi(playlist.CoverImage),
            profileId = playlist.Profile?.ProfileId.GuidData.ToString(),
            type = MobileApiHelperExtensions.PlaylistTypeToApi(playlist.Type),
            itemCount = playlist.ItemCount ?? 0,
            lengthSeconds = playlist.LengthSeconds ?? 0,
            items = playlist.Items.Where(x => x.Track != null).Select(x => new MobileSyncPlaylistItem
            {
                playlistItemId = MobileApiHelperExtensions.TinySooidToApi(x.PlaylistItemId),
                trackId = MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.TrackIdForMobile(x.Track)),
            }).ToList(),
            modificationTime = (playlist.ModificationTime?.ToString("o") ?? DateTime.MinValue.ToString("o")),
            canEdit = !playlist.IsReadOnly,
            canDelete = playlist.IsDeletable,
            isDownloadSupported = playlist.IsDownloadSupported,
            parentId = MobileApiHelperExtensions.SooidToApi(playlist.PlaylistFolderId)
        };
    }

    /// <summary>
    /// The ids of what the tag takes in (through the tags it includes too), with their hash, built
    /// again only when the library or the tag changed since the cached copy. Null with a null hash
    /// while tag expansion is switched off.
    /// </summary>
    private (MobileSyncTagExpansion, string) GetOrComputeExpansionCached(LibraryExplicitTag tag, string tagIdApi)
    {
        if (!_enableTagExpansionBit.GetBool(false))
        {
            return (null, null);
        }
        // A hit needs both the library mutation version and the tag timestamp unchanged. Any
        // library change rebuilds every tag's expansion on its next request.
        if (_expansionCache.TryGetValue(tagIdApi, out var cached) && cached.LibraryVersion == _libraryMutationVersion && cached.TagTimestamp == tag.Timestamp)
        {
            return (cached.Expansion, cached.Hash);
        }

        var expansion = new MobileSyncTagExpansion
        {
            albumIds = _library.Albums.Where(x => tag.AcceptsAlbum(new List<LibraryTag>(), x)).Select(x => MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.AlbumIdForMobile(x))).ToList(),
            artistIds = _library.Performers.Where(x => tag.AcceptsPerformer(new List<LibraryTag>(), x)).Select(x => MobileApiHelperExtensions.TinySooidToApi(x.PerformerId)).ToList(),
            composerIds = _library.Performers.Where(x => tag.AcceptsComposer(new List<LibraryTag>(), x)).Select(x => MobileApiHelperExtensions.TinySooidToApi(x.PerformerId)).ToList(),
            trackIds = _library.Tracks.Where(x => tag.AcceptsTrack(new List<LibraryTag>(), x)).Select(x => MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.TrackIdForMobile(x))).ToList(),
            compositionIds = _library.Works.Where(x => tag.AcceptsWork(new List<LibraryTag>(), x)).Select(x => MobileApiHelperExtensions.TinySooidToApi(x.WorkId)).ToList(),
        };
        // The hash is taken over sorted ids, so it does not depend on the order the library
        // enumerates items.
        var hash = ComputeMobileSyncTagExpansion(expansion);
        _expansionCache[tagIdApi] = new CachedTagExpansion { LibraryVersion = _libraryMutationVersion, TagTimestamp = tag.Timestamp, Expansion = expansion, Hash = hash };
        return (expansion, hash);
    }

    /// <summary>
    /// A tag as the mobile client holds it: its available items and up to four of its images.
    /// </summary>
    private MobileSyncTag ToMobileApi(LibraryExplicitTag tag, MobileSyncTagExpansion expansion, Base.LocalizationDict localDict)
    {
        var images = new HashSet<Zalsabex.Broker.Api.Image>();
        tag.AccumulateImages(_library, tag.Profile, images, new HashSet<LibraryTag>());
        return new MobileSyncTag
        {
            tagId = MobileApiHelperExtensions.SooidToApi(tag.TagId),
            profileId = tag.Profile?.ProfileId.GuidData.ToString(),
            name = tag.Name,
            imageUris = images.Take(4).Select(x => MobileApiHelperExtensions.ImageToApi(x)).ToList(),
            items = tag.Items.Where(x => x.IsAvailable).Select(ToMobileSyncTagItem).Where(x => x != null).ToList(),
            itemCount = tag.ItemCount,
            modificationTime = tag.ModifiedTime.ToString("o"),
            creationTime = tag.CreatedTime.ToString("o"),
            expansion = expansion,
        };

        // Items of kinds the client does not show (playlists, nested tags) are left out.
        MobileSyncTagItem ToMobileSyncTagItem(LibraryTagItem item)
        {
            if (item.Album != null)
                return new MobileSyncTagItem { objectType = "album", objectId = MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.AlbumIdForMobile(item.Album)) };
            if (item.Track != null)
                return new MobileSyncTagItem { objectType = "track", objectId = MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.TrackIdForMobile(item.Track)) };
            if (item.Performer != null)
                return new MobileSyncTagItem { objectType = "artist", objectId = MobileApiHelperExtensions.TinySooidToApi(item.Performer.PerformerId) };
            // Composers are sent with the same "artist" type as performers, using their performer
            // id.
            if (item.Composer != null)
                return new MobileSyncTagItem { objectType = "artist", objectId = MobileApiHelperExtensions.TinySooidToApi(item.Composer.PerformerId) };
            if (item.Work != null)
                return new MobileSyncTagItem { objectType = "composition", objectId = MobileApiHelperExtensions.TinySooidToApi(item.Work.WorkId) };
            // Genres have no id here, so the name stands as the object id.
            if (item.Genre != null)
                return new MobileSyncTagItem { objectType = "genre", objectId = item.Genre.Name };
            return null;
        }
    }

    /// <summary>
    /// SHA-256 over every list, each sorted ordinally, with each id preceded by a one-byte list
    /// letter. Thus albumIds ["b","a"] feed the bytes 'A','a','A','b'. The same id in two lists
    /// hashes differently, and list order never matters. The result is Base64 of 32 bytes, 44
    /// characters.
    /// </summary>
    internal static string ComputeMobileSyncTagExpansion(MobileSyncTagExpansion ex)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        void fn(IList<string> ids, byte prefix)
        {
            Span<byte> prefix_bytes = stackalloc byte[1];
            prefix_bytes[0] = prefix;
            foreach (var id in ids.OrderBy(x => x, StringComparer.Ordinal))
            {
                hash.AppendData(prefix_bytes);
                hash.AppendData(Encoding.UTF8.GetBytes(id));
            }
        }

        fn(ex.albumIds, (byte)'A');
        fn(ex.artistIds, (byte)'R');
        fn(ex.composerIds, (byte)'C');
        fn(ex.trackIds, (byte)'T');
        fn(ex.compositionIds, (byte)'W');
        return Convert.ToBase64String(hash.GetHashAndReset());
    }

    /// <summary>
    /// A track is checked first, then an album, then a performer. Pending becomes "listenLater" and
    /// every other state becomes "played".
    /// </summary>
    internal static MobileSyncListenLaterItem ToMobileSyncListenLaterItem(Zalsabex.Broker.Api.ListenLaterItem item)
    {
        if (item.Track != null)
        {
            return new MobileSyncListenLaterItem { timestamp = item.Timestamp.ToString("o"), status = item.State == ListenLaterState.Pending ? "listenLater" : "played", objectId = MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.TrackIdForMobile(item.Track)), objectType = "track", profileId = item.ProfileId.GuidData.ToString() };
        }
        else if (item.Album != null)
        {
            return new MobileSyncListenLaterItem { timestamp = item.Timestamp.ToString("o"), status = item.State == ListenLaterState.Pending ? "listenLater" : "played", objectId = MobileApiHelperExtensions.TinySooidToApi(MobileApiHelperExtensions.AlbumIdForMobile(item.Album)), objectType = "album", profileId = item.ProfileId.GuidData.ToString() };
        }
        else if (item.Performer != null)
        {
            return new MobileSyncListenLaterItem { timestamp = item.Timestamp.ToString("o"), status = item.State == ListenLaterState.Pending ? "listenLater" : "played", objectId = MobileApiHelperExtensions.TinySooidToApi(item.Performer.PerformerId), objectType = "artist", profileId = item.ProfileId.GuidData.ToString() };
        }
        else // Other listen later items are not accepted by mobile clients, so we should not send them over wifi sync either
        {
            return null;
        }
    }

    /// <summary>
    /// One cache entry. It is valid only while both LibraryVersion and TagTimestamp still match.
    /// </summary>
    private sealed class CachedTagExpansion
    {
        public long LibraryVersion;
        public long TagTimestamp;
        public MobileSyncTagExpansion Expansion;
        public string Hash;
    }

    /// <summary>
    /// Remembers up to 4096 play keys, dropping the oldest inserted first. For example, the 4097th
    /// distinct key evicts the first.
    /// </summary>
    private sealed class RecentPlayKeys
    {
        private const int Capacity = 4096;
        private readonly HashSet<string> _keys = new HashSet<string>();
        private readonly Queue<string> _order = new Queue<string>();

        public static string KeyFor(Play play)
        {
            // Plays with no index id get a null key. Contains reports false and Add ignores such
            // keys.
            var index_id = Library.PlayIndexId(play);
            if (index_id == null)
            {
                return null;
            }
            // A play matches another only when profile, index id and play second all agree.
            return $"{play.ProfileId}|{index_id}|{Library.PlaySecond(play.Time)}";
        }

        public bool Contains(string key) => key != null && _keys.Contains(key);

        public void Add(string key)
        {
            if (key == null) return;
            // Adding a key already present does nothing and does not refresh its place in the
            // eviction order.
            if (!_keys.Add(key)) return;
            _order.Enqueue(key);
            if (_order.Count > Capacity)
            {
                var evicted = _order.Dequeue();
                _keys.Remove(evicted);
            }
        }
    }

    private static void AddToMobileSyncListenLaterItems(string objectType, string objectId, long timestamp, DateTime sincewhen, MobileSyncResponse response)
    {
        // Strictly later than sincewhen: an item stamped exactly at the cutoff is not reported.
        if (timestamp > sincewhen.Ticks)
        {
            response.metadataObjects.updated.Add(new MobileSyncMetadataObject { objectType = objectType, objectId = objectId });
        }
    }

    /// <summary>
    /// Decides in this order: removed by the user, a Favorites playlist, or an empty playlist gives
    /// false. Then every library track supporting download gives true, otherwise the share of
    /// library tracks decides.
    /// </summary>
    internal static bool IsPlayable(Playlist playlist, ISet<string> userRemovedDownloadIds)
    {
        var id = MobileApiHelperExtensions.SooidToApi(playlist.PlaylistId);
        if (userRemovedDownloadIds != null && userRemovedDownloadIds.Contains(id))
        {
            return false;
        }
        if (playlist.Type == PlaylistType.Favorites)
        {
            return false;
        }

        var library_items = playlist.Items.Where(x => x.Track is LibraryTrack).Select(x => x.Track as LibraryTrack);
        // Counts every item, including those whose track is not a library track.
        var playlist_item_nr = playlist.Items.Count;

        if (playlist_item_nr == 0)
        {
            return false;
        }

        if (library_items.All(x => x.IsDownloadSupported))
        {
            return true;
        }

        // Playlist is playable if more than a third of its tracks are library tracks
        if ((double)library_items.Count() / playlist_item_nr > 0.3333)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Albums use the tiny id form and playlists the plain one. These strings key downloads, scores
    /// and user removals. Any other type throws.
    /// </summary>
    internal static string ObjectIdString(object o)
    {
        if (o is LibraryAlbum album)
        {
            return MobileApiHelperExtensions.TinySooidToApi(album.AlbumId);
        }
        else if (o is Playlist playlist)
        {
            return MobileApiHelperExtensions.SooidToApi(playlist.PlaylistId);
        }
        else
        {
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// The inverse of ObjectIdString: an id in tiny form ("type:9:id") names an album, any other
    /// a playlist. Null when the id names neither.
    /// </summary>
    private object GetObjectForId(string id)
    {
        // Looks only at the second colon-separated field. The album lookup and the playlist lookup
        // both give null when nothing matches.
        if (id.Split(':').ElementAtOrDefault(1) == "9")
        {
            return _library.GetAlbumById(id.TinySooidFromApi(), quiet: true);
        }
        return _library.PlaylistManager.TryGetPlaylist(id.SooidFromApi(), out var playlist) ? playlist : null;
    }

    /// <summary>
    /// Ids that were not scored (an item gone from the library) count as 0, so their downloads
    /// are the first to be removed.
    /// </summary>
    private static double ScoreForId(Dictionary<string, double> scores_by_id, string id)
    {
        return scores_by_id.TryGetValue(id, out var score) ? score : 0;
    }

    /// <summary>
    /// A candidate for download: an album that supports downloading or a playable playlist, that
    /// the device does not hold yet.
    /// </summary>
    private bool IsPlayableId(ref Dictionary<string, Download> downloads, string id)
    {
        // Anything already on the device, in any download mode, is never a candidate.
        if (downloads.ContainsKey(id))
        {
            return false;
        }
        return GetObjectForId(id) switch
        {
            LibraryAlbum album => album.IsDownloadSupported,
            Playlist playlist => IsPlayable(playlist, null),
            _ => false,
        };
    }

    /// <summary>
    /// An id that no longer resolves gives null, and so a size of 0.
    /// </summary>
    private Task<long> GetAllowedDownloadSize(Dictionary<string, Download> downloads, Eldelin.Broker.Mobile.Quality quality, string itemId)
    {
        return GetAllowedDownloadSize(downloads, quality, GetObjectForId(itemId));
    }

    /// <summary>
    /// The bytes an item takes on the device: what its download took when the device holds it,
    /// else the estimate of its downloadable library tracks at the quality. 0 for an item that
    /// is gone or has nothing to download.
    /// </summary>
    private Task<long> GetAllowedDownloadSize(Dictionary<string, Download> downloads, Eldelin.Broker.Mobile.Quality quality, object item)
    {
        if (item is null)
        {
            return Task.FromResult(0L);
        }
        // A held item reports its recorded size, so a removal credits the bytes it actually took.
        if (downloads.TryGetValue(ObjectIdString(item), out var download))
        {
            return Task.FromResult(download.downloadSizeBytes);
        }
        IEnumerable<LibraryTrack> tracks = item switch
        {
            LibraryAlbum album => album.Tracks,
            Playlist playlist => playlist.Items.Select(x => x.Track as LibraryTrack).Where(x => x != null),
            _ => Enumerable.Empty<LibraryTrack>(),
        };
        long size = 0;
        foreach (var track in tracks.Where(x => x.IsDownloadSupported))
        {
            // A negative estimate means the file is served as it is.
            var estimate = _library.LibraryApi.GetEstimatedTranscodedDownloadSizeBytes(track, quality);
            // For example, estimates of 10 MB and -1 for a 30 MB file give 40 MB. A missing
            // FileSize adds 0.
            size += estimate >= 0 ? estimate : track.FileSize ?? 0;
        }
        return Task.FromResult(size);
    }

    /// <summary>
    /// Gives the same id strings as ObjectIdString, paired with a type label. Any other type
    /// throws.
    /// </summary>
    internal static ObjectId ObjectForObject(object o)
    {
        if (o is LibraryAlbum album)
        {
            return new ObjectId { objectType = "album", objectId = MobileApiHelperExtensions.TinySooidToApi(album.AlbumId) };
        }
        else if (o is Playlist playlist)
        {
            return new ObjectId { objectType = "playlist", objectId = MobileApiHelperExtensions.SooidToApi(playlist.PlaylistId) };
        }
        else
        {
            throw new InvalidOperationException();
        }
    }

    internal static string ObjectIdentity(ObjectId x)
    {
        // Formats as "id/type" for log lines only.
        return x.objectId + "/" + x.objectType;
    }
}
