/*
 * Encodes a TuneInOutline entry: an enum Type, several strings, an optional ChannelId and a nested
 * DataList of child outlines. Because Items holds the same element type, outlines can nest to any
 * depth. Each level is written and read by the remoting context, not by recursion in this adapter.
 * Serialize and Populate use matching tag numbers 1 to 8.
 */
using System;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Broker.Api {
public class Eldelin_Broker_Api_TuneInOutline_Adapter : ITypeAdapter
{

    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TuneInOutline_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new TuneInOutline(); }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var t = (TuneInOutline)obj;
      var id = 0;
      while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
        var p = props[id];
        switch (p.LocalId) {
          // The enum travels as its underlying int. An integer with no named member is still
          // assigned, because an enum cast does not check the value.
          case 1: t.Type = (TuneInOutlineType)RemotingUtils.ReadInteger(r, ref pos); break;
          case 2: t.Title = RemotingUtils.ReadString(r, ref pos); break;
          case 3: t.Subtitle = RemotingUtils.ReadString(r, ref pos); break;
          case 4: t.Url = RemotingUtils.ReadString(r, ref pos); break;
          // ChannelId uses the optional Sooid reader, which pairs with WriteOptionalSooid in
          // Serialize.
          case 5: t.ChannelId = RemotingUtils.ReadOptionalSooid(r, ref pos); break;
          case 6: t.ImageUrl = RemotingUtils.ReadString(r, ref pos); break;
          case 7: t.Key = RemotingUtils.ReadString(r, ref pos); break;
          case 8: t.Items = (DataList<TuneInOutline>)_cx.GetObject(r, ref pos); break;
          
          default: p.Skip(r, ref pos); break;
        }
      }
    }

    public void Serialize(object obj, Stream stream) {
      var t = (TuneInOutline)obj;
      
      // A Type with value 0 is left out, so a reader keeps its current Type instead of receiving
      // 0.
      if (t.Type != 0) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteInteger((int)t.Type, stream); }
      
      if (t.Title != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(t.Title, stream); }
      
      if (t.Subtitle != null) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(t.Subtitle, stream); }
      
      if (t.Url != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(t.Url, stream); }
      
      if (t.ChannelId != null) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteOptionalSooid(t.ChannelId, stream); }
      
      if (t.ImageUrl != null) { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteString(t.ImageUrl, stream); }
      
      if (t.Key != null) { RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteString(t.Key, stream); }
      
      // Child outlines go through PutObject, so an outline with an empty DataList still writes tag
      // 8, while a null Items writes nothing.
      if (t.Items != null) { RemotingUtils.WriteFlexInt(8, stream); _cx.PutObject(t.Items, stream, false); }
      
      RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
      // Outlines accept no remote calls, so every method id is answered with NotSupported.
      cb_result(Status.NotSupported);
    }
  }
}
