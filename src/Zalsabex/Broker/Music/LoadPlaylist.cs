/*
 * Converts a playlist between a versioned binary record and an in-memory form. An instance is
 * built either by parsing bytes, which accepts format versions 15 and 16, or by copying a MusicDb
 * playlist, which also repairs an implausible timestamp. WriteTo and ToByteBuffer always emit
 * version 16. The byte layout is a fixed field sequence shared by the reading constructor and
 * WriteTo. Nested item, sync data and sync queue records are read and written in place through the
 * same position or stream. Play hits and last-played time live on the object but are not part of
 * the record.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

using Zalsabex;
using Zalsabex.Kv;

using B = Zalsabex.Broker.Api;
using M = MusicDb;

using Base;
using Base;
using TimestampUtil = Eldelin.Broker.TimestampUtil;

namespace Zalsabex.Broker.Music
{
	public class LoadPlaylist
	{
	    /// <summary>
	    /// Format version written by WriteTo, and also the highest version the byte constructor
	    /// accepts.
	    /// </summary>
	    public const int Version = 16;
	    /// <summary>
	    /// Oldest version the byte constructor still reads; a version 15 record only lacks the
	    /// trailing cover image field.
	    /// </summary>
	    public const int MinReadableVersion = 15;

		public Sooid PlaylistId { get; set; }
	    public Zalsabex.Broker.Api.PlaylistType Type { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public long? CreateTimestamp { get; set; }
		public long Timestamp { get; set; }
	    public Guid? StorageBackendId { get; set; }
	    public Int64? FileKey { get; set; }
        public long? CreationTime { get; set; }
        public long? ModificationTime { get; set; }
        public long? UserModificationTime { get; set; }
        public Sooid? ProfileId { get; set; }
	    /// <summary>
	    /// Only the constructors fill this list; callers change its contents rather than replacing
	    /// it.
	    /// </summary>
	    public IList<LoadPlaylistItem> Items { get; private set; }
	    public PlaylistSyncData SyncData { get; set; }
	    public Sooid? PlaylistFolderId { get; set; }
	    public LoadPlaylistSyncQueue SyncQueue { get; set; }
        public bool? IsReadOnly { get; set; }
        public IList<long> SeenImprovementIds { get; set; }
	    public byte[] AlbumCriteria { get; set; }
	    public byte[] TrackCriteria { get; set; }
	    public long? CoverImageId { get; set; }
	    /// <summary>
	    /// Play data carried with the playlist. The stored record holds none (hit counts are stored
	    /// apart and come through PlaylistDb.LoadHitCounts), so a loaded record has no hits and no
	    /// last play.
	    /// </summary>
	    public IList<PlaylistHitCount> ProfileHits { get; } = new List<PlaylistHitCount>();
	    /// <summary>
	    /// Each hit count is widened to long before summing, so two profiles at int.MaxValue give
	    /// 4294967294 instead of wrapping.
	    /// </summary>
	    public long HitCount => ProfileHits.Sum(x => (long)x.HitCount);
	    public DateTime? LastPlayedTime { get; set; }

	    /// <summary>
	    /// Both public constructors chain here, so Items and SeenImprovementIds are empty lists
	    /// before any read or copy adds to them.
	    /// </summary>
	    private LoadPlaylist(): base()
	    {
	        Items = new List<LoadPlaylistItem>();
	        SeenImprovementIds = new List<long>();
	    }
	    
		/// <summary>
		/// Fields are read in exactly the order WriteTo writes them, with pos advanced past each
		/// one; a change on one side must be mirrored on the other, or every later field is
		/// misread.
		/// </summary>
		public LoadPlaylist(byte[] r): this()
		{
			int pos = 0;
			byte version = BinaryHelper.ReadByte(r, ref pos);
			// Example: version 14 or 17 throws InvalidVersionException before any field is read,
			// while 15 and 16 both pass.
			if (version < MinReadableVersion || version > Version)
			{
				throw new InvalidVersionException();
			}

            PlaylistId = BinaryHelper.ReadSooid(r, ref pos);
            Type = (Zalsabex.Broker.Api.PlaylistType)BinaryHelper.ReadByte(r, ref pos);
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
		    // An item count comes first, then that many item records; a count of zero or below
		    // reads no items.
		    for (int i = BinaryHelper.ReadInteger(r, ref pos); i > 0; i--)
			{
				Items.Add(new LoadPlaylistItem(r, ref pos));
			}
		    // Presence flag: true means a sync data record follows, and false leaves SyncData
		    // null.
		    if (BinaryHelper.ReadBoolean(r,ref pos))
		    {
		        SyncData = new PlaylistSyncData(r, ref pos);
		    }
		    if (BinaryHelper.ReadBoolean(r, ref pos))
		    {
		        SyncQueue = new LoadPlaylistSyncQueue(r, ref pos);
		    }
		    // Seen improvement ids follow as a count and then that many longs.
		    for (int i = BinaryHelper.ReadInteger(r, ref pos); i > 0; i--)
            {
                SeenImprovementIds.Add(BinaryHelper.ReadLong(r, ref pos));
            }
		    AlbumCriteria = BinaryHelper.ReadOptionalByteArray(r, ref pos);
		    TrackCriteria = BinaryHelper.ReadOptionalByteArray(r, ref pos);
            // Only version 16 records carry the cover image id; for a version 15 record
            // CoverImageId stays null and nothing more is read.
            if (version >= 16)
		    {
		        CoverImageId = BinaryHelper.ReadOptionalLong(r, ref pos);
		    }
		}

	    /// <summary>
	    /// Copies a MusicDb playlist and replaces its Timestamp when that value cannot be converted
	    /// or falls outside a plausible range.
	    /// </summary>
	    public LoadPlaylist(M.Playlist playlist) : this()
	    {
	        var timestamp = playlist.Timestamp;
	        // This default of tick zero, in year 1, stays in place if ToUtcDateTime throws, and
	        // the range check below then treats it as invalid.
	        var currentDateTime = new DateTime(0L, DateTimeKind.Utc);
	        try
	        {
	            currentDateTime = TimestampUtil.ToUtcDateTime(timestamp);
	        }
	        catch
	        {
	        }
            // Only timestamps after 1 January 1950 and earlier than one year from now are kept;
            // anything else, including a failed conversion, is replaced.
            if (currentDateTime <= new DateTime(1950, 1, 1) || currentDateTime >= DateTime.UtcNow.AddYears(1))
            {
                // The fallback prefers the playlist's creation timestamp and uses the current
                // timestamp only when that is null; the old and new values go to the trace log.
                timestamp = playlist.CreateTimestamp ?? TimestampUtil.Get();
                Log.WriteTrace($"[playlist] rewriting timestamp from {playlist.Timestamp} => {timestamp} ({TimestampUtil.ToUtcDateTime(timestamp)})");
            }

            PlaylistId = playlist.PlaylistId;
            // The MusicDb type is converted to the Api playlist type through Utils.Parse.
            Type = Utils.Parse<B.PlaylistType>(playlist.Type);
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
            foreach (var item in playlist.Items)
			{
				Items.Add(new LoadPlaylistItem(item));
			}

	        // Sync data and sync queue stay null when the source has none, and WriteTo then
	        // records a false presence flag for each.
	        if (playlist.SyncData != null)
	        {
	            SyncData = new PlaylistSyncData(playlist.SyncData);
	        }

	        if (playlist.SyncQueue != null)
	        {
	            SyncQueue = new LoadPlaylistSyncQueue(playlist.SyncQueue);
	        }

	        foreach (var id in playlist.SeenImprovementIds)
	        {
	            SeenImprovementIds.Add(id);
	        }

	        AlbumCriteria = playlist.AlbumCriteria;
	        TrackCriteria = playlist.TrackCriteria;
	        CoverImageId = playlist.CoverImageId;
	    }

    	/// <summary>
    	/// Always writes the current Version, so saving again a record loaded as version 15 turns
    	/// it into version 16 and appends CoverImageId.
    	/// </summary>
    	public void WriteTo(System.IO.Stream ms)
		{
			BinaryHelper.WriteByte(Version, ms);
		    BinaryHelper.WriteSooid(PlaylistId, ms);
            BinaryHelper.WriteByte((byte)Type, ms);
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
		    // Each list is preceded by its count so the reader knows how many records to consume.
		    BinaryHelper.WriteInteger(Items.Count, ms);
            foreach (var item in Items)
			{
				item.WriteTo(ms);
			}
		    // Each optional nested record is preceded by a boolean flag that matches the checks in
		    // the byte constructor.
		    if (SyncData != null)
		    {
		        BinaryHelper.WriteBoolean(true, ms);
		        SyncData.WriteTo(ms);
		    }
            else
		    {
		        BinaryHelper.WriteBoolean(false, ms);
		    }
		    if (SyncQueue != null)
		    {
		        BinaryHelper.WriteBoolean(true, ms);
		        SyncQueue.WriteTo(ms);
		    }
		    else
		    {
		        BinaryHelper.WriteBoolean(false, ms);
		    }
		    BinaryHelper.WriteInteger(SeenImprovementIds.Count, ms);
            foreach (var id in SeenImprovementIds)
            {
                BinaryHelper.WriteLong(id, ms);
            }
		    BinaryHelper.WriteOptionalByteArray(AlbumCriteria, ms);
		    BinaryHelper.WriteOptionalByteArray(TrackCriteria, ms);
		    BinaryHelper.WriteOptionalLong(CoverImageId, ms);
		}

	    /// <summary>
	    /// Serializes into a ByteBufferStream and retains its buffer before the using block
	    /// disposes the stream, then returns the retained buffer.
	    /// </summary>
	    public ByteBuffer ToByteBuffer()
	    {
	        using (var s = new ByteBufferStream())
	        {
	            WriteTo(s);
	            return s.Buffer.Retain();
	        }
	    }
	}
}
