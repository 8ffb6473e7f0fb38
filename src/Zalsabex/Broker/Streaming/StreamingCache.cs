/*
 * Persists per-user streaming libraries, media records and playlist JSON in a LevelDb database.
 * Each entry sits under a key made of a one-byte entry type followed by the user id or Sooid, so
 * the three kinds never share a key. Libraries use the hand-rolled binary format of CachedLibrary
 * and its nested CachedTrack, CachedAlbum and CachedPlaylist records; media use MessagePack and
 * playlists compact JSON text. Database errors go to a handler that asks a RebuildGate whether to
 * wipe the directory and reopen an empty database at the same path. A guard at the end flags
 * resync totals that suggest a library has collapsed.
 */
using Base;
using LevelDb;
using MessagePack;
using Zalsabex.ServiceProxies.MetadataService2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bits = Zalsabex.BitsManagement.Bits;

namespace Zalsabex.Broker.Streaming
{
    using Media = Zalsabex.ServiceProxies.MetadataService2.Media;
	/// <summary>
	/// The error handler can replace _db with a new database after a rebuild, so every method reads
	/// the field afresh on each call instead of keeping the handle.
	/// </summary>
	public class StreamingCache : IDisposable
	{
		private LevelDb.Database _db;
		private string _dbpath;

		/// <summary>
		/// Entry type bytes, written as the first key byte; changing a value leaves entries stored
		/// under the old byte unreachable by these methods.
		/// </summary>
		const int LibraryEntry_v2 = 11;
		const int MediaEntry_v1 = 10;
		const int PlaylistJsonEntry_v1 = 3;
		/// <summary>
		/// 300 000 ms, five minutes, handed to the rebuild gate below.
		/// </summary>
		const int CacheClearIntervalMs = 300000;

		private readonly RebuildGate _rebuildgate = new RebuildGate(
				"streaming_cache", CacheClearIntervalMs, true, "New entries are not cached until the disk is fixed and Zalsabex restarts");

		/// <summary>
		/// Opens or creates the database at cachedbpath and subscribes the error handler; the path
		/// is kept so the handler can delete and reopen the same directory.
		/// </summary>
		public StreamingCache(string cachedbpath)
		{
			_db = new LevelDb.Database(cachedbpath);
			_dbpath = cachedbpath;
			_db.Error += ev_db_error;
		}

		private static byte[] MakeKey(int type)
		=> new[] { (byte)type };
		/// <summary>
		/// Type byte followed by the Sooid as BinaryHelper writes it; media and playlist entries
		/// use this layout, so they are not keyed by user.
		/// </summary>
		private static byte[] MakeKey(int type, Sooid id)
		{
			using (var ms = new MemoryStream())
			{
				BinaryHelper.WriteByte((byte)type, ms);
				BinaryHelper.WriteSooid(id, ms);
				return ms.ToArray();
			}
		}
		/// <summary>
		/// Type byte followed by the userid string; libraries use this layout, one entry per user.
		/// </summary>
		private static byte[] MakeKey(int type, string userid)
		{
			using (var ms = new MemoryStream())
			{
				BinaryHelper.WriteByte((byte)type, ms);
				BinaryHelper.WriteString(userid, ms);
				return ms.ToArray();
			}
		}
		private static byte[] MakeKey(int type, string userid, Sooid id)
		{
			using (var ms = new MemoryStream())
			{
				BinaryHelper.WriteByte((byte)type, ms);
				BinaryHelper.WriteString(userid, ms);
				BinaryHelper.WriteSooid(id, ms);
				return ms.ToArray();
			}
		}

