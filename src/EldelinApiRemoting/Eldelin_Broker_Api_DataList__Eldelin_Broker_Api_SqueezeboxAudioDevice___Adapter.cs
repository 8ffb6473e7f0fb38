/*
 * Moves DataList values of SqueezeboxAudioDevice through remoting: Create wraps an object id in a
 * proxy that holds the stored context, Populate lets that proxy read its state at pos in r, and
 * Serialize writes the count before each element. Bind and Unbind do nothing, and Call throws
 * whatever method id arrives.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SqueezeboxAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Given once at construction, then passed to every proxy and to PutObject.
    /// </summary>
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SqueezeboxAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SqueezeboxAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SqueezeboxAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SqueezeboxAudioDevice___Proxy)obj;

        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SqueezeboxAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SqueezeboxAudioDevice>)obj;
    
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.SqueezeboxAudioDevice p in h) {
            // The context writes each element in turn, so three devices follow a count of 3.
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
