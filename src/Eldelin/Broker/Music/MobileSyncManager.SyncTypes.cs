using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Base;
using Broker.Api;
using MessagePack;
using Metadata;
using Metadata.Messages;
using Zalsabex.Broker.Remoting;
using Zalsabex.ServiceProxies.MetadataTextService;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using MusicDb;
using Eldelin.Broker.Mobile;
using Eldelin.Broker.Services;

namespace Eldelin.Broker.Music{
    public partial class MobileSyncManager : IDisposable{

public async Task<bool> GetTagUpdates(MobileSyncClientState clientstate,MobileSyncResponse response,bool force,string language){

    // Starts as every tag id the client reported; each tag still in the library is struck off
    // below, so whatever is left at the end goes out as removed.
    List<string> deadtags=clientstate.tags.Select(x => x.tagId).ToList();
    var localDict=Base.LocalizationDict.Instance;

    var tags=_library.TagManager.Tags
        .Where(x => x.IsAvailable && x.IsExplicit)
        .Select(x => (LibraryExplicitTag)x)
        .ToList();

    Dictionary<string,MobileSyncClientStateTag> clientTagDict=new Dictionary<string,MobileSyncClientStateTag>(clientstate.tags.Count);

    foreach(MobileSyncClientStateTag cstate in clientstate.tags){
        // TryAdd keeps the first entry when the client reports the same tag id twice, so a
        // duplicate neither throws nor overrides the earlier timestamp and hash.
        clientTagDict.TryAdd(cstate.tagId,cstate);
    }

    List<MobileSyncClientStateTag> newclientstatetags=new List<MobileSyncClientStateTag>(tags.Count);

    foreach(LibraryExplicitTag tag in tags){

        // Deleted tags are skipped before their id is struck from deadtags, so a client that knew
        // one is told to remove it and it is left out of the new client state.
        if(tag.IsDeleted){
            continue;
        }

        // The API form of the id is used for both the dictionary lookup and the stored state, so
        // it must match the form the client sends back on the next sync.
        string tagId=tag.TagId.SooidToApi();

        (MobileSyncTagExpansion expansion,string expansionhash)=CreateTagExpansion(tag,tagId,language,localDict);

        // The bool result is discarded because a miss leaves cstatetag null, which is tested next.
        _ = clientTagDict.TryGetValue(tagId,out MobileSyncClientStateTag? cstatetag);

        // A tag unknown to the client is always sent as added, even when force is set.
        if(cstatetag==null){
            //// Not in the client sync.
            response.tags.added.Add(CreateMobileSyncTag(tag,expansion));
        }
        else{
            //// In the client sync. Was the metadata updated?
            if(force || cstatetag.timestamp!=tag.Timestamp
                     || cstatetag.expansionHash!=expansionhash){
                //// Updated tag.
                response.tags.updated.Add(CreateMobileSyncTag(tag,expansion));
            }
        }

        // The new state is built only from tags that still exist, so tags absent from the library
        // drop out of the stored client state.
        newclientstatetags.Add(new MobileSyncClientStateTag{
            tagId=tagId,
            timestamp=tag.Timestamp,
            expansionHash=expansionhash
        });

        // List.Remove drops only the first match, so a tag id the client sent twice stays in the
        // list once and is reported as removed even though the tag still exists.
        deadtags.Remove(tagId);  //// Don't remove this one, still here.

        // Yields once per tag so a large tag list does not hold the thread for the whole diff.
        await CheckYield().ConfigureAwait(false);
    }

    // Replacing the list here means the next sync compares against what this response tells the
    // client, not what it reported before.
    clientstate.tags=newclientstatetags;

    // Clear old entries from _expansionCache (tags removed from the library)
    var activeTagIds=new HashSet<string>(newclientstatetags.Select(x => x.tagId));
    // ToList takes a copy of the keys first; removing from a Dictionary while enumerating its live
    // Keys collection throws.
    foreach(string tagId in _expansionCache.Keys.ToList()){
        if(!activeTagIds.Contains(tagId)){
            _expansionCache.Remove(tagId);
        }
    }

    // Runs after the loop so only ids never matched to a current, non-deleted tag are left.
    response.tags.removed.AddAll(deadtags);

    Log.WriteTrace($"        {response.tags.added.Count()} added"
        +$", {response.tags.updated.Count()} updated"
        +$", {response.tags.removed.Count()} removed");

    // Returns true when the client has anything to apply; a forced sync with no tags returns
    // false.
    return response.tags.added.Count + response.tags.removed.Count + response.tags.updated.Count > 0;
}

