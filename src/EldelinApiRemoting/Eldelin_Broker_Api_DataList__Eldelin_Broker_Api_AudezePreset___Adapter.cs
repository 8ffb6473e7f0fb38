/*
 * Serializes and proxies a DataList over the remoting context _cx. Incoming object ids become
 * proxies that fill themselves from received bytes, and outgoing lists are written as a length
 * prefix followed by their elements. Bind, Unbind and Call do no per-object work beyond rejecting
 * calls.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        // The explicit cast throws InvalidCastException if obj is not this adapter's proxy type.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AudezePreset> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AudezePreset>)obj;
        RemotingUtils.WriteInteger(h.Count, stream);
        // Elements are written in enumeration order, and each is handed to the context rather than
        // encoded here.
        foreach (Zalsabex.Broker.Api.AudezePreset sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
