/*
 * Handles remoting for a DataList of FeaturedWork: received object ids become proxies that read
 * their state from the byte buffer, and outgoing lists are encoded as an element count followed by
 * the elements themselves. Binding is a no-op and no methods can be called.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Proxy)obj;
        // The ref pos lets the next reader continue exactly where this proxy stopped.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FeaturedWork> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FeaturedWork>)obj;
        RemotingUtils.WriteInteger(h.Count, stream);
        // Each element is handed to the context's PutObject rather than encoded in this method.
        foreach (Zalsabex.Broker.Api.FeaturedWork sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
