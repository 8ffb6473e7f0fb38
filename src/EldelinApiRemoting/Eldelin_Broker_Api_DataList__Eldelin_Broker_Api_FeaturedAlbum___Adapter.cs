/*
 * Lets the remoting layer create, fill and send DataList values of FeaturedAlbum. Create and
 * Populate handle the receiving side through the matching proxy; Serialize handles the sending
 * side by writing a count and then each element through the context.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public Object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        // Any object that is not this list type throws InvalidCastException here.
        Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FeaturedAlbum> h = (Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FeaturedAlbum>)obj;
        // For three elements this writes 3, then makes three PutObject calls in list order.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.FeaturedAlbum sobj in h)
            _cx.PutObject(sobj, stream, false);
    }
    /// <summary>
    /// Nothing is attached or released per object, so Bind and Unbind are empty.
    /// </summary>
    public void Bind(Object obj) { }
    public void Unbind(Object obj) { }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
