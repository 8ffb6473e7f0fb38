/*
 * Links DataList values of RaatAudioDevice to the remoting context: Create wraps an object id in a
 * new proxy, Populate lets that proxy read bytes from r at pos, and Serialize writes the count and
 * then each element through the context. Bind and Unbind do nothing, and Call throws for any id.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatAudioDevice___Proxy)obj;

        // The proxy reads the mapped properties starting at pos and leaves pos just after them.
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RaatAudioDevice>)obj;
    
        // An empty list writes just 0 and nothing else.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.RaatAudioDevice p in h) {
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
