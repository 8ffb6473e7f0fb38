/*
 * Lets a remoting context create, fill, serialize and invoke Playlists objects over a byte-level
 * wire protocol. Create makes a proxy for an object id, and Populate hands incoming property bytes
 * to that proxy. Serialize writes a Playlists object as tagged properties ended by tag 0. Call
 * reads the arguments for one method id from a shared buffer r, moving pos forward by ref after
 * every read, and invokes the matching Playlists method. For methods that take a callback, it
 * serializes the outcome back through cb_result. Object references always travel through the
 * context's GetObject and PutObject, while ids, strings, flags and counts use RemotingUtils
 * readers and writers.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Zalsabex.Broker.Remoting;

using Base;
using Zalsabex.Broker.Api;
using System;

/// <summary>
/// The four ITypeAdapter duties work in two directions. Create and Populate build and fill a proxy
/// from incoming data, while Serialize and Call cast their argument to Playlists and then read its
/// properties or invoke its methods.
/// </summary>
public class Zalsabex_Broker_Api_Playlists_Adapter : ITypeAdapter
{
  /// <summary>
  /// The only state the adapter keeps. Create passes it to every proxy, and Serialize and Call use
  /// it to write and read object references, so every object handled here resolves through this one
  /// context.
  /// </summary>
  private readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_Playlists_Adapter( IRemotingContext cx )
  {
    // Stored as given; no other context is reachable from this class, so every later call depends
    // on this one.
    _cx = cx;
  }

  /// <summary>
  /// Every object made for this type is a proxy bound to this context and the given object id.
  /// </summary>
  public object Create( long oid )
  {
    // A new proxy is made on every call with no cache, so two calls with the same oid return two
    // separate instances that share the context and the id.
    return new Zalsabex_Broker_Api_Playlists_Proxy( _cx, oid );
  }

  /// <summary>
  /// The caller supplies both the buffer and the position. Because pos is passed by ref, whatever
  /// the proxy consumes moves the caller's read position, and props and initial go through
  /// unchanged.
  /// </summary>
  public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
  {
    // Assumes obj came from Create, since any other type fails this cast.
    Zalsabex_Broker_Api_Playlists_Proxy prox = ( Zalsabex_Broker_Api_Playlists_Proxy ) obj;
    prox.Populate( props, initial, r, ref pos );
  }

  /// <summary>
  /// Writes each property as a tag number followed by its value, and ends with tag 0. Null objects
  /// and false flags are not written at all, so a missing tag means null or false. Tags 1 to 10
  /// must stay unique and nonzero, because 0 ends the list.
  /// </summary>
  public void Serialize( object obj, Stream stream )
  {
    // A null obj passes this cast and then throws NullReferenceException at the first property
    // read below. Any type other than Playlists throws InvalidCastException here, before anything
    // is written to stream.
    Playlists obj1 = ( Playlists ) obj;

    // Example: with only RootFolder set and SupportsSmartPlaylists true, the stream gets tag 4,
    // the folder reference, tag 7, the value true, then tag 0. Tags 1 to 3, 5, 6 and 8 to 10 are
    // simply absent.
    if ( obj1.AllPlaylists != null )
    {
      RemotingUtils.WriteFlexInt( 1, stream );
      // The tag goes out before the value so that the value can be matched to its property; the
      // reference itself is encoded by the context.
      _cx.PutObject( obj1.AllPlaylists, stream );
    }

    if ( obj1.LocalPlaylists != null )
    {
      RemotingUtils.WriteFlexInt( 2, stream );
      _cx.PutObject( obj1.LocalPlaylists, stream );
    }

    if ( obj1.AllPlaylistFolders != null )
    {
      RemotingUtils.WriteFlexInt( 3, stream );
      _cx.PutObject( obj1.AllPlaylistFolders, stream );
    }

    if ( obj1.RootFolder != null )
    {
      RemotingUtils.WriteFlexInt( 4, stream );
      _cx.PutObject( obj1.RootFolder, stream );
    }

    // Only true is ever written for a flag, because false is left out.
    if ( obj1.SupportsPlaylistParameters != false )
    {
      RemotingUtils.WriteFlexInt( 5, stream );
      // The boolean still follows its tag, so each set flag costs a tag plus a boolean rather than
      // the tag alone.
      RemotingUtils.WriteBoolean( obj1.SupportsPlaylistParameters, stream );
    }

    if ( obj1.SupportsPlaylistImprover != false )
    {
      RemotingUtils.WriteFlexInt( 6, stream );
      RemotingUtils.WriteBoolean( obj1.SupportsPlaylistImprover, stream );
    }

    if ( obj1.SupportsSmartPlaylists != false )
    {
      RemotingUtils.WriteFlexInt( 7, stream );
      RemotingUtils.WriteBoolean( obj1.SupportsSmartPlaylists, stream );
    }

    if ( obj1.SupportsSmartPlaylistsV2 != false )
    {
      RemotingUtils.WriteFlexInt( 8, stream );
      RemotingUtils.WriteBoolean( obj1.SupportsSmartPlaylistsV2, stream );
    }

    if ( obj1.SupportsPlaylistInsertionParameters != false )
    {
      RemotingUtils.WriteFlexInt( 9, stream );
      RemotingUtils.WriteBoolean( obj1.SupportsPlaylistInsertionParameters, stream );
    }

    if ( obj1.SupportsPlaylistCoverImages != false )
    {
      RemotingUtils.WriteFlexInt( 10, stream );
      RemotingUtils.WriteBoolean( obj1.SupportsPlaylistCoverImages, stream );
    }

    // sentinal
    RemotingUtils.WriteFlexInt( 0, stream );
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  /// <summary>
  /// Decodes the arguments for one method id from r, starting at pos, and calls the matching method
  /// on the Playlists object. Every read moves pos forward, so arguments must be read in exactly
  /// the order the client wrote them; reordering or skipping a read misaligns every later argument.
  /// Methods with a callback report through cb_result: on success with the serialized value, or
  /// with no bytes when the method returns nothing; on failure with the failed result passed
  /// through. Ids whose call takes no callback never invoke cb_result here.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    // Every case below works on this one cast value. A non-Playlists obj throws here before pos
    // moves, so r is left unread.
    Playlists obj1 = ( Playlists ) obj;

    // Ids run from 822 to 870 with no gaps, and each id has its own argument layout. The client
    // and this switch must agree on that layout for each id, because the case alone decides which
    // readers run and in what order.
    switch ( methodid )
    {
      case 822:
      {
        // Ids 822 and 823 call GetPlaylist overloads, one with an object and one with an id; both
        // send the found playlist back serialized.
        var playlist = ( PlaylistBase ) _cx.GetObject( r, ref pos );

        // Call does not wait on the callback. The reply is sent when GetPlaylist invokes the
        // lambda, which keeps cb_result reachable until then.
        obj1.GetPlaylist( playlist,
          result =>
          {
            if ( result.IsSuccess )
            {
              // ToArray copies the stream's contents into a new array before the using block
              // disposes the stream, so the bytes handed to cb_result stay valid after the stream
              // is gone.
              using ( var ms = new MemoryStream() )
              {
                // A fresh MemoryStream is made for each reply, so the bytes passed on hold only
                // the encoding of result.Value, without the tags or the terminating 0 that
                // Serialize writes.
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 823:
      {
        // ReadSooid consumes an id encoding rather than an object reference. The argument bytes
        // for 823 therefore differ from those for 822, even though both reach GetPlaylist and
        // reply the same way.
        var playlistId = RemotingUtils.ReadSooid( r, ref pos );

        obj1.GetPlaylist( playlistId,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 824:
      {
        // Reads a single id with ReadSooid, as 823 does, and replies with the method's result
        // value serialized through PutObject.
        var id = RemotingUtils.ReadSooid( r, ref pos );

        obj1.GetPlaylistFolder( id,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 825:
      {
        // A reference of some other type throws InvalidCastException here, before the service is
        // called. A null reference passes the cast and reaches CreatePlaylistFromParameters as
        // null.
        var ps = ( PlaylistParameters ) _cx.GetObject( r, ref pos );

        obj1.CreatePlaylistFromParameters( ps,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 826:
      {
        // The playlist reference must come first and the parameters second, since each cast below
        // expects that order.
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var ps = ( PlaylistParameters ) _cx.GetObject( r, ref pos );

        obj1.UpdatePlaylist( playlist, ps,
          result =>
          {
            if ( result.IsSuccess )
            {
              // On success this replies with RemotingUtils.EmptyBytes instead of serializing
              // anything. Ids 853 to 859, 869 and 870 do the same.
              cb_result( new Result< byte[] >( RemotingUtils.EmptyBytes ) );
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 827:
      {
        // Ids 827 to 830 share this four-argument prefix of profile, title, image key and smart
        // flag, in that order. Ids 828, 829 and 830 each add one more argument after it: a zone,
        // an id list or a source playlist.
        var profile = ( Profile ) _cx.GetObject( r, ref pos );
        var title = RemotingUtils.ReadString( r, ref pos );
        var image_key = RemotingUtils.ReadString( r, ref pos );
        bool smart = RemotingUtils.ReadBoolean( r, ref pos );

        obj1.CreatePlaylist( profile, title, image_key, smart,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 828:
      {
        var profile = ( Profile ) _cx.GetObject( r, ref pos );
        var title = RemotingUtils.ReadString( r, ref pos );
        var image_key = RemotingUtils.ReadString( r, ref pos );
        bool smart = RemotingUtils.ReadBoolean( r, ref pos );
        // The zone comes last, after the shared prefix, whose own order does not change for this
        // id.
        var zone = ( Zone ) _cx.GetObject( r, ref pos );

        obj1.CreatePlaylistFromZone( profile, title, image_key, smart, zone,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 829:
      {
        var profile = ( Profile ) _cx.GetObject( r, ref pos );
        var title = RemotingUtils.ReadString( r, ref pos );
        var image_key = RemotingUtils.ReadString( r, ref pos );
        bool smart = RemotingUtils.ReadBoolean( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< long > ids;
        {
          // This second count is the one that sets how many elements are read, so it must come
          // right after count2 on the wire.
          var count = RemotingUtils.ReadInteger( r, ref pos );
          // See ListCapacity: a count larger than the bytes left cannot over-allocate here.
          var list = new List< long >( ListCapacity( count, r, pos ) );
          // Example: with count 2, two longs are read in turn and the list holds them in wire
          // order. With count 0 or less, the loop body never runs and an empty list is passed on.
          for ( int i = 0; i < count; ++i )
          {
            var item = RemotingUtils.ReadLong( r, ref pos );
            list.Add( item );
          }

          // Duplicate ids are kept, because the list adds every value read without checking.
          ids = list;
        }

        obj1.CreatePlaylistFromMediaIds( profile, title, image_key, smart, ids,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 830:
      {
        var profile = ( Profile ) _cx.GetObject( r, ref pos );
        var title = RemotingUtils.ReadString( r, ref pos );
        var image_key = RemotingUtils.ReadString( r, ref pos );
        bool smart = RemotingUtils.ReadBoolean( r, ref pos );
        // The source playlist is read last. Like the other GetObject reads, a null reference
        // passes the cast and reaches CreatePlaylistFromPlaylist as null.
        var source = ( Playlist ) _cx.GetObject( r, ref pos );

        obj1.CreatePlaylistFromPlaylist( profile, title, image_key, smart, source,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 831:
      {
        // The layout for 831 is the playlist, the two integers, then count playlist items, with
        // nothing after the list.
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PlaylistItem > playlist_item_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          // Null entries are skipped, so the list handed on can be shorter than count, but every
          // entry is still read so pos stays aligned.
          var list = new List< PlaylistItem >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            // Each entry is read even when it turns out null; skipping the read would shift every
            // argument after it.
            var item = ( PlaylistItem ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          playlist_item_list = list;
        }

        // Example: with count 3 and the middle entry null, three references are read and pos moves
        // past all of them, but RemoveItems receives a list of two.
        obj1.RemoveItems( playlist, playlist_item_list );
        break;
      }

      case 832:
      {
        // From here through 847, each case reads a playlist, the two integers, count list
        // elements, an insertion point and a reference item, in that order. The cases differ in
        // the element type and in whether a callback is passed.
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< long > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< long >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            // Elements are read with ReadLong, a different reader from the ReadSooid used for
            // single ids elsewhere in this switch.
            var item = RemotingUtils.ReadLong( r, ref pos );
            list.Add( item );
          }

          id_list = list;
        }

        // The insertion point is sent as a plain integer and cast to the enum, so any integer
        // value can reach the method, not only the named ones.
        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        // The reference item is read after the list and the insertion point, and may be null.
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        // This overload takes no callback, so no reply is sent back for this id.
        obj1.InsertMedia( playlist, id_list, insertion_point, item_after );
        break;
      }

      // In ids 832 to 847, the even id passes no callback and sends no reply. The odd id that
      // follows reads the same arguments and replies through cb_result, except that 847 also reads
      // a profile first.
      case 833:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< long > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< long >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = RemotingUtils.ReadLong( r, ref pos );
            list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        // Same arguments as id 832; this id also returns the result to the caller.
        obj1.InsertMedia( playlist, id_list, insertion_point, item_after,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 834:
      {
        // Ids 834 and 835 read their elements as AlbumBase references; the rest of the layout
        // matches 832.
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< AlbumBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< AlbumBase >( ListCapacity( count, r, pos ) );
          // Gives a starting capacity for a list of count elements without letting a large or
          // corrupt count reserve memory the message cannot back, since each element takes at
          // least one byte. With count 1000000 and 20 bytes left after pos, the capacity is 20;
          // with a negative count it is 0, and the read loop then runs no times.
          for ( int i = 0; i < count; ++i )
          {
            // A reference that is not an AlbumBase throws InvalidCastException partway through the
            // list. GetObject has already moved pos past that element, and InsertAlbums is never
            // called.
            var item = ( AlbumBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        // Albums that arrive null were dropped above, so this can receive an empty list.
        obj1.InsertAlbums( playlist, id_list, insertion_point, item_after );
        break;
      }

      case 835:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< AlbumBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< AlbumBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( AlbumBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertAlbums( playlist, id_list, insertion_point, item_after,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 836:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< TrackBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          // Ids 836 and 837 carry TrackBase references. Example: with count 2 and both entries
          // null, InsertTracks receives an empty list.
          var list = new List< TrackBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( TrackBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertTracks( playlist, id_list, insertion_point, item_after );
        break;
      }

      case 837:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< TrackBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< TrackBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( TrackBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertTracks( playlist, id_list, insertion_point, item_after,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 838:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< WorkBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          // Ids 838 and 839 carry WorkBase references, followed by the same insertion point and
          // reference item.
          var list = new List< WorkBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( WorkBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertWorks( playlist, id_list, insertion_point, item_after );
        break;
      }

      case 839:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< WorkBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< WorkBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( WorkBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertWorks( playlist, id_list, insertion_point, item_after,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 840:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PerformanceBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          // Ids 840 and 841 carry PerformanceBase references; only the element cast differs from
          // the cases above.
          var list = new List< PerformanceBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( PerformanceBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertPerformances( playlist, id_list, insertion_point, item_after );
        break;
      }

      case 841:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PerformanceBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< PerformanceBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( PerformanceBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertPerformances( playlist, id_list, insertion_point, item_after,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 842:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PerformerBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          // Ids 842 and 843 carry PerformerBase references, read with the same null-dropping loop.
          var list = new List< PerformerBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( PerformerBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertPerformers( playlist, id_list, insertion_point, item_after );
        break;
      }

      case 843:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PerformerBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< PerformerBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( PerformerBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertPerformers( playlist, id_list, insertion_point, item_after,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 844:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PerformerBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< PerformerBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( PerformerBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        // Composers arrive as PerformerBase objects, the same type as performers in ids 842 and
        // 843.
        obj1.InsertComposers( playlist, id_list, insertion_point, item_after );
        break;
      }

      case 845:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PerformerBase > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< PerformerBase >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( PerformerBase ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertComposers( playlist, id_list, insertion_point, item_after,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        // This id sends nothing back to the caller.
        break;
      }

      case 846:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< Playlist > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          // The elements here are Playlist references, read with the same null-dropping loop.
          // Unlike 847, no profile precedes the target playlist.
          var list = new List< Playlist >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( Playlist ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.InsertPlaylists( playlist, id_list, insertion_point, item_after );
        break;
      }

      case 847:
      {
        // Id 847 reads a profile before the target playlist, so its argument bytes begin
        // differently from 846 even though the rest of the layout matches.
        var profile = ( Profile ) _cx.GetObject( r, ref pos );
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< Playlist > id_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< Playlist >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( Playlist ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          id_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        // This InsertPlaylists overload takes the profile as its first argument as well as a
        // callback. It is the only insertion id whose method call and wire layout both gain an
        // argument.
        obj1.InsertPlaylists( profile, playlist, id_list, insertion_point, item_after,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 848:
      {
        // Id 848 sends a single parameters object and replies with the result of CheckDuplicate
        // serialized.
        var parameters = ( PlaylistDuplicateCheckParameters ) _cx.GetObject( r, ref pos );

        obj1.CheckDuplicate( parameters,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 849:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        // Id 849 reads only a playlist and one parameters object, instead of the list, insertion
        // point and reference item that 832 to 847 read separately.
        var parameters = ( PlaylistInsertionParameters ) _cx.GetObject( r, ref pos );

        obj1.InsertMediaUnified( playlist, parameters,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 850:
      {
        var source = ( Playlist ) _cx.GetObject( r, ref pos );
        // Source is read before target, so the client must write them in that order.
        var target = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PlaylistItem > playlist_item_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< PlaylistItem >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( PlaylistItem ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          playlist_item_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        // MoveItemsFromPlaylist gets no callback, so 850 sends no reply. Id 851 behaves the same,
        // and 852 repeats the arguments of 851 with a callback added.
        obj1.MoveItemsFromPlaylist( source, target, playlist_item_list, insertion_point, item_after );
        break;
      }

      case 851:
      {
        var source = ( Playlist ) _cx.GetObject( r, ref pos );
        var target = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PlaylistItem > playlist_item_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< PlaylistItem >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( PlaylistItem ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          playlist_item_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        // As in the insertion cases, the reference item is read after the insertion point, so 850
        // to 853 share the same tail layout.
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.CopyItemsFromPlaylist( source, target, playlist_item_list, insertion_point, item_after );
        break;
      }

      case 852:
      {
        var source = ( Playlist ) _cx.GetObject( r, ref pos );
        var target = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PlaylistItem > playlist_item_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< PlaylistItem >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( PlaylistItem ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          playlist_item_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        // The reply carries the result of CopyItemsFromPlaylist serialized, unlike 853 below,
        // whose success reply is empty.
        obj1.CopyItemsFromPlaylist( source, target, playlist_item_list, insertion_point, item_after,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 853:
      {
        // Id 853 reads a single playlist reference before the list, where 850 to 852 read two.
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var count2 = RemotingUtils.ReadInteger( r, ref pos );
        IEnumerable< PlaylistItem > playlist_item_list;
        {
          var count = RemotingUtils.ReadInteger( r, ref pos );
          var list = new List< PlaylistItem >( ListCapacity( count, r, pos ) );
          for ( int i = 0; i < count; ++i )
          {
            var item = ( PlaylistItem ) _cx.GetObject( r, ref pos );
            if ( item != null ) list.Add( item );
          }

          playlist_item_list = list;
        }

        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var item_after = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        // A successful move sends back an empty byte array, because the method returns no value.
        obj1.MoveItems( playlist, playlist_item_list, insertion_point, item_after,
          result =>
          {
            if ( result.IsSuccess )
            {
              cb_result( new Result< byte[] >( RemotingUtils.EmptyBytes ) );
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 854:
      {
        // Id 854 reads one item reference instead of a list, so no counts are read: playlist,
        // item, insertion point and reference item come in that order.
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var item_to_move = ( PlaylistItem ) _cx.GetObject( r, ref pos );
        // The insertion point sits between the two item references. The first PlaylistItem read is
        // passed as the item to move, and the second is passed as the reference item.
        var insertion_point = ( InsertionPoint ) RemotingUtils.ReadInteger( r, ref pos );
        var after_item = ( PlaylistItem ) _cx.GetObject( r, ref pos );

        obj1.MoveItem( playlist, item_to_move, insertion_point, after_item,
          result =>
          {
            if ( result.IsSuccess )
            {
              cb_result( new Result< byte[] >( RemotingUtils.EmptyBytes ) );
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 855:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        // Here the playlist is read before the profile, the reverse of 847, where the profile
        // comes first.
        var profile = ( Profile ) _cx.GetObject( r, ref pos );

        obj1.SetProfile( playlist, profile,
          result =>
          {
            if ( result.IsSuccess )
            {
              cb_result( new Result< byte[] >( RemotingUtils.EmptyBytes ) );
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 856:
      {
        // Delete replies with EmptyBytes on success; compare 865, whose DeleteFolder reply carries
        // a serialized result.
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );

        obj1.Delete( playlist,
          result =>
          {
            if ( result.IsSuccess )
            {
              cb_result( new Result< byte[] >( RemotingUtils.EmptyBytes ) );
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 857:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var title = RemotingUtils.ReadString( r, ref pos );
        // The flag is read after the title, matching the order of the wire arguments.
        bool update_title = RemotingUtils.ReadBoolean( r, ref pos );

        // Ids 857 and 858 both call Rename. Id 857 reads an extra boolean after the title and
        // passes it as the third argument, while 858 reads only the title.
        obj1.Rename( playlist, title, update_title,
          result =>
          {
            if ( result.IsSuccess )
            {
              cb_result( new Result< byte[] >( RemotingUtils.EmptyBytes ) );
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 858:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        var new_title = RemotingUtils.ReadString( r, ref pos );

        obj1.Rename( playlist, new_title,
          result =>
          {
            if ( result.IsSuccess )
            {
              cb_result( new Result< byte[] >( RemotingUtils.EmptyBytes ) );
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 859:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );
        // The description string is the last argument, read right after the playlist reference.
        var new_description = RemotingUtils.ReadString( r, ref pos );

        obj1.SetDescription( playlist, new_description,
          result =>
          {
            if ( result.IsSuccess )
            {
              cb_result( new Result< byte[] >( RemotingUtils.EmptyBytes ) );
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 860:
      {
        // Both ids use ReadSooid and are read profile first, then playlist; swapping them on the
        // wire would pass each id as the other.
        var profile_id = RemotingUtils.ReadSooid( r, ref pos );
        var playlist_id = RemotingUtils.ReadSooid( r, ref pos );

        // This call takes no callback, so the caller gets no reply.
        obj1.NotifyPlaylistActive( profile_id, playlist_id );
        break;
      }

      case 861:
      {
        var profileId = RemotingUtils.ReadSooid( r, ref pos );
        // This count is passed straight to the service as a number of playlists and is not used to
        // read anything further from r.
        var count = RemotingUtils.ReadInteger( r, ref pos );

        // Example: a client asking for 10 writes the profile id and then the integer 10.
        // GetTopPlaylists receives 10, and pos ends just after that integer.
        obj1.GetTopPlaylists( profileId, count,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 862:
      {

        // There are no arguments, so nothing is read from r.
        obj1.GetRootPlaylistFolder(
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        // Because this case reads nothing, pos is left exactly as it was on entry.
        break;
      }

      case 863:
      {
        // Id 863 reads the folder name before the parent id, while 867 reads its folder id before
        // the name, so the two cases put a string and an id in opposite orders.
        var name = RemotingUtils.ReadString( r, ref pos );
        // The parent folder is sent as an id, not an object, unlike the playlist arguments that
        // are read with GetObject.
        var parentFolderId = RemotingUtils.ReadSooid( r, ref pos );

        obj1.NewFolder( name, parentFolderId,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 864:
      {
        var name = RemotingUtils.ReadString( r, ref pos );
        var parentFolderId = RemotingUtils.ReadSooid( r, ref pos );
        var profileId = RemotingUtils.ReadSooid( r, ref pos );

        // This overload adds a profile id, which is read after the parent folder id.
        obj1.NewFolder( name, parentFolderId, profileId,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 865:
      {
        // DeleteFolder takes the folder as an id rather than an object reference, and its success
        // result is serialized, unlike playlist Delete in 856.
        var folderId = RemotingUtils.ReadSooid( r, ref pos );

        obj1.DeleteFolder( folderId,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 866:
      {
        // The item id comes first and the target id second. Both are ids, so no GetObject call is
        // made for this case.
        var item_id = RemotingUtils.ReadSooid( r, ref pos );
        var target_id = RemotingUtils.ReadSooid( r, ref pos );

        obj1.MoveFolder( item_id, target_id,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 867:
      {
        var folderId = RemotingUtils.ReadSooid( r, ref pos );
        var name = RemotingUtils.ReadString( r, ref pos );

        obj1.RenameFolder( folderId, name,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 868:
      {
        // Id 868 mixes encodings: the playlist arrives as an object reference and the target
        // folder as an id, read in that order.
        var item = ( Playlist ) _cx.GetObject( r, ref pos );
        var target_folder = RemotingUtils.ReadSooid( r, ref pos );

        obj1.MovePlaylist( item, target_folder,
          result =>
          {
            if ( result.IsSuccess )
            {
              using ( var ms = new MemoryStream() )
              {
                _cx.PutObject( result.Value, ms );
                cb_result( new Result< byte[] >( ms.ToArray() ) );
              }
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 869:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );

        // Ids 869 and 870 each read one playlist and reply with EmptyBytes on success, like the
        // other methods that return no value.
        obj1.GeneratePlaylistImprover( playlist,
          result =>
          {
            if ( result.IsSuccess )
            {
              cb_result( new Result< byte[] >( RemotingUtils.EmptyBytes ) );
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      case 870:
      {
        var playlist = ( Playlist ) _cx.GetObject( r, ref pos );

        obj1.ReleasePlaylistImprover( playlist,
          result =>
          {
            if ( result.IsSuccess )
            {
              cb_result( new Result< byte[] >( RemotingUtils.EmptyBytes ) );
            }
            else
            {
              cb_result( new Result< byte[] >( result ) );
            }
          }
        );
        break;
      }

      // The exception leaves Call without touching cb_result, so no callback runs for an unknown
      // id.
      default:
        // An unknown id throws before anything is read, so the rest of r is left unread.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

  // every element takes at least one byte of the message
  private static int ListCapacity( int count, byte[] r, int pos )
  {
    // Example: count 5 with 100 bytes left gives 5. With pos already at r.Length, it gives 0 for
    // any count, and the list still grows on its own if the loop adds more elements than that.
    return Math.Max( 0, Math.Min( count, r.Length - pos ) );
  }

}
