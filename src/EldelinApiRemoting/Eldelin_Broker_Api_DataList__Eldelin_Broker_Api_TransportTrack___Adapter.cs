/*
 * Handles DataList values of TransportTrack for remoting: Create gives a new proxy for each object
 * id, Populate lets that proxy read from the buffer at pos, and Serialize writes the track count
 * followed by each track through the context. Bind and Unbind are no-ops, and Call throws for
 * every method id.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TransportTrack___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TransportTrack___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TransportTrack___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TransportTrack___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TransportTrack___Proxy)obj;

        // Because pos is passed by reference, the caller resumes after what the proxy read.
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TransportTrack> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TransportTrack>)obj;
    
        // An empty list writes only 0, with no elements after it.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.TransportTrack p in h) {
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