        /// <summary>
        /// The explicit values fix the numbers, so reordering the members does not change them.
        /// </summary>
        private enum MarkerOperation{
            Add=0,
            Remove=1,
        }
    }

    /// <summary>
    /// With MessagePackObject(true) members are keyed by field name, so renaming a field changes
    /// the wire and stored format.
    /// </summary>
    [MessagePackObject(true)]
    public class MobileSyncClientState{

        public long timestamp;

        //// <summary>Track the ui language to detect when it changes.</summary>
        public string uiLanguage;

        //// <summary>Tracks any downloads have changed (set by <see cref="MobileDownloadManager"/> when a download is added/updated/removed.</summary>
        [IgnoreMember]
        internal bool DownloadsDirty;

        //// <summary>Tracks whether the library has changed. Once a track's timestamp is the same as the library timestamp,
        //// we can stop checking the library for changes since it's the latest.
        //// We always check for changes once, on the first sync.</summary>
        [IgnoreMember]
        public bool libraryIsDirty=true;

        //// <summary>ID based Lookup dictionary of all downloads in the client state by ID for faster lookup.</summary>
        [IgnoreMember]
        private Dictionary<string,Download>? _downloads_by_id;

        /// <summary>
        /// Built lazily from downloads on first read and never rebuilt, so a later change to the
        /// downloads list is not reflected here. A repeated objectId keeps the last entry.
        /// </summary>
        [IgnoreMember]
        internal Dictionary<string,Download> DownloadsById{

            get{

                if(_downloads_by_id==null){
                    _downloads_by_id=new Dictionary<string,Download>();

                    if(downloads!=null){
                        foreach(Download download in downloads){
                            _downloads_by_id[download.objectId]=download;
                        }
                    }
                }

                return _downloads_by_id;
            }
        }

        public IList<MobileSyncClientStatePlaylist> playlists=new List<MobileSyncClientStatePlaylist>();

        public IList<MobileSyncClientStatePlaylistFolder> playlistFolders=new List<MobileSyncClientStatePlaylistFolder>();

        /// <summary>
        /// One entry per tag the client holds; GetTagUpdates reads it as the previous state and
        /// replaces it with the current one.
        /// </summary>
        public IList<MobileSyncClientStateTag> tags=new List<MobileSyncClientStateTag>();

        public IList<MobileSyncMarker> markers=new List<MobileSyncMarker>();

        public IList<MobileSyncProfile> profiles=new List<MobileSyncProfile>();

        //// <summary>List of album ratings the client knows. Only set when the client receives an update from the broker
        //// (because the client is the source of truth for album ratings)</summary>
        public IList<MobileSyncClientStateAlbumRating> albumRatings=new List<MobileSyncClientStateAlbumRating>();

        //// <summary>Recents are only sent if changed.
        //// This is the ids of all client recents, and is used to find removed recents for the next sync.</summary>
        public IList<string>? recentIds=new List<string>();

        public IList<MobileSyncClientStateLocation> locations=new List<MobileSyncClientStateLocation>();

        public IList<MobileSyncClientStateListenLater> listenLaterItems=new List<MobileSyncClientStateListenLater>();

        //// <summary>Accepted downloads as reported by the client.</summary>
        public IList<Download> downloads=new List<Download>();

