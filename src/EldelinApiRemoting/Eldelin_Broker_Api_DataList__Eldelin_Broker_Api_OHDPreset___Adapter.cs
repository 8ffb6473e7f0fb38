/*
 * Adapts a DataList of OHDPreset for remoting, pairing a proxy type for receiving with direct
 * writing for sending. Create and Populate build the proxy and fill it from bytes; Serialize
 * writes the count and each element through the context.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDPreset___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDPreset___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDPreset___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDPreset___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDPreset___Proxy)obj;
        // Because pos is by reference, several objects can be read back to back from the same
        // buffer r.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.OHDPreset> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.OHDPreset>)obj;
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.OHDPreset sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // Any method id reaching this list is rejected, with the id included in the message.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