		public void DeleteLibrary(string userid)
		{
			_db.Delete(MakeKey(LibraryEntry_v2, userid));
		}
		/// <summary>
		/// Serializes the whole library and overwrites any earlier entry for the user; there is no
		/// partial update.
		/// </summary>
		public void PutLibrary(string userid, CachedLibrary library)
		{
			using (var data = new ByteBufferStream())
			{
				library.ToBinary(data);
				_db.Put(MakeKey(LibraryEntry_v2, userid), data.Buffer);
			}
		}
		/// <summary>
		/// Reads from offset 0 with the CachedLibrary reading constructor, which must consume
		/// fields in the order ToBinary writes them; returns null when the user has no entry.
		/// </summary>
		public CachedLibrary GetLibrary(string userid)
		{
			if (_db.TryGetValue(MakeKey(LibraryEntry_v2, userid), out ByteBuffer data))
			{
				var pos = 0;
				return new CachedLibrary(data.Data, ref pos);
			}
			return null;
		}
		public void DeleteMedia(Sooid mediaid)
		{
			_db.Delete(MakeKey(MediaEntry_v1, mediaid));
		}
		/// <summary>
		/// Media values are MessagePack, unlike libraries, so TryGetMedia must deserialize them as
		/// the same Media type.
		/// </summary>
		public void PutMedia(Sooid mediaid, Media media)
		{
			_db.Put(MakeKey(MediaEntry_v1, mediaid), MessagePackSerializer.Serialize(media));
		}
		/// <summary>
		/// On a miss, media is set to null and false is returned; a hit deserializes the stored
		/// bytes on every call, so each hit yields a new object.
		/// </summary>
		public bool TryGetMedia(Sooid mediaid, out Media media)
		{
			if (_db.TryGetValue(MakeKey(MediaEntry_v1, mediaid), out byte[] value))
			{
				media = MessagePackSerializer.Deserialize<Media>(value);
				return true;
			}

			media = null;
			return false;
		}
		public void DeleteJsonPlaylist(Sooid playlistid)
		{
			_db.Delete(MakeKey(PlaylistJsonEntry_v1, playlistid));
		}
		public void PutJsonPlaylist(Sooid playlistid, JDictionary playlist_json)
		{
			// Stored as unindented JSON text with private fields left out; TryGetJsonPlaylist
			// reads it back through the string overload.
			_db.Put(MakeKey(PlaylistJsonEntry_v1, playlistid), JSON.JsonEncode(playlist_json, indent: false, allow_private_fields: false));
		}
		/// <summary>
		/// Checks presence only, without decoding the JSON.
		/// </summary>
		public bool HasJsonPlaylist(Sooid playlistid)
		{
			return _db.TryGetValue(MakeKey(PlaylistJsonEntry_v1, playlistid), out byte[] value);
		}
		public bool TryGetJsonPlaylist(Sooid playlistid, out JDictionary playlist_json)
		{
			if (_db.TryGetValue(MakeKey(PlaylistJsonEntry_v1, playlistid), out string value))
			{
				// The cast throws InvalidCastException if the decoded value is not a JDictionary.
				playlist_json = (JDictionary)JSON.JsonDecode(value);
				return true;
			}

			playlist_json = null;
			return false;
		}

		public void Dispose()
		=> _db.Dispose();

		/// <summary>
		/// Runs on LevelDb error events. Only a FaultResponse.Rebuild answer from the gate goes on
		/// to wipe the cache; any other answer leaves the database as it is.
		/// </summary>
		private void ev_db_error(LevelDb.Database db, System.Exception e)
		{
			if (_rebuildgate.Decide(db, _db, e) != FaultResponse.Rebuild)
				return;
			//There was likely a disk error, therefore we simply recreate the cache from where we left off.
			// Catastrophic failure, try to recover by clearing
			try
			{
				// The handle is disposed before its directory is deleted, and the fresh database
				// must be subscribed again, or its later errors would never reach this handler.
				_db.Dispose();
				Directory.Delete(_dbpath, recursive: true);
				_db = new LevelDb.Database(_dbpath);
				_db.Error += ev_db_error;
			}
			catch (System.Exception ex)
			{
				// Failures while clearing are only logged; the exception is not rethrown out of
				// this handler.
				Log.WriteError(
						$"[streaming_cache] could not clear the cache: {ex.Message} -- the cache is unusable until restart");
			}
		}
	}

	/// <summary>
	/// A playlist's id, ordered track ids and optional timestamps. ToBinary and the reading
	/// constructor share one field order: Sooid, Sooid list, then Created and Modified. WriteSeq is
	/// neither written nor read by them, so it is 0 after a round trip through the cache.
	/// </summary>
	public class CachedPlaylist
	{
		public int WriteSeq { get; set; }
		public Sooid PlaylistId { get; set; }
		public IList<Sooid> TrackIds { get; set; }
		public DateTime? Created { get; set; }
		public DateTime? Modified { get; set; }

		/// <summary>
		/// Starts with an empty, not null, track list, which Clone copies and ToBinary writes.
		/// </summary>
		public CachedPlaylist()
		{
			this.TrackIds = new List<Sooid>();
		}