        //// <summary>Download object IDs that the user manually removed from the plan.
        //// These are excluded from the download plan computation.
        //// Inverted logic: empty = nothing blocked.</summary>
        public ISet<string> userRemovedDownloadIds=new HashSet<string>();
    }

    /// <summary>
    /// Client-side view of a location; isAvailable and unavailableReason carry the client's own
    /// check result.
    /// </summary>
    [MessagePackObject(true)]
    public class MobileSyncClientStateLocation{

        public string? locationId;
        public string? name;

        // Availability tracking fields
        //// <summary>Run the same checks as the server to decide if this location is usable on this client.</summary>
        public bool isAvailable;

        //// <summary>Machine-readable reason explaining why the location is unavailable on the client.</summary>
        public string? unavailableReason;

    }

    /// <summary>
    /// state holds "queued" or "archived"; timestamp is compared with the server timestamp to
    /// detect changes.
    /// </summary>
    [MessagePackObject(true)]
    public class MobileSyncClientStateListenLater{

        public string? objectType;
        public string? objectId;
        public string? profileId;
        public long timestamp; //// matches ListenLater.ServerTimestamp
        public string? state; //// "queued" or "archived"
    }

    [MessagePackObject(true)]
    public class MobileSyncClientStatePlaylist{

        public string? playlistId;
        public long timestamp;
    }

    [MessagePackObject(true)]
    public class MobileSyncClientStatePlaylistFolder{

        public string? playlistFolderId;
        public long timestamp;
        /// <summary>
        /// Visibility set on a parent folder applies to everything below it.
        /// </summary>
        public bool isVisible; //// from parent folder, cascades down to descendants
    }

    /// <summary>
    /// Per-tag state remembered between syncs; a change in either timestamp or expansionHash marks
    /// the tag as updated.
    /// </summary>
    [MessagePackObject(true)]
    public class MobileSyncClientStateTag{

        public string? tagId;
        public long timestamp;
        public string? expansionHash; //// to detect tag composition changes
    }

    [MessagePackObject(true)]
    public class MobileSyncClientStateAlbumRating{

        public string? albumId;
        public string? profileId;
        /// <summary>
        /// Only 1 and 2 are named ratings; other values have no stated meaning.
        /// </summary>
        public int rating; //// 1 = thumbs down, 2 = thumbs up
    }

    [MessagePackObject(true)]
    public class MobileSyncProfile{

        public string? profileId;
        public string? name;
        public string? imageUri;
    }

    [MessagePackObject(true)]
    public class MobileSyncProfileSettings{

        public string? profileId;
        public bool hasUsedListenLater;
        public IList<string>? listenLaterImageUris;
    }

    [MessagePackObject(true)]
    public class MobileSyncListenLaterItem{

        public string? objectId;
        public string? objectType; //// "album", "artist", "composer"
        public string? profileId;
        /// <summary>
        /// Sent as an RFC3339 string rather than a number.
        /// </summary>
        public string? timestamp; //// RFC3339
        public string? status; //// "queued" or "archived"
    }

    [MessagePackObject(true)]
    public class MobileSyncPlaylistItem{

        public string? playlistItemId;
        public string? trackId;
    }

    [MessagePackObject(true)]
    public class MobileSyncPlaylist{

        public string? playlistId;
        public string? profileId;
        public string? name;
        public IList<string>? imageUris;
        public string? type;
        public int itemCount;
        public int lengthSeconds;
        public string? modificationTime;

        public bool canEdit;
        public bool canDelete;
        public bool isDownloadSupported;

        //// <summary>
        //// Parent folder ID (PlaylistFolderId, CompoundId, Sooid for playlist folders):
        //// Set if the playlist is placed in a playlist folder. NULL when placed at the root level.
        //// </summary>
        public string? parentId;

        //// <summary>Optional JSON blob with smart-playlist filter criteria.
        //// Present only on smart playlists created on a client that understands focus filters.</summary>
        public string? focusFilterBlob;

        public IList<MobileSyncPlaylistItem> items=new List<MobileSyncPlaylistItem>();
    }

