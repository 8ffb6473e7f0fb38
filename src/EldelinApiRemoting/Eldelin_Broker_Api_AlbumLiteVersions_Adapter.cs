/*
 * Connects AlbumLiteVersions to the remoting layer. Create wraps a remote object id in a new
 * proxy, and Populate passes incoming bytes and the read position on to that proxy. Serialize
 * writes a local instance as tagged fields followed by a zero tag. Call handles no method ids, and
 * Bind and Unbind do nothing.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_AlbumLiteVersions_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AlbumLiteVersions_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public Object Create(long oid)
    {
        return new Eldelin_Broker_Api_AlbumLiteVersions_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_AlbumLiteVersions_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.AlbumLiteVersions)obj;
        // When Albums is null, only the closing zero tag is written. Otherwise tag 1 comes first,
        // then the value, which the shared context writes.
        if (h.Albums != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Albums, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(Object obj)
    {
    }
    public void Unbind(Object obj)
    {
    }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (Zalsabex.Broker.Api.AlbumLiteVersions)obj;
        switch (methodid) {
          default:
            // The switch has no other cases, so every method id ends up here and throws.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
