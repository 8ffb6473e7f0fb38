/*
 * Translates lists of histogram items over AlbumType between local objects and their remote form.
 * The context kept from construction serves both the proxies this adapter creates and the writing
 * of each element.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType_____Adapter
: ITypeAdapter {
    private readonly IRemotingContext _cx;

    // ctor

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType_____Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    // ITypeAdapter

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType_____Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var t = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType_____Proxy) obj;
        t.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        // An obj that is neither this list type nor derived from it makes the cast throw
        // InvalidCastException before anything reaches the stream.
        var t = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumType>>) obj;
        RemotingUtils.WriteInteger(t.Count, stream);
        foreach (var x in t)
            _cx.PutObject(x, stream, false);
    }

    public void Bind(object obj)
    {}

    public void Unbind(object obj)
    {}

    public void Call(object obj, Int32 methodid, byte[] r, ref Int32 pos, ResultCallback<byte[]> cb_result)
    {
        // No method ids are handled for this type, so every call fails with the unknown id in the
        // message.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
