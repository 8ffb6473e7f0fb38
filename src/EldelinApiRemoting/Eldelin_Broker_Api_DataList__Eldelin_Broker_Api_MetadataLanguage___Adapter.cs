/*
 * Ties a DataList of MetadataLanguage to the remoting layer: proxies for remote lists are created
 * and filled from byte buffers, local lists are written as a count and their elements, and the
 * list offers no callable methods.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Only the context and object id are given here; content is filled in by Populate.
    /// </summary>
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.MetadataLanguage> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.MetadataLanguage>)obj;
        // A two-element list writes 2, then makes two PutObject calls in enumeration order.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.MetadataLanguage sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    /// <summary>
    /// Empty, so no per-object registration or teardown is done.
    /// </summary>
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
