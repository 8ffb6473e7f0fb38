/*
 * Connects CreditRoleLite to the remoting layer. Create wraps a remote object id in a proxy, and
 * Populate lets that proxy read from the buffer at the given position. Serialize writes the set
 * fields as tag-value pairs and then a zero tag. Call accepts no method ids, and Bind and Unbind
 * do nothing.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_CreditRoleLite_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_CreditRoleLite_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public Object Create(long oid)
    {
        return new Eldelin_Broker_Api_CreditRoleLite_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, Object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_CreditRoleLite_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(Object obj, Stream stream)
    {
        var h = (CreditRoleLite)obj;
        if (h.Name != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.Name, stream);
        }
        if (h.SortKey != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(h.SortKey, stream);
        }
        // Type is tested against 0 as a number, and a zero value is left out just like a null
        // string. A nonzero Type is written as an int after tag 3. For example, Name null, SortKey
        // "k" and Type 0 produce tag 2, "k", and then tag 0.
        if (h.Type != 0) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger((int)h.Type, stream);
        }
        // The zero tag closes the list, whichever fields came before it.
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
        var h = (CreditRoleLite)obj;
        switch (methodid) {
          default:
            // The switch has no cases, so every method id throws here.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
