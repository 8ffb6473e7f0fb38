/*
 * Persists playlists, playlist folders, per-profile playlist hit counts and a migration version in
 * one LevelDB key space, each record kind under its own leading key byte. Every playlist and
 * folder is stored twice, as the full encoded message and as a LoadPlaylist or LoadPlaylistFolder
 * summary, and both are written in a single batch so they change together. Readers scan one kind
 * by seeking to its prefix byte and stopping at the first key of another kind. Summaries that fail
 * with a version error are rebuilt from the full record and written back. MigrateIfNeeded rewrites
 * stored records step by step up to the version the playlist manager reports and then stores that
 * version, while Vacuum walks a raw key space, reporting referenced ids to a VacuumOperation and
 * copying entries across.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Messaging;
using Zalsabex.Storage.Core;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Eldelin.Msg.Metadata;

namespace Eldelin.Broker.Music
{
    public class PlaylistDb : IDisposable
    {
        /// <summary>
        /// Leading byte of each key. Record kinds sort by this byte, and the prefix scans below
        /// depend on that ordering; the migration version key is this single byte alone.
        /// </summary>
        const byte MIGRATION_VERSION     = 0;
        const byte PLAYLIST_RECORD       = 10;
        const byte LOAD_PLAYLIST_RECORD  = 11;
        const byte TOP_PLAYLISTS_RECORD  = 12;
        const byte LOAD_PL_FOLDER_RECORD = 13;
        const byte PL_FOLDER_RECORD      = 14;

        /// <summary>
        /// Retained in the constructor and released in Dispose, so each PlaylistDb holds one
        /// reference on the shared database.
        /// </summary>
        private readonly LevelDb.Database _db;
        private readonly LevelDb.KeySpace _ks;
        private readonly State _state;

        /// <summary>
        /// Target version for migration, read live from the playlist manager's state rather than
        /// stored here; MigrateIfNeeded writes it as the stored version at the end.
        /// </summary>
        public int CurrentMigrationVersion => _state.Music.Library.PlaylistManager.DatabaseMigrationVersion;

        public PlaylistDb(State state, LevelDb.Database db)
        {
            _state = state;
            _db = db.Retain();
            _ks = _db.GetKeySpace(4);
        }

        /// <summary>
        /// Key for singleton records: a one-byte array holding only the record kind.
        /// </summary>
        public static byte[] KEY(byte first)
        {
            return new byte[] { first };
        }

        /// <summary>
        /// Brings stored records up to CurrentMigrationVersion in steps and then stores that
        /// version. With no stored version the start is 0, so for a target of 2 the 0-&gt;1 step
        /// runs and sets migrated_version to 1, and then the 1-&gt;2 step runs in the same call.
        /// The version is written even when no step ran.
        /// </summary>
        public void MigrateIfNeeded()
        {
            var migrated_version = 0;
            byte[] r;
            // A missing version key means the store was never migrated, and it is treated as
            // version 0.
            if (_ks.TryGetValue(KEY(MIGRATION_VERSION), out r))
            {
                var pos = 0;
                migrated_version = BinaryHelper.ReadInteger(r, ref pos);
            }
            Debug.WriteInfo("[playlistdb] opened. migration version = {0} current version = {1}", migrated_version, CurrentMigrationVersion);

            if (migrated_version == 0 && CurrentMigrationVersion > 0)
            {
                Debug.WriteInfo("[playlistdb] migrating 0->1");
                // ToList drains the scan first, so the Put calls inside the loop write to the key
                // space after the iterator over it has finished.
                foreach (var playlist in LoadFullPlaylists().ToList())
                {
                    var needs_migration = false;

                    if (playlist.FileKey.HasValue)
                    {
                        var sooid = TinySooid.Get(playlist.FileKey.Value);
                        // The file key is expanded to a Sooid so
                        // LibraryUtils.NormalizeBrokenFileKey can rewrite it, then packed back to
                        // its compact form.
                        playlist.FileKey = TinySooid.Get(LibraryUtils.NormalizeBrokenFileKey(sooid));
                        needs_migration = true;
                    }

                    foreach (var item in playlist.Items)
                    {
                        if (item.FileKey.HasValue)
                        {
                            var sooid = TinySooid.Get(item.FileKey.Value);
                            item.FileKey = TinySooid.Get(LibraryUtils.NormalizeBrokenFileKey(sooid));
                            needs_migration = true;
                        }
                    }

                    // A playlist is rewritten whenever it or any of its items has a file key,
                    // whether or not normalisation changed the value; Put also refreshes its
                    // LoadPlaylist summary.
                    if (needs_migration)
                    {
                        Debug.WriteDebug("migrating playlist {0}",  playlist.PlaylistId);
                        Put(playlist);
                    }
                }
                Debug.WriteInfo("[music/playlistdb] done migrating 0->1");
                // Setting the version to 1 here lets the 1->2 step below run straight after this
                // one.
                migrated_version = 1;
            }

            // special version for the new organisation of playlist folders, which is what we move to in migration version 2.
            if (migrated_version == 1 && CurrentMigrationVersion == 2)
            {
                Debug.WriteInfo("[playlistdb] migrating 1 -> 2");

                var playlists = LoadFullPlaylists().ToList();
                // Valid profiles are the distinct profile ids carried by playlists that still
                // resolve to an account profile; playlists without a profile, or whose profile is
                // gone, are not counted. Example: playlists owned by A, A, B and nobody give a
                // count of 2.
                var valid_profiles = playlists.Select(pl => pl.ProfileId).Where(x => x.HasValue && _state.Accounts.GetProfile(x.Value) != null).Distinct().ToList();

                Log.WriteInfo($"[music/playlistdb] Valid profiles count: {valid_profiles.Count}");

                // if only one profile exists (or none!), all playlists move into the root.
                // if more than one profile exists, profile playlists move to a new user folder, and the remainder are moved to a shared folder.

                // migrate profile folders:

                var profile_folders = new Dictionary<Sooid, Sooid>();

                // Per-profile folders are created only when at least two valid profiles exist;
                // with one or none, user playlists go to the root in the loop below.
                if (valid_profiles.Count > 1)
                {
                    foreach (var profileid in valid_profiles)
                    {
                        var profile = profileid.HasValue ? _state.Accounts.GetProfile(profileid.Value) : null;
                        if (profile != null)
                        {
                            // The folder id is built from the profile's own guid, so the same
                            // profile always maps to the same folder id rather than a random one.
                            var folder = new MusicDb.PlaylistFolder()
                            {
                                PlaylistFolderId = new Sooid(10, profileid.Value.GuidData),
                                PlaylistFolderType = Utils.Parse<MusicDb.PlaylistFolderType>(Eldelin.Broker.Api.PlaylistFolderType.Profile),
                                Name = profile.Name,
                                ParentId = PlaylistManagerV2.RootFolderId
                            };
                            Put(folder);
                            // Maps each profile id to its folder id, for the User case in the
                            // playlist loop.
                            profile_folders.Add(profile.ProfileId, folder.PlaylistFolderId);
                        }
                    }
                }

                // create shared folder, but only if we need it. (we check as we migrate playlists)

                var shared_playlist_folder_id = new Sooid(10, Guid.NewGuid());
                // Counts playlists sent to the shared folder id. The folder record is written
                // afterwards only if this is above zero; otherwise the random id is never used.
                var shared_playlists_found = 0;

                foreach (var playlist in playlists)
                {
                    // set modification time for playlists that lack one
                    if (!playlist.UserModificationTime.HasValue)
                    {
                        Log.WriteDebug($"Playlist {playlist.Name} does not have UserModificationTime. Setting to now for migration.");
                        // The old Timestamp becomes the user modification time before Timestamp
                        // itself is overwritten with the migration time.
                        playlist.UserModificationTime = playlist.Timestamp;
                    }

                    // update timestamp -- we didn't have one before, so now we do
                    playlist.Timestamp = TimestampUtil.Get();

                    // move to their folders:
                    switch (Utils.Parse<PlaylistType>(playlist.Type))
                    {
                        // Streaming-service playlists go to fixed service folders whose ids come
                        // from PlaylistManagerV2.
                        case PlaylistType.Tidal:
                            playlist.PlaylistFolderId = PlaylistManagerV2.TidalFolderId;
                            break;

                        case PlaylistType.Qobuz:
                            playlist.PlaylistFolderId = PlaylistManagerV2.QobuzFolderId;
                            break;

                        case PlaylistType.KKBox:
                            playlist.PlaylistFolderId = PlaylistManagerV2.KKBoxFolderId;
                            break;

                        // Imported and iTunes playlists also become read-only, in addition to
                        // moving folder.
                        case PlaylistType.Imported:
                            playlist.PlaylistFolderId = PlaylistManagerV2.ImportedFolderId;
                            playlist.IsReadOnly = true;
                            break;

                        case PlaylistType.ITunes:
                            playlist.PlaylistFolderId = PlaylistManagerV2.ITunesFolderId;
                            playlist.IsReadOnly = true;
                            break;

                        // Checks run in this order: single-profile store first, then ownerless
                        // playlists, then the owner's folder. A profile id with no folder entry
                        // falls back to the root.
                        case PlaylistType.User:
                            // with one profile or none, everything goes direct to the root:
                            if (valid_profiles.Count <= 1)
                            {
                                playlist.PlaylistFolderId = PlaylistManagerV2.RootFolderId;
                                break;
                            }

                            // shared playlists (no profile id) move to the shared folder.
                            if (!playlist.ProfileId.HasValue)
                            {
                                shared_playlists_found += 1;
                                playlist.PlaylistFolderId = shared_playlist_folder_id;
                                break;
                            }

                            if (profile_folders.TryGetValue(playlist.ProfileId.Value, out var pf))
                                playlist.PlaylistFolderId = pf;
                            else
                                playlist.PlaylistFolderId = PlaylistManagerV2.RootFolderId;
                            break;

                        // Root and Folder entries keep their existing folder id but are still
                        // written back below with the new timestamp.
                        case PlaylistType.Root:
                        case PlaylistType.Folder:
                            break;
                    }

                    Debug.WriteDebug("[music/playlistdb] migrating playlist {0}", playlist.PlaylistId);
                    // Every playlist is written back, including those whose folder did not change.
                    Put(playlist);
                }

                if (shared_playlists_found > 0)
                {
                    Debug.WriteInfo("[music/playlistdb] shared playlists exist, creating shared folder");
                    var shared_folder = new MusicDb.PlaylistFolder()
                    {
                        PlaylistFolderId = shared_playlist_folder_id,
                        PlaylistFolderType = Utils.Parse<MusicDb.PlaylistFolderType>(Eldelin.Broker.Api.PlaylistFolderType.Shared),
                        Name = "Shared Playlists",
                        ParentId = PlaylistManagerV2.RootFolderId
                    };
                    Put(shared_folder);
                }

                Debug.WriteInfo("[music/playlistdb] done migrating 1->2");
            }

            // remember the version in the database.
            using (var memoryStream = new MemoryStream())
                {
                    // Encoded with BinaryHelper.WriteInteger and read back with ReadInteger at the
                    // top of this method.
                    BinaryHelper.WriteInteger(CurrentMigrationVersion, memoryStream);
                    _ks.Put(KEY(MIGRATION_VERSION), ByteBuffer.Get(memoryStream.ToArray()));
                }
        }

        /// <summary>
        /// Releases the reference taken by Retain in the constructor.
        /// </summary>
        public void Dispose()
        {
            _db.Release();
        }

        /// <summary>
        /// The summary key is the LOAD_PLAYLIST_RECORD byte followed by the serialised playlist id;
        /// the full record uses the same id under PLAYLIST_RECORD.
        /// </summary>
        private byte[] _MakeLoadPlaylistKey(Sooid playlistid)
        {
            using (var stream = new MemoryStream())
            {
                BinaryHelper.WriteByte(LOAD_PLAYLIST_RECORD, stream);
                BinaryHelper.WriteSooid(playlistid, stream);
                return stream.ToArray();
            }
        }

        private byte[] _MakePlaylistKey(Sooid playlistid)
        {
            using (var stream = new MemoryStream())
            {
                BinaryHelper.WriteByte(PLAYLIST_RECORD, stream);
                BinaryHelper.WriteSooid(playlistid, stream);
                return stream.ToArray();
            }
        }

        private byte[] _MakeLoadPlaylistFolderKey(Sooid playlistfolderid)
        {
            using (var stream = new MemoryStream())
            {
                BinaryHelper.WriteByte(LOAD_PL_FOLDER_RECORD, stream);
                BinaryHelper.WriteSooid(playlistfolderid, stream);
                return stream.ToArray();
            }
        }

        private byte[] _MakePlaylistFolderKey(Sooid playlistfolderid)
        {
            using (var stream = new MemoryStream())
            {
                BinaryHelper.WriteByte(PL_FOLDER_RECORD, stream);
                BinaryHelper.WriteSooid(playlistfolderid, stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The hit-count key is the kind byte, then the profile id, then the playlist id, so one
        /// profile's counts sort together. The count itself lives in the value.
        /// </summary>
        private byte[] _MakeTopPlaylistsKey(Sooid profileid, Sooid playlistid)
        {
            using (var stream = new MemoryStream())
            {
                BinaryHelper.WriteByte(TOP_PLAYLISTS_RECORD, stream);
                BinaryHelper.WriteSooid(profileid, stream);
                BinaryHelper.WriteSooid(playlistid, stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Starts at position 1 to skip the record-kind byte written first by the matching _Make
        /// method.
        /// </summary>
        private void _UnpackLoadPlaylistKey(byte[] r, out Sooid playlistid)
        {
            var pos = 1;
            playlistid  = BinaryHelper.ReadSooid(r, ref pos);
        }

        private void _UnpackLoadPlaylistFolderKey(byte[] r, out Sooid playlistfolderd)
        {
            var pos = 1;
            playlistfolderd = BinaryHelper.ReadSooid(r, ref pos);
        }

        /// <summary>
        /// Reads the two ids in the same order _MakeTopPlaylistsKey wrote them.
        /// </summary>
        private void _UnpackTopPlaylistsKey(byte[] r, out Sooid profileid, out Sooid playlistid)
        {
            var pos = 1;
            profileid = BinaryHelper.ReadSooid(r, ref pos);
            playlistid = BinaryHelper.ReadSooid(r, ref pos);
        }

        /// <summary>
        /// Overwrites any earlier count for the same profile and playlist, since the key depends
        /// only on those two ids.
        /// </summary>
        public void Put(PlaylistHitCount hitcount)
        {
            var k = _MakeTopPlaylistsKey(hitcount.ProfileId, hitcount.PlaylistId);
            // Raw BitConverter bytes in machine byte order; LoadHitCounts reads the first four
            // bytes back with ToInt32.
            var v = BitConverter.GetBytes(hitcount.HitCount);
            _ks.Put(k, v);
        }

        /// <summary>
        /// Removes both the full record and its summary in one batch, so neither is left without
        /// the other. Hit-count entries for the playlist are not touched.
        /// </summary>
        public void Delete(Sooid playlistid)
        {
            using (var batch = _ks.CreateWriteBatch())
            {
                batch.Delete(_MakePlaylistKey(playlistid));
                batch.Delete(_MakeLoadPlaylistKey(playlistid));
                _ks.Write(batch);
            }
        }

        /// <summary>
        /// The same paired delete as Delete, applied to the folder record and its summary.
        /// </summary>
        public void DeleteFolder(Sooid playlistfolderid)
        {
            using (var batch = _ks.CreateWriteBatch())
            {
                batch.Delete(_MakePlaylistFolderKey(playlistfolderid));
                batch.Delete(_MakeLoadPlaylistFolderKey(playlistfolderid));
                _ks.Write(batch);
            }
        }


        /// <summary>
        /// Writes the encoded full message and the LoadPlaylist summary in one batch and returns
        /// the summary, so callers get it without reading it back.
        /// </summary>
        public LoadPlaylist Put(MusicDb.Playlist playlist)
        {
            using (var batch = _ks.CreateWriteBatch())
            {
                batch.Put(_MakePlaylistKey(playlist.PlaylistId), PELRAVIAMessageHelper.EncodeBinaryMessage(playlist));
                var loadplaylist = new LoadPlaylist(playlist);
                var bb = loadplaylist.ToByteBuffer();
                batch.Put(_MakeLoadPlaylistKey(playlist.PlaylistId), bb);
                _ks.Write(batch);
                // The summary's buffer is released once the batch has been written.
                bb.Release();
                return loadplaylist;
            }
        }

        /// <summary>
        /// The full message and its LoadPlaylistFolder summary are written atomically, as for
        /// playlists; TryGetValue for folders reads the full message.
        /// </summary>
        public LoadPlaylistFolder Put(MusicDb.PlaylistFolder folder)
        {
            using (var batch = _ks.CreateWriteBatch())
            {
                batch.Put(_MakePlaylistFolderKey(folder.PlaylistFolderId), PELRAVIAMessageHelper.EncodeBinaryMessage(folder));
                var loadfolder = new LoadPlaylistFolder(folder);
                var bb = loadfolder.ToByteBuffer();
                batch.Put(_MakeLoadPlaylistFolderKey(folder.PlaylistFolderId), bb);
                _ks.Write(batch);
                bb.Release();
                return loadfolder;
            }
        }

        /// <summary>
        /// Lazy scan of all hit-count records from their kind byte on. Each value buffer is
        /// released only when the caller asks for the next entry.
        /// </summary>
        public IEnumerable<PlaylistHitCount> LoadHitCounts()
        {
            foreach (var kv in _ks.LoadFrom(new[] { TOP_PLAYLISTS_RECORD }))
            {
                // Keys sort by their leading byte, so the first key of another kind ends this
                // record range.
                if (kv.Key[0] != TOP_PLAYLISTS_RECORD)
                    break;

                _UnpackTopPlaylistsKey(kv.Key, out var profileid, out var playlistid);
                var count = BitConverter.ToInt32(kv.Value.Data, 0);
                yield return new PlaylistHitCount(profileid, playlistid, count);
                kv.Value.Release();
            }
        }

        /// <summary>
        /// Lazily yields every playlist summary. A summary that throws InvalidVersionException is
        /// rebuilt from the full record, yielded and collected; other decode failures are logged
        /// and skipped. Rebuilt summaries are written back in one batch after the scan, so this
        /// happens only if the caller enumerates to the end.
        /// </summary>
        public IEnumerable<LoadPlaylist> LoadLoadPlaylists()
        {
            var to_insert = new List<LoadPlaylist> { };
            foreach (var kv in _ks.LoadFrom(new[] { LOAD_PLAYLIST_RECORD }))
            {
                if (kv.Key[0] != LOAD_PLAYLIST_RECORD)
                    break;

                LoadPlaylist loadplaylist;
                try
                {
                    loadplaylist = new LoadPlaylist(kv.Value.Data);
                    kv.Value.Release();
                }
                catch (InvalidVersionException)
                {
                    // The playlist id is recovered from the key, because the stored summary cannot
                    // be decoded.
                    _UnpackLoadPlaylistKey(kv.Key, out var playlistid);
                    // A summary whose full record is missing or undecodable is skipped with a
                    // warning and is not rewritten.
                    if (TryGetValue(playlistid, out MusicDb.Playlist playlist))
                    {
                        loadplaylist = new LoadPlaylist(playlist);
                        to_insert.Add(loadplaylist);
                    }
                    else
                    {
                        Debug.WriteWarning("[playlistdb] error failed to upgrade load playlist {0}", playlistid);
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteException("[playlistdb] error loading load playlist", e);
                    continue;
                }

                yield return loadplaylist;
            }

            // Runs after the scan loop has ended, so the key space is written only once the whole
            // range has been read.
            if (to_insert.Count > 0)
            {
                using (var batch = _ks.CreateWriteBatch())
                {
                    foreach (var pl in to_insert)
                    {
                        var bb = pl.ToByteBuffer();
                        batch.Put(_MakeLoadPlaylistKey(pl.PlaylistId), bb);
                        bb.Release();
                    }
                    _ks.Write(batch);
                }
            }
        }

        /// <summary>
        /// Folder counterpart of LoadLoadPlaylists, with the same rebuild and write-back handling
        /// for summaries that raise a version error.
        /// </summary>
        public IEnumerable<LoadPlaylistFolder> LoadLoadPlaylistFolders()
        {
            var to_insert = new List<LoadPlaylistFolder> { };
            foreach (var kv in _ks.LoadFrom(new[] { LOAD_PL_FOLDER_RECORD }))
            {
                if (kv.Key[0] != LOAD_PL_FOLDER_RECORD)
                    break;

                LoadPlaylistFolder loadfolder;
                try
                {
                    loadfolder = new LoadPlaylistFolder(kv.Value.Data);
                    kv.Value.Release();
                }
                catch (InvalidVersionException)
                {
                    _UnpackLoadPlaylistFolderKey(kv.Key, out var playlistfolderid);
                    // This resolves to the folder TryGetValue, which decodes the folder's full
                    // message.
                    if (TryGetValue(playlistfolderid, out MusicDb.PlaylistFolder playlistfolder))
                    {
                        loadfolder = new LoadPlaylistFolder(playlistfolder);
                        to_insert.Add(loadfolder);
                    }
                    else
                    {
                        Debug.WriteWarning("[playlistdb] error failed to upgrade load playlist folder {0}", playlistfolderid);
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteException("[playlistdb] error loading load playlist folder", e);
                    continue;
                }

                yield return loadfolder;
            }

            if (to_insert.Count > 0)
            {
                using (var batch = _ks.CreateWriteBatch())
                {
                    foreach (var pl in to_insert)
                    {
                        var bb = pl.ToByteBuffer();
                        batch.Put(_MakeLoadPlaylistFolderKey(pl.PlaylistFolderId), bb);
                        bb.Release();
                    }
                    _ks.Write(batch);
                }
            }
        }

        /// <summary>
        /// Lazily decodes every full playlist record. Undecodable records are logged and skipped,
        /// so fewer playlists can be yielded than are stored.
        /// </summary>
        public IEnumerable<MusicDb.Playlist> LoadFullPlaylists()
        {
            foreach (var kv in _ks.LoadFrom(new[] { PLAYLIST_RECORD }))
            {
                if (kv.Key[0] != PLAYLIST_RECORD)
                    break;

                MusicDb.Playlist playlist;
                try
                {
                    playlist = (MusicDb.Playlist) PELRAVIAMessageHelper.DecodeBinaryMessage(kv.Value.Data);
                    kv.Value.Release();
                }
                catch (Exception e)
                {
                    Log.WriteException("[playlistdb] error loading playlist", e);
                    continue;
                }
                yield return playlist;
            }
        }

        /// <summary>
        /// Reads and decodes the full record. Any decode exception is logged and reported as false,
        /// the same as a missing key.
        /// </summary>
        public bool TryGetValue(Sooid playlistid, out MusicDb.Playlist playlist)
        {
            if (_ks.TryGetValue(_MakePlaylistKey(playlistid), out var v))
            {
                try
                {
                    playlist = (MusicDb.Playlist) PELRAVIAMessageHelper.DecodeBinaryMessage(v);
                    return true;
                }
                catch (Exception e)
                {
                    Log.WriteException("[playlistdb] error loading playlist", e);
                }
            }

            playlist = null;
            return false;
        }

        /// <summary>
        /// This reads the load key. On a version mismatch it rebuilds
        /// the summary and stores it under the load key.
        /// </summary>
        public bool TryGetValue(Sooid playlistid, out LoadPlaylist loadplaylist)
        {
            // Only InvalidVersionException is handled here; other exceptions from the LoadPlaylist
            // constructor reach the caller.
            if (_ks.TryGetValue(_MakeLoadPlaylistKey(playlistid), out var v))
            {
                try
                {
                    loadplaylist = new LoadPlaylist(v);
                    return true;
                }
                catch (InvalidVersionException)
                {
                    // If the full record is also unavailable, control falls through and false is
                    // returned.
                    if (TryGetValue(playlistid, out MusicDb.Playlist playlist))
                    {
                        loadplaylist = new LoadPlaylist(playlist);
                        var bb = loadplaylist.ToByteBuffer();
                        _ks.Put(_MakeLoadPlaylistKey(playlistid), bb);
                        bb.Release();
                        return true;
                    }
                }
            }

            loadplaylist = null;
            return false;
        }

        /// <summary>
        /// Folder overload, chosen by the type of the out parameter; it decodes the full folder
        /// message, and decode failures are logged and return false.
        /// </summary>
        public bool TryGetValue(Sooid playlistid, out MusicDb.PlaylistFolder folder)
        {
            if (_ks.TryGetValue(_MakePlaylistFolderKey(playlistid), out var v))
            {
                try
                {
                    folder = (MusicDb.PlaylistFolder)PELRAVIAMessageHelper.DecodeBinaryMessage(v);
                    return true;
                }
                catch (Exception e)
                {
                    Log.WriteException("[playlistdb] error loading playlist folder", e);
                }
            }

            folder = null;
            return false;
        }

        /// <summary>
        /// Copies every entry of ks_from into ks_to and reports the ids that each playlist record
        /// and summary refers to. When ks_to is null, only the visits happen.
        /// </summary>
        public static void Vacuum(VacuumOperation op, LevelDb.KeySpace ks_from, LevelDb.KeySpace ks_to)
        {
            var n = 0;
            // Unlike the readers above, this walks the whole key space, so version, folder and
            // hit-count records are copied too, without visits.
            foreach (var kv in ks_from)
            {
                if (kv.Key[0] == PLAYLIST_RECORD)
                {
                    var playlist = (MusicDb.Playlist) PELRAVIAMessageHelper.DecodeBinaryMessage(kv.Value.Data);
                    op.VisitTinySooid(playlist.FileKey);
                    foreach (var item in playlist.Items)
                    {
                        op.VisitTinySooid(item.FileKey);
                        op.VisitTinySooid(item.TrackId);
                        op.VisitMetadataObject(item.TrackId);
                    }
                }
                if (kv.Key[0] == LOAD_PLAYLIST_RECORD)
                {
                    var loadplaylist = new LoadPlaylist(kv.Value.Data);
                    op.VisitTinySooid(loadplaylist.FileKey);
                    foreach (var item in loadplaylist.Items)
                    {
                        // Summary items also report their playlist item ids, which the full-record
                        // branch above does not visit.
                        op.VisitTinySooid(item.PlaylistItemId);
                        op.VisitTinySooid(item.FileKey);
                        op.VisitTinySooid(item.TrackId);
                        op.VisitMetadataObject(item.TrackId);
                    }
                }

                // The same buffer is written to the target before it is released.
                ks_to?.Put(kv.Key, kv.Value);
                kv.Value.Release();
                n += 1;
            }
            VacuumOperation.Log.WriteInfo($"processed {n} playlist entries");
        }
    }
}