    [MessagePackObject(true)]
    public class MobileSyncPlaylistFolder{

        public string? playlistFolderId;
        public string? name;
        public string? folderType;
        public string? modificationTime;

        //// <summary>
        //// Parent folder ID (PlaylistFolderId, CompoundId, Sooid for playlist folders):
        //// Set if the folder is placed within another playlist folder. NULL when this is the top folder.
        //// </summary>
        public string? parentId;

        public IList<string> childrenIds=new List<string>();

        public bool canEdit;
        public bool canDelete;
        public bool allowSubFolders;
        public bool canAddContent;
        public bool isVisible;
    }

    /// <summary>
    /// Ids of the objects a tag groups, sent with the tag instead of the tag's items.
    /// </summary>
    [MessagePackObject(true)]
    public class MobileSyncTagExpansion{

        //// Tag grouping.
        //// Should be unique among each other.
        public IList<string> albumIds=new List<string>();
        public IList<string> artistIds=new List<string>();
        public IList<string> composerIds=new List<string>();

        //// Only populated when the tag is a track grouping.
        public IList<string> trackIds=new List<string>();

        //// Optional.
        //// If empty, will not be sent.
        public IList<string> compositionIds=new List<string>();
    }

    [MessagePackObject(true)]
    public class MobileSyncTag{

        public string? tagId;
        public string? profileId;
        public string? name;
        public IList<string>? imageUris;

        public int itemCount;

        public string? modificationTime;
        public string? creationTime;

        //// <summary>Tag contents are NOT part of this object.
        //// Expansion contains all album/artist/composer/track/composition ids needed.</summary>
        public MobileSyncTagExpansion? expansion;

        //// Preserved for legacy clients.
        public IList<MobileSyncTagItem> items=new List<MobileSyncTagItem>();
    }

    [MessagePackObject(true)]
    public class MobileSyncMarker{

        public string? objectType;
        public string? objectId;
        public string? profileId;
        public string? marker;

        /// <summary>
        /// Two markers are equal only when all four fields match, with null matching null.
        /// </summary>
        public override bool Equals(object? oo){

            if(oo is not MobileSyncMarker obj){
                return false;
            }

            return obj.objectType==objectType && obj.objectId==objectId && obj.profileId==profileId && obj.marker==marker;
        }

        public override int GetHashCode(){
            // Throws NullReferenceException when objectType, objectId or marker is null, although
            // Equals accepts nulls; only profileId may be null here.
            return objectType!.GetHashCode() ^ objectId!.GetHashCode() ^ marker!.GetHashCode() ^ (profileId?.GetHashCode() ?? 0);
        }
    }

    [MessagePackObject(true)]
    public class MobileSyncAlbumRating{

        public string? albumId;
        public string? profileId;
        /// <summary>
        /// Nullable, unlike the client state rating, so a missing value can be carried.
        /// </summary>
        public int? rating; //// 1 = thumbs down, 2 = thumbs up
    }

    [MessagePackObject(true)]
    public class MobileSyncProfiles{

        public IList<MobileSyncProfile> added=new List<MobileSyncProfile>();
        public IList<MobileSyncProfile> updated=new List<MobileSyncProfile>();
        public IList<string> removed=new List<string>();
    }

    [MessagePackObject(true)]
    public class MobileSyncMarkers{

        public IList<MobileSyncMarker> added=new List<MobileSyncMarker>();
        public IList<MobileSyncMarker> removed=new List<MobileSyncMarker>();
    }

    [MessagePackObject(true)]
    public class MobileSyncPlaylists{

        public IList<MobileSyncPlaylist> added=new List<MobileSyncPlaylist>();
        public IList<MobileSyncPlaylist> updated=new List<MobileSyncPlaylist>();
        public IList<string> removed=new List<string>();
    }

    [MessagePackObject(true)]
    public class MobileSyncPlaylistFolders{

