/*
 * Serves a DataList of PEQDelayRule to the remoting layer. On receipt it builds a proxy for the
 * object id and lets the proxy parse its state from bytes; on send it writes the element count and
 * then each element through PutObject.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQDelayRule___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQDelayRule___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQDelayRule___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQDelayRule___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQDelayRule___Proxy)obj;
        // Because pos is by reference, the caller sees where the proxy stopped reading.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PEQDelayRule> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PEQDelayRule>)obj;
        RemotingUtils.WriteInteger(h.Count, stream);
        // Elements keep their list order on the wire.
        foreach (Zalsabex.Broker.Api.PEQDelayRule sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    /// <summary>
    /// There is no per-object state to bind or unbind.
    /// </summary>
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
