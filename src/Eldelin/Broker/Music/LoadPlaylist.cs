/*
 * Moves playlists, playlist folders and their sync queues between the MusicDb objects and a
 * versioned binary layout. Each class has a constructor that copies from the database object, and
 * most also have one that reads from a byte array plus a WriteTo that emits the same fields in the
 * same order the reader consumes them, so the two must always be changed together. LoadPlaylist
 * and LoadPlaylistFolder begin with a version byte and throw InvalidVersionException on any other
 * value, and the nested sync queue carries its own version byte. Nested readers take the position
 * by ref, so each one leaves it just past what it consumed for the next reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker.Api;
using System.IO;
using MusicDb;
using Base;
using Broker.Music.Library;
using Zalsabex.Pattern;
using Eldelin.Broker.BrokerNetwork;
using Eldelin.Broker.Scan;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// One playlist entry in the binary form, read and written as id, track, broker, storage
    /// backend, file key.
    /// </summary>
    public class LoadPlaylistItem {
        public Guid? BrokerId {get; private set;}
        public long PlaylistItemId { get; private set; }
        public long? TrackId { get; private set; }
        public long? FileKey { get; private set; }
        public Guid? StorageBackendId { get; private set; }

        public LoadPlaylistItem(PlaylistItem item) {
            // The item's Sooid id is reduced to a long with TinySooid.Get, and that long is what
            // the reader and writer below carry.
            PlaylistItemId = TinySooid.Get(item.PlaylistItemId);
            TrackId = item.TrackId;
            BrokerId = item.BrokerId;
            StorageBackendId = item.StorageBackendId;
            FileKey = item.FileKey;
        }

        /// <summary>
        /// Reads one entry starting at pos and leaves pos just after it, so LoadPlaylist can read
        /// the next entry straight away.
        /// </summary>
        public LoadPlaylistItem(Byte[] r, ref int pos) {
            PlaylistItemId = BinaryHelper.ReadLong(r, ref pos);
            // TrackId and FileKey use the optional positive long encoding here, while
            // LoadPlaylist.FileKey uses the plain optional long one; the reader and writer must
            // use the same pair.
            TrackId = BinaryHelper.ReadOptionalPositiveLong(r, ref pos);
            BrokerId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            StorageBackendId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            FileKey = BinaryHelper.ReadOptionalPositiveLong(r, ref pos);
        }
        /// <summary>
        /// Writes in exactly the order the byte constructor reads, with the id as a required long
        /// and the rest as optional values.
        /// </summary>
        public void WriteTo(System.IO.Stream s) {
           BinaryHelper.WriteLong(PlaylistItemId, s);
            BinaryHelper.WriteOptionalPositiveLong(TrackId, s);
            BinaryHelper.WriteOptionalGuid(BrokerId, s);
            BinaryHelper.WriteOptionalGuid(StorageBackendId, s);
            BinaryHelper.WriteOptionalPositiveLong(FileKey, s);
        }
    }

    /// <summary>
    /// Sync details attached to a playlist; all three fields are required in its own encoding, and
    /// its optional presence is signalled by a flag that LoadPlaylist writes before it.
    /// </summary>
    public class PlaylistSyncData {
        public Guid BrokerId { get; set; }
        public Sooid PlaylistId { get; set; }
        public long Timestamp { get; set; }

        /// <summary>
        /// Leaves BrokerId empty, PlaylistId at its default and Timestamp at zero until the caller
        /// sets them.
        /// </summary>
        public PlaylistSyncData() {
        }

        /// <summary>
        /// Reads broker id, playlist id and timestamp at pos and advances pos past them.
        /// </summary>
        public PlaylistSyncData(Byte[] r, ref int pos) {
            BrokerId = BinaryHelper.ReadGuid(r, ref pos);
            PlaylistId = BinaryHelper.ReadSooid(r, ref pos);
            Timestamp = BinaryHelper.ReadLong(r, ref pos);
        }

        /// <summary>
        /// Copies the three fields back into a new MusicDb.PlaylistSyncData.
        /// </summary>
        public MusicDb.PlaylistSyncData ToDataMessage() {
            return new MusicDb.PlaylistSyncData() {BrokerId = BrokerId, PlaylistId = PlaylistId, Timestamp = Timestamp};
        }

        public PlaylistSyncData(MusicDb.PlaylistSyncData si) {
            BrokerId = si.BrokerId;
            PlaylistId = si.PlaylistId;
            Timestamp = si.Timestamp;
        }
        /// <summary>
        /// Same field order as the byte constructor.
        /// </summary>
        public void WriteTo(System.IO.Stream s) {
            BinaryHelper.WriteGuid(BrokerId, s);
            BinaryHelper.WriteSooid(PlaylistId, s);
            BinaryHelper.WriteLong(Timestamp, s);
        }
    }


    /// <summary>
    /// Binary snapshot of a playlist with its items, sync state, seen improvement ids and criteria
    /// blobs.
    /// </summary>
    public class LoadPlaylist {
        /// <summary>
        /// Written as the first byte and required to match exactly on read, so stored data in any
        /// other layout is rejected rather than misread.
        /// </summary>
        public const int Version = 15;
        public Sooid PlaylistId { get; set; }
        public PlaylistType Type { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public long? CreateTimestamp { get; set; }
        public long Timestamp { get; set; }
        public Guid? StorageBackendId { get; set; }
        public long? FileKey { get; set; }
        public long? CreationTime { get; set; }
        public long? ModificationTime { get; set; }
        public long? UserModificationTime { get; set; }
        public IList<LoadPlaylistItem> Items { get; private set; }
        public PlaylistSyncData SyncData { get; set;}
        public Sooid? ProfileId { get; set; }
        public Sooid? PlaylistFolderId { get; set; }
        public LoadPlaylistSyncQueue SyncQueue { get; set; }
        public bool? IsReadOnly { get; set; }
        public IList<long> SeenImprovementIds { get; set; }
        public byte[] AlbumCriteria { get; set; }
        public byte[] TrackCriteria { get; set; }

        /// <summary>
        /// Both public constructors chain here so that Items and SeenImprovementIds already exist
        /// before they append to them.
        /// </summary>
        private LoadPlaylist() {
            Items = new List<LoadPlaylistItem>();
            SeenImprovementIds = new List<long>();
        }

        public LoadPlaylist(byte[] r)
            : this() {

            // The whole array is one playlist, so reading starts at offset zero and runs through
            // every field in WriteTo's order.
            int pos = 0;
            if (BinaryHelper.ReadByte(r, ref pos) != Version)
                throw new InvalidVersionException();

            PlaylistId = BinaryHelper.ReadSooid(r, ref pos);
            // The type byte is cast to PlaylistType as it stands, with no range check.
            Type = (PlaylistType) BinaryHelper.ReadByte(r, ref pos);
            Name = BinaryHelper.ReadString(r, ref pos);
            Description = BinaryHelper.ReadOptionalString(r, ref pos);
            CreateTimestamp = BinaryHelper.ReadOptionalLong(r, ref pos);
            Timestamp = BinaryHelper.ReadLong(r, ref pos);
            StorageBackendId = BinaryHelper.ReadOptionalGuid(r, ref pos);
            FileKey = BinaryHelper.ReadOptionalLong(r, ref pos);
            CreationTime = BinaryHelper.ReadOptionalLong(r, ref pos);
            ModificationTime = BinaryHelper.ReadOptionalLong(r, ref pos);
            UserModificationTime = BinaryHelper.ReadOptionalLong(r, ref pos);
            ProfileId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            PlaylistFolderId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            IsReadOnly = BinaryHelper.ReadOptionalBoolean(r, ref pos);

            {
				// An integer count followed by that many items; a count of zero leaves Items
				// empty.
				int count = BinaryHelper.ReadInteger(r, ref pos);
				for (int i = 0; i < count; i++)
				{
				    Items.Add(new LoadPlaylistItem(r, ref pos));
				}
			}

			// A boolean flag precedes each optional nested object; false means nothing follows for
			// it and the property stays null.
			if (BinaryHelper.ReadBoolean(r, ref pos)) {
                SyncData = new PlaylistSyncData(r, ref pos);
            }

            if (BinaryHelper.ReadBoolean(r, ref pos)) {
                // LoadPlaylistSyncQueue checks its own version byte, so a mismatch there also
                // throws InvalidVersionException out of this constructor.
                SyncQueue = new LoadPlaylistSyncQueue(r, ref pos);
            }

            {
                // Count-prefixed list of longs, read the same way as the item list.
                int count = BinaryHelper.ReadInteger(r, ref pos);
                for (int i = 0; i < count; i++)
                {
                    SeenImprovementIds.Add(BinaryHelper.ReadLong(r, ref pos));
                }
            }

            // The two criteria blobs are the last fields; either may come back null.
            AlbumCriteria = BinaryHelper.ReadOptionalByteArray(r, ref pos);
            TrackCriteria = BinaryHelper.ReadOptionalByteArray(r, ref pos);
        }

        public LoadPlaylist(Playlist playlist)
            : this() {

            // The stored timestamp is checked before use and replaced when it is out of range.
            var timestamp = playlist.Timestamp;
            // Falls back to tick zero, year 1, when conversion throws; that value is below the
            // 1950 bound, so an unconvertible timestamp always takes the rewrite branch.
            DateTime timestampAsDate = new DateTime(0, DateTimeKind.Utc);
            try {
                timestampAsDate = TimestampUtil.ToUtcDateTime(timestamp);
            } catch {
                // timestamp invalid, which is really bad
            }
            // For example, a timestamp that converts to 1949, or to more than one year after the
            // current UTC time, is replaced by CreateTimestamp, or by TimestampUtil.Get() when
            // CreateTimestamp is null; the source playlist's own Timestamp is not changed.
            if (timestampAsDate <= new DateTime(1950, 1, 1) || timestampAsDate >= DateTime.UtcNow.AddYears(1)) {
                timestamp = playlist.CreateTimestamp ?? TimestampUtil.Get();
                // Logs the old value, the new value and the new value as a date.
                Log.WriteTrace($"[playlist] rewriting timestamp from {playlist.Timestamp} => {timestamp} ({TimestampUtil.ToUtcDateTime(timestamp)})");
            }

            PlaylistId = playlist.PlaylistId;
            // The playlist type is converted with Utils.Parse into the PlaylistType enum that the
            // binary form stores as a byte.
            Type = Utils.Parse<PlaylistType>(playlist.Type);
            Name = playlist.Name;
            Description = playlist.Description;
            CreateTimestamp = playlist.CreateTimestamp;
            Timestamp = timestamp;
            StorageBackendId = playlist.StorageBackendId;
            FileKey = playlist.FileKey;
            CreationTime = playlist.CreationTime;
            ModificationTime = playlist.ModificationTime;
            UserModificationTime = playlist.UserModificationTime;
            ProfileId = playlist.ProfileId;
            PlaylistFolderId = playlist.PlaylistFolderId;
            IsReadOnly = playlist.IsReadOnly;

            // Each PlaylistItem is converted to a LoadPlaylistItem, which keeps its id as a long.
            foreach (PlaylistItem i in playlist.Items) {
                Items.Add(new LoadPlaylistItem(i));
            }

            // Null sync data or sync queue on the source leaves the matching property null, which
            // WriteTo encodes as a false flag.
            if (playlist.SyncData != null) {
                SyncData = new PlaylistSyncData(playlist.SyncData);
            }

            if (playlist.SyncQueue != null) {
                SyncQueue = new LoadPlaylistSyncQueue(playlist.SyncQueue);
            }

            // Improvement ids are copied into this object's own list.
            foreach (long improvementId in playlist.SeenImprovementIds)
            {
                SeenImprovementIds.Add(improvementId);
            }

            // The criteria arrays are assigned by reference, so this object and the source
            // playlist share the same byte arrays.
            AlbumCriteria = playlist.AlbumCriteria;
            TrackCriteria = playlist.TrackCriteria;
        }

        /// <summary>
        /// Must mirror the byte constructor exactly: version byte, scalar fields, item count and
        /// items, flagged sync data, flagged sync queue, improvement id count and ids, then the two
        /// criteria blobs.
        /// </summary>
        public void WriteTo(System.IO.Stream ms) {
            // Version is 15, so the cast to byte loses nothing.
            BinaryHelper.WriteByte((byte) Version, ms);
            BinaryHelper.WriteSooid(PlaylistId, ms);
            BinaryHelper.WriteByte((byte) Type, ms);
            BinaryHelper.WriteString(Name, ms);
            BinaryHelper.WriteOptionalString(Description, ms);
            BinaryHelper.WriteOptionalLong(CreateTimestamp, ms);
            BinaryHelper.WriteLong(Timestamp, ms);
            BinaryHelper.WriteOptionalGuid(StorageBackendId, ms);
            BinaryHelper.WriteOptionalLong(FileKey, ms);
            BinaryHelper.WriteOptionalLong(CreationTime, ms);
            BinaryHelper.WriteOptionalLong(ModificationTime, ms);
            BinaryHelper.WriteOptionalLong(UserModificationTime, ms);
            BinaryHelper.WriteOptionalSooid(ProfileId, ms);
            BinaryHelper.WriteOptionalSooid(PlaylistFolderId, ms);
            BinaryHelper.WriteOptionalBoolean(IsReadOnly, ms);
            // The count is written before the items so the reader knows how many to read.
            BinaryHelper.WriteInteger(Items.Count, ms);
            foreach(var item in Items) {
                item.WriteTo(ms);
            }
            // A true flag is followed by the payload; a false flag stands alone.
            if (SyncData != null) {
                BinaryHelper.WriteBoolean(true, ms);
                SyncData.WriteTo(ms);
            } else {
                BinaryHelper.WriteBoolean(false, ms);
            }
            if (SyncQueue != null) {
                BinaryHelper.WriteBoolean(true, ms);
                SyncQueue.WriteTo(ms);
            } else {
                BinaryHelper.WriteBoolean(false, ms);
            }
            BinaryHelper.WriteInteger(SeenImprovementIds.Count, ms);
            foreach(long improvementId in SeenImprovementIds) {
                BinaryHelper.WriteLong(improvementId, ms);
            }
            BinaryHelper.WriteOptionalByteArray(AlbumCriteria, ms);
            BinaryHelper.WriteOptionalByteArray(TrackCriteria, ms);
        }
        /// <summary>
        /// Serializes through WriteTo into a ByteBufferStream and returns its buffer, retained
        /// inside the using block before the stream is disposed.
        /// </summary>
        public ByteBuffer ToByteBuffer() {
            using (ByteBufferStream ms = new ByteBufferStream()) {
                WriteTo(ms);
                return ms.Buffer.Retain();
            }
        }

    }

    /// <summary>
    /// Immutable triple of profile, playlist and hit count, with every field set once in the
    /// constructor.
    /// </summary>
    public class PlaylistHitCount {
        public readonly Sooid ProfileId;
        public readonly Sooid PlaylistId;
        public readonly int HitCount;

        public PlaylistHitCount(Sooid profileid, Sooid playlistid, int hitcount) {
            ProfileId = profileid;
            PlaylistId = playlistid;
            HitCount = hitcount;
        }
    }

    /// <summary>
    /// Binary snapshot of a playlist folder, starting with version byte 2.
    /// </summary>
    public class LoadPlaylistFolder {
        public const int Version = 2;
        public Sooid PlaylistFolderId { get; set; }
        public PlaylistFolderType FolderType { get; set; }
        public String Name { get; set; }
        public Sooid? ParentId { get; set; }
        public long Timestamp { get; set; }

        /// <summary>
        /// Reads one folder from offset zero: version, id, type byte, name, optional parent id,
        /// timestamp.
        /// </summary>
        public LoadPlaylistFolder(byte[] r) {
            int pos = 0;
            if (BinaryHelper.ReadByte(r, ref pos) != Version)
                throw new InvalidVersionException();

            PlaylistFolderId = BinaryHelper.ReadSooid(r, ref pos);
            // The type byte is cast to PlaylistFolderType as it stands.
            FolderType = (PlaylistFolderType)BinaryHelper.ReadByte(r, ref pos);
            Name = BinaryHelper.ReadString(r, ref pos);
            ParentId = BinaryHelper.ReadOptionalSooid(r, ref pos);
            Timestamp = BinaryHelper.ReadLong(r, ref pos);
        }

        public LoadPlaylistFolder(MusicDb.PlaylistFolder folder) {
            PlaylistFolderId = folder.PlaylistFolderId;
            // The folder type is converted with Utils.Parse into the PlaylistFolderType enum that
            // the binary form stores as a byte.
            FolderType = Utils.Parse<PlaylistFolderType>(folder.PlaylistFolderType);
            Name = folder.Name;
            ParentId = folder.ParentId;
            // Timestamp is taken from the folder's ModificationTime.
            Timestamp = folder.ModificationTime;
        }

        /// <summary>
        /// Same order as the byte constructor.
        /// </summary>
        public void WriteTo(System.IO.Stream ms) {
            BinaryHelper.WriteByte((byte)Version, ms);
            BinaryHelper.WriteSooid(PlaylistFolderId, ms);
            BinaryHelper.WriteByte((byte)FolderType, ms);
            BinaryHelper.WriteString(Name, ms);
            BinaryHelper.WriteOptionalSooid(ParentId, ms);
            BinaryHelper.WriteLong(Timestamp, ms);
        }
        /// <summary>
        /// Same pattern as LoadPlaylist.ToByteBuffer: write, then return the retained buffer.
        /// </summary>
        public ByteBuffer ToByteBuffer() {
            using (ByteBufferStream ms = new ByteBufferStream()) {
                WriteTo(ms);
                return ms.Buffer.Retain();
            }
        }
    }

    /// <summary>
    /// Queued sync operations for a playlist, plus a list of service state ids, with its own
    /// version byte 1.
    /// </summary>
    public class LoadPlaylistSyncQueue {
        public const int Version = 1;
        /// <summary>
        /// The field initializers mean the database constructor starts with empty lists.
        /// </summary>
        public IList<LoadPlaylistSyncQueueItem> Items = new List<LoadPlaylistSyncQueueItem>();
        public IList<Sooid> ServiceState = new List<Sooid>();

        /// <summary>
        /// Only Items are copied from the database queue; ServiceState stays empty, so it is
        /// written with a count of zero.
        /// </summary>
        public LoadPlaylistSyncQueue(PlaylistSyncQueue syncqueue) {
            foreach (PlaylistSyncQueueItem i in syncqueue.Items) {
                Items.Add(new LoadPlaylistSyncQueueItem(i));
            }
        }

        /// <summary>
        /// Reads at the caller's pos, not from zero, because the queue sits inside a LoadPlaylist
        /// record; the version byte comes first, then two count-prefixed lists.
        /// </summary>
        public LoadPlaylistSyncQueue(byte[] r, ref int pos) {
            Items = new List<LoadPlaylistSyncQueueItem>();
            ServiceState = new List<Sooid>();

            if (BinaryHelper.ReadByte(r, ref pos) != Version)
                throw new InvalidVersionException();

            {
                int count = BinaryHelper.ReadInteger(r, ref pos);
                for (int i = 0; i < count; i++)
                {
                    Items.Add(new LoadPlaylistSyncQueueItem(r, ref pos));
                }
            }

            {
                int count = BinaryHelper.ReadInteger(r, ref pos);
                for (int i = 0; i < count; i++)
                {
                    ServiceState.Add(BinaryHelper.ReadSooid(r, ref pos));
                }
            }
        }
        /// <summary>
        /// Writes version, the item count and items, then the ServiceState count and ids, matching
        /// the byte constructor.
        /// </summary>
        public void WriteTo(System.IO.Stream s) {
            BinaryHelper.WriteByte((byte)Version, s);

            BinaryHelper.WriteInteger(Items.Count, s);
            foreach (LoadPlaylistSyncQueueItem i in Items) {
                i.WriteTo(s);
            }

            BinaryHelper.WriteInteger(ServiceState.Count, s);
            foreach (Sooid i in ServiceState) {
                BinaryHelper.WriteSooid(i, s);
            }
        }
    }

    /// <summary>
    /// One queued operation: an op code, an optional insert index and three id or index lists.
    /// </summary>
    public class LoadPlaylistSyncQueueItem {
        public LoadPlaylistSyncQueueOp Op { get; set; }
        public IList<Sooid> InsertItems = new List<Sooid>();
        public int? InsertIndex { get; set; }
        public IList<int> RemoveIndices = new List<int>();
        public IList<Sooid> ItemsBeforeOp = new List<Sooid>();

        public LoadPlaylistSyncQueueItem(byte[] r, ref int pos) {
            InsertItems = new List<Sooid>();
            RemoveIndices = new List<int>();
            ItemsBeforeOp = new List<Sooid>();

            // The op byte is cast to LoadPlaylistSyncQueueOp without a range check.
            Op = (LoadPlaylistSyncQueueOp) BinaryHelper.ReadByte(r, ref pos);
            // InsertIndex is optional and may come back null.
            InsertIndex = BinaryHelper.ReadOptionalInteger(r, ref pos);

            {
                // Each of the three lists is an integer count followed by that many values, read
                // in the order inserts, remove indices, items before the op.
                int count = BinaryHelper.ReadInteger(r, ref pos);
                for (int i = 0; i < count; i++)
                {
                    InsertItems.Add(BinaryHelper.ReadSooid(r, ref pos));
                }
            }

            {
                int count = BinaryHelper.ReadInteger(r, ref pos);
                for (int i = 0; i < count; i++)
                {
                    RemoveIndices.Add(BinaryHelper.ReadInteger(r, ref pos));
                }
            }

            {
                int count = BinaryHelper.ReadInteger(r, ref pos);
                for (int i = 0; i < count; i++)
                {
                    ItemsBeforeOp.Add(BinaryHelper.ReadSooid(r, ref pos));
                }
            }
        }

        /// <summary>
        /// Op is converted with Utils.Parse; the three lists are copied element by element into
        /// this object's own lists.
        /// </summary>
        public LoadPlaylistSyncQueueItem(PlaylistSyncQueueItem item) {
            Op = Utils.Parse<LoadPlaylistSyncQueueOp>(item.Op);
            InsertIndex = item.InsertIndex;
            foreach (Sooid s in item.InsertItems) {
                InsertItems.Add(s);
            }
            foreach (int i in item.RemoveIndices) {
                RemoveIndices.Add(i);
            }
            foreach (Sooid s in item.ItemsBeforeOp) {
                ItemsBeforeOp.Add(s);
            }
        }

        /// <summary>
        /// Writes op, optional index, then each list as count and values, in the order the byte
        /// constructor reads them.
        /// </summary>
        public void WriteTo(System.IO.Stream s) {
            BinaryHelper.WriteByte((byte) Op, s);
            BinaryHelper.WriteOptionalInteger(InsertIndex, s);
            BinaryHelper.WriteInteger(InsertItems.Count, s);
            foreach (Sooid i in InsertItems) {
                BinaryHelper.WriteSooid(i, s);
            }
            BinaryHelper.WriteInteger(RemoveIndices.Count, s);
            foreach (int i in RemoveIndices) {
                BinaryHelper.WriteInteger(i, s);
            }
            BinaryHelper.WriteInteger(ItemsBeforeOp.Count, s);
            foreach (Sooid i in ItemsBeforeOp) {
                BinaryHelper.WriteSooid(i, s);
            }
        }
    }
}