		/// <summary>
		/// Reads fields in the order ToBinary writes them and advances pos past this record, so the
		/// caller can read the next one from the same buffer.
		/// </summary>
		public CachedPlaylist(byte[] r, ref int pos)
		{
			this.PlaylistId = BinaryHelper.ReadSooid(r, ref pos);
			this.TrackIds = BinaryHelper.ReadSooidList(r, ref pos);
			this.Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.Modified = BinaryHelper.ReadOptionalDateTime(r, ref pos);
		}
		public void ToBinary(Stream s)
		{
			BinaryHelper.WriteSooid(this.PlaylistId, s);
			BinaryHelper.WriteSooidList(this.TrackIds, s);
			BinaryHelper.WriteOptionalDateTime(this.Created, s);
			BinaryHelper.WriteOptionalDateTime(this.Modified, s);
		}
		/// <summary>
		/// Makes a copy.
		/// </summary>
		public CachedPlaylist Clone()
		{
			// MemberwiseClone would share the TrackIds list, so a fresh list is made for the copy.
			var c = (CachedPlaylist)MemberwiseClone();
			c.TrackIds = new List<Sooid>(TrackIds);
			return c;
		}
	}

	public class CachedTrack
	{
		public Sooid TrackId { get; set; }
		public DateTime? Created { get; set; }
		public DateTime? Modified { get; set; }

		public CachedTrack()
		{
		}
		/// <summary>
		/// Same layout as CachedPlaylist without the track list: Sooid, then Created and Modified.
		/// </summary>
		public CachedTrack(byte[] r, ref int pos)
		{
			this.TrackId = BinaryHelper.ReadSooid(r, ref pos);
			this.Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.Modified = BinaryHelper.ReadOptionalDateTime(r, ref pos);
		}
		public void ToBinary(Stream s)
		{
			BinaryHelper.WriteSooid(this.TrackId, s);
			BinaryHelper.WriteOptionalDateTime(this.Created, s);
			BinaryHelper.WriteOptionalDateTime(this.Modified, s);
		}
		/// <summary>
		/// Makes a copy.
		/// </summary>
		public CachedTrack Clone()
		{
			// A member-wise copy; the type has no collection to copy separately.
			return (CachedTrack)MemberwiseClone();
		}
	}

	/// <summary>
	/// Same binary layout and copy rules as CachedPlaylist, with AlbumId in place of the playlist
	/// id.
	/// </summary>
	public class CachedAlbum
	{
		public Sooid AlbumId { get; set; }
		public IList<Sooid> TrackIds { get; set; }
		public DateTime? Created { get; set; }
		public DateTime? Modified { get; set; }

		public CachedAlbum()
		{
			this.TrackIds = new List<Sooid>();
		}

		public CachedAlbum(byte[] r, ref int pos)
		{
			this.AlbumId = BinaryHelper.ReadSooid(r, ref pos);
			this.TrackIds = BinaryHelper.ReadSooidList(r, ref pos);
			this.Created = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.Modified = BinaryHelper.ReadOptionalDateTime(r, ref pos);
		}
		public void ToBinary(Stream s)
		{
			BinaryHelper.WriteSooid(this.AlbumId, s);
			BinaryHelper.WriteSooidList(this.TrackIds, s);
			BinaryHelper.WriteOptionalDateTime(this.Created, s);
			BinaryHelper.WriteOptionalDateTime(this.Modified, s);
		}
		/// <summary>
		/// Makes a copy.
		/// </summary>
		public CachedAlbum Clone()
		{
			var c = (CachedAlbum)MemberwiseClone();
			c.TrackIds = new List<Sooid>(TrackIds);
			return c;
		}
	}

	/// <summary>
	/// One user's cached library: a sync token, the last scan time, per-section update times, and
	/// six id-keyed dictionaries of favorite, purchased and playlist entries.
	/// </summary>
	public class CachedLibrary
	{
		private DateTime? _lastscanned;

		public string SyncToken { get; set; }

		/// <summary>
		/// Init-only, so after construction it changes only through WithLastScanned, which returns
		/// a copy.
		/// </summary>
		public DateTime? LastScanned
		{
			get => _lastscanned;
			init => _lastscanned = value;
		}
		public DateTime? UpdatedFavoriteTracks { get; set; }
		public DateTime? UpdatedFavoriteAlbums { get; set; }
		public DateTime? UpdatedPurchasedTracks { get; set; }
		public DateTime? UpdatedPurchasedAlbums { get; set; }
		public DateTime? UpdatedPlaylists { get; set; }
		public DateTime? UpdatedFavoritePlaylists { get; set; }

