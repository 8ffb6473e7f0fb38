/*
 * Remoting adapter for DataList of DateTime. Remote lists are proxies built from an id and
 * populated from bytes, and local lists are written as a count followed by each value.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_DataList__System_DateTime___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__System_DateTime___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__System_DateTime___Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__System_DateTime___Proxy h = (Eldelin_Broker_Api_DataList__System_DateTime___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        // A list of 3 dates yields the integer 3, then three WriteDateTime encodings in
        // enumeration order.
        Zalsabex.Broker.Api.DataList<System.DateTime> h = (Zalsabex.Broker.Api.DataList<System.DateTime>)obj;
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (var r in h)
        {
            // Unlike the object lists, these elements are plain DateTime values, written directly
            // with WriteDateTime rather than through the context's PutObject.
            RemotingUtils.WriteDateTime(r, stream);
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
