/*
 * Prepares DataList values of SongcastDirectAudioDevice for remoting: Create builds a proxy from
 * an object id and the stored context, Populate has that proxy read from the byte buffer, and
 * Serialize writes the element count followed by each element through the context. Bind and Unbind
 * do nothing, and Call throws for any method id.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SongcastDirectAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SongcastDirectAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SongcastDirectAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SongcastDirectAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SongcastDirectAudioDevice___Proxy)obj;

        // pos is passed by reference, so after this call it points past the data the proxy read.
        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SongcastDirectAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SongcastDirectAudioDevice>)obj;
    
        // Two devices produce 2, then two objects.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.SongcastDirectAudioDevice p in h) {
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
