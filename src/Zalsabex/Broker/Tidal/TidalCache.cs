/*
 * Persists a TIDAL user's cached library, Media Service media records and raw TIDAL playlist JSON
 * in one LevelDb database. Each entry sits under a key made of a one-byte type tag followed by the
 * user id, the item id, or both. Libraries are written in v3 format and read back from v3, or else
 * from the older v2 entry. Media go through MessagePack and playlists through the JSON helper.
 * When the database raises an error, the rebuild gate decides whether the directory is wiped and a
 * fresh database opened in its place.
 */
using System;
using System.Linq;
using Base;
using LevelDb;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.Broker.Tidal
{
    using Media = Zalsabex.ServiceProxies.MetadataService2.Media;
	internal class TidalCache : IDisposable
	{
		LevelDb.Database _db;
		string _dbpath;
		/// <summary>
		/// Each type tag becomes the first key byte, and entry kinds are told apart only by it, so
		/// the values must stay distinct and fit in a byte, since MakeKey casts them with (byte).
		/// </summary>
		const int LibraryEntry_v2 = 31;
		const int LibraryEntry_v3 = 33;
		const int MediaEntry_v1 = 32;
		const int TidalPlaylistJsonEntry_v1 = 28;
		const int CacheClearIntervalMs = 300000;

		// Decides whether a database fault warrants clearing and rebuilding the cache.
		readonly RebuildGate _rebuildgate = new RebuildGate( "tidal_cache", CacheClearIntervalMs, true, "New entries are not cached until the disk is fixed and Zalsabex restarts" );

		public TidalCache(string cachedbpath)
		{
			// The path is kept because a rebuild deletes and reopens the database at this same
			// location.
			this._db = new LevelDb.Database(cachedbpath);
			this._dbpath = cachedbpath;
			this._db.Error += this.ev_db_error;
		}

		static byte[] MakeKey( int type )
		{
			return new byte[] { (byte)type };
		}

		/// <summary>
		/// Key layout is the type byte followed by the Sooid as BinaryHelper writes it; put, get
		/// and delete of one entry kind must build the key the same way or they miss each other.
		/// </summary>
		static byte[] MakeKey( int type, Sooid id )
		{
			using( var s = new System.IO.MemoryStream())
			{
				BinaryHelper.WriteByte((byte)type, s);
				BinaryHelper.WriteSooid(id, s);
				return s.ToArray();
			}
		}

		static byte[] MakeKey( int type, string userid )
		{
			using( var s = new System.IO.MemoryStream())
			{
				BinaryHelper.WriteByte((byte)type, s);
				BinaryHelper.WriteString(userid, s);
				return s.ToArray();
			}
		}

		static byte[] MakeKey( int type, string userid, Sooid id )
		{
			using( var s = new System.IO.MemoryStream() )
			{
				BinaryHelper.WriteByte((byte)type, s);
				BinaryHelper.WriteString(userid, s);
				BinaryHelper.WriteSooid(id, s);
				return s.ToArray();
			}
		}

		// Cached library (v2 == broker format v2; v3 == broker format v3)
		public void DeleteLibrary(string userid)
		{
			this._db.Delete( MakeKey(LibraryEntry_v2, userid) );
			this._db.Delete( MakeKey(LibraryEntry_v3, userid) );
		}

		public void PutLibrary( string userid, TidalCachedLibrary library )
		{
			using (var ms = new ByteBufferStream())
			{
				TidalCachedLibrary newlib = library;
				newlib.ToBinary(ms);
				// The v3 entry is written before the v2 one is removed, so at no point is neither
				// present; GetLibrary prefers v3 anyway, so removing v2 only stops a stale copy
				// from lingering.
				this._db.Put( MakeKey(LibraryEntry_v3, userid), ms.Buffer);
				this._db.Delete( MakeKey(LibraryEntry_v2, userid) );
			}
		}

		public TidalCachedLibrary GetLibrary(string userid)
		{
			ByteBuffer buf;
			// Version 3 is tried first, and the version number passed on tells the reader whether
			// playlists carry an ETag; null is returned when the user has no entry in either
			// format.
			if( this._db.TryGetValue(MakeKey(LibraryEntry_v3, userid), out buf) )
			{
				int pos = 0;
				return new TidalCachedLibrary( 3, buf.Data, ref pos );
			}
			else if( this._db.TryGetValue(MakeKey(LibraryEntry_v2, userid), out buf) )
			{
				int pos = 0;
				return new TidalCachedLibrary( 2, buf.Data, ref pos );
			}
			else
			{
				return null;
			}
		}

		// Cached media (v1 == Media Service version Media format)
		public void DeleteMedia( Sooid mediaid )
		{
			this._db.Delete( MakeKey(MediaEntry_v1, mediaid) );
		}

		public void PutMedia( Sooid mediaid, Media media )
		{
			this._db.Put( MakeKey(MediaEntry_v1, mediaid), MessagePack.MessagePackSerializer.Serialize<Media>(media) );
		}

		public bool TryGetMedia( Sooid mediaid, out Media media )
		{
			byte[] buf;
			if( this._db.TryGetValue(MakeKey(MediaEntry_v1, mediaid), out buf) )
			{
				media = MessagePack.MessagePackSerializer.Deserialize<Media>( buf );
				return true;
			}
			else
			{
				media = null;
				return false;
			}
		}

		// TIDAL playlist -- v1 version is JSON
		public void DeleteTidalPlaylist( Sooid playlistid )
		{
			this._db.Delete( MakeKey(TidalPlaylistJsonEntry_v1, playlistid) );
		}

		public void PutTidalPlaylist( Sooid playlistid, Zalsabex.Tidal.Playlist playlist )
		{
			// Only the playlist's OriginalJson is stored, and TryGetTidalPlaylist rebuilds the
			// Playlist by parsing that JSON again.
			this._db.Put( MakeKey(TidalPlaylistJsonEntry_v1, playlistid), JSON.JsonEncode(playlist.OriginalJson, false, false) );
		}

		public bool TryGetTidalPlaylist( Sooid playlistid, out Zalsabex.Tidal.Playlist playlist )
		{
			string buf;
			if( this._db.TryGetValue(MakeKey(TidalPlaylistJsonEntry_v1, playlistid), out buf) )
			{
				playlist = Zalsabex.Tidal.Playlist.Parse( JSON.JsonDecode(buf) );
				return true;
			}
			else
			{
				playlist = null;
				return false;
			}
		}

		// Disposal
		public void Dispose()
		{
			this._db.Dispose();
		}

		// Only a rebuild decision clears the cache directory and reopens the database.
		private void ev_db_error( LevelDb.Database db, System.Exception e )
		{
			if( this._rebuildgate.Decide( db, this._db, e ) != FaultResponse.Rebuild )
				return;
			try
			{
				// The old handle is disposed before its directory is deleted, and the handler is
				// attached again to the new instance so that faults on it also reach this method.
				this._db.Dispose();
				System.IO.Directory.Delete( this._dbpath, true );
				this._db = new LevelDb.Database( this._dbpath );
				this._db.Error += this.ev_db_error;
			}
			catch( System.Exception ex )
			{
				Log.WriteError( "[tidal_cache] could not clear the cache: " + ex.Message + " -- the cache is unusable until restart" );
			}
		}
	}
}
