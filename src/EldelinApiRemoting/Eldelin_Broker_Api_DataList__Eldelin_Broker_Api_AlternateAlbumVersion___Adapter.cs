/*
 * Connects DataList of AlternateAlbumVersion to the remoting layer through ITypeAdapter. Remote
 * lists arrive as proxies keyed by an object id and are filled from byte buffers, while local
 * lists are written to a stream as a count followed by their elements.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlternateAlbumVersion___Adapter
: ITypeAdapter {
    private readonly IRemotingContext _cx;

    // ctor

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlternateAlbumVersion___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    // ITypeAdapter

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlternateAlbumVersion___Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var t = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlternateAlbumVersion___Proxy) obj;
        t.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var t = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlternateAlbumVersion>) obj;
        // The count goes first so a reader knows how many elements follow: a list of three yields
        // 3 and then three encoded objects, and an empty list yields just 0.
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
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
