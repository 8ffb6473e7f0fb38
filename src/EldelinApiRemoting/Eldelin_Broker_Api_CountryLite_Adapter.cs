/*
 * Connects CountryLite to the remoting layer. Create returns a proxy for a remote object id, and
 * Populate passes the byte buffer and read position on to that proxy. Serialize writes the
 * non-null string fields, each under its own tag, and then a zero tag. Call throws for every
 * method id, and Bind and Unbind do nothing.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_CountryLite_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_CountryLite_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public Object Create(long oid)
    {
        return new Eldelin_Broker_Api_CountryLite_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_CountryLite_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        var h = (CountryLite)obj;
        // A null field is left out rather than written empty. For example, Name "A" with SortKey
        // null produces tag 1, "A", and then tag 0.
        if (h.Name != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.Name, stream);
        }
        if (h.SortKey != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(h.SortKey, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(Object obj)
    {
    }
    public void Unbind(Object obj)
    {
    }
    public void Call(Object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (CountryLite)obj;
        switch (methodid) {
          default:
            // With no cases in the switch, any method id throws.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
