/*
 * Adapts Playlist objects to a remoting layer. Create builds a proxy for an object id, and
 * Populate hands incoming bytes to that proxy. Serialize writes a playlist's non-default
 * properties as numbered, tagged fields. Bind and Unbind attach and detach the Deleted event,
 * which is forwarded as notification 146. Call dispatches incoming method calls by numeric id: it
 * decodes arguments from a byte buffer and passes the encoded result, or the failure, to a
 * callback. Every member uses the one remoting context given to the constructor.
 */
using System;
using System.IO;
using MusicDb;
using Base;
using Eldelin;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using System.Linq;
using Zalsabex;

public class Eldelin_Broker_Api_Playlist_Adapter : ITypeAdapter
{
  /// <summary>
  /// Remoting context shared by every member: proxies are bound to it, nested objects are written
  /// through it and event notifications are raised on it.
  /// </summary>
  readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Playlist_Adapter(IRemotingContext cx) {
    _cx = cx;
  }

  /// <summary>
  /// The proxy is bound to this adapter's context and the given object id.
  /// </summary>
  public object Create(long oid) {
    return new Eldelin_Broker_Api_Playlist_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    // obj must be a Eldelin_Broker_Api_Playlist_Proxy, such as one from Create; any other type
    // throws InvalidCastException. The proxy advances pos past what it reads.
    var instance = (Eldelin_Broker_Api_Playlist_Proxy)obj;
    instance.Populate(props, initial, r, ref pos);
  }