		public Dictionary<Sooid, CachedTrack> FavoriteTracks { get; set; }
		public Dictionary<Sooid, CachedAlbum> FavoriteAlbums { get; set; }

		public Dictionary<Sooid, CachedTrack> PurchasedTracks { get; set; }
		public Dictionary<Sooid, CachedAlbum> PurchasedAlbums { get; set; }

		public Dictionary<Sooid, CachedPlaylist> Playlists { get; set; }

		public Dictionary<Sooid, CachedPlaylist> FavoritePlaylists { get; set; }

		/// <summary>
		/// The copy is shallow: it shares all six dictionaries and their entries with this library,
		/// so edits to them show in both; call Clone first when they must be independent.
		/// </summary>
		public CachedLibrary WithLastScanned(DateTime? lastscanned)
		{
			var c = (CachedLibrary)MemberwiseClone();
			c._lastscanned = lastscanned;
			return c;
		}

		/// <summary>
		/// All six dictionaries start empty, so a new library serializes with a count of 0 for each
		/// section.
		/// </summary>
		public CachedLibrary()
		{
			this.FavoriteTracks = new Dictionary<Sooid, CachedTrack>();
			this.FavoriteAlbums = new Dictionary<Sooid, CachedAlbum>();

			this.PurchasedTracks = new Dictionary<Sooid, CachedTrack>();
			this.PurchasedAlbums = new Dictionary<Sooid, CachedAlbum>();

			this.Playlists = new Dictionary<Sooid, CachedPlaylist>();
			this.FavoritePlaylists = new Dictionary<Sooid, CachedPlaylist>();
		}
		/// <summary>
		/// Reads the header fields, then six count-prefixed sections in the order ToBinary writes
		/// them. Entries are stored by their own id through the indexer, so if a section holds one
		/// id twice the later record wins and the dictionary ends up smaller than the count read.
		/// </summary>
		public CachedLibrary(byte[] r, ref int pos)
				: this() //execute default constructor first
		{
			this.SyncToken = BinaryHelper.ReadOptionalString(r, ref pos);

			this.LastScanned = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.UpdatedFavoriteTracks = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.UpdatedFavoriteAlbums = BinaryHelper.ReadOptionalDateTime(r, ref pos);

			this.UpdatedPurchasedTracks = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.UpdatedPurchasedAlbums = BinaryHelper.ReadOptionalDateTime(r, ref pos);

			this.UpdatedPlaylists = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			this.UpdatedFavoritePlaylists = BinaryHelper.ReadOptionalDateTime(r, ref pos);

			var count = BinaryHelper.ReadInteger(r, ref pos);
			for (var i = 0; i < count; ++i)
			{
				var track = new CachedTrack(r, ref pos);
				this.FavoriteTracks[track.TrackId] = track;
			}

			count = BinaryHelper.ReadInteger(r, ref pos);
			for (var i = 0; i < count; ++i)
			{
				var album = new CachedAlbum(r, ref pos);
				this.FavoriteAlbums[album.AlbumId] = album;
			}

			count = BinaryHelper.ReadInteger(r, ref pos);
			for (var i = 0; i < count; ++i)
			{
				var track = new CachedTrack(r, ref pos);
				this.PurchasedTracks[track.TrackId] = track;
			}

			count = BinaryHelper.ReadInteger(r, ref pos);
			for (var i = 0; i < count; ++i)
			{
				var album = new CachedAlbum(r, ref pos);
				this.PurchasedAlbums[album.AlbumId] = album;
			}

			count = BinaryHelper.ReadInteger(r, ref pos);
			for (var i = 0; i < count; ++i)
			{
				var list = new CachedPlaylist(r, ref pos);
				this.Playlists[list.PlaylistId] = list;
			}

			count = BinaryHelper.ReadInteger(r, ref pos);
			for (var i = 0; i < count; ++i)
			{
				var list = new CachedPlaylist(r, ref pos);
				this.FavoritePlaylists[list.PlaylistId] = list;
			}
		}