        public IList<MobileSyncPlaylistFolder> added=new List<MobileSyncPlaylistFolder>();
        public IList<MobileSyncPlaylistFolder> updated=new List<MobileSyncPlaylistFolder>();
        public IList<string> removed=new List<string>();
    }

    [MessagePackObject(true)]
    public class MobileSyncTags{

        public IList<MobileSyncTag> added=new List<MobileSyncTag>();
        public IList<MobileSyncTag> updated=new List<MobileSyncTag>();
        public IList<string> removed=new List<string>();
    }

    [MessagePackObject(true)]
    public class MobileSyncRecents{

        //// <remarks>Dictionaries <c>type_indicator</c> values are <see cref="MobileHomer.HomerIdFmt"/></remarks>
        public IList<Dictionary<object,object>> added=new List<Dictionary<object,object>>();
        public IList<string> removed=new List<string>();
    }

    [MessagePackObject(true)]
    public class MobileSyncListenLaterItems{

        public IList<MobileSyncListenLaterItem> added=new List<MobileSyncListenLaterItem>();
        public IList<MobileSyncListenLaterItem> updated=new List<MobileSyncListenLaterItem>();

        /// <summary>
        /// Removals are keyed by object and profile, because the same object can be in listen later
        /// for several profiles.
        /// </summary>
        public IList<ObjectIdProfile> removed=new List<ObjectIdProfile>();
    }

    [MessagePackObject(true)]
    public class MobileSyncLocations{

        public IList<MobileSyncLocation> added=new List<MobileSyncLocation>();
        public IList<string> removed=new List<string>();
        public IList<MobileSyncLocation> updated=new List<MobileSyncLocation>();
    }

    [MessagePackObject(true)]
    public class MobileSyncLocation{

        public string? locationId;
        public string? name;
        public bool isAvailable;
        public string? unavailableReason;
    }

    [MessagePackObject(true)]
    public class MobileSyncAlbumRatings{

        public IList<MobileSyncAlbumRating> updated=new List<MobileSyncAlbumRating>();
    }

    [MessagePackObject(true)]
    public class MobileSyncRedirect{

        public string? objectType;
        public string? fromObjectId;
        public string? toObjectId;
    }

    [MessagePackObject(true)]
    public class MobileSyncMetadataObjects{

        public IList<MobileSyncMetadataObject> updated=new List<MobileSyncMetadataObject>();

    }

    [MessagePackObject(true)]
    public class MobileSyncMetadataObject{

        public string? objectType;
        public string? objectId;
    }

    //// <summary>
    //// Represents the request data structure containing information
    //// about the sync API version, session token, mutations, UI language,
    //// and supported features.
    //// MobileSyncRequest represents the data structure for handling user requests within the API,
    //// capturing details about the user's session token, the version of the API being interacted with,
    //// a collection of mutations pertinent to the request, the preferred language for the user interface,
    //// and a set of required features as indicated by the client based on its platform's capabilities.
    //// </summary>
    [MessagePackObject(true)]
    public class MobileSyncRequest{

        public int syncApiVersion;

        public string? token;

        /// <summary>
        /// Each mutation arrives as an untyped map; which mutation class it maps to is not fixed by
        /// this type.
        /// </summary>
        public IList<IDictionary<object,object>>? mutations;

        //// <summary>Client must include the current language at the broker.
        //// Broker will respond with <see cref="MobileSyncClientState.uiLanguage"/></summary>
        public string? uiLanguage;

        public bool supportsLocations;

        public bool supportsSmartPlaylists;

        public bool supportsListenLater;

        public bool supportsShows;
    }

    #region Mutations

    #region Markers

    [MessagePackObject(true)]
    public class MarkerMutation{

        public string? mutationType;
        public string? timestamp;
        public string? objectType;
        public string? objectId;
        public string? profileId;
        public string? marker;
    }

    #endregion

    #region AlbumRatings

    [MessagePackObject(true)]
    public class AlbumRatingMutation{

