/*
 * Adapts the TrackQueryInfo type to the broker's remoting layer. It creates proxies by object id,
 * forwards proxy population, writes a local instance as a tagged field stream, and dispatches
 * incoming calls by numeric method id. Serialize emits each set field as a flex-int tag followed
 * by its value and ends with tag 0. Call reads its arguments from the request buffer at pos and
 * starts the matching asynchronous getter on the local object. That getter's callback packs the
 * returned list into a length-prefixed byte array for cb_result, or passes a failed result through
 * unchanged.
 */
using Zalsabex.Broker.Remoting;
using System;
using Base;

public class Eldelin_Broker_Api_TrackQueryInfo_Adapter : ITypeAdapter
{
    /// <summary>
    /// Context shared by every member, used to build proxies and to write nested objects and list
    /// items into streams.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TrackQueryInfo_Adapter(IRemotingContext cx) { _cx = cx; }

    /// <summary>
    /// Each call builds a new proxy bound to this context and the given id; this method keeps no
    /// cache of earlier proxies.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_TrackQueryInfo_Proxy(_cx, oid);}

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // Throws InvalidCastException if obj is not this adapter's proxy type; reading and
        // advancing pos is left entirely to the proxy's Populate.
        var proxy = (Eldelin_Broker_Api_TrackQueryInfo_Proxy)obj;
	proxy.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        // Casting fails with InvalidCastException for any other type, before anything is written.
        // Null references and zero counts are skipped, so a reader has to treat a missing tag as
        // the field's default. For example, an instance with only Tags set and IsLiveCount equal
        // to 3 produces tag 4, the Tags object, tag 23, integer 3, then tag 0.
        var local = (Zalsabex.Broker.Api.TrackQueryInfo)obj;
        // Tags 1 through 18 and 27 carry object values written through the context with the flag
        // false; tags 19 through 26 carry plain integers.
        if (local.Composers != null) { RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(local.Composers,stream,false); }
        if (local.Performers != null) { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(local.Performers,stream,false); }
        if (local.Production != null) { RemotingUtils.WriteFlexInt(3, stream); _cx.PutObject(local.Production,stream,false); }
        if (local.Tags != null) { RemotingUtils.WriteFlexInt(4, stream); _cx.PutObject(local.Tags,stream,false); }
        if (local.Labels != null) { RemotingUtils.WriteFlexInt(5, stream); _cx.PutObject(local.Labels,stream,false); }
        if (local.LoudnessRange != null) { RemotingUtils.WriteFlexInt(6, stream); _cx.PutObject(local.LoudnessRange,stream,false); }
        if (local.AllGenres != null) { RemotingUtils.WriteFlexInt(7, stream); _cx.PutObject(local.AllGenres,stream,false); }
        if (local.ToplevelGenres != null) { RemotingUtils.WriteFlexInt(8, stream); _cx.PutObject(local.ToplevelGenres,stream,false); }
        if (local.LossyBitRate != null) { RemotingUtils.WriteFlexInt(9, stream); _cx.PutObject(local.LossyBitRate,stream,false); }
        if (local.Years != null) { RemotingUtils.WriteFlexInt(10, stream); _cx.PutObject(local.Years,stream,false); }
        if (local.ImportDate != null) { RemotingUtils.WriteFlexInt(11, stream); _cx.PutObject(local.ImportDate,stream,false); }
        if (local.PlayDate != null) { RemotingUtils.WriteFlexInt(12, stream); _cx.PutObject(local.PlayDate,stream,false); }
        if (local.Ratings != null) { RemotingUtils.WriteFlexInt(13, stream); _cx.PutObject(local.Ratings,stream,false); }
        if (local.Locations != null) { RemotingUtils.WriteFlexInt(14, stream); _cx.PutObject(local.Locations,stream,false); }
        if (local.FileFormat != null) { RemotingUtils.WriteFlexInt(15, stream); _cx.PutObject(local.FileFormat,stream,false); }
        if (local.SampleRate != null) { RemotingUtils.WriteFlexInt(16, stream); _cx.PutObject(local.SampleRate,stream,false); }
        if (local.BitsPerSample != null) { RemotingUtils.WriteFlexInt(17, stream); _cx.PutObject(local.BitsPerSample,stream,false); }
        if (local.ChannelLayout != null) { RemotingUtils.WriteFlexInt(18, stream); _cx.PutObject(local.ChannelLayout,stream,false); }
        // A count of zero is not written at all, so on the wire it looks the same as an absent
        // field.
        if (local.IsMQACount != 0) { RemotingUtils.WriteFlexInt(19, stream); RemotingUtils.WriteInteger(local.IsMQACount, stream); }
        if (local.NotIsMQACount != 0) { RemotingUtils.WriteFlexInt(20, stream); RemotingUtils.WriteInteger(local.NotIsMQACount, stream); }
        if (local.IsPickCount != 0) { RemotingUtils.WriteFlexInt(21, stream); RemotingUtils.WriteInteger(local.IsPickCount, stream); }
        if (local.NotIsPickCount != 0) { RemotingUtils.WriteFlexInt(22, stream); RemotingUtils.WriteInteger(local.NotIsPickCount, stream); }
        if (local.IsLiveCount != 0) { RemotingUtils.WriteFlexInt(23, stream); RemotingUtils.WriteInteger(local.IsLiveCount, stream); }
        if (local.NotIsLiveCount != 0) { RemotingUtils.WriteFlexInt(24, stream); RemotingUtils.WriteInteger(local.NotIsLiveCount, stream); }
        if (local.HasLyricsCount != 0) { RemotingUtils.WriteFlexInt(25, stream); RemotingUtils.WriteInteger(local.HasLyricsCount, stream); }
        if (local.NotHasLyricsCount != 0) { RemotingUtils.WriteFlexInt(26, stream); RemotingUtils.WriteInteger(local.NotHasLyricsCount, stream); }
        // PlayCounts is written after the counts because its tag is 27, which keeps every tag in
        // ascending order.
        if (local.PlayCounts != null) { RemotingUtils.WriteFlexInt(27, stream); _cx.PutObject(local.PlayCounts,stream,false); }
        // Tag 0 ends the field list; without it a reader could not tell where this object's fields
        // stop.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Binding and unbinding need no per-object work for this type, so both are empty.
    /// </summary>
    public void Bind(Object obj) {  }
    public void Unbind(Object obj) { }