		/// <summary>
		/// Layout: optional sync token, seven optional timestamps, then for each section a count
		/// followed by that many records. For example, two favorite tracks and nothing else gives
		/// count 2, two track records, then five counts of 0. A new field must go in at the same
		/// place in the reading constructor, or every later read is misaligned.
		/// </summary>
		public void ToBinary(Stream s)
		{
			BinaryHelper.WriteOptionalString(this.SyncToken, s);

			BinaryHelper.WriteOptionalDateTime(this.LastScanned, s);
			BinaryHelper.WriteOptionalDateTime(this.UpdatedFavoriteTracks, s);
			BinaryHelper.WriteOptionalDateTime(this.UpdatedFavoriteAlbums, s);

			BinaryHelper.WriteOptionalDateTime(this.UpdatedPurchasedTracks, s);
			BinaryHelper.WriteOptionalDateTime(this.UpdatedPurchasedAlbums, s);

			BinaryHelper.WriteOptionalDateTime(this.UpdatedPlaylists, s);
			BinaryHelper.WriteOptionalDateTime(this.UpdatedFavoritePlaylists, s);

			BinaryHelper.WriteInteger(this.FavoriteTracks.Count, s);
			foreach (var track in this.FavoriteTracks.Values)
			{
				track.ToBinary(s);
			}
			BinaryHelper.WriteInteger(this.FavoriteAlbums.Count, s);
			foreach (var album in this.FavoriteAlbums.Values)
			{
				album.ToBinary(s);
			}
			BinaryHelper.WriteInteger(this.PurchasedTracks.Count, s);
			foreach (var track in this.PurchasedTracks.Values)
			{
				track.ToBinary(s);
			}
			BinaryHelper.WriteInteger(this.PurchasedAlbums.Count, s);
			foreach (var album in this.PurchasedAlbums.Values)
			{
				album.ToBinary(s);
			}

			BinaryHelper.WriteInteger(this.Playlists.Count, s);
			foreach (var list in this.Playlists.Values)
			{
				list.ToBinary(s);
			}

			BinaryHelper.WriteInteger(this.FavoritePlaylists.Count, s);
			foreach (var list in this.FavoritePlaylists.Values)
			{
				list.ToBinary(s);
			}
		}

		/// <summary>
		/// Creates a copy with copied dictionaries and entries.
		/// </summary>
		public CachedLibrary Clone()
		{
			// MemberwiseClone copies the scalar fields and token; each dictionary is then rebuilt
			// from cloned entries, so neither copy's edits reach the other.
			var c = (CachedLibrary)MemberwiseClone();

			c.FavoriteTracks = FavoriteTracks.ToDictionary(x => x.Key, x => x.Value.Clone());
			c.FavoriteAlbums = FavoriteAlbums.ToDictionary(x => x.Key, x => x.Value.Clone());
			c.PurchasedTracks = PurchasedTracks.ToDictionary(x => x.Key, x => x.Value.Clone());
			c.PurchasedAlbums = PurchasedAlbums.ToDictionary(x => x.Key, x => x.Value.Clone());
			c.Playlists = Playlists.ToDictionary(x => x.Key, x => x.Value.Clone());
			c.FavoritePlaylists = FavoritePlaylists.ToDictionary(x => x.Key, x => x.Value.Clone());

			return c;
		}
	}

	//--------

	/// <summary>
	/// Flags a resync whose incoming total suggests the library collapsed: either a populated
	/// library comes back empty, or, without an authoritative gate, a library of at least the
	/// configured minimum comes back smaller than its size divided by the configured denominator.
	/// </summary>
	internal static class StreamingCollapseGuard
	{
		/// <summary>
		/// With the defaults of 100 and 10: existing 500 and incoming 40 give 500 / 10 = 50, and 40
		/// &lt; 50, so it is flagged when there is no authoritative gate; incoming 50 is not.
		/// Existing 99 is below the minimum and is flagged only when incoming is 0. The
		/// authoritative gate turns off only the shrink test, never the emptied one.
		/// </summary>
		internal static bool IsSuspectedCollapse(string service_name, int existing_count, int incoming_count, bool has_authoritative_gate)
		{
			var collapse_min = Bits.Get($"zalsabex.broker.storage.{service_name}.full_resync_collapse_min").GetInt(100);
			var collapse_denominator = Bits.Get($"zalsabex.broker.storage.{service_name}.full_resync_collapse_denominator").GetInt(10);
			var emptied = existing_count > 0 && incoming_count == 0;
			// Integer division: existing 105 gives a threshold of 10, so incoming 9 is flagged and
			// 10 is not. A denominator below 1 turns the shrink test off, which also keeps it from
			// dividing by zero.
			var shrunk = !has_authoritative_gate && collapse_denominator >= 1 && existing_count >= collapse_min && incoming_count < existing_count / collapse_denominator;
			return emptied || shrunk;
		}
	}
}
