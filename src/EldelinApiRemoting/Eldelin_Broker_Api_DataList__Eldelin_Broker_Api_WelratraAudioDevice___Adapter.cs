/*
 * Deals with DataList values of WelratraAudioDevice for remoting, and keeps one context shared by
 * each proxy Create returns and by Serialize. Populate casts and delegates the reading, Serialize
 * puts the count before the elements, Bind and Unbind are empty, and Call throws for every method
 * id without touching cb_result.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Adapter for a remote DataList of WelratraAudioDevice: creates the proxy, fills it from incoming
/// data and writes a local list to a stream.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WelratraAudioDevice___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WelratraAudioDevice___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WelratraAudioDevice___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // This cast throws if obj is not this list's proxy type.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WelratraAudioDevice___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WelratraAudioDevice___Proxy)obj;

        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WelratraAudioDevice> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WelratraAudioDevice>)obj;
    
        // An empty list writes 0 and nothing more; three devices write 3 followed by three
        // objects.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.WelratraAudioDevice p in h) {
            // Elements go to the context in enumeration order.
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
