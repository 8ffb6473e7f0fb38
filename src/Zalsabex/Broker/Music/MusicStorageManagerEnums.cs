/*
 * Defines the data contracts for the mobile sync exchange, serialized with MessagePack keyed by
 * member name, so each field name is its wire key and renaming a field changes the format. A
 * MobileSyncRequest carries a version, a token, capability flags and the client's mutations as raw
 * maps. A MobileSyncResponse returns change sets for each kind of object, most split into added,
 * updated and removed lists. The remaining classes describe single mutations for markers, ratings,
 * playlists, folders, tags, recents, listen-later items, downloads and play history, plus the
 * smart download request and reply. MobileSyncMarker is the only class with behavior beyond
 * fields, namely value equality, and Download adds one computed property.
 */
using System;
using System.Collections.Generic;

using Base;
using MusicDb;
using Zalsabex.Storage;

namespace Zalsabex.Broker.Music
{
    #region Mobile Sync

    /// <summary>
    /// One tag as sent to a client; items starts empty so it serializes as an empty list unless
    /// filled, and itemCount is a separate field, not derived from items here.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncTag
    {
        public string tagId;
        public string profileId;
        public string name;
        public IList<string> imageUris;
        public IList<MobileSyncTagItem> items = new List<MobileSyncTagItem>();
        public int itemCount;
        public string modificationTime;
        public string creationTime;
        public MobileSyncTagExpansion expansion;
    }

    /// <summary>
    /// Compared by value: two markers holding the same four strings are equal, so they can be
    /// deduplicated in sets or used as dictionary keys.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncMarker
    {
        public string objectType;
        public string objectId;
        public string profileId;
        public string marker;

        /// <summary>
        /// Compares all four fields with string ==, so two nulls in the same field count as equal;
        /// a null argument or any other type gives false.
        /// </summary>
        public override bool Equals(object oo)
        {
            var ll = oo as MobileSyncMarker;
            if (ll == null)
                return false;
            return
                ll.objectType == objectType
                && ll.objectId == objectId
                && ll.profileId == profileId
                && ll.marker == marker;
        }

        public override int GetHashCode()
        {
            // Combines the same four fields that Equals compares, so equal markers hash alike;
            // only profileId is null-checked and adds 0 when null. XOR ignores order, so two
            // markers with objectType and objectId swapped hash the same and only Equals tells
            // them apart.
            return objectType.GetHashCode() ^ objectId.GetHashCode() ^ marker.GetHashCode() ^ (profileId?.GetHashCode() ?? 0);
        }
    }

    /// <summary>
    /// rating is nullable, so an album can be reported with no rating rather than a number.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncAlbumRating
    {
        public string albumId;
        public string profileId;
        public int? rating;
    }

    /// <summary>
    /// Change-set shape shared by the collections below: added and updated hold full objects,
    /// removed holds only ids, and every list starts empty.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncProfiles
    {
        public IList<MobileSyncProfile> added = new List<MobileSyncProfile>();
        public IList<MobileSyncProfile> updated = new List<MobileSyncProfile>();
        public IList<string> removed = new List<string>();
    }

    /// <summary>
    /// Markers carry no updated list; since equality covers all four fields, a marker with a
    /// different value is a different marker.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncMarkers
    {
        public IList<MobileSyncMarker> added = new List<MobileSyncMarker>();
        public IList<MobileSyncMarker> removed = new List<MobileSyncMarker>();
    }

    [MessagePack.MessagePackObject(true)]
    public class MobileSyncPlaylists
    {
        public IList<MobileSyncPlaylist> added = new List<MobileSyncPlaylist>();
        public IList<MobileSyncPlaylist> updated = new List<MobileSyncPlaylist>();
        public IList<string> removed = new List<string>();
    }

    [MessagePack.MessagePackObject(true)]
    public class MobileSyncPlaylistFolders
    {
        public IList<MobileSyncPlaylistFolder> added = new List<MobileSyncPlaylistFolder>();
        public IList<MobileSyncPlaylistFolder> updated = new List<MobileSyncPlaylistFolder>();
        public IList<string> removed = new List<string>();
    }

    [MessagePack.MessagePackObject(true)]
    public class MobileSyncTags
    {
        public IList<MobileSyncTag> added = new List<MobileSyncTag>();
        public IList<MobileSyncTag> updated = new List<MobileSyncTag>();
        public IList<string> removed = new List<string>();
    }

