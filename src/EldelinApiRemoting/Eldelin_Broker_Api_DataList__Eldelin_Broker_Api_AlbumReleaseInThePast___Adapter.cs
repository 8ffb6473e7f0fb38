/*
 * Bridges a DataList of AlbumReleaseInThePast objects to the remoting layer: Create wraps an
 * object id in a proxy, Populate lets that proxy read its state from a byte buffer, and Serialize
 * writes the list as a count and then each element. No remote methods are exposed.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy)obj;
        // pos is passed by reference, so the proxy moves the caller's read cursor past the bytes
        // it consumes.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumReleaseInThePast> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumReleaseInThePast>)obj;
        // Count is written first so the reader knows how many elements follow; an empty list
        // writes just zero.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.AlbumReleaseInThePast sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
