/*
 * Plans what a mobile client should add to and drop from its smart download cache, and converts
 * library objects into the records the mobile sync protocol sends. DownloadSmart loads the client
 * state named by the request token and fills one shared score dictionary through the album and
 * playlist scorers. It then sorts scored items into a download queue (highest score first) and the
 * client's smart-mode downloads into a remove queue (lowest score first), and walks those queues
 * against the reported free storage: it trims when over quota, fills when there is room, and runs
 * a rotation pass when neither produced a change. InitDownloads can dump the same scores to CSV
 * files on a one-shot timer. The second partial class holds the DTO converters, a SHA-256 hash
 * over tag expansion ids, and the album and playlist id helpers that the planner uses as keys.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Base;

using PribeNia;
using Zalsabex.FileSystem;
using Zalsabex.Http;
using Zalsabex.Media;
using Zalsabex.ServiceProxies;
using Zalsabex.Storage.Core;

using Eldelin.Broker.Mobile;


namespace Eldelin.Broker.Music
{
    public partial class MobileSyncManager : IDisposable
    {
        /// <summary>
        /// Returns status "unknownToken" when the token does not parse or has no stored client
        /// state. The success path returns a new response that carries only the download and remove
        /// arrays. Storage is judged only by req.availableStorageBytes, which is a local copy that
        /// the plan changes as it adds and removes items.
        /// </summary>
        public async Task<DownloadSmartResponse> DownloadSmart( DownloadSmartRequest req )
        {
            var res = new DownloadSmartResponse();
            var mobileSyncToken = MobileSyncToken.Parse( req.token );
            // Parse can yield null, and LoadClientState is called only for a parsed token, so both
            // failures share the single check below.
            var clientState = mobileSyncToken != null ? LoadClientState( mobileSyncToken ) : null;
            if( clientState == null )
            {
                res.status = "unknownToken";
                return res;
            }
            // The keys of DownloadsById are the same string ids that IdForDownloadSmart produces,
            // which lets the remove queue index scores_by_id with them directly.
            var downloads = clientState.DownloadsById;
            // In this method the removed-id set is only logged; clientState itself goes to the
            // scorers.
            var explicitlyRemovedDownloads = clientState.userRemovedDownloadIds;
            var profile = GetProfile( req.profileId );
            Log.WriteTrace( "DownloadSmart" );
            Log.WriteTrace( $"  I have {downloads.Count} pre-existing downloads for profile {req.profileId}" );
            Log.WriteTrace( $"  I have {explicitlyRemovedDownloads.Count} banned items for profile {req.profileId}" );
            if( explicitlyRemovedDownloads.Count > 0 )
            {
                Log.WriteTrace( "  Banned items: " + string.Join( ", ", explicitlyRemovedDownloads ) );
            }

            // The parsed quality is passed to every GetSmartCacheSize call below, so all sizes in
            // one request are measured at the same quality.
            var quality = req.downloadQuality.ParseQuality();
            // The score dictionary is keyed by library object (album or playlist), and both
            // scorers add into this one dictionary.
            var scores = new Dictionary<object, SmartDownloadScore>();
            ScoreAlbumsForDownloadSmart( scores, profile, clientState );
            ScorePlaylistsForDownloadSmart( scores, profile, clientState );
            // Re-keys the scores by string id so that entries from the client's download list can
            // be looked up. If two objects map to the same id, ToDictionary throws.
            var scores_by_id = scores.ToDictionary( x => IdForDownloadSmart( x.Key ), x => x.Value.Score );

            Log.WriteTrace( $"  Computed {scores.Count} scores" );

            // Total download size likely has much higher impact than most space
            // savings thresholds - especially over cellular links with older hardware, 
            // attempting to restrict the request to less than 1 GB seems sensible

            var download_queue = new Queue<object>( scores.OrderByDescending( x => x.Value.Score ).Select( x => x.Key ).Where( CanDownloadSmart ) );
            // The download queue above keeps only items that pass CanDownloadSmart, in descending
            // score order. This queue holds only downloads whose mode is "smart", lowest score
            // first, so the least valuable cached item is removed first. A smart download whose id
            // has no score makes the scores_by_id indexer throw KeyNotFoundException.
            var remove_queue = new Queue<string>( downloads.Where( x => x.Value.downloadMode == "smart" ).Select( x => x.Key ).OrderBy( x => scores_by_id[x] ) );

            Log.WriteTrace( $"  Download queue has {download_queue.Count} items;" );
            // Iterating a Queue does not dequeue, so these two trace loops leave both queues
            // intact. Each one prints at most Playlist_RecentlyModifiedCount entries, because
            // count starts at 1.
            int count = 1;
            foreach( var item in download_queue )
            {
                if( count > Playlist_RecentlyModifiedCount )
                    break;
                var id = ObjectIdForThing( item );
                Log.WriteTrace( $"  > {count} {GetMobileString( id )} {item} - score: {scores_by_id[IdForDownloadSmart( item )]}" );
                ++count;
            }


            Log.WriteTrace( $"  Remove queue has {remove_queue.Count} items" );
            count = 1;
            foreach( var item in remove_queue )
            {
                if( count > Playlist_RecentlyModifiedCount )
                    break;
                // ThingForDownloadSmartId turns a stored id back into its library object for
                // logging and sizing.
                var x = ThingForDownloadSmartId( item );
                Log.WriteTrace( $"  > {count} {item} {x} - score {scores_by_id[item]}" );
                ++count;
            }

            // if available storage bytes is less than zero, we're over quota, cast the net for removal
            long download_queue_size_bytes = 0;
            // to_download and to_remove collect the plan. download_queue_size_bytes is the running
            // total that is compared with the per-request bundle limit.
            var to_download = new List<ObjectId>();
            var to_remove = new List<ObjectId>();

            var available = req.availableStorageBytes;

            // within quota take items if (a) there's space and (b) the item is within the smart cache
            if( available < 0 )
            {
                // Over-quota phase. The head of the remove queue is only peeked until the guards
                // pass, so a guarded item is never dequeued.
                while( available < 0 && remove_queue.Count > 0 )
                {
                    var itemId = remove_queue.Peek();
                    // An excess under 0x3_200_000 bytes (50 MiB) is tolerated outright. For
                    // example, at -10 MiB the loop breaks and nothing is removed.
                    if( available > -0x3_200_000 )
                    {
                        Log.WriteTrace( $"  Avoided removal of {itemId} due to small quota excess" );
                        break;
                    }
                    // For an excess between 50 and 100 MiB, an item downloaded less than 24 hours
                    // ago is kept and removal stops. A negative age skips this guard.
                    if( available > -0x6_400_000 )
                    {
                        var age = GetDownloadedItemAge( downloads, itemId );
                        if( age >= 0 && age < 24 )
                        {
                            Log.WriteTrace( $"  Avoided removal of {itemId} due to small quota excess and age of {age} hours" );
                            break;
                        }
                    }
                    // The item is dequeued only after both guards pass, so the loop always
                    // advances.
                    remove_queue.Dequeue();
                    var item = ThingForDownloadSmartId( itemId );
                    Log.WriteTrace( $"  Removing {itemId} {item} album:{item is LibraryAlbum} playlist:{item is Playlist} track:{item is LibraryTrack}" );
                    // A zero size means the item is passed over without being listed. Otherwise
                    // its bytes are credited back. For example, at -120 MiB, removing an 80 MiB
                    // item leaves -40 MiB, and the next pass breaks at the 50 MiB guard.
                    var item_to_remove_size = await item.GetSmartCacheSize( quality );
                    if( item_to_remove_size != 0 )
                    {
                        to_remove.Add( ObjectIdForThing( item ) );
                        Log.WriteTrace( $"  Removing {itemId} {item} with score {scores_by_id[itemId]} (normal, {item_to_remove_size} bytes)" );
                        available += item_to_remove_size;
                    }
                }
            }
            else if( available > 0 )
            {
                // Fill phase. It takes items from the head of the queue while space remains, so
                // higher scores always go first.
                while( available > 0 && download_queue.Count > 0 )
                {
                    var item = download_queue.Dequeue();
                    // Zero-size items are skipped and the next item is tried.
                    var item_to_download_size = await item.GetSmartCacheSize( quality );
                    if( item_to_download_size != 0 )
                    {
                        // Because the queue is sorted by descending score, the first zero-score
                        // item ends the fill. An item too large for the remaining space also ends
                        // it, rather than the loop moving on to smaller items. The item is already
                        // dequeued at this point.
                        if( item_to_download_size > available || (scores_by_id[IdForDownloadSmart( item )] == 0) )
                        {
                            break;
                        }
                        download_queue_size_bytes += item_to_download_size;
                        // The total already includes the current item when it is compared with
                        // AllowedBytesPerSmartDownloadRequest.
                        if( download_queue_size_bytes > AllowedBytesPerSmartDownloadRequest )
                        {
                            // ideally we want to exit quickly with a moderately large download request. however, we could have a scenario where 900MB is free,
                            // but we can't download anything because we keep finding items which are larger than 900 MB but less than 1000 MB. there are several ways
                            // we could go about relieving these conditions, but the simplest is to download anyway (this has the advantage that if we run again the 
                            // item needs to be downloaded anyway and we should move along). given that we have a reasonable default threshold, this case seems more
                            // likely to occur the smaller the download request size the device is able to make (i.e. because the space quota is very low, rather than
                            // because lots of items have been downloaded)
                            Log.WriteTrace( "  Bundle size exceeded" );
                            // Once the bundle limit is passed, the fill stops if something is
                            // already chosen or if this item alone is below the limit. The only
                            // item accepted past the limit is a first item that is itself at least
                            // the limit, which is then downloaded by itself.
                            if( to_download.Count > 0 || item_to_download_size < AllowedBytesPerSmartDownloadRequest )
                                break;
                            Log.WriteTrace( "  The current item size is larger than bundle size; download anyway to avoid stalling the process" );
                        }
                        var item_id_to_download = ObjectIdForThing( item );
                        to_download.Add( item_id_to_download );
                        Log.WriteTrace( $"  Downloading {GetMobileString( item_id_to_download )} {item} with score {scores_by_id[IdForDownloadSmart( item )]} (normal, {item_to_download_size} bytes)" );
                        // The local budget shrinks by each accepted item. A later over-quota
                        // request is what reclaims any overshoot.
                        available -= item_to_download_size;
                        //  we will likely pull in more content than fits when the space remaining is tiny. the device will
                        //      notice local space on any subsequent downloads and either wait or remove something. this avoids the degenerate
                        //      case of looping indefinitely in this function with no possible downloads. in the ipad the extra content 
                        //      fits into the space reserved for offline mobilesync databases
                        if( available < item_to_download_size )
                        {
                            Log.WriteTrace( "  Close to quota" );
                            break;
                        }
                    }
                }
            }

            // if there are no downloads and no removals, try to keep time since last change down to a day at most

            if( (to_download.Count + to_remove.Count) == 0 )
            {
                // Rotation runs only when both lists are still empty. It reuses whatever remains
                // of the two queues after the earlier phase, including items that earlier phase
                // already dequeued and dropped.
                var now = DateTime.UtcNow;
                // Sums the sizes of downloads stamped within the last 24 hours. Entries with
                // future timestamps are excluded by the check for more than zero hours.
                var bytes_downloaded_last_24hrs = downloads.Values.Where( x => (now - x.UtcTimestamp).TotalHours < 24 && (now - x.UtcTimestamp).TotalHours > 0 ).Sum( x => x.downloadSizeBytes );
                Log.WriteTrace( $"  Trying to rotate, {bytes_downloaded_last_24hrs} downloaded in last 24hrs" );

                // try to force a download or two per day, subject to other limits being respected
                while( (bytes_downloaded_last_24hrs < 0x6_400_000) && download_queue.Count > 0 )
                {
                    // The loop continues while less than 0x6_400_000 bytes (100 MiB) has been
                    // fetched in the last day. Unlike the fill phase, rotation checks neither
                    // scores nor the bundle limit.
                    var item = download_queue.Dequeue();
                    var item_to_download_size = await item.GetSmartCacheSize( quality );
                    // Zero-size items are skipped, as in the fill phase.
                    if( item_to_download_size != 0 )
                    {
                        // remove items with the lowest score, that aren't less than 48 hours old
                        while( available < item_to_download_size && remove_queue.Count > 0 )
                        {
                            // if there's an item to remove, remove it
                            var item_to_remove_id = remove_queue.Peek();
                            // Room is made by removing from the low-score end, but only items at
                            // least 48 hours old. A younger head item stops removal for this
                            // download. A negative age skips the guard.
                            var item_to_remove = ObjectIdForThing( ThingForDownloadSmartId( item_to_remove_id ) );
                            var item_to_remove_age = GetDownloadedItemAge( downloads, item_to_remove_id );
                            if( item_to_remove_age >= 0 && item_to_remove_age < 48 )
                            {
                                Log.WriteTrace( $"  Rotation delayed; avoided removal of {GetMobileString( item_to_remove )} due to age of {item_to_remove_age} hours" );
                                break;
                            }
                            remove_queue.Dequeue();
                            // The size is requested on the resolved library object, as in the
                            // over-quota loop, which also calls GetSmartCacheSize on the
                            // resolved item.
                            var item_to_remove_size = await ThingForDownloadSmartId( item_to_remove_id ).GetSmartCacheSize( quality );
                            if( item_to_remove_size != 0 )
                            {
                                to_remove.Add( item_to_remove );
                                Log.WriteTrace( $"  Removing {GetMobileString( item_to_remove )} (rotation, {item_to_remove_size} bytes)" );
                                available += item_to_remove_size;
                            }
                        }
                        // If removals could not make room, the whole rotation stops. The dequeued
                        // item is not planned.
                        if( available < item_to_download_size )
                        {
                            // if there's no space, we still want to wait for any content now in progress
                            Log.WriteTrace( "  Stop rotation; not enough space and nothing else to remove" );
                            break;
                        }
                        var item_id_to_download = ObjectIdForThing( item );
                        to_download.Add( item_id_to_download );
                        available -= item_to_download_size;
                        // The new download counts toward the daily figure, so the loop condition
                        // also limits what this request adds.
                        bytes_downloaded_last_24hrs += item_to_download_size;
                        Log.WriteTrace( $"  Downloading {GetMobileString( item_id_to_download )} {item} (rotation, {item_to_download_size} bytes)" );
                    }
                }
            }

            Log.WriteTrace( "  Done" );
            Log.WriteTrace( $"    {to_download.Count} items to download" );
            Log.WriteTrace( $"    {to_remove.Count} items to remove" );
            // Both figures are logged so the trace shows how far the plan moves the device's free
            // space.
            Log.WriteTrace( $"    {req.availableStorageBytes} bytes available before" );
            Log.WriteTrace( $"    {available} bytes available after" );

            // The status field is left unset on this path; only the early return sets it.
            return new DownloadSmartResponse
            {
                download = to_download.ToArray(),
                remove = to_remove.ToArray()
            };
        }

        /// <summary>
        /// Runs only when the CSV bit is on. The work is deferred to a one-shot timer of 1_000 on
        /// the calling thread. The scorers are given a null client state here, because these scores
        /// belong to no client.
        /// </summary>
        private void InitDownloads()
        {
            Log.WriteInfo( "in InitDownloads" );
            if( Bits.Get( "zalsabex.broker.core.enable_mobile_smart_downloads_csv" ).GetBool( false ) )
            {
                CallingThread.Current.AddOneShotTimer( 1_000, () =>
                {
                    Log.WriteInfo( "Writing out smart downloads CSVs" );
                    // A single try wraps all profiles, so one failure (an I/O error or an
                    // unexpected item type) ends the whole dump and is logged as a warning.
                    try
                    {
                        var tempdir = Path.Combine( Utils.GetLocalApplicationDataDirectory(), "Temp" );
                        foreach( var profile in _library.State.Accounts.Account.Profiles )
                        {
                            var scores = new Dictionary<object, SmartDownloadScore>();
                            ScoreAlbumsForDownloadSmart( scores, profile, null );
                            ScorePlaylistsForDownloadSmart( scores, profile, null );
                            var outputdir = tempdir;
                            // Each profile gets its own file, named from the profile GUID and its
                            // sanitized name, with spaces and dots replaced by underscores. The
                            // files go into a Temp folder under the local application data
                            // directory.
                            var filename = Path.Combine( outputdir, $"smart_downloads_{profile.ProfileId.GuidData.ToString()}_{SafeFileName( profile.Name ).Replace( ' ', '_' ).Replace( '.', '_' )}.csv" );
                            Log.WriteInfo( $"Writing {scores.Count} smart downloads scores to {filename}" );
                            using( var writer = new Base.CSVWriter( new StreamWriter( filename ) ) )
                            {
                                writer.WriteLine( "type", "description", "category", "score", "base_score", "bonus" );
                                // Rows are written from highest score down. The score, base score
                                // and bonus are formatted with three decimals ("F3").
                                foreach( var kv in scores
                                    .OrderByDescending( x => x.Value.Score ) )
                                {
                                    string item_description, item_type;
                                    if( kv.Value.Item is LibraryAlbum album )
                                    {
                                        item_description = album.PerformedBy + " - " + album.Title;
                                        item_type = "album";
                                    }
                                    else if( kv.Value.Item is Playlist playlist )
                                    {
                                        item_description = playlist.Name;
                                        item_type = "playlist";
                                    }
                                    else
                                    {
                                        // Only albums and playlists are expected as scored items.
                                        // Any other type aborts the dump through the catch below.
                                        throw new InvalidOperationException( $"Unexpected type {kv.Value.Item.GetType()}" );
                                    }
                                    writer.WriteLine( item_type,
                                        item_description,
                                        kv.Value.Category,
                                        kv.Value.Score.ToString( "F3" ),
                                        kv.Value.BaseScore.ToString( "F3" ),
                                        kv.Value.Bonus.ToString( "F3" ) );
                                }
                            }
                        }
                    }
                    catch( Exception ex )
                    {
                        Log.WriteWarning( $"Error writing smart downloads csv: {ex}" );
                    }
                } );
            }
        }

        public partial class SmartDownloadScore
        {
            /// <summary>
            /// The scored library object. The CSV dump reads it to choose the row type and
            /// description.
            /// </summary>
            public object Item { get; set; }
        }
    }
}
namespace Eldelin.Broker.Music
{
    public partial class MobileSyncManager
    {
        /// <summary>
        /// One static logger is shared by every method of the partial class for trace, info and
        /// warning output.
        /// </summary>
        static readonly Logger Log = new Logger( "library/mobilesync", "mobilesyncdebug", "zalsabex.broker.core.mobilesync_debug" );

        static readonly Bit _enableTagExpansionBit =
            Bits.Get( "zalsabex.broker.core.mobilesync.enable_tag_expansion" );

        /// <summary>
        /// Group 1 captures the lowercase hex part of a file name that has no sequence number. In
        /// the second pattern, group 2 also captures the decimal sequence number.
        /// </summary>
        static readonly Regex MobileSyncNoSeqFileNameRegex = new Regex( "mobilesync_([a-f0-9]+).dat" );
        static readonly Regex MobileSyncFileNameRegex = new Regex( "mobilesync_([a-f0-9]+)_([0-9]+).dat" );

        /// <summary>
        /// Converts a loose key/value map into T by serializing it to MessagePack and deserializing
        /// the result, so the field mapping follows the serializer's rules.
        /// </summary>
        internal static T Convert<T>( IDictionary<object, object> m )
        {
            return MessagePackSerializerSafe.Deserialize<T>( MessagePackSerializerSafe.Serialize( m ) );
        }

        /// <summary>
        /// The profile id is sent as the GUID's string form, and the image goes through ImageToApi.
        /// </summary>
        internal static MobileSyncProfile ProfileToSyncProfile( Api.Profile profile )
        {
            return new MobileSyncProfile
            {
                name = profile.Name,
                profileId = profile.ProfileId.GuidData.ToString(),
                imageUri = profile.Image.ImageToApi()
            };
        }

        /// <summary>
        /// childrenIds lists the subfolders first and then the playlists. A missing modification
        /// time is sent as DateTime.MinValue in round-trip ("o") format. Editing, deleting and
        /// subfolders are allowed only on Zalsabex folders, and content can be added to any folder
        /// type except Tidal and KKBOX.
        /// </summary>
        private MobileSyncPlaylistFolder ToMobileSyncPlaylistFolder( PlaylistFolder playlist_folder )
        {
            var res = new MobileSyncPlaylistFolder
                      {
                          playlistFolderId = playlist_folder.PlaylistFolderId.SooidToApi(),
                          name = playlist_folder.Name,
                          folderType = playlist_folder.FolderType.PlaylistFolderTypeToApi(),
                          parentId = playlist_folder.Parent?.PlaylistFolderId.ToString(),
                          childrenIds = playlist_folder.Children.Select( x => x.PlaylistFolderId.SooidToApi() ).Concat( playlist_folder.Playlists.Select( x => ((Api.PlaylistBase)x).PlaylistId.SooidToApi() ) ).ToList(),
                          modificationTime = (((Api.PlaylistFolder)playlist_folder).ModificationTime?.ToString( "o" )) ?? DateTime.MinValue.ToString( "o" ),
                          canEdit = playlist_folder.IsZalsabexFolder,
                          canDelete = playlist_folder.IsZalsabexFolder,
                          allowSubFolders = playlist_folder.IsZalsabexFolder,
                          canAddContent = playlist_folder.FolderType != Api.PlaylistFolderType.Tidal && playlist_folder.FolderType != Api.PlaylistFolderType.KKBOX
                      };
            // Zalsabex folders are always shown. Tidal and KKBOX folders are shown only when they
            // hold playlists, and the special service folders only while that service is logged
            // in. The same rule is repeated in ToMobileSyncClientStatePlaylistFolder, so both must
            // change together.
            res.isVisible =
                playlist_folder.IsZalsabexFolder ||
                (playlist_folder.FolderType == Api.PlaylistFolderType.Tidal && playlist_folder.Playlists.Count > 0) ||
                (playlist_folder.FolderType == Api.PlaylistFolderType.KKBOX && playlist_folder.Playlists.Count > 0) ||
                (playlist_folder.FolderType == Api.PlaylistFolderType.TidalSpecial && _state.Tidal.IsLoggedIn) ||
                (playlist_folder.FolderType == Api.PlaylistFolderType.QobuzSpecial && _state.Qobuz.IsLoggedIn) ||
                (playlist_folder.FolderType == Api.PlaylistFolderType.KKBoxSpecial && _state.KKBox.IsLoggedIn);
            return res;
        }

        /// <summary>
        /// Carries only the id, timestamp and visibility. The visibility rule is the same one that
        /// ToMobileSyncPlaylistFolder uses.
        /// </summary>
        private MobileSyncClientStatePlaylistFolder ToMobileSyncClientStatePlaylistFolder( PlaylistFolder x )
        {
            var res = new MobileSyncClientStatePlaylistFolder
                      {
                          playlistFolderId = x.PlaylistFolderId.SooidToApi(),
                          timestamp = x.Timestamp,
                      };
            res.isVisible =
                x.IsZalsabexFolder ||
                (x.FolderType == Api.PlaylistFolderType.Tidal && x.Playlists.Count > 0) ||
                (x.FolderType == Api.PlaylistFolderType.KKBOX && x.Playlists.Count > 0) ||
                (x.FolderType == Api.PlaylistFolderType.TidalSpecial && _state.Tidal.IsLoggedIn) ||
                (x.FolderType == Api.PlaylistFolderType.QobuzSpecial && _state.Qobuz.IsLoggedIn) ||
                (x.FolderType == Api.PlaylistFolderType.KKBoxSpecial && _state.KKBox.IsLoggedIn);
            return res;
        }

        /// <summary>
        /// Sends at most four image URIs, and a null ItemCount or LengthSeconds becomes 0. Items
        /// without a track are dropped from items, so items can be shorter than itemCount.
        /// </summary>
        internal static MobileSyncPlaylist ToMobileSyncPlaylist( Playlist playlist )
        {
            var res = new MobileSyncPlaylist
                            {
                                playlistId = playlist.PlaylistId.SooidToApi(),
                                name = playlist.Name,
                                imageUris = playlist.Images.Take( 4 ).Select( x => x.ImageToApi() ).ToArray(),
                                profileId = playlist.Profile?.ProfileId.GuidData.ToString(),
                                type = playlist.Type.PlaylistTypeToApi(),
                                itemCount = playlist.ItemCount ?? 0,
                                lengthSeconds = playlist.LengthSeconds ?? 0,
                                items = playlist.Items.Where( x => x.Track != null ).Select( x =>
                                    new MobileSyncPlaylistItem
                                    {
                                        playlistItemId = x.PlaylistItemId.TinySooidToApi(),
                                        trackId = x.Track.TrackIdForMobile().TinySooidToApi()
                                    } ).ToList(),
                                modificationTime = (((Api.Playlist)playlist).ModificationTime?.ToString( "o" )) ?? DateTime.MinValue.ToString( "o" ),
                                canEdit = !playlist.IsReadOnly,
                                canDelete = playlist.IsDeletable,
                                isDownloadSupported = playlist.IsDownloadSupported,
                                parentId = playlist.PlaylistFolderId.SooidToApi(),
                            };
            return res;
        }


        /// <summary>
        /// Hashes the five id lists in a fixed order (albums, artists, composers, tracks,
        /// compositions) and returns the 32-byte SHA-256 digest as Base64. Because each list is
        /// sorted with ordinal comparison before hashing, expansions with the same id sets hash
        /// equally. A null list makes OrderBy throw.
        /// </summary>
        internal static string TagExpansionHash( MobileSyncTagExpansion ex )
        {
            using var hash = IncrementalHash.CreateHash( HashAlgorithmName.SHA256 );

            // Adds a type byte before each ID, ensuring that the order is irrelevant and that
            // it is impossible for an ID to be misinterpreted as an ID of a different type.
            void AppendIds( IList<string> ids, byte prefix )
            {
                // A single one-byte span holds the type prefix and is appended before each id of
                // the list.
                Span<byte> prefix_value = stackalloc byte[] { prefix };
                foreach( var id in ids.OrderBy( x => x, StringComparer.Ordinal ) )
                {
                    hash.AppendData( prefix_value );
                    hash.AppendData( Encoding.UTF8.GetBytes( id ) );
                }
            }

            AppendIds( ex.albumIds, (byte)'A' );
            AppendIds( ex.artistIds, (byte)'R' );
            AppendIds( ex.composerIds, (byte)'C' );
            AppendIds( ex.trackIds, (byte)'T' );
            AppendIds( ex.compositionIds, (byte)'W' );

            return System.Convert.ToBase64String( hash.GetHashAndReset() );
        }

        /// <summary>
        /// Holds a tag expansion and its hash together with a library version and a tag timestamp.
        /// </summary>
        private sealed class CachedTagExpansion
        {
            public long LibraryVersion, TagTimestamp;
            public MobileSyncTagExpansion Expansion;
            public string Hash;
        }

        /// <summary>
        /// Returns true only when the record's profile id resolves to a profile in the library
        /// environment.
        /// </summary>
        private bool ListenLaterHack( ProfileListenLaterData x )
        {
            // hack to enure the profile exists (ie not random data - known troublesome bug with old clients)
            var profile = _library.Env.GetProfile( new Sooid( ItemIdType.ProfileId, x.ProfileId ) );
            return profile != null;
        }

        /// <summary>
        /// Resolves the profile in the same way as ListenLaterHack and passes it on with
        /// throwExceptionIfNotFound set. Checking ListenLaterHack first confirms that the profile
        /// exists.
        /// </summary>
        private Api.ListenLaterItem RealizeListenLaterItem( ProfileListenLaterData x )
        {
            var profile = _library.Env.GetProfile( new Sooid( ItemIdType.ProfileId, x.ProfileId ) );
            return _library.RealizeListenLaterItem( profile, x, throwExceptionIfNotFound: true );
        }

        /// <summary>
        /// Checks track, then album, then performer, and the first one present decides objectType
        /// and objectId. The Queue state maps to "listenLater" and every other state to "played".
        /// Null is returned when none of the three is set.
        /// </summary>
        internal static MobileSyncListenLaterItem ToMobileSyncListenLaterItem( Api.ListenLaterItem item )
        {
            if( item.Track != null )
            {
                return new MobileSyncListenLaterItem
                {
                    timestamp = item.Timestamp.ToString( "o" ),
                    status = item.State == Api.ListenLaterState.Queue ? "listenLater" : "played",
                    objectId = item.Track.TrackIdForMobile().TinySooidToApi(),
                    objectType = "track",
                    profileId = item.ProfileId.GuidData.ToString()
                };
            }
            else if( item.Album != null )
            {
                return new MobileSyncListenLaterItem
                {
                    timestamp = item.Timestamp.ToString( "o" ),
                    status = item.State == Api.ListenLaterState.Queue ? "listenLater" : "played",
                    objectId = item.Album.AlbumIdForMobile().TinySooidToApi(),
                    objectType = "album",
                    profileId = item.ProfileId.GuidData.ToString()
                };
            }
            else if( item.Performer != null )
            {
                return new MobileSyncListenLaterItem
                {
                    timestamp = item.Timestamp.ToString( "o" ),
                    status = item.State == Api.ListenLaterState.Queue ? "listenLater" : "played",
                    objectId = ((Api.PerformerBase)item.Performer).PerformerId.TinySooidToApi(),
                    objectType = "artist",
                    profileId = item.ProfileId.GuidData.ToString()
                };
            }
            return null;
        }

        internal static bool HasUnlockedCache( Playlist playlist, ISet<string> userRemovedDownloadIds )
        {
            // A playlist the user removed is never offered, whatever its contents.
            var pid = playlist.PlaylistId.SooidToApi();
            if( userRemovedDownloadIds != null && userRemovedDownloadIds.Contains( pid ) )
                return false; // user wants to keep this off their iPad.

            // we never want to host smart playlists
            if( playlist.Type == Api.PlaylistType.Smart )
                return false;

            // Only items whose track is a LibraryTrack count as local.
            var tracks = playlist.Items.Where( x => x.Track is LibraryTrack ).Select( x => x.Track as LibraryTrack );
            // totalTrackCount counts every item, including items without a LibraryTrack.
            var totalTrackCount = playlist.Items.Count;
            if( totalTrackCount == 0 )
                return false;

            // the only thing we host are library tracks since external media will need
            // and independent download solution
            if( tracks.All( x => x.IsDownloadSupported ) )
            {
                return true;
            }

            // checking number of local tracks is a heuristic for offering a download which we don't fully fulfil
            // - the alternative would be to pass playlist-centric meta-info to the client's smart download algorithm, but this
            //   would imply fundamentally changing the basis on which the iPad controls what lives on it and bundles handled, might as well
            //   writh a whole new protocol.
            var localTrackCount = tracks.Count();

            // For example, 3 library tracks out of 9 items gives 0.33333…, which is above 0.3333,
            // so the playlist counts; 2 out of 9 (0.222) does not.
            if( (double)localTrackCount / totalTrackCount > 0.3333 )
                return true;
            return false;
        }

        /// <summary>
        /// Albums use the tiny id form and playlists use the full form. Any other object throws.
        /// These strings must stay equal to the objectId values from ObjectIdForThing, because
        /// DownloadSmart looks up scores with both.
        /// </summary>
        internal static string IdForDownloadSmart( object o )
        {
            if( o is LibraryAlbum album )
            {
                return album.AlbumId.TinySooidToApi();
            }
            else if( o is Playlist playlist )
            {
                return playlist.PlaylistId.SooidToApi();
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Builds the typed id sent to the client, using the same id strings as IdForDownloadSmart.
        /// Any type other than an album or playlist throws.
        /// </summary>
        internal static ObjectId ObjectIdForThing( object o )
        {
            if( o is LibraryAlbum album )
            {
                return new ObjectId { objectType = "album", objectId = album.AlbumId.TinySooidToApi() };
            }
            else if( o is Playlist playlist )
            {
                return new ObjectId { objectType = "playlist", objectId = playlist.PlaylistId.SooidToApi() };
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        internal static string GetMobileString( ObjectId x )
        {
            // For example, objectId "abc" with type "album" gives "abc/album"; this form is used
            // only in trace messages.
            return x.objectId + "/" + x.objectType;
        }

        /// <summary>
        /// Replaces each character that is invalid in a file name or path with an underscore. A
        /// null input makes Regex.Replace throw.
        /// </summary>
        internal static string SafeFileName( string input )
        {
            var invalid = new string( Path.GetInvalidFileNameChars() ) + new string( Path.GetInvalidPathChars() );
            return Regex.Replace( input, "[" + Regex.Escape( invalid ) + "]", "_" );
        }
    }
}
