/*
 * Moves a DataList of OHDProduct across the remoting boundary. Incoming object ids turn into
 * proxies that read themselves from the buffer, and outgoing lists become an integer count
 * followed by each element written by PutObject. Bind, Unbind and Call carry no behaviour beyond
 * throwing on calls.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDProduct___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDProduct___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDProduct___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDProduct___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDProduct___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        // Passing anything but this list type throws InvalidCastException before any byte is
        // written.
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.OHDProduct> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.OHDProduct>)obj;
        // The length is written before the loop, so an empty list still emits its zero count.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.OHDProduct sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
