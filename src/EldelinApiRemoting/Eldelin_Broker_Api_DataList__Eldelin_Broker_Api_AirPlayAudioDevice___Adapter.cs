/*
 * Lets the remoting context create, fill and write DataList values of AirPlayAudioDevice: Create
 * wraps an object id in a proxy that shares the stored context, Populate passes received bytes to
 * that proxy, and Serialize writes a count and then each element. Bind and Unbind do nothing, and
 * Call throws for every method id.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AirPlayAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AirPlayAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AirPlayAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AirPlayAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AirPlayAudioDevice___Proxy)obj;

        // The proxy advances pos through r, so the caller carries on reading after whatever the
        // proxy consumed.
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AirPlayAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AirPlayAudioDevice>)obj;
    
        // The count goes first so the reader knows how many elements follow; an empty list writes
        // only 0.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.AirPlayAudioDevice p in h) {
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
