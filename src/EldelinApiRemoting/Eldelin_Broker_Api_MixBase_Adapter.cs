/*
 * Carries MixBase over the broker: proxies are built and filled from remote data. Serialize writes
 * the mix id and the Broker reference as tags 1 and 2, then tag 0. No events or remote calls are
 * supported.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_MixBase_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_MixBase_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_MixBase_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var proxy = (Eldelin_Broker_Api_MixBase_Proxy) obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    var target = (MixBase) obj;
    // The id is skipped when it equals default(System.Sooid), so a reader should take a missing
    // tag 1 as that default.
    if (target.MixId != default(System.Sooid))
    {
      RemotingUtils.WriteFlexInt(1, stream);
    RemotingUtils.WriteSooid(target.MixId, stream);
    }
    if (target.Broker != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);
    // Broker is an object reference, so it goes through the context rather than a RemotingUtils
    // writer.
    _cx.PutObject(target.Broker, stream, false);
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
    var target = (MixBase) obj;
    switch(methodid)
    {
      default:
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
