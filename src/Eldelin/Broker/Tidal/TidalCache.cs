/*
 * Stores per-user Tidal library snapshots, media metadata and raw playlist JSON in a LevelDb
 * database. Each key starts with one byte for the entry kind, followed by a user id, a Sooid, or
 * both. Library entries are written in the v3 layout and read as v3 first, falling back to v2.
 * TidalCachedLibrary and its album, artist, track and playlist records each read themselves from
 * one byte array through a shared position passed by ref, so every field must be read in the order
 * ToBinary wrote it. A database error deletes the whole directory and reopens it empty.
 */
using Base;
using LevelDb;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.Tidal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Eldelin.Broker.Tidal
{
    class TidalCache : IDisposable
    {
        /// <summary>
        /// ev_db_error reassigns this field when it rebuilds the store; _dbpath keeps the directory
        /// so the rebuild can reopen the same location.
        /// </summary>
        Database _db;
        string _dbpath;

        /// <summary>
        /// Each constant becomes the first key byte and keeps one entry kind apart from the others
        /// in the shared key space. Because v2 and v3 libraries use different bytes, both can exist
        /// for one user until PutLibrary removes the v2 entry.
        /// </summary>
        const int LibraryEntry_v2 = 31;
        const int LibraryEntry_v3 = 33;
        const int MediaEntry_v1 = 32;
        const int TidalPlaylistJsonEntry_v1 = 28;

        /// <summary>
        /// Subscribes to Error right after opening, so any later database failure triggers the
        /// rebuild in ev_db_error.
        /// </summary>
        public TidalCache(string cachedbpath)
        {
            _db = new Database(cachedbpath);
            _dbpath = cachedbpath;
            _db.Error += ev_db_error;
        }

        static byte[] MakeKey(int type)
        {
            return new[] { (byte)type };
        }

        /// <summary>
        /// Builds the key as the kind byte followed by the Sooid in BinaryHelper's encoding. Media
        /// and playlist entries use this form.
        /// </summary>
        static byte[] MakeKey(int type, Sooid id)
        {
            using (var s = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)type, s);
                BinaryHelper.WriteSooid(id, s);
                return s.ToArray();
            }
        }

        /// <summary>
        /// Builds the key as the kind byte followed by the user id string. Library entries use this
        /// form, one per user and version.
        /// </summary>
        static byte[] MakeKey(int type, string userid)
        {
            using (var s = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)type, s);
                BinaryHelper.WriteString(userid, s);
                return s.ToArray();
            }
        }

        /// <summary>
        /// Builds the key as the kind byte, then the user id, then the Sooid, in that order.
        /// </summary>
        static byte[] MakeKey(int type, string userid, Sooid id)
        {
            using (var s = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)type, s);
                BinaryHelper.WriteString(userid, s);
                BinaryHelper.WriteSooid(id, s);
                return s.ToArray();
            }
        }

        /// <summary>
        /// Deletes both versions so a later GetLibrary cannot fall back to an old v2 entry.
        /// </summary>
        public void DeleteLibrary(string userid)
        {
            _db.Delete(MakeKey(LibraryEntry_v2, userid));
            _db.Delete(MakeKey(LibraryEntry_v3, userid));
        }

        /// <summary>
        /// The library is always serialized in the v3 layout, because ToBinary writes playlist
        /// ETags. The v2 entry is deleted only after the Put, so if the Put throws, the older entry
        /// is still there to read.
        /// </summary>
        public void PutLibrary(string userid, TidalCachedLibrary library)
        {
            using (var s = new ByteBufferStream())
            {
                library.ToBinary(s);
                _db.Put(MakeKey(LibraryEntry_v3, userid), s.Buffer);
                _db.Delete(MakeKey(LibraryEntry_v2, userid));
            }
        }

        /// <summary>
        /// Tries the newer layout first. The version passed to the constructor tells it whether
        /// playlist records carry an ETag. Returns null when neither key exists, and the caller
        /// must handle that case.
        /// </summary>
        public TidalCachedLibrary GetLibrary(string userid)
        {
            ByteBuffer r;
            if (_db.TryGetValue(MakeKey(LibraryEntry_v3, userid), out r))
            {
                // The reader starts at offset 0. Every nested record constructor moves pos forward
                // past the bytes it consumed.
                int pos = 0;
                return new TidalCachedLibrary(3, r.Data, ref pos);
            }
            if (_db.TryGetValue(MakeKey(LibraryEntry_v2, userid), out r))
            {
                int pos = 0;
                return new TidalCachedLibrary(2, r.Data, ref pos);
            }
            return (null);
        }

        public void DeleteMedia(Sooid mediaid)
        {
            _db.Delete(MakeKey(MediaEntry_v1, mediaid));
        }

        public void PutMedia(Sooid mediaid, Media media)
        {
            // Media is stored as MessagePack bytes, and TryGetMedia deserializes them back to
            // Media.
            _db.Put(MakeKey(MediaEntry_v1, mediaid), MessagePackSerializerSafe.Serialize(media));
        }

        /// <summary>
        /// Returns false and sets media to null only when the key is absent. A stored value that
        /// fails to deserialize is not handled here.
        /// </summary>
        public bool TryGetMedia(Sooid mediaid, out Media media)
        {
            byte[] r;
            if (_db.TryGetValue(MakeKey(MediaEntry_v1, mediaid), out r))
            {
                media = MessagePackSerializerSafe.Deserialize<Media>(r);
                return (true);
            }
            media = null;
            return (false);
        }

        public void DeleteTidalPlaylist(Sooid playlistid)
        {
            _db.Delete(MakeKey(TidalPlaylistJsonEntry_v1, playlistid));
        }

        public void PutTidalPlaylist(Sooid playlistid, Playlist playlist)
        {
            // Only the playlist's OriginalJson is stored, re-encoded as text. TryGetTidalPlaylist
            // rebuilds the object with Playlist.Parse from that JSON alone, so any other state on
            // the Playlist is not kept.
            _db.Put(MakeKey(TidalPlaylistJsonEntry_v1, playlistid), JSON.JsonEncode(playlist.OriginalJson));
        }

        public bool TryGetTidalPlaylist(Sooid playlistid, out Playlist playlist)
        {
            string r;
            if (_db.TryGetValue(MakeKey(TidalPlaylistJsonEntry_v1, playlistid), out r))
            {
                playlist = Playlist.Parse(JSON.JsonDecode(r));
                return (true);
            }
            playlist = null;
            return (false);
        }

        public void Dispose()
        {
            _db.Dispose();
        }

        /// <summary>
        /// Logs the error, disposes the store, deletes its directory recursively and opens a new
        /// empty database at the same path. It then re-attaches itself so later failures also
        /// rebuild. Every cached library, media item and playlist is lost, so later reads return
        /// misses.
        /// </summary>
        void ev_db_error(Database db, Exception e)
        {
            Log.WriteWarning("[tidal_cache] Clearing cache due to error: " + e.Message);
            _db.Dispose();
            Directory.Delete(_dbpath, true);
            _db = new Database(_dbpath);
            _db.Error += ev_db_error;
        }
    }

    /// <summary>
    /// A snapshot of one user's favorite albums, artists and tracks and their playlists, plus the
    /// time of each kind of update. Each dictionary is keyed by the item's own id.
    /// </summary>
    class TidalCachedLibrary
    {
        /// <summary>
        /// Starts with empty dictionaries so a new library can be filled and serialized at once.
        /// The binary constructor chains here before adding entries.
        /// </summary>
        public TidalCachedLibrary()
        {
            FavoriteTracks = new Dictionary<Sooid, TidalCachedTrack>();
            FavoriteAlbums = new Dictionary<Sooid, TidalCachedAlbum>();
            FavoriteArtists = new Dictionary<Sooid, TidalCachedArtist>();
            Playlists = new Dictionary<Sooid, TidalCachedPlaylist>();
        }

        /// <summary>
        /// Reads in a fixed order: six optional timestamps, then count-prefixed albums, artists,
        /// tracks and playlists, then an optional second playlist section. A repeated album, artist
        /// or track id overwrites the earlier entry. For version 2, playlist ETags stay null.
        /// </summary>
        public TidalCachedLibrary(int version, byte[] r, ref int pos) : this()
        {
            LastScanned = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            UpdatedFavoriteTracks = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            UpdatedFavoritePlaylists = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            UpdatedFavoriteAlbums = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            UpdatedFavoriteArtists = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            UpdatedPlaylists = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            int albums = BinaryHelper.ReadInteger(r, ref pos);
            for (int i = 0; i < albums; ++i)
            {
                var alb = new TidalCachedAlbum(r, ref pos);
                FavoriteAlbums[alb.AlbumId] = alb;
            }
            int artists = BinaryHelper.ReadInteger(r, ref pos);
            for (int i = 0; i < artists; ++i)
            {
                var art = new TidalCachedArtist(r, ref pos);
                FavoriteArtists[art.ArtistId] = art;
            }
            int tracks = BinaryHelper.ReadInteger(r, ref pos);
            for (int i = 0; i < tracks; ++i)
            {
                var trk = new TidalCachedTrack(r, ref pos);
                FavoriteTracks[trk.TrackId] = trk;
            }
            // Version 3 playlist records end with an ETag that version 2 records do not have.
            // Reading it from v2 data would consume the next record's bytes.
            bool contains_etags = version >= 3;
            int playlists = BinaryHelper.ReadInteger(r, ref pos);
            for (int i = 0; i < playlists; ++i)
            {
                var plist = new TidalCachedPlaylist(contains_etags, r, ref pos);
                TidalCachedPlaylist current;
                // Example of the rule: if the existing entry was modified at 10:00 and the
                // incoming one at 09:00, the existing entry is kept. If the incoming Modified is
                // null and the existing one is set, the existing entry is kept. If the existing
                // Modified is null, the incoming entry replaces it.
                if (Playlists.TryGetValue(plist.PlaylistId, out current))
                {
                    //Only update the playlist if the domain one isn't newer which can happen when saving the cache.
                    if (current.Modified != null && (plist.Modified == null || current.Modified.Value > plist.Modified.Value))
                    {
                        plist = current;
                    }
                }
                Playlists[plist.PlaylistId] = plist;
            }
            //Older caches end here, so only read the second playlist section when there is data left.
            if (pos + 4 <= r.Length)
            { 
                // Entries in this section are merged into the same Playlists dictionary by the
                // same newer-Modified rule as the first section.
                var cretePlaylists = BinaryHelper.ReadInteger(r, ref pos);
                for (int i = 0; i < cretePlaylists; ++i)
                {
                    var plist = new TidalCachedPlaylist(contains_etags, r, ref pos);
                    TidalCachedPlaylist current;
                    if (Playlists.TryGetValue(plist.PlaylistId, out current))
                    {
                        //Only update the playlist if the domain one isn't newer which can happen when saving the cache.
                        if (current.Modified != null && (plist.Modified == null || current.Modified.Value > plist.Modified.Value))
                        {
                            plist = current;
                        }
                    }
                    Playlists[plist.PlaylistId] = plist;
                }
            }
        }

        /// <summary>
        /// Writes the fields in exactly the order the binary constructor reads them. Each record
        /// goes through its own ToBinary, and playlists always include the ETag field.
        /// </summary>
        public void ToBinary(Stream s)
        {
            BinaryHelper.WriteOptionalDateTime(LastScanned, s);
            BinaryHelper.WriteOptionalDateTime(UpdatedFavoriteTracks, s);
            BinaryHelper.WriteOptionalDateTime(UpdatedFavoritePlaylists, s);
            BinaryHelper.WriteOptionalDateTime(UpdatedFavoriteAlbums, s);
            BinaryHelper.WriteOptionalDateTime(UpdatedFavoriteArtists, s);
            BinaryHelper.WriteOptionalDateTime(UpdatedPlaylists, s);
            // Records are written in dictionary enumeration order. That order does not need to be
            // stable, because the reader re-keys every record by its id.
            BinaryHelper.WriteInteger(FavoriteAlbums.Count, s);
            foreach (var album in FavoriteAlbums.Values)
            {
                album.ToBinary(s);
            }
            BinaryHelper.WriteInteger(FavoriteArtists.Count, s);
            foreach (var artist in FavoriteArtists.Values)
            {
                artist.ToBinary(s);
            }
            BinaryHelper.WriteInteger(FavoriteTracks.Count, s);
            foreach (var track in FavoriteTracks.Values)
            {
                track.ToBinary(s);
            }
            BinaryHelper.WriteInteger(Playlists.Count, s);
            foreach (var playlist in Playlists.Values)
            {
                playlist.ToBinary(s);
            }
            //Empty second playlist section, so every cache reads the same way.
            BinaryHelper.WriteInteger(0, s);  
        }

        /// <summary>
        /// A null timestamp is written through WriteOptionalDateTime and read back as null.
        /// </summary>
        public DateTime? LastScanned { get; set; }
        public DateTime? UpdatedFavoriteTracks { get; set; }
        public DateTime? UpdatedFavoritePlaylists { get; set; }
        public DateTime? UpdatedFavoriteAlbums { get; set; }
        public DateTime? UpdatedFavoriteArtists { get; set; }
        public DateTime? UpdatedPlaylists { get; set; }

        public Dictionary<Sooid, TidalCachedTrack> FavoriteTracks { get; set; }
        public Dictionary<Sooid, TidalCachedAlbum> FavoriteAlbums { get; set; }
        public Dictionary<Sooid, TidalCachedArtist> FavoriteArtists { get; set; }
        public Dictionary<Sooid, TidalCachedPlaylist> Playlists { get; set; }

        /// <summary>
        /// MemberwiseClone copies the timestamps. Each dictionary is rebuilt with cloned values, so
        /// changing a record or its TrackIds in the copy leaves the original unchanged.
        /// </summary>
        public TidalCachedLibrary Clone()
        {
            var copy = (TidalCachedLibrary)this.MemberwiseClone();
            copy.FavoriteTracks = this.FavoriteTracks.ToDictionary(x => x.Key, x => x.Value.Clone());
            copy.FavoriteAlbums = this.FavoriteAlbums.ToDictionary(x => x.Key, x => x.Value.Clone());
            copy.FavoriteArtists = this.FavoriteArtists.ToDictionary(x => x.Key, x => x.Value.Clone());
            copy.Playlists = this.Playlists.ToDictionary(x => x.Key, x => x.Value.Clone());
            return copy;
        }
    }

    /// <summary>
    /// One playlist: its id, ordered track ids, creation and modification times, and an ETag that
    /// only v3 data stores.
    /// </summary>
    public class TidalCachedPlaylist
    {
        public TidalCachedPlaylist()
        {
            TrackIds = new List<Sooid>();
        }

        /// <summary>
        /// Pass read_etag as false only for v2 data. The flag decides whether the record has a
        /// fifth field.
        /// </summary>
        public TidalCachedPlaylist(bool read_etag, byte[] r, ref int pos)
        {
            PlaylistId = BinaryHelper.ReadSooid(r, ref pos);
            TrackIds = BinaryHelper.ReadSooidList(r, ref pos);
            Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            Modified = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            ETag = read_etag ? BinaryHelper.ReadOptionalString(r, ref pos) : null;
        }

        /// <summary>
        /// Always writes the ETag field, even when it is null, so the output matches the v3 layout.
        /// </summary>
        public void ToBinary(Stream s)
        {
            BinaryHelper.WriteSooid(PlaylistId, s);
            BinaryHelper.WriteSooidList(TrackIds, s);
            BinaryHelper.WriteOptionalDateTime(Created, s);
            BinaryHelper.WriteOptionalDateTime(Modified, s);
            BinaryHelper.WriteOptionalString(ETag, s);
        }

        public Sooid PlaylistId { get; set; }
        public IList<Sooid> TrackIds { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Modified { get; set; }
        public string ETag { get; set; }

        /// <summary>
        /// Copies TrackIds into a new list. The other properties come from MemberwiseClone.
        /// </summary>
        public TidalCachedPlaylist Clone()
        {
            var copy = (TidalCachedPlaylist)this.MemberwiseClone();
            copy.TrackIds = this.TrackIds.ToList();
            return copy;
        }
    }

    /// <summary>
    /// A favorite track record: id, Created and Modified. Unlike the album, artist and playlist
    /// records, it has no track list.
    /// </summary>
    public class TidalCachedTrack
    {
        public TidalCachedTrack(byte[] r, ref int pos)
        {
            TrackId = BinaryHelper.ReadSooid(r, ref pos);
            Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            Modified = BinaryHelper.ReadOptionalDateTime(r, ref pos);
        }

        public void ToBinary(Stream s)
        {
            BinaryHelper.WriteSooid(TrackId, s);
            BinaryHelper.WriteOptionalDateTime(Created, s);
            BinaryHelper.WriteOptionalDateTime(Modified, s);
        }

        public TidalCachedTrack()
        {
        }

        public Sooid TrackId { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Modified { get; set; }

        /// <summary>
        /// The class has no list property, so unlike the other Clone methods, nothing needs a
        /// separate copy.
        /// </summary>
        public TidalCachedTrack Clone()
        {
            return ((TidalCachedTrack)this.MemberwiseClone());
        }
    }

    /// <summary>
    /// A favorite album record: id, its track ids, Created and Modified, read and written in that
    /// order.
    /// </summary>
    public class TidalCachedAlbum
    {
        public TidalCachedAlbum()
        {
            TrackIds = new List<Sooid>();
        }

        public TidalCachedAlbum(byte[] r, ref int pos)
        {
            AlbumId = BinaryHelper.ReadSooid(r, ref pos);
            TrackIds = BinaryHelper.ReadSooidList(r, ref pos);
            Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            Modified = BinaryHelper.ReadOptionalDateTime(r, ref pos);
        }

        public void ToBinary(Stream s)
        {
            BinaryHelper.WriteSooid(AlbumId, s);
            BinaryHelper.WriteSooidList(TrackIds, s);
            BinaryHelper.WriteOptionalDateTime(Created, s);
            BinaryHelper.WriteOptionalDateTime(Modified, s);
        }

        public Sooid AlbumId { get; set; }
        public IList<Sooid> TrackIds { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Modified { get; set; }

        public TidalCachedAlbum Clone()
        {
            var copy = (TidalCachedAlbum)this.MemberwiseClone();
            copy.TrackIds = this.TrackIds.ToList();
            return copy;
        }
    }

    /// <summary>
    /// A favorite artist record: id, track ids and Created. Unlike the album record, it has no
    /// Modified field.
    /// </summary>
    public class TidalCachedArtist
    {
        public TidalCachedArtist()
        {
            TrackIds = new List<Sooid>();
        }

        /// <summary>
        /// Reads only three fields. Any change to this set changes the byte layout the library
        /// constructor walks through in sequence.
        /// </summary>
        public TidalCachedArtist(byte[] r, ref int pos)
        {
            ArtistId = BinaryHelper.ReadSooid(r, ref pos);
            TrackIds = BinaryHelper.ReadSooidList(r, ref pos);
            Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
        }

        public void ToBinary(Stream s)
        {
            BinaryHelper.WriteSooid(ArtistId, s);
            BinaryHelper.WriteSooidList(TrackIds, s);
            BinaryHelper.WriteOptionalDateTime(Created, s);
        }

        public Sooid ArtistId { get; set; }
        public IList<Sooid> TrackIds { get; set; }
        public DateTime? Created { get; set; }

        public TidalCachedArtist Clone()
        {
            var copy = (TidalCachedArtist)this.MemberwiseClone();
            copy.TrackIds = this.TrackIds.ToList();
            return copy;
        }
    }
}
