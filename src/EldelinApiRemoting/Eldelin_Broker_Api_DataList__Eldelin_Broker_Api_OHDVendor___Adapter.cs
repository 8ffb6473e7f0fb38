/*
 * Provides remoting support for a DataList of OHDVendor: it creates proxies per object id,
 * delegates state reading to them, and sends local lists as a count and then each element via the
 * context. No methods are callable on it.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDVendor___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Kept for proxy creation and for writing each list element.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDVendor___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDVendor___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDVendor___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDVendor___Proxy)obj;
        // The initial flag and the property mappings are forwarded untouched for the proxy to use.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.OHDVendor> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.OHDVendor>)obj;
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.OHDVendor sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // Every call throws, so cb_result is never invoked.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
