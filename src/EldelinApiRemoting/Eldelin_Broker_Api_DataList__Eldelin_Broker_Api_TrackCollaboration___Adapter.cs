/*
 * Acts as the remoting adapter for a DataList of TrackCollaboration. Receiving uses a proxy
 * created from the object id and filled by Populate; sending writes the count and every element
 * through the shared context; no methods can be invoked remotely.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Passed to every proxy and used for each element write in Serialize.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackCollaboration___Proxy)obj;
        // The proxy reads buffer r starting at pos, and the by-reference pos carries the new
        // position back to the caller.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackCollaboration> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TrackCollaboration>)obj;
        // An empty list emits only the zero count.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.TrackCollaboration sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
