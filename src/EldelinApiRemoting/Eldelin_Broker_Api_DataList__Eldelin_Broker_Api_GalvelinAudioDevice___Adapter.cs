/*
 * Creates, fills and writes DataList values of GalvelinAudioDevice for the remoting context, and
 * keeps one context that every created proxy shares. Populate only casts and forwards the buffer
 * and position, Serialize writes the count before the elements, Bind and Unbind do nothing, and
 * Call throws for any method id.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for a remote DataList of GalvelinAudioDevice: proxy creation, population from received bytes
/// and writing to a stream.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GalvelinAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GalvelinAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GalvelinAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // If obj is not this proxy type, the cast throws before any bytes are read.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GalvelinAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GalvelinAudioDevice___Proxy)obj;

        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GalvelinAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GalvelinAudioDevice>)obj;
    
        // The reader needs this count to know how many objects follow; an empty list writes only 0
        // and no elements.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.GalvelinAudioDevice p in h) {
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
