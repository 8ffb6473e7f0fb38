/*
 * Connects a Tidal object to the remoting layer in both directions. On the client side, Create
 * makes proxies bound to the shared context, and Populate hands incoming property bytes to such a
 * proxy. On the server side, Serialize writes a Tidal object's state as tag and value pairs ended
 * by tag 0. Call decodes a method id, reads that method's arguments from a byte array and invokes
 * the matching Tidal method. Its result is turned into bytes and handed to cb_result. Every read
 * moves a shared pos passed by ref, so each case must read its arguments in exactly the order the
 * client wrote them. The single context _cx is used for every nested object written or read.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;


/// <summary>
/// Remoting adapter for the Tidal object. It writes the object's state as tagged properties and
/// turns method ids from clients into calls on it.
/// </summary>
public class Eldelin_Broker_Api_Tidal_Adapter : ITypeAdapter
{
  /// <summary>
  /// Set once by the constructor and never reassigned. Create uses it to bind each new proxy, and
  /// Serialize and Call use it to write and read object references through PutObject and GetObject.
  /// </summary>
  private readonly IRemotingContext _cx;

  /// <summary>
  /// Stores cx without checking it. A null context would only show up later, when one of the
  /// methods first uses _cx.
  /// </summary>
  public Eldelin_Broker_Api_Tidal_Adapter(IRemotingContext cx)
  {
      _cx = cx;
  }

  /// <summary>
  /// Client-side objects are created as proxies bound to this context and the given object id.
  /// </summary>
  public Object Create(long oid)
  {
    // A new proxy is built on every call and nothing is cached here, so two calls with the same
    // oid give two distinct proxy instances.
    return new Eldelin_Broker_Api_Tidal_Proxy(_cx, oid);
  }

  /// <summary>
  /// Delegates to the proxy, which reads its own properties from r and advances pos past them.
  /// </summary>
  public void Populate(PropertyMapping[] props, Object obj, Boolean initial, byte[] r, ref int pos)
  {
      // The cast throws InvalidCastException if obj is not a proxy, for example if a server-side
      // Tidal were passed in. Populate therefore only works on objects that came from Create.
      Eldelin_Broker_Api_Tidal_Proxy h = (Eldelin_Broker_Api_Tidal_Proxy)obj;
      // Because pos is passed by ref, the caller's position ends up just past this object's
      // properties and it can go on reading whatever follows in r.
      h.Populate(props, initial, r, ref pos);
  }

  /// <summary>
  /// Writes each property as a tag followed by its value, and always ends with tag 0.
  /// </summary>
  public void Serialize(Object obj, Stream stream)
  {
    // Serialize and Call cast to the server-side Tidal type, while Create and Populate deal with
    // the proxy type. Passing a proxy here throws InvalidCastException before anything is written
    // to the stream.
    Zalsabex.Broker.Api.Tidal h = (Zalsabex.Broker.Api.Tidal)obj;

    // The enum is sent as its int value and left out when it is 0. A status whose value is 0
    // therefore reaches the client only as an absent tag.
    if ((int)h.LoginStatus != 0)
    {
      // Each property is a tag written with WriteFlexInt followed by a value written with the
      // writer for its type. A reader must pair each tag with the matching value reader, here an
      // integer.
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteInteger((int)h.LoginStatus, stream);
    }

    // Only null is skipped, so an empty username string is still written under tag 2 and reaches
    // the client as an empty string, not as an absent tag.
    if (h.Username != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteString(h.Username, stream);
    }

    // Boolean flags are written only when true, so the value written after tag 3 is always true.
    if (h.SupportsDesiredStreamFormat)
    {
      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteBoolean(h.SupportsDesiredStreamFormat, stream);
    }

    // The nested object goes through the context rather than a plain value writer. Every PutObject
    // call in this adapter passes false as its third argument, the same way.
    if (h.AvailableDesiredStreamFormat != null)
    {
      RemotingUtils.WriteFlexInt(4, stream);
      _cx.PutObject(h.AvailableDesiredStreamFormat, stream, false);
    }

    // Like LoginStatus, a format whose int value is 0 is never written. Case 992 reads the same
    // int form back.
    if ((int)h.DesiredStreamFormat != 0)
    {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteInteger((int)h.DesiredStreamFormat, stream);
    }

    // Tags 6 to 9 follow the same rule as tag 3. Each flag appears on the wire only when it is
    // true, so an old reader that skips a tag sees that flag as false.
    if (h.SupportsGetWorkLites)
    {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteBoolean(h.SupportsGetWorkLites, stream);
    }

    if (h.SupportsMasters)
    {
      RemotingUtils.WriteFlexInt(7, stream);
      RemotingUtils.WriteBoolean(h.SupportsMasters, stream);
    }

    if (h.SupportsGenreBrowsing)
    {
      RemotingUtils.WriteFlexInt(8, stream);
      RemotingUtils.WriteBoolean(h.SupportsGenreBrowsing, stream);
    }

    if (h.TidalMaxEnabled)
    {
      RemotingUtils.WriteFlexInt(9, stream);
      RemotingUtils.WriteBoolean(h.TidalMaxEnabled, stream);
    }

    // Tag 0 ends the property list. Fields still at their default (0, null or false) are not
    // written at all, so a reader must treat a missing tag as that default. Tag numbers 1 to 9
    // identify fields on the wire, so they must not be reused or renumbered.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  /// <summary>
  /// Binding needs no per-object setup for this type.
  /// </summary>
  public void Bind(Object obj)
  {
  }

  /// <summary>
  /// Nothing to release on unbind, because Bind sets nothing up.
  /// </summary>
  public void Unbind(Object obj)
  {
  }

  /// <summary>
  /// Dispatches a client call by method id. Arguments are read from r in a fixed order starting at
  /// pos, and pos is advanced past them. Most cases answer asynchronously through cb_result with
  /// the serialized value, or with the failed result passed on as is.
  /// </summary>
  public void Call(Object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    // The cast happens before the switch. A wrong object type throws before any argument is read
    // from r and before cb_result can be called.
    Zalsabex.Broker.Api.Tidal h = (Zalsabex.Broker.Api.Tidal)obj;

    // The ids handled here run without gaps from 984 to 1028, one case per method. Each case reads
    // its own arguments, calls one Tidal method and, except for 987 to 991, passes a delegate that
    // converts that method's result into a Result<byte[]>.
    switch (methodid)
    {
      case 984:
        {
        // The single argument is one boolean. After this read pos points just past it, and nothing
        // else is read for this method.
        Boolean disabled = RemotingUtils.ReadBoolean(r, ref pos);
        // The untyped Result is mapped onto Result<byte[]>. Success becomes the empty payload, and
        // a failure is wrapped with the original result, so the caller receives that failure as it
        // was, not a new one.
        h.SetDisabled(disabled, delegate(Result result){
          if (result.IsSuccess)
          {
            // Calls that return nothing answer with the shared empty byte array, which tells
            // success apart from an error result.
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 985:
        {
        // The protocol string is passed on exactly as ReadString returned it. This adapter does no
        // checking of its content.
        String protocol = RemotingUtils.ReadString(r, ref pos);
        // A successful result is one OauthTransactionFinisher object, written through the context
        // in the same way as the single-object replies of cases 993 to 995.
        h.StartOauth(protocol, delegate(Result<Zalsabex.Broker.Api.OauthTransactionFinisher> result){
          if (result.IsSuccess)
          {
            // Each reply gets its own MemoryStream inside the callback, so concurrent or repeated
            // replies never share a buffer.
            using (MemoryStream stream = new MemoryStream())
            {
              // The value is written into a fresh stream, and its bytes are copied out with
              // ToArray before the using block disposes the stream.
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 986:
        {
        // RetryOauth takes no arguments, so pos is left unchanged. The reply uses the same
        // empty-bytes success form as 984 and 992.
        h.RetryOauth(delegate(Result result){
          if (result.IsSuccess)
          {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      // Cases 987 to 991 return without ever calling cb_result. Callers get no reply for these
      // methods, neither on success nor on failure.
      case 987:
        {
        // Nothing is read from r for cases 987 to 991, so pos stays where it was when Call was
        // entered.
        h.PollOauth();
        break;
      }

      case 988:
        {
        h.ClearLogin();
        break;
      }

      case 989:
        {
        h.SyncLibrary();
        break;
      }

      case 990:
        {
        h.SyncPlaylists();
        break;
      }

      case 991:
        {
        h.ClearUserFeedCache();
        break;
      }

      case 992:
        {
        // The int is cast to the enum without a range check, so any integer the client sends
        // reaches SetDesiredStreamFormat.
        Zalsabex.Broker.Api.TidalStreamFormat format = (Zalsabex.Broker.Api.TidalStreamFormat)RemotingUtils.ReadInteger(r, ref pos);
        // On success the client receives the shared empty byte array. On failure it receives the
        // wrapped result, following the same pattern as case 984.
        h.SetDesiredStreamFormat(format, delegate(Result result){
          if (result.IsSuccess)
          {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 993:
        {
        // The 64-bit id is the only argument and is passed through unchanged.
        Int64 cid = RemotingUtils.ReadLong(r, ref pos);
        // The Performer result is written as a single object through PutObject. Cases 994 and 995
        // do the same for an Album and a Work, each from a single 64-bit id.
        h.GetPerformer(cid, delegate(Result<Zalsabex.Broker.Api.Performer> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 994:
        {
        Int64 cid = RemotingUtils.ReadLong(r, ref pos);
        h.GetAlbum(cid, delegate(Result<Zalsabex.Broker.Api.Album> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 995:
        {
        Int64 cid = RemotingUtils.ReadLong(r, ref pos);
        h.GetWork(cid, delegate(Result<Zalsabex.Broker.Api.Work> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      // The inner block scopes the temporaries used to read the id list. The call to GetWorkLites
      // sits inside that block, and the break after it still leaves the switch.
      case 996:
        {
        /* IEnumerable<Int64>  */
        {
          // This leading integer is read only to move pos past it. Its value is never used, but
          // skipping the read would shift every later field.
          RemotingUtils.ReadInteger(r, ref pos);
          // This second integer is the element count. The check below runs before any element is
          // read or any list is allocated.
          Int32 len_0 = RemotingUtils.ReadInteger(r, ref pos);
          // The count is capped by the bytes still unread before the list is allocated, so a
          // negative or oversized count throws here instead of reserving a huge capacity. Example:
          // with 16 bytes left, any count above 16 is rejected.
          if (len_0 < 0 || len_0 > r.Length - pos)
            throw new InvalidDataException("invalid list length: " + len_0);
          // The check above guarantees len_0 is zero or positive here, so it is valid as the
          // initial capacity. A count of 0 produces an empty list, and GetWorkLites is still
          // called with it.
          List<Int64> _temp_1 = new List<Int64>(len_0);
          // Each element is one 64-bit value read in order. After the loop, pos sits just past the
          // last id, which is the end of this method's arguments.
          for (Int32 i_2 = 0; i_2 < len_0; i_2++)
          {
            Int64 _temp_3 = RemotingUtils.ReadLong(r, ref pos);
            _temp_1.Add(_temp_3);
          }
          // The list is passed as IEnumerable<Int64>, so GetWorkLites receives this same freshly
          // built list instance.
          IEnumerable<Int64> ids = _temp_1;
        
        // The IList result is framed by hand: a length prefix, then the count, then each WorkLite.
        // This differs from the PartialList replies, which are written as a single object.
        h.GetWorkLites(ids, delegate(Result<IList<Zalsabex.Broker.Api.WorkLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              // Begin and End bracket the count and the elements. The value returned by Begin must
              // be passed to End so that the length lands in front of this block.
              Int32 _ref_7 = RemotingUtils.BeginLengthPrefix(stream);
              // The count is written before the elements, so the reader knows how many objects
              // follow the prefix.
              RemotingUtils.WriteInteger(result.Value.Count, stream);
              // Elements are written in the order the list enumerates them, each through the
              // context, so the client reads them back in that same order.
              foreach (Zalsabex.Broker.Api.WorkLite _elem_5 in result.Value)
              {
                _cx.PutObject(_elem_5, stream, false);
              }
              RemotingUtils.EndLengthPrefix(stream, _ref_7);
              // ToArray is called only after EndLengthPrefix, so the returned bytes already
              // contain the completed length prefix.
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }
}

      case 997:
        {
        // offset and max are passed on exactly as read. Any range handling is left to the called
        // method.
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        // Two integers are read, offset first and then max. Swapping these reads would silently
        // exchange the two values without any error.
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        // PartialList replies are handed whole to PutObject. Unlike the IList replies, no manual
        // count or length prefix is written here.
        h.GetPromotions(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TidalPromotion>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 998:
        {
        // Cases 998 to 1018, 1025 and 1026 repeat the shape of 997: offset, then max, one call,
        // and a PartialList written by PutObject. Only the called method and the element type
        // differ. The names offset and max can be declared again in every case because each case
        // body has its own braces.
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetNewPlaylists(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 999:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetRecommendedPlaylists(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1000:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetExclusivePlaylists(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1001:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetMastersPlaylists(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1002:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetPopularPlaylists(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1003:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetEssentialPlaylists(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1004:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetNewAlbums(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1005:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetRecommendedAlbums(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1006:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetTopAlbums(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1007:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetNewTracks(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1008:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetRecommendedTracks(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1009:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetTopTracks(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1010:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetHiResHeadphoneClassicsPlaylists(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1011:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetRecentlyUpdatedPlaylists(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1012:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetForgottenFavoritePlaylists(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1013:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetRisingAlbums(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1014:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetRisingTracks(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1015:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetFavoriteAlbums(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1016:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetFavoriteArtists(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1017:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetFavoriteTracks(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1018:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetMastersAlbums(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1019:
        {
        // Reads the genre object first, then offset and max. This order must match the order in
        // which the client writes the arguments.
        Zalsabex.Broker.Api.TidalGenre genre = (Zalsabex.Broker.Api.TidalGenre)_cx.GetObject(r, ref pos);
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetGenrePlaylists(genre, offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1020:
        {
        // GetGenres takes no arguments, so pos is unchanged. Its list reply uses the same manual
        // length-prefix framing as case 996.
        h.GetGenres(delegate(Result<IList<Zalsabex.Broker.Api.TidalGenre>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              Int32 _ref_14 = RemotingUtils.BeginLengthPrefix(stream);
              // An empty list is written as a count of 0 with no elements, still inside the length
              // prefix.
              RemotingUtils.WriteInteger(result.Value.Count, stream);
              foreach (Zalsabex.Broker.Api.TidalGenre _elem_12 in result.Value)
              {
                _cx.PutObject(_elem_12, stream, false);
              }
              RemotingUtils.EndLengthPrefix(stream, _ref_14);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1021:
        {
        // Cases 1021 and 1022 read their arguments exactly like 1019: a genre object, then offset,
        // then max. They differ only in the method called and in the PartialList element type.
        Zalsabex.Broker.Api.TidalGenre genre = (Zalsabex.Broker.Api.TidalGenre)_cx.GetObject(r, ref pos);
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetGenreAlbums(genre, offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1022:
        {
        Zalsabex.Broker.Api.TidalGenre genre = (Zalsabex.Broker.Api.TidalGenre)_cx.GetObject(r, ref pos);
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetGenreTracks(genre, offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1023:
        {
        // No arguments are read. The moods come back as an IList and are framed with a length
        // prefix and a count, the same way as the genres in 1020.
        h.GetMoods(delegate(Result<IList<Zalsabex.Broker.Api.TidalMood>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              Int32 _ref_19 = RemotingUtils.BeginLengthPrefix(stream);
              RemotingUtils.WriteInteger(result.Value.Count, stream);
              foreach (Zalsabex.Broker.Api.TidalMood _elem_17 in result.Value)
              {
                _cx.PutObject(_elem_17, stream, false);
              }
              RemotingUtils.EndLengthPrefix(stream, _ref_19);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1024:
        {
        // Same argument order as the genre calls: the object reference first, then offset, then
        // max.
        Zalsabex.Broker.Api.TidalMood mood = (Zalsabex.Broker.Api.TidalMood)_cx.GetObject(r, ref pos);
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetMoodPlaylists(mood, offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1025:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetDailyMixes(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1026:
        {
        Int32 offset = RemotingUtils.ReadInteger(r, ref pos);
        Int32 max = RemotingUtils.ReadInteger(r, ref pos);
        h.GetHistoryMixes(offset, max, delegate(Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              _cx.PutObject(result.Value, stream, false);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      case 1027:
        {
        // The artist id is read as a 64-bit value, the same way as the ids in cases 993 to 995,
        // and is passed to GetPerformerMainAlbumLites unchanged.
        Int64 artistId = RemotingUtils.ReadLong(r, ref pos);
        // The reply is an IList rather than a PartialList, so it is written with a length prefix,
        // a count and the elements, in the same way as 1020 and 1023.
        h.GetPerformerMainAlbumLites(artistId, delegate(Result<IList<Zalsabex.Broker.Api.AlbumLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              Int32 _ref_24 = RemotingUtils.BeginLengthPrefix(stream);
              RemotingUtils.WriteInteger(result.Value.Count, stream);
              foreach (Zalsabex.Broker.Api.AlbumLite _elem_22 in result.Value)
              {
                _cx.PutObject(_elem_22, stream, false);
              }
              RemotingUtils.EndLengthPrefix(stream, _ref_24);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }
      case 1028:
        {
        // The playlist id is read with ReadSooid rather than ReadLong, so the client must write
        // this argument in the matching Sooid form or every later read would be misaligned.
        Sooid playlistid = RemotingUtils.ReadSooid(r, ref pos);
        h.GetPlaylistTrackLites(playlistid, delegate(Result<IList<Zalsabex.Broker.Api.TrackLite>> result){
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              // A length prefix, then the count, then each TrackLite in list order.
              // EndLengthPrefix must receive the value returned by BeginLengthPrefix before the
              // bytes are copied out.
              Int32 _ref_25 = RemotingUtils.BeginLengthPrefix(stream);
              RemotingUtils.WriteInteger(result.Value.Count, stream);
              foreach (Zalsabex.Broker.Api.TrackLite _elem_23 in result.Value)
              {
                _cx.PutObject(_elem_23, stream, false);
              }
              RemotingUtils.EndLengthPrefix(stream, _ref_25);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
            cb_result(new Result<byte[]>(result));
        });
        break;
      }

      // The exception leaves pos where it was on entry, since no read has happened yet, and the
      // caller is the one that must handle it.
      default:
        // Any id outside 984 to 1028 throws at once, before any argument is read, and without
        // calling cb_result.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

}