    public void Call(Object obj, int methodid, byte[] r,
                        ref int pos, ResultCallback<byte[]> cb_result)
    {
        // The cast happens before the method id is checked, so a wrong object type throws even for
        // unknown ids.
        var obj_cast = (Zalsabex.Broker.Api.TrackQueryInfo)obj;
      switch (methodid)
      {
        // Reads one string sort argument. The break runs right after the getter starts, so Call
        // may return before cb_result is invoked, which happens whenever the getter's callback
        // runs.
        case 971:
              {
                  var performer_sort = RemotingUtils.ReadString(r, ref pos);
                  obj_cast.GetPerformers(performer_sort, result =>
                  {
                      // On failure the original result is wrapped as a failed byte-array result,
                      // and no stream is built.
                      if (result.IsSuccess)
                      {
                          using (var stream = new System.IO.MemoryStream())
                          {
                              // The returned position marks the start of the prefix.
                              // EndLengthPrefix receives it after the count and every item are
                              // written, so the prefix encloses them; with two items the body is
                              // count 2 followed by two objects.
                              var lenpos = RemotingUtils.BeginLengthPrefix(stream);
                              RemotingUtils.WriteInteger(result.Value.Count, stream);
                              foreach (var item in result.Value)
                              {
                                  _cx.PutObject(item, stream,false);
                              }
                              RemotingUtils.EndLengthPrefix(stream, lenpos);
                              // ToArray runs inside the using block, so the bytes are copied out
                              // before the stream is disposed.
                              cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
                          }
                      }
                      else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
                  }); break;
              }
        // Same shape as 971: read a sort string, call GetProduction, and pack the list as a count
        // followed by its items under a length prefix.
        case 972:
              {
                  var production_sort = RemotingUtils.ReadString(r, ref pos);
                  obj_cast.GetProduction(production_sort, result =>
                  {
                      if (result.IsSuccess)
                      {
                          using (var stream = new System.IO.MemoryStream())
                          {
                              var lenpos = RemotingUtils.BeginLengthPrefix(stream);
                              RemotingUtils.WriteInteger(result.Value.Count, stream);
                              foreach (var item in result.Value)
                              {
                                  _cx.PutObject(item, stream,false);
                              }
                              RemotingUtils.EndLengthPrefix(stream, lenpos);
                              cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
                          }
                      }
                      else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
                  }); break;
              }
        // Same packing as 971, for GetComposers with the composer sort string.
        case 973:
              {
                  var composer_sort = RemotingUtils.ReadString(r, ref pos);
                  obj_cast.GetComposers(composer_sort, result =>
                  {
                      if (result.IsSuccess)
                      {
                          using (var stream = new System.IO.MemoryStream())
                          {
                              var lenpos = RemotingUtils.BeginLengthPrefix(stream);
                              RemotingUtils.WriteInteger(result.Value.Count, stream);
                              foreach (var item in result.Value)
                              {
                                  _cx.PutObject(item, stream,false);
                              }
                              RemotingUtils.EndLengthPrefix(stream, lenpos);
                              cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
                          }
                      }
                      else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
                  }); break;
              }
        // Same packing as 971, for GetTags with the tag sort string.
        case 974:
              {
                  var tag_sort = RemotingUtils.ReadString(r, ref pos);
                  obj_cast.GetTags(tag_sort, result =>
                  {
                      if (result.IsSuccess)
                      {
                          using (var stream = new System.IO.MemoryStream())
                          {
                              var lenpos = RemotingUtils.BeginLengthPrefix(stream);
                              RemotingUtils.WriteInteger(result.Value.Count, stream);
                              foreach (var item in result.Value)
                              {
                                  _cx.PutObject(item, stream,false);
                              }
                              RemotingUtils.EndLengthPrefix(stream, lenpos);
                              cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
                          }
                      }
                      else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
                  }); break;
              }
        // Same packing as 971, for GetLabels with the label sort string.
        case 975:
              {
                  var label_sort = RemotingUtils.ReadString(r, ref pos);
                  obj_cast.GetLabels(label_sort, result =>
                  {
                      if (result.IsSuccess)
                      {
                          using (var stream = new System.IO.MemoryStream())
                          {
                              var lenpos = RemotingUtils.BeginLengthPrefix(stream);
                              RemotingUtils.WriteInteger(result.Value.Count, stream);
                              foreach (var item in result.Value)
                              {
                                  _cx.PutObject(item, stream,false);
                              }
                              RemotingUtils.EndLengthPrefix(stream, lenpos);
                              cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
                          }
                      }
                      else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
                  }); break;
              }
        // Same packing as 971, for GetGenres with the genre sort string.
        case 976:
              {
                  var genre_sort = RemotingUtils.ReadString(r, ref pos);
                  obj_cast.GetGenres(genre_sort, result =>
                  {
                      if (result.IsSuccess)
                      {
                          using (var stream = new System.IO.MemoryStream())
                          {
                              var lenpos = RemotingUtils.BeginLengthPrefix(stream);
                              RemotingUtils.WriteInteger(result.Value.Count, stream);
                              foreach (var item in result.Value)
                              {
                                  _cx.PutObject(item, stream,false);
                              }
                              RemotingUtils.EndLengthPrefix(stream, lenpos);
                              cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
                          }
                      }
                      else { cb_result.Invoke(new Base.Result<byte[]>(result)); }
                  }); break;
              }
        // Disposes the local object through IDisposable. It reads no arguments and never invokes
        // cb_result for this id.
        case 977: ((IDisposable)obj_cast).Dispose(); break;
        // Any other id throws. Nothing has been read from r yet, so pos is left where it was.
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
      }
    }
}