        public string? mutationType;
        public string? timestamp;
        public string? albumId;
        public string? profileId;
        public int rating; //// 1 = thumbs down, 2 = thumbs up
    }

    #endregion

    #region Playlist

    [MessagePackObject(true)]
    public class EditPlaylistMutation_Name{

        //// For verification before applying change.
        public string? oldName;

        public string? newName;
    }

    [MessagePackObject(true)]
    public class EditPlaylistMutation_ProfileId{

        public string? oldProfileId;

        public string? newProfileId;
    }

    [MessagePackObject(true)]
    public class EditPlaylistMutation_Folder{

        public string? oldParentId;

        public string? newParentId;
    }

    [MessagePackObject(true)]
    public class EditPlaylistItem{

        public string? playlistItemId;
        public string? trackId;
    }

    [MessagePackObject(true)]
    public class EditPlaylistMutation_Items{

        //// For verification before applying change.
        public EditPlaylistItem[]? oldItems;

        public EditPlaylistItem[]? newItems;
    }

    [MessagePackObject(true)]
    public class EditPlaylistMutation{

        public string? mutationType;
        public string? timestamp;
        public string? modificationTime;

        //// Playlists always exist at the Root of the Playlist folder tree.
        public string? playlistId;

        public EditPlaylistMutation_Name? name;
        public EditPlaylistMutation_ProfileId? profileId;
        public EditPlaylistMutation_Items? items;
        public EditPlaylistMutation_Folder? parentId;
    }

    [MessagePackObject(true)]
    public class DeletePlaylistMutation{

        public string? mutationType;
        public string? timestamp;

        public string? playlistId;
    }

    #endregion

    #region PlaylistFolder

    [MessagePackObject(true)]
    public class EditPlaylistFolderMutation_Name{

        //// For verification before applying change.
        public string? oldName;

        public string? newName;
    }

    [MessagePackObject(true)]
    public class EditPlaylistFolderMutation_Parent{

        //// For verification before applying change.
        public string? oldParentId;

        public string? newParentId;
    }

    [MessagePackObject(true)]
    public class EditPlaylistFolderMutation{

        public string? mutationType;
        public string? timestamp;
        public string? modificationTime;

        public string? playlistFolderId;

        public EditPlaylistFolderMutation_Name? name;
        public EditPlaylistFolderMutation_Parent? parentId;
    }

    [MessagePackObject(true)]
    public class CreatePlaylistFolderMutation{

        public string? mutationType;
        public string? timestamp;

        public string? name;

        public string? playlistFolderId;

        public string? parentId;
    }

    [MessagePackObject(true)]
    public class DeletePlaylistFolderMutation{

        public string? mutationType;
        public string? timestamp;

        public string? playlistFolderId;
    }

    #endregion

    #region Favorites

    [MessagePackObject(true)]
    public class FolderMutation_ContentLocation{

        public string? locationId;

        public string? relativePath;
    }

    [MessagePackObject(true)]
    public class FavoriteFolderMutation{

        public string? mutationType;
        public string? timestamp;

        public string? profileId;

        public FolderMutation_ContentLocation? contentLocation;

        public bool isFavorite;
    }

    [MessagePackObject(true)]
    public class BanFolderMutation{

        public string? mutationType;
        public string? timestamp;

        public string? profileId;

        public FolderMutation_ContentLocation? contentLocation;

        public bool isBanned;
    }

    #endregion

    #region Tags

    [MessagePackObject(true)]
    public class EditTagMutation_Name{

        //// For verification before applying change.
        public string? oldName;

        public string? newName;
    }

    [MessagePackObject(true)]
    public class EditTagMutation_ProfileId{

        //// For verification before applying change.
        public string? oldProfileId;

        public string? newProfileId;
    }

    [MessagePackObject(true)]
    public class EditTagItem{

        public string? objectType;
        public string? objectId;
    }

    //// <summary>
    //// Only included if changed.
    //// </summary>
    [MessagePackObject(true)]
    public class EditTagMutation_Items{

