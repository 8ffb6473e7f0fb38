/*
 * Handles DataList values of int for remoting: Create wraps an object id in a proxy, Populate
 * forwards bytes to it, and Serialize writes the count and then each value. Bind and Unbind do
 * nothing, and Call throws for any method id.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__int___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__int___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__int___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__int___Proxy h = (Eldelin_Broker_Api_DataList__int___Proxy)obj;

        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<System.Int32> h = (Zalsabex.Broker.Api.DataList<System.Int32>)obj;
    
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (System.Int32 p in h) {
            // Unlike the object lists, each value is written directly as an integer rather than
            // through the context, so [5, 7] becomes 2, 5, 7.
            RemotingUtils.WriteInteger(p, stream);
        }
    }
    
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }

    
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // should not happen
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
