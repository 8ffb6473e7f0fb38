/*
 * Persists per-user libraries, media metadata and playlist JSON in a LevelDb database. Each key is
 * a one-byte record type followed by a user id or a Sooid. Libraries use the hand-written binary
 * format of CachedLibrary, which nests the playlist, track and album formats defined below it.
 * Media values go through MessagePack, and playlists are stored as JSON text. Lookups return null
 * or false when a key is absent. A database error reported through the Error event wipes the whole
 * directory and reopens it empty, so callers must expect any entry to vanish and be refetched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Eldelin.Broker.Streaming
{
  /// <summary>
  /// Every public method works through _db, which Dispose closes, so calls after Dispose reach a
  /// disposed database.
  /// </summary>
  public class StreamingCache : IDisposable
  {
    /// <summary>
    /// Not readonly because ev_db_error replaces it with a fresh instance.
    /// </summary>
    private LevelDb.Database _db;
    /// <summary>
    /// Kept so the error handler can delete and recreate the same directory.
    /// </summary>
    private string _dbpath;

    // v2: Changed libentry to include user id (broker version 2.53.1137)
    private const int LibraryEntry_v2 = 11;

    /// <summary>
    /// The type byte is the only part of a key that tells record kinds apart, so each kind needs
    /// its own value.
    /// </summary>
    private const int MediaEntry_v1 = 10;

    private const int PlaylistJsonEntry_v1 = 3;

    /// <summary>
    /// Subscribing right after opening lets errors the database raises later reach ev_db_error.
    /// </summary>
    public StreamingCache( string cachedbpath )
    {
      _db = new LevelDb.Database( cachedbpath );
      _dbpath = cachedbpath;
      _db.Error += ev_db_error;
    }

    private static byte[] MakeKey( int type )
    {
      return new[] { (byte)type };
    }

    /// <summary>
    /// Key layout is the type cast to one byte, then the Sooid as BinaryHelper writes it. A type
    /// above 255 would wrap, for example 256 becomes 0 and 267 becomes 11.
    /// </summary>
    private static byte[] MakeKey( int type, Sooid id )
    {
      using( var mem = new MemoryStream() )
      {
        BinaryHelper.WriteByte( (byte)type, mem );
        BinaryHelper.WriteSooid( id, mem );
        return mem.ToArray();
      }
    }

    /// <summary>
    /// Per-user key, with the type byte followed by the user id string; libraries use it, one entry
    /// per user.
    /// </summary>
    private static byte[] MakeKey( int type, string userid )
    {
      using( var mem = new MemoryStream() )
      {
        BinaryHelper.WriteByte( (byte)type, mem );
        BinaryHelper.WriteString( userid, mem );
        return mem.ToArray();
      }
    }

    private static byte[] MakeKey( int type, string userid, Sooid id )
    {
      using( var mem = new MemoryStream() )
      {
        BinaryHelper.WriteByte( (byte)type, mem );
        BinaryHelper.WriteString( userid, mem );
        BinaryHelper.WriteSooid( id, mem );
        return mem.ToArray();
      }
    }

    public void DeleteLibrary( string userid )
    {
      var libkey = MakeKey( LibraryEntry_v2, userid );
      _db.Delete( libkey );
    }

    /// <summary>
    /// The whole library is written as a single value that replaces any earlier one for the user,
    /// so changing part of it means GetLibrary, edit, then PutLibrary.
    /// </summary>
    public void PutLibrary( string userid, CachedLibrary library )
    {
      using( var mem = new ByteBufferStream() )
      {
        library.ToBinary( mem );
        var buffer = mem.Buffer;
        var libkey = MakeKey( LibraryEntry_v2, userid );
        _db.Put( libkey, buffer );
      }
    }

    /// <summary>
    /// Returns null when the user has no entry. Parsing starts at offset 0 and must follow the
    /// field order that CachedLibrary.ToBinary writes.
    /// </summary>
    public CachedLibrary GetLibrary( string userid )
    {
      var libkey = MakeKey( LibraryEntry_v2, userid );
      ByteBuffer buffer;
      if( _db.TryGetValue( libkey, out buffer ) )
      {
        var pos = 0;
        return new CachedLibrary( buffer.Data, ref pos );
      }
      return null;
    }

    public void DeleteMedia( Sooid mediaid )
    {
      var key = MakeKey( MediaEntry_v1, mediaid );
      _db.Delete( key );
    }

    public void PutMedia( Sooid mediaid, Zalsabex.ServiceProxies.MetadataService2.Media media )
    {
      var key = MakeKey( MediaEntry_v1, mediaid );
      var buffer = Zalsabex.ServiceProxies.MessagePackSerializerSafe.Serialize( media );
      _db.Put( key, buffer );
    }

    /// <summary>
    /// On a miss the out value is set to null and false is returned, so callers test the return
    /// value.
    /// </summary>
    public bool TryGetMedia( Sooid mediaid, out Zalsabex.ServiceProxies.MetadataService2.Media media )
    {
      var key = MakeKey( MediaEntry_v1, mediaid );
      byte[] buffer;
      if( _db.TryGetValue( key, out buffer ) )
      {
        media = Zalsabex.ServiceProxies.MessagePackSerializerSafe.Deserialize<Zalsabex.ServiceProxies.MetadataService2.Media>( buffer );
        return true;
      }
      media = null;
      return false;
    }

    public void DeleteJsonPlaylist( Sooid playlistid )
    {
      var key = MakeKey( PlaylistJsonEntry_v1, playlistid );
      _db.Delete( key );
    }

    /// <summary>
    /// A later put for the same playlist id overwrites the stored JSON text.
    /// </summary>
    public void PutJsonPlaylist( Sooid playlistid, JDictionary playlist_json )
    {
      var key = MakeKey( PlaylistJsonEntry_v1, playlistid );
      _db.Put( key, JSON.JsonEncode( playlist_json ) );
    }

    public bool TryGetJsonPlaylist( Sooid playlistid, out JDictionary playlist_json )
    {
      var key = MakeKey( PlaylistJsonEntry_v1, playlistid );
      // The string overload of TryGetValue returns the value as text, ready for JsonDecode.
      string buffer;
      if( _db.TryGetValue( key, out buffer ) )
      {
        // The cast assumes the text decodes to an object, which holds for values written by
        // PutJsonPlaylist.
        playlist_json = (JDictionary)JSON.JsonDecode( buffer );
        return true;
      }
      playlist_json = null;
      return false;
    }

    /// <summary>
    /// Only the database is released; no other state needs cleanup.
    /// </summary>
    public void Dispose()
    {
      _db.Dispose();
    }

    private void ev_db_error( LevelDb.Database db, Exception e )
    {
      // destroying the db and recreating it will fix these errors
      Log.WriteWarning( "[streaming_cache] Clearing cache due to error: " + e.Message );
      // Disposing first releases the database's files before the directory is deleted.
      _db.Dispose();
      // The recursive delete removes every record of every kind, not only the one that failed.
      Directory.Delete( _dbpath, true );
      // Re-subscribing is required because the handler was attached to the disposed instance.
      _db = new LevelDb.Database( _dbpath );
      _db.Error += ev_db_error;
    }

  }

  /// <summary>
  /// CachedPlaylist only stores track references, not the actual track contents.
  /// </summary>
  public class CachedPlaylist
  {
    public Sooid PlaylistId { get; set; }
    public IList<Sooid> TrackIds { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Modified { get; set; }

    /// <summary>
    /// WriteSeq is neither written by ToBinary nor read back, so a playlist loaded from the cache
    /// has WriteSeq 0. Clone does keep it.
    /// </summary>
    public int WriteSeq { get; set; }

    /// <summary>
    /// Starts with an empty track list rather than null.
    /// </summary>
    public CachedPlaylist()
    {
      TrackIds = new List<Sooid>();
    }

    /// <summary>
    /// Reads fields in the order ToBinary writes them and advances pos past the record, so several
    /// records can be read back to back from one buffer.
    /// </summary>
    public CachedPlaylist(byte[] r, ref int pos)
    {
      PlaylistId = BinaryHelper.ReadSooid( r, ref pos );
      TrackIds = BinaryHelper.ReadSooidList( r, ref pos );
      Created = BinaryHelper.ReadOptionalDateTime( r, ref pos );
      Modified = BinaryHelper.ReadOptionalDateTime( r, ref pos );
    }

    public void ToBinary( Stream s )
    {
      BinaryHelper.WriteSooid( PlaylistId, s );
      BinaryHelper.WriteSooidList( TrackIds, s );
      BinaryHelper.WriteOptionalDateTime( Created, s );
      BinaryHelper.WriteOptionalDateTime( Modified, s );
    }

    /// <summary>
    /// TrackIds gets a new list, so adding or removing ids on the clone leaves the original's list
    /// unchanged. MemberwiseClone copies the other fields.
    /// </summary>
    public CachedPlaylist Clone()
    {
      var clone = (CachedPlaylist)MemberwiseClone();
      clone.TrackIds = TrackIds.ToList();
      return clone;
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
    /// Same pattern as CachedPlaylist: the field order must match ToBinary, and pos ends just past
    /// this record.
    /// </summary>
    public CachedTrack( byte[] r, ref int pos )
    {
      TrackId = BinaryHelper.ReadSooid( r, ref pos );
      Created = BinaryHelper.ReadOptionalDateTime( r, ref pos );
      Modified = BinaryHelper.ReadOptionalDateTime( r, ref pos );
    }


    public void ToBinary( Stream s )
    {
      BinaryHelper.WriteSooid( TrackId, s );
      BinaryHelper.WriteOptionalDateTime( Created, s );
      BinaryHelper.WriteOptionalDateTime( Modified, s );
    }

    /// <summary>
    /// A plain memberwise copy suffices because the type holds no collections.
    /// </summary>
    public CachedTrack Clone()
    {
      return (CachedTrack)MemberwiseClone();
    }

  }

  /// <summary>
  /// CachedAlbum is an Album that only maintains references to tracks.
  /// </summary>
  public class CachedAlbum
  {
    public Sooid AlbumId { get; set; }
    public IList<Sooid> TrackIds { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Modified { get; set; }

    public CachedAlbum()
    {
      TrackIds = new List<Sooid>();
    }

    /// <summary>
    /// Field order must match ToBinary; pos ends just past the record.
    /// </summary>
    public CachedAlbum( byte[] r, ref int pos )
    {
      AlbumId = BinaryHelper.ReadSooid( r, ref pos );
      TrackIds = BinaryHelper.ReadSooidList( r, ref pos );
      Created = BinaryHelper.ReadOptionalDateTime( r, ref pos );
      Modified = BinaryHelper.ReadOptionalDateTime( r, ref pos );
    }

    public void ToBinary( Stream s )
    {
      BinaryHelper.WriteSooid( AlbumId, s );
      BinaryHelper.WriteSooidList( TrackIds, s );
      BinaryHelper.WriteOptionalDateTime( Created, s );
      BinaryHelper.WriteOptionalDateTime( Modified, s );
    }

    public CachedAlbum Clone()
    {
      // The track list is copied so the clone's list can change independently of the original's.
      var clone = (CachedAlbum)MemberwiseClone();
      clone.TrackIds = TrackIds.ToList();
      return clone;
    }
  }

  /// <summary>
  /// CachedLibrary contains all library information, including playlists, favorites, and purchases.
  /// This is stored in the database under the user's ID.
  /// </summary>
  public class CachedLibrary
  {
    public string SyncToken { get; set; }
    public DateTime? LastScanned { get; set; }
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

    public CachedLibrary()
    {
      FavoriteTracks = new Dictionary<Sooid, CachedTrack>();
      FavoriteAlbums = new Dictionary<Sooid, CachedAlbum>();
      PurchasedTracks = new Dictionary<Sooid, CachedTrack>();
      PurchasedAlbums = new Dictionary<Sooid, CachedAlbum>();
      Playlists = new Dictionary<Sooid, CachedPlaylist>();
      FavoritePlaylists = new Dictionary<Sooid, CachedPlaylist>();
    }

    /// <summary>
    /// Chaining to this() creates the empty dictionaries that the loops fill. Eight optional header
    /// fields come first. Six count-prefixed sections follow in fixed order: favorite tracks,
    /// favorite albums, purchased tracks, purchased albums, playlists, favorite playlists.
    /// </summary>
    public CachedLibrary( byte[] r, ref int pos ) : this()
    {
      SyncToken = BinaryHelper.ReadOptionalString( r, ref pos );
      LastScanned = BinaryHelper.ReadOptionalDateTime( r, ref pos );
      UpdatedFavoriteTracks = BinaryHelper.ReadOptionalDateTime( r, ref pos );
      UpdatedFavoriteAlbums = BinaryHelper.ReadOptionalDateTime( r, ref pos );
      UpdatedPurchasedTracks = BinaryHelper.ReadOptionalDateTime( r, ref pos );
      UpdatedPurchasedAlbums = BinaryHelper.ReadOptionalDateTime( r, ref pos );
      UpdatedPlaylists = BinaryHelper.ReadOptionalDateTime( r, ref pos );
      UpdatedFavoritePlaylists = BinaryHelper.ReadOptionalDateTime( r, ref pos );

      // A count of 0 reads no entries and leaves that dictionary empty. Because entries are stored
      // through the indexer, a repeated id keeps the last entry instead of throwing.
      var nu = BinaryHelper.ReadInteger( r, ref pos );
      for( var i = 0; i < nu; i++ )
      {
        var cachedtrack = new CachedTrack( r, ref pos );
        FavoriteTracks[cachedtrack.TrackId] = cachedtrack;
      }

      nu = BinaryHelper.ReadInteger( r, ref pos );
      for( var i = 0; i < nu; i++ )
      {
        var cachedalbum = new CachedAlbum( r, ref pos );
        FavoriteAlbums[cachedalbum.AlbumId] = cachedalbum;
      }

      nu = BinaryHelper.ReadInteger( r, ref pos );
      for( var i = 0; i < nu; i++ )
      {
        var cachedtrack = new CachedTrack( r, ref pos );
        PurchasedTracks[cachedtrack.TrackId] = cachedtrack;
      }

      nu = BinaryHelper.ReadInteger( r, ref pos );
      for( var i = 0; i < nu; i++ )
      {
        var cachedalbum = new CachedAlbum( r, ref pos );
        PurchasedAlbums[cachedalbum.AlbumId] = cachedalbum;
      }

      nu = BinaryHelper.ReadInteger( r, ref pos );
      for( var i = 0; i < nu; i++ )
      {
        var cachedplaylist = new CachedPlaylist( r, ref pos );
        Playlists[cachedplaylist.PlaylistId] = cachedplaylist;
      }

      nu = BinaryHelper.ReadInteger( r, ref pos );
      for( var i = 0; i < nu; i++ )
      {
        var cachedplaylist = new CachedPlaylist( r, ref pos );
        FavoritePlaylists[cachedplaylist.PlaylistId] = cachedplaylist;
      }
    }

    /// <summary>
    /// Dictionary keys are not written, and the reader rebuilds them from each entry's own id, so a
    /// key that differs from its entry's id comes back changed. For example, a library with two
    /// favorite tracks and nothing else writes the header, then 2 and two track records, then 0
    /// five times.
    /// </summary>
    public void ToBinary( Stream s )
    {
      BinaryHelper.WriteOptionalString( SyncToken, s );
      BinaryHelper.WriteOptionalDateTime( LastScanned, s );
      BinaryHelper.WriteOptionalDateTime( UpdatedFavoriteTracks, s );
      BinaryHelper.WriteOptionalDateTime( UpdatedFavoriteAlbums, s );
      BinaryHelper.WriteOptionalDateTime( UpdatedPurchasedTracks, s );
      BinaryHelper.WriteOptionalDateTime( UpdatedPurchasedAlbums, s );
      BinaryHelper.WriteOptionalDateTime( UpdatedPlaylists, s );
      BinaryHelper.WriteOptionalDateTime( UpdatedFavoritePlaylists, s );

      BinaryHelper.WriteInteger( FavoriteTracks.Count, s );
      foreach( var cachedtrack in FavoriteTracks.Values )
      {
        cachedtrack.ToBinary( s );
      }

      BinaryHelper.WriteInteger( FavoriteAlbums.Count, s );
      foreach( var cachedalbum in FavoriteAlbums.Values )
      {
        cachedalbum.ToBinary( s );
      }

      BinaryHelper.WriteInteger( PurchasedTracks.Count, s );
      foreach( var cachedtrack in PurchasedTracks.Values )
      {
        cachedtrack.ToBinary( s );
      }

      BinaryHelper.WriteInteger( PurchasedAlbums.Count, s );
      foreach( var cachedalbum in PurchasedAlbums.Values )
      {
        cachedalbum.ToBinary( s );
      }

      BinaryHelper.WriteInteger( Playlists.Count, s );
      foreach( var cachedplaylist in Playlists.Values )
      {
        cachedplaylist.ToBinary( s );
      }

      BinaryHelper.WriteInteger( FavoritePlaylists.Count, s );
      foreach( var cachedplaylist in FavoritePlaylists.Values )
      {
        cachedplaylist.ToBinary( s );
      }
    }

    /// <summary>
    /// Deep copy: each dictionary and each entry is cloned, so editing the clone does not alter the
    /// original object or its entries.
    /// </summary>
    public CachedLibrary Clone()
    {
      var clone = (CachedLibrary)MemberwiseClone();
      clone.FavoriteTracks = FavoriteTracks.ToDictionary( x => x.Key, x => x.Value.Clone() );
      clone.FavoriteAlbums = FavoriteAlbums.ToDictionary( x => x.Key, x => x.Value.Clone() );
      clone.PurchasedTracks = PurchasedTracks.ToDictionary( x => x.Key, x => x.Value.Clone() );
      clone.PurchasedAlbums = PurchasedAlbums.ToDictionary( x => x.Key, x => x.Value.Clone() );
      clone.Playlists = Playlists.ToDictionary( x => x.Key, x => x.Value.Clone() );
      clone.FavoritePlaylists = FavoritePlaylists.ToDictionary( x => x.Key, x => x.Value.Clone() );
      return clone;
    }
  }
}