        //// For verification before applying change.
        public EditTagItem[]? oldItems;

        public EditTagItem[]? newItems;
    }

    [MessagePackObject(true)]
    public class EditTagMutation{

        public string? mutationType;
        public string? timestamp;
        public string? modificationTime;

        //// Tags always exist at the Root of the Tag folder tree.
        public string? tagId;

        public EditTagMutation_Name? name;
        public EditTagMutation_ProfileId? profileId;

        //// Identifiers must be unique.
        public EditTagMutation_Items? items;
    }

    [MessagePackObject(true)]
    public class DeleteTagMutation{

        public string? mutationType;
        public string? timestamp;

        public string? tagId;
    }

    #endregion

    #region Recents

    [MessagePackObject(true)]
    public class RecentMutation{

        public string? mutationType;
        public string? timestamp;

        public string? profileId;

        public string? type;

        public string? objectType;

        public string? objectId;

        public string? text;
    }

    [MessagePackObject(true)]
    public class DeleteRecentMutation{

        public string? mutationType;
        public string? timestamp;

        public string? profileId;
        public string? recentId;
    }

    #endregion

    #region Listening History

    [MessagePackObject(true)]
    public class PlayHistoryRange{
        /// <summary>
        /// Both bounds are doubles, so a range can cover fractions of a second.
        /// </summary>
        public double start;
        public double end;
    }

    [MessagePackObject(true)]
    public class PlayHistoryMutation{
        public string? mutationType;
        public string? timestamp;
        public string? profileId;
        public string? zoneId;
        public string? trackId;
        public int playedSeconds;
        public int? lengthSeconds;
        public string? contextType;
        public string? contextId;
        public string? playedHow;
        public string? format;
        public string? startedAt;
        public string? endedAt;
        public List<PlayHistoryRange>? ranges;
    }

    #endregion

    #region Download

    [MessagePackObject(true)]
    public class ListenLaterMutation{
        public string? mutationType;
        public string? objectType;
        public string? objectId;
        public string? profileId;
        public string? timestamp;
    }

    [MessagePackObject(true)]
    public class ObjectId{
        public string? objectType;
        public string? objectId;
    }

    [MessagePackObject(true)]
    public class ObjectIdProfile{
        public string? objectType;
        public string? objectId;
        public string? profileId;
    }

    [MessagePackObject(true)]
    public class DownloadCompletedMutation{
        public string? mutationType;
        public string? timestamp;
        public string? profileId;
        public ObjectId? item;
        public string? downloadMode;
        public string? downloadQuality;
        /// <summary>
        /// Size is a long, so files over 2 GB fit.
        /// </summary>
        public long downloadSizeBytes;
    }

    [MessagePackObject(true)]
    public class DownloadRemovedMutation{
        public string? mutationType;
        public string? timestamp;
        public string? profileId;
        public ObjectId? item;
        public string? downloadMode;
        public string? removalReason;
    }

    #endregion

    #region Smart Downloads

    [MessagePackObject(true)]
    public class DownloadSmartRequest{
        public string? profileId;
        public string? token;
        public string? downloadQuality;
        /// <summary>
        /// Free storage on the device as a long byte count.
        /// </summary>
        public long availableStorageBytes;
    }

    [MessagePackObject(true)]
    public class DownloadSmartResponse{
        public string? status;
        public ObjectId[]? download;
        public ObjectId[]? remove;
    }

    #endregion

    #endregion

    [MessagePackObject(true)]
    public class Download{
        public string? objectId;
        public string? objectType;
        public string? timestamp;
        public string? profileId;
        public string? downloadMode;
        public string? downloadQuality;
        public long downloadSizeBytes;

        /// <summary>
        /// Throws when timestamp is null or not a parsable date; a value with an offset is
        /// converted to UTC.
        /// </summary>
        public DateTime UtcTimestamp=>DateTimeOffset.Parse(timestamp!).UtcDateTime;
    }
}