  // serialization methods
  public void Serialize(object obj, Stream stream) {
    // Each field is written as a flex-int tag followed by its value, and only when the value
    // differs from its default (null, zero, false or no value), so a reader must treat missing
    // tags as defaults. For example, a playlist with only Name set and IsReadOnly true writes tag
    // 1 and the string, tag 4 and true, then the closing 0.
    var instance = (Zalsabex.Broker.Api.Playlist)obj;

    if (instance.Name != null) {

      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteString(instance.Name, stream);
    }
    if (instance.SortKey != null) {

      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteString(instance.SortKey, stream);
    }
    // The enum is compared with zero and written as its int value, so a zero-valued member is sent
    // by omission.
    if (instance.Type != 0) {

      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteInteger((int)instance.Type, stream);
    }
    // Booleans are written only when true, so the written value is always true and false is
    // carried by leaving the tag out.
    if (instance.IsReadOnly) {

      RemotingUtils.WriteFlexInt(4, stream);
      RemotingUtils.WriteBoolean(instance.IsReadOnly, stream);
    }
    if (instance.IsDeletable) {

      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteBoolean(instance.IsDeletable, stream);
    }
    // Nullable counts are gated on HasValue but still written with the optional-integer writer.
    if (instance.ItemCount.HasValue) {

      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteOptionalInteger(instance.ItemCount, stream);
    }
    if (instance.Description != null) {

      RemotingUtils.WriteFlexInt(7, stream);
      RemotingUtils.WriteString(instance.Description, stream);
    }
    if (instance.ExternalLink != null) {

      RemotingUtils.WriteFlexInt(8, stream);
      RemotingUtils.WriteString(instance.ExternalLink, stream);
    }
    if (instance.CuratedBy != null) {

      RemotingUtils.WriteFlexInt(9, stream);
      RemotingUtils.WriteString(instance.CuratedBy, stream);
    }
    if (instance.Genres != null) {

      RemotingUtils.WriteFlexInt(10, stream);
      // Nested objects are not written inline; the context's PutObject encodes them.
      _cx.PutObject(instance.Genres, stream);
    }
    if (instance.Profile != null) {

      RemotingUtils.WriteFlexInt(11, stream);
      _cx.PutObject(instance.Profile, stream);
    }
    if (instance.ModificationTime.HasValue) {

      RemotingUtils.WriteFlexInt(12, stream);
      RemotingUtils.WriteOptionalDateTime(instance.ModificationTime, stream);
    }
    if (instance.LocationId.HasValue) {

      RemotingUtils.WriteFlexInt(13, stream);
      RemotingUtils.WriteOptionalGuid(instance.LocationId, stream);
    }
    if (instance.IsExportSupported) {

      RemotingUtils.WriteFlexInt(14, stream);
      RemotingUtils.WriteBoolean(instance.IsExportSupported, stream);
    }
    if (instance.IsDownloadSupported) {

      RemotingUtils.WriteFlexInt(15, stream);
      RemotingUtils.WriteBoolean(instance.IsDownloadSupported, stream);
    }
    if (instance.ContainsLibraryItems) {

      RemotingUtils.WriteFlexInt(16, stream);
      RemotingUtils.WriteBoolean(instance.ContainsLibraryItems, stream);
    }
    if (instance.AlbumCount.HasValue) {

      RemotingUtils.WriteFlexInt(17, stream);
      RemotingUtils.WriteOptionalInteger(instance.AlbumCount, stream);
    }
    if (instance.MainPerformerCount.HasValue) {

      RemotingUtils.WriteFlexInt(18, stream);
      RemotingUtils.WriteOptionalInteger(instance.MainPerformerCount, stream);
    }
    if (instance.TrackCount.HasValue) {

      RemotingUtils.WriteFlexInt(19, stream);
      RemotingUtils.WriteOptionalInteger(instance.TrackCount, stream);
    }
    if (instance.LengthSeconds.HasValue) {

      RemotingUtils.WriteFlexInt(20, stream);
      RemotingUtils.WriteOptionalInteger(instance.LengthSeconds, stream);
    }
    if (instance.Images != null) {

      RemotingUtils.WriteFlexInt(21, stream);
      _cx.PutObject(instance.Images, stream);
    }
    if (instance.IsAvailable) {

      RemotingUtils.WriteFlexInt(22, stream);
      RemotingUtils.WriteBoolean(instance.IsAvailable, stream);
    }
    if (instance.IsPlayable) {

      RemotingUtils.WriteFlexInt(23, stream);
      RemotingUtils.WriteBoolean(instance.IsPlayable, stream);
    }
    if (instance.Tags != null) {

      RemotingUtils.WriteFlexInt(24, stream);
      _cx.PutObject(instance.Tags, stream);
    }
    if (instance.SampleArtistNames != null) {

      RemotingUtils.WriteFlexInt(25, stream);
      _cx.PutObject(instance.SampleArtistNames, stream);
    }
    if (instance.PlaylistFolderId.HasValue) {

      RemotingUtils.WriteFlexInt(26, stream);
      RemotingUtils.WriteOptionalSooid(instance.PlaylistFolderId, stream);
    }
    if (instance.HasUnplayableItems) {

      RemotingUtils.WriteFlexInt(27, stream);
      RemotingUtils.WriteBoolean(instance.HasUnplayableItems, stream);
    }
    if (instance.ImproverHelper != null) {

      RemotingUtils.WriteFlexInt(28, stream);
      _cx.PutObject(instance.ImproverHelper, stream);
    }
    if (instance.IsImproverActive) {

      RemotingUtils.WriteFlexInt(29, stream);
      RemotingUtils.WriteBoolean(instance.IsImproverActive, stream);
    }
    if (instance.AlbumCriteria != null) {

      RemotingUtils.WriteFlexInt(30, stream);
      _cx.PutObject(instance.AlbumCriteria, stream);
    }
    if (instance.TrackCriteria != null) {

      RemotingUtils.WriteFlexInt(31, stream);
      _cx.PutObject(instance.TrackCriteria, stream);
    }
    if (instance.SupportsVirtualItemsQuery) {

      RemotingUtils.WriteFlexInt(32, stream);
      RemotingUtils.WriteBoolean(instance.SupportsVirtualItemsQuery, stream);
    }
    if (instance.SupportsVirtualItemsQueryV2) {

      RemotingUtils.WriteFlexInt(33, stream);
      RemotingUtils.WriteBoolean(instance.SupportsVirtualItemsQueryV2, stream);
    }
    // These three fields are read through a PlaylistBase cast, so the base-class members are used
    // even if Playlist declares members with the same names. An all-default Sooid counts as unset.
    if (((Zalsabex.Broker.Api.PlaylistBase)instance).PlaylistId != new Sooid()) {

      RemotingUtils.WriteFlexInt(34, stream);
      RemotingUtils.WriteSooid(((Zalsabex.Broker.Api.PlaylistBase)instance).PlaylistId, stream);
    }
    if (((Zalsabex.Broker.Api.PlaylistBase)instance).Broker != null) {

      RemotingUtils.WriteFlexInt(35, stream);
      _cx.PutObject(((Zalsabex.Broker.Api.PlaylistBase)instance).Broker, stream);
    }
    if (((Zalsabex.Broker.Api.PlaylistBase)instance).Source != 0) {

      RemotingUtils.WriteFlexInt(36, stream);
      RemotingUtils.WriteInteger((int)((Zalsabex.Broker.Api.PlaylistBase)instance).Source, stream);
    }

    // Tag 0 is no field's tag; it closes the field list.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  // event handlers

  public void Bind(Object obj) {
    var instance = (Zalsabex.Broker.Api.Playlist)obj;
    // ev_Deleted is an instance method, so Unbind removes the handler only when called on the same
    // adapter instance that bound it.
    instance.Deleted += ev_Deleted;
  }

  public void Unbind(Object obj) {
    var instance = (Zalsabex.Broker.Api.Playlist)obj;
    instance.Deleted -= ev_Deleted;
  }

  public void ev_Deleted(Zalsabex.Broker.Api.Playlist obj) {
    // The Deleted event carries no payload; it is sent as event id 146 with empty bytes.
    _cx.NotifyEvent(obj, 146, RemotingUtils.EmptyBytes);
  }

  // call method
  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
    // Arguments are read from r starting at pos, in the order the caller wrote them. Each method
    // reports asynchronously, and cb_result receives either the encoded value or the failure.
    var instance = (Zalsabex.Broker.Api.Playlist)obj;

    switch (methodid) {
    case 841:
{
        // Case 841 reads an id, then the criteria, then the parameters; changing this order breaks
        // callers.
        var @id = RemotingUtils.ReadSooid(r, ref pos);
        var criteria = (Zalsabex.Broker.Api.PlaylistItemQueryCriteria)_cx.GetObject(r, ref pos);
        var parameters = (Zalsabex.Broker.Api.VirtualQueryParameters)_cx.GetObject(r, ref pos);

        instance.VirtualItemsQuery(@id, criteria, parameters, result => {
          if (result.IsSuccess) {
            using (var os = new MemoryStream()) {
              _cx.PutObject(result.Value, os);
              cb_result(new Result<byte[]>(os.ToArray()));
            }
          } else {
            // A failed result is wrapped, so its error passes to cb_result without a value.
            cb_result(new Result<byte[]>(result));
          }
        });
}
    break;

    case 842:
{

        // Case 842 takes no arguments and leaves pos where it was.
        instance.GetItems(result => {
          if (result.IsSuccess) {
            using (var os = new MemoryStream()) {
              _cx.PutObject(result.Value, os);
              cb_result(new Result<byte[]>(os.ToArray()));
            }
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
}
    break;

    case 843:
{
        var @id = RemotingUtils.ReadSooid(r, ref pos);
        var criteria = (Zalsabex.Broker.Api.PlaylistItemQueryCriteria)_cx.GetObject(r, ref pos);

        // Case 843 uses the same id and criteria reading as 841 but has no query parameters.
        instance.GetItems(id, criteria, result => {
          if (result.IsSuccess) {
            using (var os = new MemoryStream()) {
              _cx.PutObject(result.Value, os);
              cb_result(new Result<byte[]>(os.ToArray()));
            }
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
}
    break;

    case 844:
{
        var item = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);

        instance.GetItemsForPlayback(item, result => {
          if (result.IsSuccess) {
            using (var os = new MemoryStream()) {
                // Unlike the other cases, the reply here is a list. A length prefix is opened,
                // then the element count, then each element through PutObject, and the prefix is
                // closed over all of it. For example, three items give count 3 followed by three
                // encoded objects.
                var __lengthPrefixPos = RemotingUtils.BeginLengthPrefix(os);
              RemotingUtils.WriteInteger(result.Value.Count,  os);
              foreach(var v in result.Value)
                _cx.PutObject(v,os);
            RemotingUtils.EndLengthPrefix(os, __lengthPrefixPos);
              cb_result(new Result<byte[]>(os.ToArray()));
            }
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
}
    break;

    default:
      // Unknown ids throw right away, and cb_result is never called for them.
      throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
