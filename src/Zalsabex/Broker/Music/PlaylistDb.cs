/*
 * Stores playlists, playlist folders and per-profile playlist hit counts in one key space of the
 * shared Database, and upgrades that data when the target migration version rises. Every key
 * starts with a one-byte record type followed by one or two Sooids. Each playlist and folder is
 * kept twice, as the full encoded message and as a compact load form, and Put and the delete
 * methods write or remove both in one transaction. The Load methods scan one prefix lazily and
 * release each value buffer. Vacuum walks a whole key space, reporting referenced ids to a
 * VacuumOperation while copying entries. The file also defines the binary forms LoadPlaylistItem
 * and PlaylistSyncData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using MusicDb;
using LevelDb;
using Messaging;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Kv;
using Eldelin;
using Debug = Eldelin.Debug;
using PlaylistType = Zalsabex.Broker.Api.PlaylistType;
using PlaylistFolderType = Zalsabex.Broker.Api.PlaylistFolderType;

namespace Zalsabex.Broker.Music
{
    public class PlaylistDb : IDisposable
    {
        /// <summary>
        /// Key-prefix bytes: each record type's keys begin with one of these, so a prefix scan
        /// returns one type. MIGRATION_VERSION is the whole key of the single version record, built
        /// through KEY.
        /// </summary>
        private const byte MIGRATION_VERSION = 0;
        private const byte PLAYLIST_RECORD = 10;
        private const byte LOAD_PLAYLIST_RECORD = 11;
        private const byte TOP_PLAYLISTS_RECORD = 12;
        private const byte LOAD_PL_FOLDER_RECORD = 13; 
        private const byte PL_FOLDER_RECORD = 14;

        /// <summary>
        /// The target version comes from the playlist manager's state, not from the database;
        /// MigrateIfNeeded compares the stored version against it.
        /// </summary>
        public int CurrentMigrationVersion => this._state.Music.Library.PlaylistManager.DatabaseMigrationVersion;

        private readonly Database _db;
        private readonly IKeySpace _ks;
        private readonly State _state;

        public PlaylistDb( State state, Database db )
        {
            this._state = state;
            // Retain takes a reference that Dispose gives back with Release, so this instance
            // keeps the database alive until it is disposed.
            this._db = db.Retain();
            this._ks = this._db.GetKeySpace( Database.KEYSPACE_PLAYLISTS );
        }

        /// <summary>
        /// Builds a one-byte key; for the version record the key is just the prefix byte, so KEY(0)
        /// gives the array {0}.
        /// </summary>
        public static byte[] KEY( byte first ) => new byte[] { first };

        /// <summary>
        /// Reads the stored version (0 when the record is absent), runs the needed steps in order,
        /// then always stores CurrentMigrationVersion. Example: with no record and a target of 2,
        /// it runs 0-&gt;1, sets the local value to 1, runs 1-&gt;2 and stores 2; with a stored 1
        /// and a target of 1, it runs nothing and rewrites 1.
        /// </summary>
        public void MigrateIfNeeded()
        {
            int migration_version = 0;

            if ( this._ks.TryGetValue( KEY( MIGRATION_VERSION ), out byte[] migration ) )
            {
                int temp = 0;
                // The stored value starts at offset 0 of the record; temp is only the read cursor
                // and is discarded.
                migration_version = BinaryHelper.ReadInteger( migration, ref temp );
            }

            Debug.WriteInfo( "[playlistdb] opened. migration version = {0} current version = {1}", migration_version, this.CurrentMigrationVersion );

            if ( migration_version == 0 && this.CurrentMigrationVersion > 0 )
            {
                this.MigrateToTinySooids();
                // Set locally so the 1->2 check below also fires in the same run when starting
                // from 0.
                migration_version = 1;
            }

            // This step runs only when the target is exactly 2.
            if (migration_version == 1 && this.CurrentMigrationVersion == 2)
            {
                this.MigrateToPlaylistFolders();
            }

            // Written after the steps so the record holds the target even when no step ran.
            using ( MemoryStream s = new MemoryStream() )
            {
                BinaryHelper.WriteInteger( this.CurrentMigrationVersion, s );
                this._ks.Put( PlaylistDb.KEY( MIGRATION_VERSION ), ByteBuffer.Get(s.ToArray()) );
            }
        }

        /// <summary>
        /// Rewrites every file key on playlists and their items: each stored long is turned into a
        /// Sooid, passed through NormalizeBrokenFileKey and turned back into the compact form. A
        /// playlist is saved again only if it or any of its items had a file key.
        /// </summary>
        void MigrateToTinySooids()
        {
            Debug.WriteInfo( "[playlistdb] migrating 0->1" );

            // ToList finishes the lazy prefix scan before any Put in the loop writes to the same
            // key space.
            foreach (MusicDb.Playlist pl in this.LoadFullPlaylists().ToList())
            {
                bool anything_migrated = false;
                if (pl.FileKey != null)
                {
                    // The long cast relies on the null check above; the value is expanded to a
                    // full Sooid only for normalization.
                    Sooid fileKeySooid = TinySooid.Get((long) pl.FileKey);

                    var normalizedSooid = LibraryUtils.NormalizeBrokenFileKey(fileKeySooid);
                    pl.FileKey = TinySooid.Get(normalizedSooid);
                    anything_migrated = true;
                }

                foreach (MusicDb.PlaylistItem pl_item in pl.Items)
                {
                    if (pl_item.FileKey != null)
                    {
                        Sooid fileKeySooid = TinySooid.Get((long) pl_item.FileKey);

                        var normalizedSooid = LibraryUtils.NormalizeBrokenFileKey(fileKeySooid);
                        pl_item.FileKey = TinySooid.Get(normalizedSooid);
                        anything_migrated = true;
                    }
                }

                if (anything_migrated)
                {
                    Debug.WriteDebug("migrating playlist {0}", pl.PlaylistId);
                    // Put rewrites both the full and load records, so the load form picks up the
                    // new keys too.
                    this.Put(pl);
                }
            }
            
            Debug.WriteInfo("[music/playlistdb] done migrating 0->1");
        }

        /// <summary>
        /// Places each playlist into a folder and creates folders as needed. It makes one folder
        /// per valid profile when more than one valid profile owns playlists, and a shared folder
        /// for owner-less playlists. Every playlist is saved again with its Timestamp reset to now.
        /// </summary>
        void MigrateToPlaylistFolders()
        {
            Debug.WriteInfo("[playlistdb] migrating 1 -> 2");
            
            var playlists = this.LoadFullPlaylists().ToList();

            // validate profile ids
            var profileIds = playlists.Select(pl => pl.ProfileId).Where(x => x.HasValue && _state.Accounts.GetProfile(x.Value) != null).Distinct().ToList();
            // profileIds keeps only distinct non-null owner ids that resolve to a profile in the
            // account state. Example: playlists owned by A, A, B and nobody give a count of 2.
            Base.Log.WriteInfo($"[music/playlistdb] Valid profiles count: {profileIds.Count}");

            Dictionary<Sooid, Sooid> profilePlMap = new Dictionary<Sooid, Sooid>();
            // With zero or one valid profile, no profile folders are created; the Eldelin case
            // below then puts those playlists at the root.
            if (profileIds.Count > 1)
            {
                foreach (var profileId in profileIds)
                {
                    var profile = profileId.HasValue ? _state.Accounts.GetProfile(profileId.Value) : null;

                    if (profile != null)
                    {
                        // The folder id reuses the profile's guid, so one profile always maps to
                        // the same folder id; the folder hangs from the root and takes the
                        // profile's name.
                        var newPlFolder = new MusicDb.PlaylistFolder
                        {
                            PlaylistFolderId = new Sooid((byte) 10, profileId.Value.GuidData),
                            PlaylistFolderType = Base.Utils.Parse<MusicDb.PlaylistFolderType>(PlaylistFolderType.Profile),
                            Name = profile.Name,
                            ParentId = PlaylistManagerV2.RootFolderId,
                        };

                        this.Put(newPlFolder);
                        // Keyed by the profile's id, which the Eldelin case below looks up from
                        // each playlist's ProfileId.
                        profilePlMap.Add(profile.ProfileId, newPlFolder.PlaylistFolderId);
                    }
                }
            }

            // Reserve shared folder id so we can compare playlists to it
            var sharedFolderId = new Sooid((byte) 10, Guid.NewGuid());

            // totalSharedPlaylists decides afterwards whether the shared folder, whose id was
            // reserved above, is actually written; playlists may point to that id before the
            // folder record exists.
            int totalSharedPlaylists = 0;
            
            foreach (var playlist in playlists)
            {
                // Make it so that old playlists can sync to preferences.
                // Preferences stores a timestamp of when the user made the change
                // so that local changes wouldn't get overwritten by older data from the server.
                //
                // Since we didn't have this field before, a playlist made pre-migration
                // could never be synced to the server since we would have always rejected them
                // because they were created before an existing timestamp in preferences
                if (!playlist.UserModificationTime.HasValue)
                {
                    Base.Log.WriteDebug($"Playlist {playlist.Name} does not have UserModificationTime. Setting to now for migration.");
                    // The old Timestamp becomes the modification time before Timestamp itself is
                    // overwritten on the next line, so the order of these two assignments matters.
                    playlist.UserModificationTime = playlist.Timestamp;
                }

                playlist.Timestamp = Eldelin.Broker.TimestampUtil.Get();
                // Types not listed in this switch keep whatever PlaylistFolderId they already had.
                switch (Base.Utils.Parse<PlaylistType>( playlist.Type ))
                {
                    case PlaylistType.Tidal:
                        playlist.PlaylistFolderId = PlaylistManagerV2.TidalFolderId;
                        break;
                    case PlaylistType.Qobuz:
                        playlist.PlaylistFolderId = PlaylistManagerV2.QobuzFolderId;
                        break;
                    case PlaylistType.KKBox:
                        playlist.PlaylistFolderId = PlaylistManagerV2.KKBoxFolderId;
                        break;
                    case PlaylistType.File:
                        playlist.PlaylistFolderId = PlaylistManagerV2.ImportedFolderId;
                        // Imported file playlists, like iTunes ones below, are also marked
                        // read-only.
                        playlist.IsReadOnly = true;
                        break;
                    case PlaylistType.ITunes:
                        playlist.PlaylistFolderId = PlaylistManagerV2.ITunesFolderId;
                        playlist.IsReadOnly = true;
                        break;
                    case PlaylistType.Eldelin:
                        // Since the migration is happening before we connect to the actual state,
                        // we have to assume that connected profiles here are valid.
                        // If a single playlist is found, put it at root no matter the playlist's owner
                        //because it is from a previous installation of Zalsabex and is not shared.
                        if (profileIds.Count <= 1)
                        {
                            playlist.PlaylistFolderId = PlaylistManagerV2.RootFolderId;
                        }
                        // If there are multiple profiles, we then check if:
                        // 1. The playlist has a valid profile id, and it is a user that exists in state:
                        // it is placed in that user's folder
                        // 2. The playlist has a null profile id --> any account: it is placed in the
                        // shared folder
                        // 3. The playlist points to a profile id that does not exist, we place it in the
                        // user root so the playlist is not lost. This is a rare case that should not happen
                        // unless the user manipulates the db directly
                        else
                        {
                            // Owner-less playlists go to the reserved shared folder and are
                            // counted, so that folder gets created after the loop.
                            if (!playlist.ProfileId.HasValue)
                            {
                                totalSharedPlaylists++;
                                playlist.PlaylistFolderId = sharedFolderId;
                            }
                                
                            else if (profilePlMap.TryGetValue(playlist.ProfileId.Value,out var plFolderId))
                            {
                                playlist.PlaylistFolderId = plFolderId;
                            }
                            else
                            {
                                playlist.PlaylistFolderId = PlaylistManagerV2.RootFolderId;
                            }
                        }

                        break;
                }

                Debug.WriteDebug("[music/playlistdb] migrating playlist {0}", playlist.PlaylistId);
                
                // Saved in every case, so each playlist gets the new Timestamp and, where the
                // switch set one, its folder id.
                this.Put(playlist);
            }

            // Written after the loop, only when at least one playlist was placed in the shared
            // folder.
            if (totalSharedPlaylists > 0)
            {
                
                // Create a new folder for shared playlists
                Debug.WriteInfo("[music/playlistdb] shared playlists exist, creating shared folder");
                var sharedPl = new MusicDb.PlaylistFolder
                {
                    PlaylistFolderId = sharedFolderId,
                    PlaylistFolderType = Base.Utils.Parse<MusicDb.PlaylistFolderType>(PlaylistFolderType.Shared),
                    Name = "Shared Playlists",
                    ParentId = PlaylistManagerV2.RootFolderId,
                };
                this.Put(sharedPl);
            }
                
            Debug.WriteInfo("[music/playlistdb] done migrating 1->2");
        }

        public void Dispose()
        {
            this._db.Release();
        }

        /// <summary>
        /// Key builders write one prefix byte followed by the Sooid(s). The load and full records
        /// of one playlist differ only in that first byte, so Put and Delete address both with the
        /// same id.
        /// </summary>
        private byte[] _MakeLoadPlaylistKey(Sooid playlistid)
        {
            using (var m = new MemoryStream())
            {
                BinaryHelper.WriteByte(LOAD_PLAYLIST_RECORD, m);
                BinaryHelper.WriteSooid(playlistid, m);
                return m.ToArray();
            }
        }

        private byte[] _MakePlaylistKey(Sooid playlistid)
        {
            using (var m = new MemoryStream())
            {
                BinaryHelper.WriteByte(PLAYLIST_RECORD, m);
                BinaryHelper.WriteSooid(playlistid, m);
                return m.ToArray();
            }
        }
        private byte[] _MakeLoadPlaylistFolderKey(Sooid playlistfolderid)
        {
            using (var m = new MemoryStream())
            {
                BinaryHelper.WriteByte(LOAD_PL_FOLDER_RECORD, m);
                BinaryHelper.WriteSooid(playlistfolderid, m);
                return m.ToArray();
            }
        }

        private byte[] _MakePlaylistFolderKey(Sooid playlistfolderid)
        {
            using (var m = new MemoryStream())
            {
                BinaryHelper.WriteByte(PL_FOLDER_RECORD, m);
                BinaryHelper.WriteSooid(playlistfolderid, m);
                return m.ToArray();
            }
        }

        /// <summary>
        /// Top-playlist keys put the profile id before the playlist id, so all hit counts of one
        /// profile share a common key prefix.
        /// </summary>
        private byte[] _MakeTopPlaylistsKey(Sooid profileid, Sooid playlistid)
        {
            using (var m = new MemoryStream())
            {
                BinaryHelper.WriteByte(TOP_PLAYLISTS_RECORD, m);
                BinaryHelper.WriteSooid(profileid, m);
                BinaryHelper.WriteSooid(playlistid, m);
                return m.ToArray();
            }
        }

        /// <summary>
        /// Unpackers start reading at offset 1 to skip the prefix byte written by the matching key
        /// builder.
        /// </summary>
        private void _UnpackLoadPlaylistKey(byte[] r, out Sooid playlistid)
        {
            int pos = 1;
            playlistid = BinaryHelper.ReadSooid(r, ref pos);
        }
        
        private void _UnpackLoadPlaylistFolderKey(byte[] r, out Sooid playlistfolderd)
        {
            int pos = 1;
            playlistfolderd = BinaryHelper.ReadSooid(r, ref pos);
        }

        private void _UnpackTopPlaylistsKey(byte[] r, out Sooid profileid, out Sooid playlistid)
        {
            int pos = 1;
            profileid = BinaryHelper.ReadSooid(r, ref pos);
            playlistid = BinaryHelper.ReadSooid(r, ref pos);
        }

        /// <summary>
        /// The count is stored as the raw BitConverter bytes, in the machine's byte order;
        /// LoadHitCounts reads it back with ToInt32 from offset 0.
        /// </summary>
        public void Put(PlaylistHitCount hitcount)
        {
            byte[] key = this._MakeTopPlaylistsKey(hitcount.ProfileId, hitcount.PlaylistId);
            this._ks.Put(key, BitConverter.GetBytes(hitcount.HitCount));
        }

        /// <summary>
        /// Removes the full and load records together in one transaction, so neither is left
        /// without the other.
        /// </summary>
        public void Delete(Sooid playlistid)
        {
            using (var txn = this._ks.BeginTransaction())
            {
                txn.Delete(this._MakePlaylistKey(playlistid));
                txn.Delete(this._MakeLoadPlaylistKey(playlistid));
                txn.Commit(false);
            }
        }

        public void DeleteFolder(Sooid playlistfolderid)
        {
            using (var txn = this._ks.BeginTransaction())
            {
                txn.Delete(this._MakePlaylistFolderKey(playlistfolderid));
                txn.Delete(this._MakeLoadPlaylistFolderKey(playlistfolderid));
                txn.Commit(false);
            }
        }

        /// <summary>
        /// Encodes the full message and the load form and writes both under the same id in one
        /// transaction; the load form is returned so the caller has it without reading it back.
        /// </summary>
        public LoadPlaylist Put(MusicDb.Playlist playlist)
        {
            using (var txn = this._ks.BeginTransaction())
            {
                txn.Put(this._MakePlaylistKey(playlist.PlaylistId), ByteBuffer.Get(PELRAVIAMessageHelper.EncodeBinaryMessage(playlist)));
                var pl = new LoadPlaylist(playlist);
                var lp = pl.ToByteBuffer();
                txn.Put(this._MakeLoadPlaylistKey(playlist.PlaylistId), lp);
                txn.Commit(false);
                return pl;
            }
        }

        /// <summary>
        /// Writes the full message and its load form together in one transaction, as for
        /// playlists. The folder TryGetValue reads the full message.
        /// </summary>
        public LoadPlaylistFolder Put(MusicDb.PlaylistFolder folder)
        {
            using (var txn = this._ks.BeginTransaction())
            {
                txn.Put(this._MakePlaylistFolderKey(folder.PlaylistFolderId), ByteBuffer.Get(PELRAVIAMessageHelper.EncodeBinaryMessage(folder)));
                var pl = new LoadPlaylistFolder(folder);
                var lp = pl.ToByteBuffer();
                txn.Put(this._MakeLoadPlaylistFolderKey(folder.PlaylistFolderId), lp);
                txn.Commit(false);
                return pl;
            }
        }

        /// <summary>
        /// Lazily walks the hit-count records from their prefix. The scan ends at the first key
        /// with another prefix byte, whose buffer is still released. Each yielded record's buffer
        /// is released only when the consumer asks for the next item.
        /// </summary>
        public IEnumerable<PlaylistHitCount> LoadHitCounts()
        {
            foreach (KeyValuePair<byte[], ByteBuffer> kvp in this._ks.LoadFrom(new byte[] { TOP_PLAYLISTS_RECORD }))
            {
                if (kvp.Key[0] != TOP_PLAYLISTS_RECORD )
                {
                    kvp.Value.Release();
                    break;
                }
 
                this._UnpackTopPlaylistsKey(kvp.Key, out Sooid profileid, out Sooid playlistid);
                int hitcount = BitConverter.ToInt32(kvp.Value.Data, 0);
                yield return new PlaylistHitCount( profileid, playlistid, hitcount );
                kvp.Value.Release();
            }
        }

        /// <summary>
        /// Yields the load form of each playlist. A record with an outdated version is rebuilt from
        /// the full message and queued in to_insert. A record that fails in any other way, or whose
        /// full message is missing or does not decode, is logged and skipped.
        /// </summary>
        public IEnumerable<LoadPlaylist> LoadLoadPlaylists()
        {
            var to_insert = new List<LoadPlaylist>();
            foreach (KeyValuePair<byte[], ByteBuffer> kvp in this._ks.LoadFrom(new byte[] { LOAD_PLAYLIST_RECORD }))
            {
                if ( kvp.Key[0] != LOAD_PLAYLIST_RECORD )
                {
                    kvp.Value.Release();
                    break;
                }
 
                LoadPlaylist loadPl;
                // yield return stays outside this try because C# forbids it inside a try block
                // that has a catch clause; loadPl carries the result out.
                try
                {
                    loadPl = new LoadPlaylist(kvp.Value.Data);
                }
                catch (InvalidVersionException) // try upgrading
                {
                    this._UnpackLoadPlaylistKey(kvp.Key, out Sooid plid);
                    // The id comes from the key, since the load record itself could not be parsed.
                    if (this.TryGetValue(plid, out MusicDb.Playlist pl))
                    {
                        loadPl = new LoadPlaylist(pl);
                        to_insert.Add(loadPl);
                    }
                    else
                    {
                        Eldelin.Debug.WriteWarning("[playlistdb] error failed to upgrade load playlist {0}", plid);
                        continue;
                    }
                }
                catch ( System.Exception x )
                {
                    Log.WriteException("[playlistdb] error loading load playlist", x);
                    continue;
                }
                finally
                {
                    // Runs on every path, including the continue statements, so the value buffer
                    // is released before yielding or skipping.
                    kvp.Value.Release();
                }

                yield return loadPl;
            }

            // Rebuilt records are written back only after the scan. Being iterator code, this part
            // runs only if the consumer enumerates to the end, so an early break leaves the old
            // records in place for the next load.
            if (to_insert.Count > 0)
            {
                using (var txn = this._ks.BeginTransaction())
                {
                    foreach (var pl in to_insert)
                    {
                        var lp = pl.ToByteBuffer();
                        txn.Put(this._MakeLoadPlaylistKey(pl.PlaylistId), lp);
                    }
                    txn.Commit(false);
                }
            }
        }
        
        /// <summary>
        /// Same scan, upgrade and write-back as LoadLoadPlaylists, applied to folder load records.
        /// </summary>
        public IEnumerable<LoadPlaylistFolder> LoadLoadPlaylistFolders()
        {
            var to_insert = new List<LoadPlaylistFolder>();
            foreach (KeyValuePair<byte[], ByteBuffer> kvp in this._ks.LoadFrom(new byte[] { LOAD_PL_FOLDER_RECORD }))
            {
                if ( kvp.Key[0] != LOAD_PL_FOLDER_RECORD)
                {
                    kvp.Value.Release();
                    break;
                }
 
                LoadPlaylistFolder loadPlFolder;
                try
                {
                    loadPlFolder = new LoadPlaylistFolder(kvp.Value.Data);
                }
                catch (InvalidVersionException) // try upgrading
                {
                    this._UnpackLoadPlaylistFolderKey(kvp.Key, out Sooid plfolderid);
                    // Rebuilt from the folder's full message. A folder without one, or whose
                    // message does not decode, is skipped with a warning.
                    if (this.TryGetValue(plfolderid, out MusicDb.PlaylistFolder plfolder))
                    {
                        loadPlFolder = new LoadPlaylistFolder( plfolder );
                        to_insert.Add(loadPlFolder);
                    }
                    else
                    {
                        Eldelin.Debug.WriteWarning("[playlistdb] error failed to upgrade load playlist folder {0}", plfolderid);
                        continue;
                    }
                }
                catch ( System.Exception x )
                {
                    Log.WriteException("[playlistdb] error loading load playlist folder", x);
                    continue;
                }
                finally
                {
                    kvp.Value.Release();
                }

                yield return loadPlFolder;
            }

            // As with playlists, written back only when the enumeration runs to its end.
            if (to_insert.Count > 0)
            {
                using (var txn = this._ks.BeginTransaction())
                {
                    foreach (var pl in to_insert)
                    {
                        var lp = pl.ToByteBuffer();
                        txn.Put(this._MakeLoadPlaylistFolderKey( pl.PlaylistFolderId ), lp);
                    }
                    txn.Commit(false);
                }
            }
        }

        /// <summary>
        /// Yields each decodable full playlist message lazily. A record that fails to decode or
        /// cast is logged and skipped, and its buffer is released in either case.
        /// </summary>
        public IEnumerable<MusicDb.Playlist> LoadFullPlaylists()
        {
            foreach (KeyValuePair<byte[], ByteBuffer> kvp in this._ks.LoadFrom(new byte[] { PLAYLIST_RECORD }))
            {
                if ( kvp.Key[0] != PLAYLIST_RECORD )
                {
                    kvp.Value.Release();
                    break;
                }
 
                MusicDb.Playlist pl;
                try
                {
                    pl = (MusicDb.Playlist) PELRAVIAMessageHelper.DecodeBinaryMessage(kvp.Value.Data);
                }
                catch ( System.Exception x )
                {
                    Log.WriteException("[playlistdb] error loading playlist", x);
                    continue;
                }
                finally
                {
                    kvp.Value.Release();
                }

                yield return pl;
            }
        }

        /// <summary>
        /// Reads one full playlist by id. A missing record returns false. A record that fails to
        /// decode or is not a Playlist is logged and also returns false; playlist is null in both
        /// cases.
        /// </summary>
        public bool TryGetValue( Sooid playlistid, out MusicDb.Playlist playlist )
        {
            if ( this._ks.TryGetValue( this._MakePlaylistKey( playlistid ), out byte[] k ) )
            {
                try
                {
                    playlist = (MusicDb.Playlist) PELRAVIAMessageHelper.DecodeBinaryMessage(k);
                    return true;
                }
                catch ( System.Exception x )
                {
                    Log.WriteException("[playlistdb] error loading playlist", x);
                }
            }

            playlist = null;
            return false;
        }

        /// <summary>
        /// Overload chosen by the out type: the id is treated as a folder id and looked up under
        /// the folder record prefix, returning false and null on a missing or undecodable record.
        /// </summary>
        public bool TryGetValue(Sooid playlistid, out MusicDb.PlaylistFolder folder)
        {
            if (_ks.TryGetValue(_MakePlaylistFolderKey(playlistid),
                 out byte[] k))
            {
                try
                {
                    folder = (MusicDb.PlaylistFolder) PELRAVIAMessageHelper.DecodeBinaryMessage(k);
                    return true;
                }
                catch (System.Exception x)
                {
                    Log.WriteException("[playlistdb] error loading playlist folder", x);
                }
            }

            folder = null;
            return false;
        }

        /// <summary>
        /// Walks every entry of ks_from regardless of prefix. Full and load playlist records are
        /// decoded to report their file keys, cover images, track ids and, for load items, item ids
        /// to op. Each entry of any type is copied to ks_to when one is given, then released. The
        /// count covers all entries, including the version and hit-count records.
        /// </summary>
        public static void Vacuum( VacuumOperation op, KeySpace ks_from, KeySpace ks_to )
        {
            int total_accum = 0;
            foreach (KeyValuePair<byte[], ByteBuffer> kvp in ks_from)
            {
                if ( kvp.Key[0] == PLAYLIST_RECORD)
                {
                    MusicDb.Playlist pl = (MusicDb.Playlist) PELRAVIAMessageHelper.DecodeBinaryMessage( kvp.Value.Data );
                    op.VisitTinySooid( pl.FileKey );
                    op.VisitImage( pl.CoverImageId );
                    foreach ( MusicDb.PlaylistItem pli in pl.Items )
                    {
                        op.VisitTinySooid( pli.FileKey );
                        op.VisitTinySooid( pli.TrackId );
                        op.VisitMetadataObject( pli.TrackId );
                    }
                }

                if ( kvp.Key[0] == LOAD_PLAYLIST_RECORD)
                {
                    LoadPlaylist pl = new LoadPlaylist( kvp.Value.Data );
                    op.VisitTinySooid( pl.FileKey );
                    op.VisitImage( pl.CoverImageId );
                    foreach ( LoadPlaylistItem pli in pl.Items )
                    {
                        op.VisitTinySooid( pli.PlaylistItemId );
                        op.VisitTinySooid( pli.FileKey );
                        op.VisitTinySooid( pli.TrackId );
                        op.VisitMetadataObject( pli.TrackId );
                    }
                }

                // When ks_to is null, entries are only visited and not copied.
                ks_to?.Put(kvp.Key, kvp.Value);

                kvp.Value.Release();
                total_accum++;
            }

            VacuumOperation.Log.WriteInfo( $"processed {total_accum} playlist entries" );
        }
    }

    /// <summary>
    /// Compact per-item form inside a LoadPlaylist. The reading constructor and WriteTo use the
    /// same field order: item id, track id, broker id, storage backend id, file key. Changing one
    /// side without the other breaks records already stored.
    /// </summary>
    public class LoadPlaylistItem
    { 
        public Guid? BrokerId { get; private set; }
        public long PlaylistItemId { get; private set; }
        public long? TrackId { get; private set; }
        public long? FileKey { get; private set; }
        public Guid? StorageBackendId { get; private set; }

        public LoadPlaylistItem(MusicDb.PlaylistItem item)
        {
            // The item's Sooid is kept in its compact long form through TinySooid.Get.
            this.PlaylistItemId = TinySooid.Get( item.PlaylistItemId );
            this.TrackId = item.TrackId;
            this.BrokerId = item.BrokerId;
            this.StorageBackendId = item.StorageBackendId;
            this.FileKey = item.FileKey;
        }

        /// <summary>
        /// Reads from r starting at pos and advances pos past this item, so the caller can read the
        /// next item from the same buffer.
        /// </summary>
        public LoadPlaylistItem(byte[] r, ref int pos )
        {
            this.PlaylistItemId = BinaryHelper.ReadLong(r, ref pos);
            this.TrackId = BinaryHelper.ReadOptionalPositiveLong(r, ref pos);
            this.BrokerId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            this.StorageBackendId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            this.FileKey = BinaryHelper.ReadOptionalPositiveLong(r, ref pos);
        }

        public void WriteTo(Stream s)
        {
            BinaryHelper.WriteLong(this.PlaylistItemId, s);
            BinaryHelper.WriteOptionalPositiveLong(this.TrackId, s);
            BinaryHelper.WriteOptionalGuid(this.BrokerId, s);
            BinaryHelper.WriteOptionalGuid(this.StorageBackendId, s);
            BinaryHelper.WriteOptionalPositiveLong(this.FileKey, s);
        }
    }


    /// <summary>
    /// Binary and message forms of one playlist's sync stamp. The reading constructor and WriteTo
    /// share the byte layout: broker guid, playlist Sooid, then a long timestamp.
    /// </summary>
    public class PlaylistSyncData
    {
        public Guid BrokerId { get; set; }
        public Sooid PlaylistId { get; set; }
        public long Timestamp { get; set; }

        public PlaylistSyncData()
        {
        }
        /// <summary>
        /// Advances pos past the three fields so several entries can be read back to back.
        /// </summary>
        public PlaylistSyncData( byte[] r, ref int pos )
        {
            this.BrokerId = BinaryHelper.ReadGuid(r, ref pos);
            this.PlaylistId = BinaryHelper.ReadSooid(r, ref pos);
            this.Timestamp = BinaryHelper.ReadLong(r, ref pos);
        }

        public MusicDb.PlaylistSyncData ToDataMessage()
        {
            MusicDb.PlaylistSyncData si = new MusicDb.PlaylistSyncData();
            si.BrokerId = this.BrokerId;
            si.PlaylistId = this.PlaylistId;
            si.Timestamp = this.Timestamp;
            return si;
        }

        public PlaylistSyncData(MusicDb.PlaylistSyncData si)
        {
            this.BrokerId = si.BrokerId;
            this.PlaylistId = si.PlaylistId;
            this.Timestamp = si.Timestamp;
        }

        public void WriteTo(Stream s)
        {
            BinaryHelper.WriteGuid(this.BrokerId, s);
            BinaryHelper.WriteSooid(this.PlaylistId, s);
            BinaryHelper.WriteLong(this.Timestamp, s);
        }
    }
}
