/// GENERATED CODE. DO NOT EDIT!
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

public class Eldelin_Broker_Api_ExplicitTag_Adapter : ITypeAdapter {
  readonly IRemotingContext _cx; 

  public Eldelin_Broker_Api_ExplicitTag_Adapter(IRemotingContext cx) { 
    _cx = cx; 
  } 

  public object Create(long oid) { 
    return new Eldelin_Broker_Api_ExplicitTag_Proxy(_cx, oid); 
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { 
    Eldelin_Broker_Api_ExplicitTag_Proxy target = (Eldelin_Broker_Api_ExplicitTag_Proxy)obj;
    target.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, Stream stream) {
      var target = (ExplicitTag)obj;
      if (target.ItemCount != 0) {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteInteger(target.ItemCount, stream);
      }
      if (target.Image != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        _cx.PutObject(target.Image, stream, false);
      }
      if (target.Description != null) {
        RemotingUtils.WriteFlexInt(3, stream);
        RemotingUtils.WriteString(target.Description, stream);
      }
      if (target.SampleImages != null) {
        RemotingUtils.WriteFlexInt(4, stream);
        _cx.PutObject(target.SampleImages, stream, false);
      }
      if (target.FilterKey != null) {
        RemotingUtils.WriteFlexInt(5, stream);
        RemotingUtils.WriteString(target.FilterKey, stream);
      }
      if (target.SortKey != null) {
        RemotingUtils.WriteFlexInt(6, stream);
        RemotingUtils.WriteString(target.SortKey, stream);
      }
      if (target.Name != null) {
        RemotingUtils.WriteFlexInt(7, stream);
        RemotingUtils.WriteString(target.Name, stream);
      }
      if (target.Profile != null) {
        RemotingUtils.WriteFlexInt(8, stream);
        _cx.PutObject(target.Profile, stream, false);
      }
      if (target.Type != null) {
        RemotingUtils.WriteFlexInt(9, stream);
        RemotingUtils.WriteString(target.Type, stream);
      }
      if (target.Subtype != null) {
        RemotingUtils.WriteFlexInt(10, stream);
        RemotingUtils.WriteString(target.Subtype, stream);
      }
      if (target.IsReadOnly) {
        RemotingUtils.WriteFlexInt(11, stream);
        RemotingUtils.WriteBoolean(target.IsReadOnly, stream);
      }
      if (target.IsDeletable) {
        RemotingUtils.WriteFlexInt(12, stream);
        RemotingUtils.WriteBoolean(target.IsDeletable, stream);
      }
      if (target.IsAvailable) {
        RemotingUtils.WriteFlexInt(13, stream);
        RemotingUtils.WriteBoolean(target.IsAvailable, stream);
      }
      if (target.CreatedTime != DateTime.MinValue) {
        RemotingUtils.WriteFlexInt(14, stream);
        RemotingUtils.WriteDateTime(target.CreatedTime, stream);
      }
      if (target.ModifiedTime != DateTime.MinValue) {
        RemotingUtils.WriteFlexInt(15, stream);
        RemotingUtils.WriteDateTime(target.ModifiedTime, stream);
      }
      if (target.Tags != null) {
        RemotingUtils.WriteFlexInt(16, stream);
        _cx.PutObject(target.Tags, stream, false);
      }
      if (target.TagId != default(Sooid)) {
        RemotingUtils.WriteFlexInt(17, stream);
        RemotingUtils.WriteSooid(target.TagId, stream);
      }
      if (target.Broker != null) {
        RemotingUtils.WriteFlexInt(18, stream);
        _cx.PutObject(target.Broker, stream, false);
      }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
    var target = (ExplicitTag) obj;
      target.Deleted += ev_Deleted;
  }

  public void Unbind(object obj) {
    var target = (ExplicitTag) obj;
      target.Deleted -= ev_Deleted;
  }

  public void ev_Deleted(Tag obj) {
    _cx.NotifyEvent(obj, 158, RemotingUtils.EmptyBytes);
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
    var target = (ExplicitTag) obj;
    switch (methodid) {
      case 853:
        var criteria = (TagItemQueryCriteria) _cx.GetObject(r, ref pos);
        target.GetItems(criteria, result =>  {
                if (result.IsSuccess) {
                  using (var stream = new MemoryStream()) {
                    _cx.PutObject(result.Value, stream, false);
                    cb_result(new Result<byte[]>(stream.ToArray()));
                  }
                } else {
                  cb_result(new Result<byte[]>(result));
                }
        });
        break;
      case 854:
        int maxCount = RemotingUtils.ReadInteger(r, ref pos);
        target.GetImages(maxCount, result =>  {
                if (result.IsSuccess) {
                  using (var stream = new MemoryStream()) {
                    var size_pos = RemotingUtils.BeginLengthPrefix(stream);
                    RemotingUtils.WriteInteger(result.Value.Count, stream);
                    foreach (var e in result.Value) {
                      _cx.PutObject(e, stream, false);
                    }
                    RemotingUtils.EndLengthPrefix(stream, size_pos);
                    cb_result(new Result<byte[]>(stream.ToArray()));
                  }
                } else {
                  cb_result(new Result<byte[]>(result));
                }
        });
        break;
      default:
        throw new MissingMethodException("unknown method id: " + methodid);
    }
  }
}
