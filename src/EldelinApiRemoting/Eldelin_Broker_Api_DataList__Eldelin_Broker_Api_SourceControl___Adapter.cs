/*
 * Adapts DataList values of SourceControl to the remoting context: Create makes a proxy for an
 * object id, Populate passes received bytes to it, and Serialize writes the count and then every
 * element. Bind and Unbind are empty, and Call throws for all method ids without using cb_result.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SourceControl___Proxy)obj;

        // The proxy moves pos forward as it reads from r.
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SourceControl> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SourceControl>)obj;
    
        // The count comes first, so an empty list is written as a lone 0.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.SourceControl p in h) {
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
