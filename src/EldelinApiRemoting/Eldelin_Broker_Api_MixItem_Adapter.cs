/*
 * Handles MixItem for the broker. Its only serialized field is Tracks, under tag 1, so a null
 * Tracks yields just the 0 terminator. Create and Populate route remote data through the MixItem
 * proxy. No events or method ids are supported.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_MixItem_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_MixItem_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_MixItem_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var proxy = (Eldelin_Broker_Api_MixItem_Proxy) obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    var target = (MixItem) obj;
    if (target.Tracks != null)
    {
      RemotingUtils.WriteFlexInt(1, stream);
    // The whole Tracks value goes to the context as one object, not item by item.
    _cx.PutObject(target.Tracks, stream, false);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
  {
    var target = (MixItem) obj;
    switch(methodid)
    {
      default:
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
