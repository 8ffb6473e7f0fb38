/*
 * Serializes GenreLite for the broker, and creates or fills its proxy from remote data. Serialize
 * writes up to seven fields as tags 1 to 7 and ends with tag 0. The Genre and BrowserGenre
 * adapters write these same properties under later tag numbers, after their own fields. No events
 * are bound, and no method ids are accepted.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_GenreLite_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_GenreLite_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_GenreLite_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var proxy = (Eldelin_Broker_Api_GenreLite_Proxy) obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    var target = (GenreLite) obj;
    if (target.Name != null)
    {
      RemotingUtils.WriteFlexInt(1, stream);
    RemotingUtils.WriteString(target.Name, stream);
    }
    // IsAvailable and IsDefaultGenre appear only when true, and Level and SubgenreCount only when
    // non-zero. For a GenreLite named "Jazz" at Level 2 with nothing else set, the stream is tag
    // 1, "Jazz", tag 5, 2, tag 0.
    if (target.IsAvailable)
    {
      RemotingUtils.WriteFlexInt(2, stream);
    RemotingUtils.WriteBoolean(target.IsAvailable, stream);
    }
    if (target.IsDefaultGenre)
    {
      RemotingUtils.WriteFlexInt(3, stream);
    RemotingUtils.WriteBoolean(target.IsDefaultGenre, stream);
    }
    if (target.Parent != null)
    {
      RemotingUtils.WriteFlexInt(4, stream);
    // Parent is an object reference, so it is handed to the context rather than written inline.
    _cx.PutObject(target.Parent, stream, false);
    }
    if (target.Level != default(int))
    {
      RemotingUtils.WriteFlexInt(5, stream);
    RemotingUtils.WriteInteger(target.Level, stream);
    }
    if (target.SubgenreCount != default(int))
    {
      RemotingUtils.WriteFlexInt(6, stream);
    RemotingUtils.WriteInteger(target.SubgenreCount, stream);
    }
    if (target.Tags != null)
    {
      RemotingUtils.WriteFlexInt(7, stream);
    _cx.PutObject(target.Tags, stream, false);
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
    var target = (GenreLite) obj;
    switch(methodid)
    {
      default:
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
