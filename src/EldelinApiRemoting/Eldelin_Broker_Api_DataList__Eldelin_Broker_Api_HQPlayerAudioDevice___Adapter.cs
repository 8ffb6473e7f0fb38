/*
 * Supports remoting of DataList values of HQPlayerAudioDevice: Create makes a proxy for an object
 * id using the stored context, Populate delegates reading to that proxy, and Serialize writes the
 * element count and then each element through the context. Bind and Unbind are no-ops, and Call
 * throws whatever the method id.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HQPlayerAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HQPlayerAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HQPlayerAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HQPlayerAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HQPlayerAudioDevice___Proxy)obj;

        // Because pos is passed by reference, the caller sees how far the proxy advanced through
        // r.
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HQPlayerAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HQPlayerAudioDevice>)obj;
    
        // Writing three devices gives 3 followed by three objects.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.HQPlayerAudioDevice p in h) {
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
