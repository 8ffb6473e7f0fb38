/*
 * Remoting adapter for DataList of FeaturedLabelDecade. Incoming references become proxies tied to
 * the stored context, their state is filled from byte buffers, and outgoing lists are written as a
 * length prefix plus one object entry per element.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Adapter : ITypeAdapter
{
    /// <summary>
    /// Context given to every proxy this adapter creates and used to write each element in
    /// Serialize.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedLabelDecade> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedLabelDecade>)obj;
        // An empty list writes only the count 0 and no element entries; a null obj gets past the
        // cast but throws here on h.Count.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (var r in h)
        {
            _cx.PutObject(r, stream, false);
        }
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj) { }

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
