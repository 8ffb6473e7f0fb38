/*
 * Serves lists of RelatedUrl over remoting. Remote lists are proxies built from an object id and
 * filled by their own Populate, while local lists are written as a length-prefixed sequence of
 * objects.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RelatedUrl___Adapter
: ITypeAdapter {
    private readonly IRemotingContext _cx;

    // ctor

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RelatedUrl___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    // ITypeAdapter

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RelatedUrl___Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var t = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RelatedUrl___Proxy) obj;
        t.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var t = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RelatedUrl>) obj;
        RemotingUtils.WriteInteger(t.Count, stream);
        // Writing stops after the last element. Nothing marks the end of the list other than the
        // leading count.
        foreach (var x in t)
            _cx.PutObject(x, stream, false);
    }

    public void Bind(object obj)
    {}

    public void Unbind(object obj)
    {}

    public void Call(object obj, Int32 methodid, byte[] r, ref Int32 pos, ResultCallback<byte[]> cb_result)
    {
        // This type exposes no remote methods, so any id ends in this exception.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