    /// <summary>
    /// Added recents are untyped key/value maps rather than a class, so their keys are not fixed
    /// here; removals are plain ids.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncRecents
    {
        public IList<Dictionary<object, object>> added = new List<Dictionary<object, object>>();
        public IList<string> removed = new List<string>();
    }

    /// <summary>
    /// Removals are identified by object type, object id and profile together instead of by a
    /// single id string.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncListenLaterItems
    {
        public IList<MobileSyncListenLaterItem> added = new List<MobileSyncListenLaterItem>();
        public IList<MobileSyncListenLaterItem> updated = new List<MobileSyncListenLaterItem>();
        public IList<ObjectIdProfile> removed = new List<ObjectIdProfile>();
    }

    /// <summary>
    /// Same three lists as the other change sets in a different order; readers that go by key names
    /// are not affected by the order.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncLocations
    {
        public IList<MobileSyncLocation> added = new List<MobileSyncLocation>();
        public IList<string> removed = new List<string>();
        public IList<MobileSyncLocation> updated = new List<MobileSyncLocation>();
    }

    [MessagePack.MessagePackObject(true)]
    public class MobileSyncLocation
    {
        public string locationId;
        public string name;
        public bool isAvailable;
        public string unavailableReason;
    }

    [MessagePack.MessagePackObject(true)]
    public class MobileSyncAlbumRatings
    {
        public IList<MobileSyncAlbumRating> updated = new List<MobileSyncAlbumRating>();
    }

    [MessagePack.MessagePackObject(true)]
    public class MobileSyncRedirect
    {
        public string objectType;
        public string fromObjectId;
        public string toObjectId;
    }

    /// <summary>
    /// Lists only which objects changed, by type and id, without their contents.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncMetadataObjects
    {
        public IList<MobileSyncMetadataObject> updated = new List<MobileSyncMetadataObject>();
    }

    [MessagePack.MessagePackObject(true)]
    public class MobileSyncMetadataObject
    {
        public string objectType;
        public string objectId;
    }

    /// <summary>
    /// syncApiVersion and the supports and renders flags describe what the client can handle.
    /// mutations stays untyped: each entry is a raw map whose mutationType and other fields are
    /// read by key rather than through a fixed class, and the list is null unless set.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncRequest
    {
        public int syncApiVersion;
        public string token;
        public IList<IDictionary<object, object>> mutations;

        public string uiLanguage;

        public bool supportsLocations;
        public bool supportsSmartPlaylists;
        public bool supportsListenLater;
        public bool clientRendersPlaylistCoverImages;
        public bool supportsShows;
    }

    /// <summary>
    /// Every change set starts as an empty object, so a reply that fills none of them still
    /// serializes each one; locations and hasDownloadableAlbums start null and are written as nil
    /// unless assigned.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MobileSyncResponse
    {
        public string status;
        public string token;
        public bool reset;
        public bool isPartial;
        public MobileSyncLocations locations;

        public MobileSyncProfiles profiles = new MobileSyncProfiles();
        public MobileSyncMetadataObjects metadataObjects = new MobileSyncMetadataObjects();
        public MobileSyncMarkers markers = new MobileSyncMarkers();
        public MobileSyncTags tags = new MobileSyncTags();
        public MobileSyncPlaylists playlists = new MobileSyncPlaylists();
        public MobileSyncPlaylistFolders playlistFolders = new MobileSyncPlaylistFolders();
        public MobileSyncAlbumRatings albumRatings = new MobileSyncAlbumRatings();
        public MobileSyncRecents recents = new MobileSyncRecents();
        public MobileSyncListenLaterItems listenLaterItems = new MobileSyncListenLaterItems();
        public IList<MobileSyncProfileSettings> profileSettings = new List<MobileSyncProfileSettings>();
        public bool? hasDownloadableAlbums;
    }

    #endregion

    #region Mutations

    /// <summary>
    /// Mutation classes share mutationType and timestamp, both kept as strings and not parsed here.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class MarkerMutation
    {
        public string mutationType;
        public string timestamp;
        public string objectType;
        public string objectId;
        public string profileId;
        public string marker;
    }

    #region MyMusic

    /// <summary>
    /// Unlike MobileSyncAlbumRating, rating here is a plain int, so a message without it reads as
    /// 0.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class AlbumRatingMutation
    {
        public string mutationType;
        public string timestamp;
        public string albumId;
        public string profileId;
        public int rating;
    }

    #endregion

    #region Playlists

