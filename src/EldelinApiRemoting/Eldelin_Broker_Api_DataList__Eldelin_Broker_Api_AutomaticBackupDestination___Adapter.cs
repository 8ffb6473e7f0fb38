/*
 * Converts DataList values of AutomaticBackupDestination for the remoting context: Create builds a
 * proxy bound to an object id and the stored context, Populate forwards incoming bytes to that
 * proxy, and Serialize writes the element count followed by every element. Bind and Unbind are
 * empty, and Call rejects any method id with an exception.
 */
using System;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutomaticBackupDestination___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutomaticBackupDestination___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutomaticBackupDestination___Proxy(_cx, oid);
    }
    
    public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws if obj is not this list's proxy type.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutomaticBackupDestination___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutomaticBackupDestination___Proxy)obj;

        h.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutomaticBackupDestination> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutomaticBackupDestination>)obj;
    
        // A list of two writes 2, then two objects through the context, in enumeration order.
        RemotingUtils.WriteInteger(h.Count, stream);
        foreach (Zalsabex.Broker.Api.AutomaticBackupDestination p in h) {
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
