/*
 * Adapts VirtualQueryElement<PlaylistItem> objects for remoting. Create turns a remote reference
 * into a proxy, and Populate hands incoming property data to that proxy. Serialize writes a local
 * object as tagged properties closed by a zero tag. The type has no events to bind and no callable
 * methods, so Bind and Unbind do nothing and Call rejects every id.
 */
namespace Eldelin.Broker.Api
{
  using global::System;
  using global::System.IO;
  using global::System.Collections.Generic;
  using global::Base;
  using global::Zalsabex.Broker.Api;
  using global::Zalsabex.Broker.Api.Remote;
  using global::Zalsabex.Broker.Remoting;

  public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___Adapter: Zalsabex.Broker.Remoting.ITypeAdapter
  {
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___Adapter (IRemotingContext cx)
    {
      _cx = cx;
    }

    public object Create(long oid)
    {
      return new Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___Proxy (_cx, oid);
    }

    /// <summary>
    /// obj must be a proxy made by Create; an object of any other type fails the cast before
    /// Populate is reached.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
      Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___Proxy proxy = (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___Proxy) obj;
      proxy.Populate (props, initial, r, ref pos);
    }

    /// <summary>
    /// Only non-default properties are written: tag 1 for a true IsSelected and tag 2 for non-null
    /// Data. A missing tag therefore means false or null, and tag 0 ends the record.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
      VirtualQueryElement<PlaylistItem> serializee = (VirtualQueryElement<PlaylistItem>) obj;

      if (serializee.IsSelected) {
        RemotingUtils.WriteFlexInt (1, stream);
        RemotingUtils.WriteBoolean (serializee.IsSelected, stream);
      }

      if (serializee.Data != null) {
        RemotingUtils.WriteFlexInt (2, stream);
         _cx.PutObject (serializee.Data, stream, false);
      }

      RemotingUtils.WriteFlexInt (0, stream); // end of properties
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// The cast runs before the switch, so an object of the wrong type fails there; every method id
    /// falls to the default branch and throws.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
      VirtualQueryElement<PlaylistItem> target = (VirtualQueryElement<PlaylistItem>) obj;

      switch (methodid) {

        default:
           throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString()+"");
      }
    }
  }
}
