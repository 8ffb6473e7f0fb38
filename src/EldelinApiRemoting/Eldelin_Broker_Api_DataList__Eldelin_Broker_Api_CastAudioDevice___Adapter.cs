/*
 * Handles DataList values of CastAudioDevice on the remoting path: Create turns an object id into
 * a proxy that keeps the stored context, Populate lets that proxy read its state from a byte
 * buffer, and Serialize writes a length prefix and then each element. Bind and Unbind do nothing,
 * and Call always throws.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CastAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Shared with every proxy this adapter creates, and used to write each element in Serialize.
    /// </summary>
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CastAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CastAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CastAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CastAudioDevice___Proxy)obj;

        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CastAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CastAudioDevice>)obj;
    
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.CastAudioDevice p in h) {
            // The context writes the elements one at a time, in the order the list enumerates
            // them.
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
