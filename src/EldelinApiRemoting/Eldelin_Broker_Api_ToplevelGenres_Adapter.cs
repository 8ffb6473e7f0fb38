/*
 * Lets ToplevelGenres objects cross the remoting boundary: Create wraps a remote object id in a
 * proxy, Populate hands incoming bytes to that proxy, Serialize writes the object as tagged
 * values, and Call runs a remote method call against a local object. Bind and Unbind do nothing
 * for this type.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for ToplevelGenres. It serializes Genres and supports Destroy.
/// </summary>
public class Eldelin_Broker_Api_ToplevelGenres_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_ToplevelGenres_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_ToplevelGenres_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var proxy = (Eldelin_Broker_Api_ToplevelGenres_Proxy) obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    var target = (ToplevelGenres) obj;
    if (target.Genres != null)
    {
      // Tag 1 comes before the Genres value. When Genres is null nothing is written for it, so the
      // record is only the 0 terminator.
      RemotingUtils.WriteFlexInt(1, stream);
    _cx.PutObject(target.Genres, stream, false);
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
    var target = (ToplevelGenres) obj;
    switch(methodid)
    {
      // Destroy returns no value, so cb_result is never invoked for this call.
      case 792 /* Destroy */: 
        target.Destroy();
        return;
      default:
        // Any method id other than Destroy is rejected, so callers learn of a method-id mismatch
        // instead of having the call ignored.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
