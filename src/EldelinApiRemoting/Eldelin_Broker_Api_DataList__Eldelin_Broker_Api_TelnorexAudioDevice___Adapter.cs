/*
 * Converts DataList values of TelnorexAudioDevice for the remoting context, and shares one stored
 * context between every proxy Create returns and the element writes in Serialize. Populate only
 * casts and forwards, Serialize writes a count and then each element, Bind and Unbind are empty,
 * and Call throws for any method id.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for a remote DataList of TelnorexAudioDevice: makes the proxy, fills it from incoming
/// data and writes a local list to a stream.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TelnorexAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TelnorexAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TelnorexAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // If obj is another type, the cast throws before anything is read.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TelnorexAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TelnorexAudioDevice___Proxy)obj;

        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TelnorexAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TelnorexAudioDevice>)obj;
    
        // The reader learns from this count how many elements follow; a list of four writes 4,
        // then four objects.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.TelnorexAudioDevice p in h) {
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
