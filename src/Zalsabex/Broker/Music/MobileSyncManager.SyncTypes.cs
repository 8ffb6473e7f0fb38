/*
 * Defines the MessagePack records that hold a mobile client's saved sync state and the item shapes
 * sent to the client. MobileSyncClientState is the root record: it holds one list per kind of
 * synced data, plus fields marked IgnoreMember that exist only in memory and a lazily built lookup
 * from download id to Download. The remaining classes are plain field holders with no behaviour.
 * Timestamps are longs in the client-state records but strings in MobileSyncListenLaterItem and
 * the modificationTime fields.
 */
using MessagePack;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Mobile;
using Zalsabex.Kv;
using Zalsabex.Logging;
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Zalsabex.Broker.Music
{
    public partial class MobileSyncManager : IDisposable
    {
        /// <summary>
        /// Private to MobileSyncManager, so only its code can use these two values.
        /// </summary>
        private enum MarkerOperation
        {
            Add,
            Remove
        }

        public partial class SmartDownloadScore
        {
            /// <summary>
            /// An explicit parameterless constructor still exists if another part of this partial
            /// class declares a constructor with parameters, which would otherwise remove the
            /// implicit one.
            /// </summary>
            public SmartDownloadScore() { }
        }
    }

    /// <summary>
    /// With keyAsPropertyName each public field is written as a map entry keyed by its name, so
    /// renaming a field changes the stored key and stored data no longer fills it.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncClientState
    {
        public long timestamp = 0;
        public string uiLanguage = null;
        public bool coverImagesResynced = false;

        /// <summary>
        /// Not serialized, so every new or loaded instance starts with this false.
        /// </summary>
        [IgnoreMember]
        internal bool DownloadsDirty = false;

        // in-memory index for fast downloadObjectId lookup; rebuilt from List on first access after load
        [IgnoreMember]
        private Dictionary<string, Download> _downloads_by_id;

        /// <summary>
        /// The first get builds the index from downloads and caches it; later changes to downloads,
        /// or replacing the list, are not picked up, so the list and the index match only if both
        /// are updated together.
        /// </summary>
        [IgnoreMember]
        internal Dictionary<string, Download> DownloadsById
        {
            get
            {
                if (_downloads_by_id == null)
                {
                    _downloads_by_id = new Dictionary<string, Download>();
                    // A null list gives an empty index, and that empty index stays cached even if
                    // downloads is set afterwards.
                    if (downloads != null)
                    {
                        foreach (var d in downloads)
                        {
                            // Indexer assignment keeps the last entry for a repeated objectId,
                            // e.g. two downloads with id "x" leave only the second in the index
                            // while both stay in the list; a null objectId throws.
                            _downloads_by_id[d.objectId] = d;
                        }
                    }
                }
                return _downloads_by_id;
            }
        }

        /// <summary>
        /// Ignored by serialization and initialized to true, so every new or freshly loaded state
        /// starts marked dirty.
        /// </summary>
        [IgnoreMember]
        public bool libraryIsDirty = true;
        public IList<MobileSyncClientStatePlaylist> playlists = new List<MobileSyncClientStatePlaylist>();
        public IList<MobileSyncClientStatePlaylistFolder> playlistFolders = new List<MobileSyncClientStatePlaylistFolder>();
        public IList<MobileSyncClientStateTag> tags = new List<MobileSyncClientStateTag>();

        public IList<MobileSyncMarker> markers = new List<MobileSyncMarker>();
        public IList<MobileSyncProfile> profiles = new List<MobileSyncProfile>();
        public IList<MobileSyncClientStateAlbumRating> albumRatings = new List<MobileSyncClientStateAlbumRating>();
        public IList<string> recentIds = new List<string>();
        public IList<MobileSyncClientStateLocation> locations = new List<MobileSyncClientStateLocation>();
        public IList<MobileSyncClientStateListenLater> listenLaterItems = new List<MobileSyncClientStateListenLater>();
        public IList<Download> downloads = new List<Download>();
        /// <summary>
        /// A HashSet, so adding an id that is already present has no effect.
        /// </summary>
        public ISet<string> userRemovedDownloadIds = new HashSet<string>();

    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncClientStateLocation
    {
        public string locationId;
        public string name;
        public bool isAvailable;
        public string unavailableReason;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncClientStateListenLater
    {
        public string objectType;
        public string objectId;
        public string profileId;
        public long timestamp;
        public string state;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncClientStatePlaylist
    {
        public string playlistId;
        public long timestamp;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncClientStatePlaylistFolder
    {
        public string playlistFolderId;
        public long timestamp;
        public bool isVisible;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncClientStateTag
    {
        public string tagId;
        public long timestamp;
        public string expansionHash;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncClientStateAlbumRating
    {
        public string albumId;
        public string profileId;
        public int rating;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncProfile
    {
        public string profileId;
        public string name;
        public string imageUri;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncProfileSettings
    {
        public string profileId;
        public bool hasUsedListenLater;
        /// <summary>
        /// No initializer, so this is null unless it is assigned or present in the data.
        /// </summary>
        public IList<string> listenLaterImageUris;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncListenLaterItem
    {
        public string objectId;
        public string objectType;
        public string profileId;
        /// <summary>
        /// A string here, while MobileSyncClientStateListenLater.timestamp is a long.
        /// </summary>
        public string timestamp;
        public string status;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncPlaylistItem
    {
        public string playlistItemId;
        public string trackId;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncPlaylist
    {
        public string playlistId;
        public string profileId;
        public string name;
        /// <summary>
        /// Starts null, unlike items below, which starts as an empty list.
        /// </summary>
        public IList<string> imageUris;
        public string coverImageUri;
        public string type;
        public int itemCount;
        public int lengthSeconds;
        public string modificationTime;
        public bool canEdit;
        public bool canDelete;
        public bool isDownloadSupported;
        public IList<MobileSyncPlaylistItem> items = new List<MobileSyncPlaylistItem>();
        public string parentId;
        public string focusFilterBlob;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncPlaylistFolder
    {
        public string playlistFolderId;
        public string name;
        public string folderType;
        public string modificationTime;
        public string parentId;
        public bool canEdit;
        public bool canDelete;
        public bool allowSubFolders;
        public bool canAddContent;
        /// <summary>
        /// Starts as an empty list, so a new folder has no children rather than a null list.
        /// </summary>
        public IList<string> childrenIds = new List<string>();
        public bool isVisible;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncTagItem
    {
        public string objectType;
        public string objectId;
        public string localizedName;
        public string imageUri;
    }

    [MessagePackObject(keyAsPropertyName: true)]
    public class MobileSyncTagExpansion
    {
        /// <summary>
        /// Each id list starts empty, so a new expansion can be filled without null checks.
        /// </summary>
        public IList<string> albumIds = new List<string>();
        public IList<string> artistIds = new List<string>();
        public IList<string> composerIds = new List<string>();
        public IList<string> trackIds = new List<string>();
        public IList<string> compositionIds = new List<string>();
    }
}