    /// <summary>
    /// Each edited playlist attribute travels as a pair of its previous and new value.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class EditPlaylistMutation_Name
    {
        public string oldName;
        public string newName;
    }

    [MessagePack.MessagePackObject(true)]
    public class EditPlaylistMutation_ProfileId
    {
        public string oldProfileId;
        public string newProfileId;
    }

    [MessagePack.MessagePackObject(true)]
    public class EditPlaylistMutation_Folder
    {
        public string oldParentId;
        public string newParentId;
    }

    [MessagePack.MessagePackObject(true)]
    public class EditPlaylistItem
    {
        public string playlistItemId;
        public string trackId;
    }

    /// <summary>
    /// Whole item arrays from before and after the edit, each item pairing its playlist item id
    /// with a track id.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class EditPlaylistMutation_Items
    {
        public EditPlaylistItem[] oldItems;
        public EditPlaylistItem[] newItems;
    }

    /// <summary>
    /// The four change objects start null and are independent of each other, so one mutation can
    /// carry any mix of name, profile, item and folder changes.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class EditPlaylistMutation
    {
        public string mutationType;
        public string timestamp;
        public string modificationTime;
        public string playlistId;
        public EditPlaylistMutation_Name name;
        public EditPlaylistMutation_ProfileId profileId;
        public EditPlaylistMutation_Items items;
        public EditPlaylistMutation_Folder parentId;
    }

    /// <summary>
    /// Carries the new playlist's id and full initial item list; parentId holds a folder id in the
    /// same sense as in EditPlaylistMutation_Folder, and focusFilterBlob is kept as a string.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class CreatePlaylistMutation
    {
        public string playlistId;
        public string mutationType;
        public string timestamp;
        public string name;
        public string profileId;
        public EditPlaylistItem[] items;
        public string parentId;
        public string focusFilterBlob;
    }

    [MessagePack.MessagePackObject(true)]
    public class DeletePlaylistMutation
    {
        public string mutationType;
        public string timestamp;
        public string playlistId;
    }

    [MessagePack.MessagePackObject(true)]
    public class EditPlaylistFolderMutation_Name
    {
        public string oldName;
        public string newName;
    }

    [MessagePack.MessagePackObject(true)]
    public class EditPlaylistFolderMutation_Parent
    {
        public string oldParentId;
        public string newParentId;
    }

    /// <summary>
    /// Same old and new pattern as playlist edits, covering a folder's name and parent.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class EditPlaylistFolderMutation
    {
        public string mutationType;
        public string timestamp;
        public string modificationTime;
        public string playlistFolderId;
        public EditPlaylistFolderMutation_Name name;
        public EditPlaylistFolderMutation_Parent parentId;
    }

    [MessagePack.MessagePackObject(true)]
    public class CreatePlaylistFolderMutation
    {
        public string mutationType;
        public string timestamp;
        public string name;
        public string playlistFolderId;
        public string parentId;
    }

    [MessagePack.MessagePackObject(true)]
    public class DeletePlaylistFolderMutation
    {
        public string mutationType;
        public string timestamp;
        public string playlistFolderId;
    }

    #endregion

    #region Tags

    /// <summary>
    /// Addresses a folder by location id plus a path relative to that location rather than by an
    /// object id.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class FolderMutation_ContentLocation
    {
        public string locationId;
        public string relativePath;
    }

    /// <summary>
    /// Favorite and ban mutations share this shape; the bool carries the new state, so one mutation
    /// type both sets and clears it.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class FavoriteFolderMutation
    {
        public string mutationType;
        public string timestamp;
        public string profileId;
        public FolderMutation_ContentLocation contentLocation;
        public bool isFavorite;
    }

    [MessagePack.MessagePackObject(true)]
    public class BanFolderMutation
    {
        public string mutationType;
        public string timestamp;
        public string profileId;
        public FolderMutation_ContentLocation contentLocation;
        public bool isBanned;
    }

    [MessagePack.MessagePackObject(true)]
    public class EditTagMutation_Name
    {
        public string oldName;
        public string newName;
    }

    [MessagePack.MessagePackObject(true)]
    public class EditTagMutation_ProfileId
    {
        public string oldProfileId;
        public string newProfileId;
    }

    [MessagePack.MessagePackObject(true)]
    public class EditTagItem
    {
        public string objectType;
        public string objectId;
    }

    [MessagePack.MessagePackObject(true)]
    public class EditTagMutation_Items
    {
        public EditTagItem[] oldItems;
        public EditTagItem[] newItems;
    }

