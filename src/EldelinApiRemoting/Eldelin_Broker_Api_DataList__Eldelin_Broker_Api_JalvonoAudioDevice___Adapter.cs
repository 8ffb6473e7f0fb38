/*
 * Handles DataList values of JalvonoAudioDevice in remoting, and shares the stored context between
 * every proxy Create makes and Serialize. Populate casts and forwards, Serialize writes a count
 * and then each element in enumeration order, Bind and Unbind do nothing, and Call throws for all
 * method ids.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for a remote DataList of JalvonoAudioDevice: builds the proxy, fills it from incoming
/// data and writes a local list to a stream.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_JalvonoAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_JalvonoAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        // Each call returns a new proxy, and nothing here caches proxies by oid.
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_JalvonoAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // A wrong object type makes this cast throw InvalidCastException.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_JalvonoAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_JalvonoAudioDevice___Proxy)obj;

        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.JalvonoAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.JalvonoAudioDevice>)obj;
    
        // The count is taken before the loop, so it must match the number of elements enumerated
        // for the reader to stay in step.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.JalvonoAudioDevice p in h) {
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
