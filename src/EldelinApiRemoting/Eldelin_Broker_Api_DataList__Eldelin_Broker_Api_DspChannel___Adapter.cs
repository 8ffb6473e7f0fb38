/*
 * Connects a DataList of DspChannel objects to the remoting context: proxies are created per
 * object id and populated from received bytes, and a local list is sent as its element count
 * followed by each element via PutObject.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspChannel___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Shared with every proxy this adapter creates, and used to write each element in Serialize.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspChannel___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspChannel___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspChannel___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspChannel___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.DspChannel> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.DspChannel>)obj;
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.DspChannel sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // The list has no remote methods, so every id fails; for id 7 the message is "unknown
        // method id: 7" and cb_result is never called.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
