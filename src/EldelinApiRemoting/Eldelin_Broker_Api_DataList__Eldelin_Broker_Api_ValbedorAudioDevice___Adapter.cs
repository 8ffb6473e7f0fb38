/*
 * Serves DataList values of ValbedorAudioDevice to the remoting context, which is stored once and
 * shared by every proxy Create builds and by the element writes in Serialize. Populate casts and
 * forwards the buffer and position, Serialize writes a count and then each element in list order,
 * Bind and Unbind do nothing, and Call throws for any id.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for a remote DataList of ValbedorAudioDevice: builds the local proxy, fills it from
/// incoming bytes and writes a local list to a stream.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ValbedorAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ValbedorAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ValbedorAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ValbedorAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ValbedorAudioDevice___Proxy)obj;

        // The proxy leaves pos just past the bytes it consumed.
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ValbedorAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ValbedorAudioDevice>)obj;
    
        // A list of two writes 2 and then two objects.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.ValbedorAudioDevice p in h) {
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