    /// <summary>
    /// Tag edits mirror playlist edits, but their items name any object by type and id instead of
    /// pointing at tracks.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class EditTagMutation
    {
        public string mutationType;
        public string timestamp;
        public string modificationTime;
        public string tagId;
        public EditTagMutation_Name name;
        public EditTagMutation_ProfileId profileId;
        public EditTagMutation_Items items;
    }

    [MessagePack.MessagePackObject(true)]
    public class CreateTagMutation
    {
        public string tagId;
        public string mutationType;
        public string timestamp;
        public string name;
        public string profileId;
        public EditTagItem[] items;
    }

    [MessagePack.MessagePackObject(true)]
    public class DeleteTagMutation
    {
        public string mutationType;
        public string timestamp;
        public string tagId;
    }

    #endregion

    #region Recents

    [MessagePack.MessagePackObject(true)]
    public class RecentMutation
    {
        public string mutationType;
        public string timestamp;
        public string profileId;
        public string type; // this is 'Artists' or 'Albums' or 'Tracks' or 'Folder' or 'Search'
        public string objectType;
        public string objectId;
        public string text;
    }

    /// <summary>
    /// Removes a recent by its own id, not by the object it refers to.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class DeleteRecentMutation
    {
        public string mutationType;
        public string timestamp;
        public string profileId;
        public string recentId;
    }

    #endregion

    #region Listen Later

    [MessagePack.MessagePackObject(true)]
    public class ListenLaterMutation
    {
        public string mutationType;
        public string objectType;
        public string objectId;
        public string profileId;
        public string timestamp;
    }

    #endregion

    #region Play Now

    /// <summary>
    /// Type and id pair used for download items and for the smart download lists; ObjectIdProfile
    /// adds the owning profile.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class ObjectId
    {
        public string objectType;
        public string objectId;
    }

    [MessagePack.MessagePackObject(true)]
    public class ObjectIdProfile
    {
        public string objectType;
        public string objectId;
        public string profileId;
    }

    /// <summary>
    /// downloadSizeBytes is a long, so sizes beyond int's 2,147,483,647 bytes still fit.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class DownloadCompletedMutation
    {
        public string mutationType;
        public string timestamp;
        public string profileId;
        public ObjectId item;
        public string downloadMode;
        public string downloadQuality;
        public long downloadSizeBytes;
    }

    [MessagePack.MessagePackObject(true)]
    public class DownloadRemovedMutation
    {
        public string mutationType;
        public string timestamp;
        public string profileId;
        public ObjectId item;
        public string downloadMode;
        public string removalReason;
    }

    /// <summary>
    /// Request for one profile, carrying the wanted quality and the free space in bytes as a long.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class DownloadSmartRequest
    {
        public string profileId;
        public string token;
        public string downloadQuality; //one of "Standard", "High", "Lossless"
        public long availableStorageBytes;
    }
   
    /// <summary>
    /// download and remove are arrays that start null, not empty.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class DownloadSmartResponse
    {
        public String status; //one of "Token", "Partial"
        public ObjectId[] download;
        public ObjectId[] remove;
    }

    /// <summary>
    /// Download record holding the same data as DownloadCompletedMutation, with the item's type and
    /// id flattened into top-level fields.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class Download
    {
        public string objectId;
        public string objectType;
        public string timestamp;
        public string profileId;
        public string downloadMode;
        public string downloadQuality;
        public long downloadSizeBytes;

        /// <summary>
        /// Parses timestamp on every read and applies any offset in the string: a time of 14:00
        /// with offset +02:00 comes back as 12:00 UTC, while a string with no offset is taken as
        /// local time.
        /// </summary>
        public DateTime UtcTimestamp { get { return DateTimeOffset.Parse(timestamp).UtcDateTime; } }
    }

    #endregion

    #region Play History

    /// <summary>
    /// start and end are doubles, so range bounds can be fractional.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class PlayHistoryRange
    {
        public double start;
        public double end;
    }

    /// <summary>
    /// Reports one play: playedSeconds is a plain int, lengthSeconds may be null, and ranges lists
    /// the played spans.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class PlayHistoryMutation
    {
        public string mutationType;
        public string timestamp;
        public string profileId;
        public string zoneId;
        public string trackId;
        public int playedSeconds;
        public int? lengthSeconds;
        public string contextType;
        public string contextId;
        public string playedHow;
        public string format;
        public string startedAt;
        public string endedAt;

        public List<PlayHistoryRange> ranges;
    }

    #endregion
    #endregion
}
