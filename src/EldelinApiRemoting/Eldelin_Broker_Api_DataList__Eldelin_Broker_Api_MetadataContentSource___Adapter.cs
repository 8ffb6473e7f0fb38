/*
 * Converts a DataList of MetadataContentSource between local and remote form. Create builds a
 * proxy around an object id and the shared context, Populate has that proxy consume bytes from r
 * starting at pos, and Serialize emits the element count and then every element via the context.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// The same context instance is handed to each proxy and reused for each element write.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.MetadataContentSource> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.MetadataContentSource>)obj;
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.MetadataContentSource sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // No method ids are recognised, so the callback never fires and the caller gets this
        // exception.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
