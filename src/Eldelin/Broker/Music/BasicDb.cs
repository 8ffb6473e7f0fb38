/*
 * Stores album, performer and track metadata in one key space of the broker database, as two
 * records per id. One is a compact load record that BasicCache turns into Load* objects; the other
 * is the full encoded metadata message. Put writes both records in one batch and Delete removes
 * both. When a load record's binary version no longer matches, the load lookups rebuild it from
 * the full message and write it back. All three kinds share one key layout, so the overload the
 * caller picks decides how a record is decoded.
 */
using System;
using System.Collections.Generic;
using LevelDb;
using Messaging;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music {
    using Database = Zalsabex.Broker.Database;

    public class BasicDb
        : IDisposable
    {
        /// <summary>
        /// Tag bytes that separate the two record kinds sharing one key space.
        /// </summary>
        private const int LOAD_RECORD = 2;
        private const int FULL_RECORD = 3;

        private readonly Database _db;
        private readonly KeySpace _ks;

        public BasicDb(Database db)
        {
            // Retain here is paired with Release in Dispose.
            _db = db.Retain();
            _ks = db.GetKeySpace(7);
        }

        public void Dispose()
        {
            _db.Release();
        }

        /// <summary>
        /// The key is the tag byte followed by the 8 bytes from BitConverter.GetBytes, in the
        /// machine's byte order. For id 5 on a little-endian machine that is 2, 5, then seven zero
        /// bytes.
        /// </summary>
        private byte[] _MakeLoadKey(long mediaid)
        {
            var key = new byte[1 + 8];
            key[0] = LOAD_RECORD;
            BitConverter.GetBytes(mediaid).CopyTo(key, 1);
            return key;
        }

        /// <summary>
        /// Same layout as the load key with the full-record tag, so an id's two records differ only
        /// in their first byte.
        /// </summary>
        private byte[] _MakeFullKey(long mediaid)
        {
            var key = new byte[1 + 8];
            key[0] = FULL_RECORD;
            BitConverter.GetBytes(mediaid).CopyTo(key, 1);
            return key;
        }

        /// <summary>
        /// Checks only the load record.
        /// </summary>
        public bool Contains(long mediaid)
        {
            return _ks.Contains(_MakeLoadKey(mediaid));
        }

        public void Delete(Sooid id)
        {
            Delete(id.Get());
        }

        /// <summary>
        /// Both deletes go in one batch so the two records are removed together.
        /// </summary>
        public void Delete(long id)
        {
            using (var wb = _ks.CreateWriteBatch()) {

                wb.Delete(_MakeLoadKey(id));

                wb.Delete(_MakeFullKey(id));

                _ks.Write(wb);
            }
        }

        /// <summary>
        /// Decodes the full message and casts it to album metadata; an explicit cast throws if the
        /// stored message is of another type.
        /// </summary>
        public bool TryGetValue(long albumid, out Eldelin.Msg.Metadata.BasicAlbumMetadata full)
        {
            byte[] buffer;
            if (_ks.TryGetValue(_MakeFullKey(albumid), out buffer)) {
                full = (Eldelin.Msg.Metadata.BasicAlbumMetadata)PELRAVIAMessageHelper.DecodeBinaryMessage(buffer);
                return true;
            }
            full = null;
            return false;
        }

        /// <summary>
        /// Reads the load record. If its version byte is outdated, the constructor throws
        /// InvalidVersionException; the load is then rebuilt from the full record and written back
        /// so later reads decode directly. Returns false when the load record is missing, or when
        /// it is outdated and no full record exists.
        /// </summary>
        public bool TryGetValue(long albumid, out LoadBasicAlbum load)
        {
            byte[] buffer;
            if (_ks.TryGetValue(_MakeLoadKey(albumid), out buffer)) {

                try {
                    load = new LoadBasicAlbum(buffer);
                    return true;
                } catch (Base.InvalidVersionException) {
                    Eldelin.Msg.Metadata.BasicAlbumMetadata old_load;
                    if (TryGetValue(albumid, out old_load)) {
                        load = new LoadBasicAlbum(old_load);
                        // The write-back is a single Put of the load key only; the full record is
                        // left as it is.
                        _ks.Put(_MakeLoadKey(albumid), load.ToByteBuffer());
                        return true;
                    }
                }

            }

            load = null;
            return false;
        }

        /// <summary>
        /// Derives the load record from the metadata and writes it with the full message in one
        /// batch. The key uses the id copied into the load record from metadata.AlbumId.
        /// </summary>
        public LoadBasicAlbum Put(Eldelin.Msg.Metadata.BasicAlbumMetadata album)
        {
            using (var wb = _ks.CreateWriteBatch()) {

                var load = new LoadBasicAlbum(album);
                wb.Put(_MakeLoadKey(load.AlbumId), load.ToByteBuffer());

                wb.Put(_MakeFullKey(load.AlbumId), album.EncodeBinaryMessage());

                _ks.Write(wb);

                return load;
            }
        }

        public bool TryGetValue(long performerid, out Eldelin.Msg.Metadata.BasicPerformerMetadata full)
        {
            byte[] buffer;
            if (_ks.TryGetValue(_MakeFullKey(performerid), out buffer)) {
                full = (Eldelin.Msg.Metadata.BasicPerformerMetadata)PELRAVIAMessageHelper.DecodeBinaryMessage(buffer);
                return true;
            }
            full = null;
            return false;
        }

        /// <summary>
        /// Same version fallback as the album overload: rebuild from the full performer message and
        /// store the new load record.
        /// </summary>
        public bool TryGetValue(long performerid, out LoadBasicPerformer load)
        {
            byte[] buffer;
            if (_ks.TryGetValue(_MakeLoadKey(performerid), out buffer)) {

                try {
                    load = new LoadBasicPerformer(buffer);
                    return true;
                } catch (Base.InvalidVersionException) {
                    Eldelin.Msg.Metadata.BasicPerformerMetadata old_load;
                    if (TryGetValue(performerid, out old_load)) {
                        load = new LoadBasicPerformer(old_load);
                        _ks.Put(_MakeLoadKey(performerid), load.ToByteBuffer());
                        return true;
                    }
                }

            }

            load = null;
            return false;
        }

        /// <summary>
        /// Writes the performer's load and full records together, keyed by PerformerId.
        /// </summary>
        public LoadBasicPerformer Put(Eldelin.Msg.Metadata.BasicPerformerMetadata performer)
        {
            using (var wb = _ks.CreateWriteBatch()) {

                var load = new LoadBasicPerformer(performer);
                wb.Put(_MakeLoadKey(load.PerformerId), load.ToByteBuffer());

                wb.Put(_MakeFullKey(load.PerformerId), performer.EncodeBinaryMessage());

                _ks.Write(wb);

                return load;
            }
        }

        public bool TryGetValue(long trackid, out Eldelin.Msg.Metadata.BasicTrackMetadata full)
        {
            byte[] buffer;
            if (_ks.TryGetValue(_MakeFullKey(trackid), out buffer)) {
                full = (Eldelin.Msg.Metadata.BasicTrackMetadata)PELRAVIAMessageHelper.DecodeBinaryMessage(buffer);
                return true;
            }
            full = null;
            return false;
        }

        /// <summary>
        /// Same version fallback as the album and performer overloads, for track records.
        /// </summary>
        public bool TryGetValue(long trackid, out LoadBasicTrack load)
        {
            byte[] buffer;
            if (_ks.TryGetValue(_MakeLoadKey(trackid), out buffer)) {

                try {
                    load = new LoadBasicTrack(buffer);
                    return true;
                } catch (Base.InvalidVersionException) {
                    Eldelin.Msg.Metadata.BasicTrackMetadata old_load;
                    if (TryGetValue(trackid, out old_load)) {
                        load = new LoadBasicTrack(old_load);
                        _ks.Put(_MakeLoadKey(trackid), load.ToByteBuffer());
                        return true;
                    }
                }

            }

            load = null;
            return false;
        }

        /// <summary>
        /// Writes the track's load and full records together, keyed by TrackId.
        /// </summary>
        public LoadBasicTrack Put(Eldelin.Msg.Metadata.BasicTrackMetadata track)
        {
            using (var wb = _ks.CreateWriteBatch()) {

                var load = new LoadBasicTrack(track);
                wb.Put(_MakeLoadKey(load.TrackId), load.ToByteBuffer());

                wb.Put(_MakeFullKey(load.TrackId), track.EncodeBinaryMessage());

                _ks.Write(wb);

                return load;
            }
        }

    }

}
