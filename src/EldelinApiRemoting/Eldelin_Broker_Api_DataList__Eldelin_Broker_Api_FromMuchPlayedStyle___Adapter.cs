/*
 * Acts as the remoting adapter for a DataList of FromMuchPlayedStyle. It creates proxies keyed by
 * object id, delegates reading of received state to them, and writes local lists as a length
 * prefix plus one PutObject per element. Calls always fail because the list exposes no methods.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        // Throws InvalidCastException if the adapter is handed an object that is not its proxy.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FromMuchPlayedStyle___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FromMuchPlayedStyle> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FromMuchPlayedStyle>)obj;
        // The count precedes the elements, so an empty list produces only a zero.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.FromMuchPlayedStyle sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
