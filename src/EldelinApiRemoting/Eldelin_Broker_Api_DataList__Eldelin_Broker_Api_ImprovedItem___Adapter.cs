/*
 * Adapts lists of ImprovedItem to the remoting protocol. Object ids become proxies that fill
 * themselves from received bytes, and real lists go out as a length followed by each element
 * encoded by the context.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Adapter
: ITypeAdapter {
    private readonly IRemotingContext _cx;

    // ctor

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    // ITypeAdapter

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var t = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy) obj;
        t.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var t = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ImprovedItem>) obj;
        RemotingUtils.WriteInteger(t.Count, stream);
        // Each element is encoded by the context rather than here, in list order. Three items, for
        // example, give the count 3 and then three PutObject calls.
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
