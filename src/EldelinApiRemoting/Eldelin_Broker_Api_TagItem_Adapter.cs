/// GENERATED CODE. DO NOT EDIT!
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

public class Eldelin_Broker_Api_TagItem_Adapter : ITypeAdapter {
  readonly IRemotingContext _cx; 

  public Eldelin_Broker_Api_TagItem_Adapter(IRemotingContext cx) { 
    _cx = cx; 
  } 

  public object Create(long oid) { 
    return new Eldelin_Broker_Api_TagItem_Proxy(_cx, oid); 
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { 
    Eldelin_Broker_Api_TagItem_Proxy target = (Eldelin_Broker_Api_TagItem_Proxy)obj;
    target.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, Stream stream) {
      var target = (TagItem)obj;
      if (target.AddedTimestamp != DateTime.MinValue) {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteDateTime(target.AddedTimestamp, stream);
      }
      if (target.Album != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        _cx.PutObject(target.Album, stream, false);
      }
      if (target.Track != null) {
        RemotingUtils.WriteFlexInt(3, stream);
        _cx.PutObject(target.Track, stream, false);
      }
      if (target.Performer != null) {
        RemotingUtils.WriteFlexInt(4, stream);
        _cx.PutObject(target.Performer, stream, false);
      }
      if (target.Composer != null) {
        RemotingUtils.WriteFlexInt(5, stream);
        _cx.PutObject(target.Composer, stream, false);
      }
      if (target.Work != null) {
        RemotingUtils.WriteFlexInt(6, stream);
        _cx.PutObject(target.Work, stream, false);
      }
      if (target.Playlist != null) {
        RemotingUtils.WriteFlexInt(7, stream);
        _cx.PutObject(target.Playlist, stream, false);
      }
      if (target.Genre != null) {
        RemotingUtils.WriteFlexInt(8, stream);
        _cx.PutObject(target.Genre, stream, false);
      }
      if (target.Tag != null) {
        RemotingUtils.WriteFlexInt(9, stream);
        _cx.PutObject(target.Tag, stream, false);
      }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
    var target = (TagItem) obj;
    switch (methodid) {
      default:
        throw new MissingMethodException("unknown method id: " + methodid);
    }
  }
}
