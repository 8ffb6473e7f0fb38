/*
 * Declares the playlist manager on top of the public playlists API. It looks up playlists by Sooid
 * and keeps storage-backend playlist files in step as they are added, deleted or modified. It also
 * lists existing files per backend, resolves streaming items and creates playlists. Load, Clear
 * and EndMutation act on the whole set.
 */
using Eldelin.Broker.Api;
using Eldelin.Broker.Music;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker;

namespace Zalsabex.Broker.Music {

    public interface IPlaylistManager : Api.Playlists
    {
        /// <summary>
        /// The library is write-only: it is handed to the manager but cannot be read back.
        /// </summary>
        Library Library { set; }

        int DatabaseMigrationVersion { get; }

        Playlist GetPlaylistById(Sooid id);
        void UpdateStorageBackendPlaylist(Playlist playlist, Storage.IStorageBackend backend, Storage.MediaFile file);
        void NotifyStorageBackendPlaylistAdded(Storage.IStorageBackend backend, Storage.MediaFile file);
        bool NotifyStorageBackendPlaylistDeleted(Storage.IStorageBackend backend, Sooid filekey);
        bool NotifyStorageBackendPlaylistModified(Storage.IStorageBackend backend, Storage.MediaFileModification mod);

        IEnumerable<Storage.ExistingMediaFile> GetExistingFiles(Guid storagebackendid);

        bool TryGetPlaylist(Sooid id, out Playlist playlist);

        /// <summary>
        /// A null folder id is accepted and still maps to a playlist type.
        /// </summary>
        PlaylistType FolderIdToPlaylistType(Sooid? folderid);

        /// <summary>
        /// Resolves track Sooids to playlist items asynchronously, taking into account the items
        /// already present and an optional storage backend.
        /// </summary>
        Task<List<PlaylistItem>> GetStreamingItemsAsync(IEnumerable<Sooid> tracksooids, IList<PlaylistItem> existing_items, Guid? storagebackendid);

        void ReplaceTracksForMobile(Playlist playlist, IList<PlaylistItem> oldItems, IList<PlaylistItem> newItems);

        /// <summary>
        /// Only profile, type, name, description and items are required. The optional arguments
        /// default to null, or false for isreadonly. They carry backend file identity, times, sync
        /// info, ids, folder, and album or track criteria.
        /// </summary>
        Playlist CreatePlaylist(Profile profile,
                                PlaylistType type,
                                string name,
                                string description,
                                IEnumerable<PlaylistItem> items,
                                Guid? storagebackendid = null,
                                long? filekey = null,
                                long? ctime = null,
                                long? mtime = null,
                                long? usermtime = null,
                                PlaylistSyncData syncinfo = null,
                                Sooid? playlistid = null,
                                Sooid? playlistfolderid = null,
                                bool isreadonly = false,
                                AlbumQueryCriteria albumcriteria = null,
                                TrackQueryCriteria trackcriteria = null);

        void Load();
        void Clear();
        bool EndMutation(bool mutated);
    }
}
