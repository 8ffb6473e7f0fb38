/*
 * Moves lists of histogram items over ImageSize across the remoting boundary. Incoming lists
 * become proxies created per object id and populated from a byte buffer, and outgoing lists are
 * encoded as a length-prefixed run of objects.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize_____Adapter
: ITypeAdapter {
    private readonly IRemotingContext _cx;

    // ctor

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize_____Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    // ITypeAdapter

    public object Create(long oid)
    {
        // This adapter keeps no cache, so two calls with the same oid give two distinct proxies.
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize_____Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var t = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize_____Proxy) obj;
        t.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var t = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>>) obj;
        RemotingUtils.WriteInteger(t.Count, stream);
        // Items are written in the list's enumeration order, directly after the count, with no
        // separators between them.
        foreach (var x in t)
            _cx.PutObject(x, stream, false);
    }

    public void Bind(object obj)
    {}

    public void Unbind(object obj)
    {}

    public void Call(object obj, Int32 methodid, byte[] r, ref Int32 pos, ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
