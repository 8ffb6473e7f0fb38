/*
 * Serves remoting for DataList values of RaatServer: Create returns a proxy tied to an object id
 * and the stored context, Populate forwards a buffer and position to that proxy, and Serialize
 * writes a count followed by each server object. Bind and Unbind are empty, and Call throws for
 * every method id.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServer___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServer___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServer___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast fails with an exception if obj is not this proxy type.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServer___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServer___Proxy)obj;

        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServer> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatServer>)obj;
    
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.RaatServer p in h) {
            // Elements are handed to the context one by one, in list order.
            _cx.PutObject((object)p, stream, false);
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
