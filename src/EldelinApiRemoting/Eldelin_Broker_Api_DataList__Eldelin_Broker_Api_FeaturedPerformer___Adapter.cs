/*
 * Adapts a DataList of FeaturedPerformer for remoting. Create binds a new proxy to _cx and the
 * object id, Populate has it read its own fields, and Serialize writes a local list as a count
 * plus each element; method calls are rejected.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Proxy)obj;
        // Reading is left entirely to the proxy; initial is passed through unchanged.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FeaturedPerformer> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FeaturedPerformer>)obj;
        // A null obj throws before anything reaches the stream.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.FeaturedPerformer sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // Every method id is unknown to this list, so any call ends in this exception.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
