/*
 * Adapts BackupDestination objects for the remoting layer. Create builds a proxy for a remote
 * object id, and Populate hands incoming property bytes to that proxy. Serialize writes the local
 * object's fields as tagged entries that end with a 0 tag. No remote methods are exposed, so Call
 * rejects every method id.
 */
using System;
using System.IO;

public class Zalsabex_Broker_Api_BackupDestination_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Zalsabex_Broker_Api_BackupDestination_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_BackupDestination_Proxy(_cx, oid);
    }
    
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var impl = (Eldelin_Broker_Api_BackupDestination_Proxy)obj;
        impl.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var impl = (Zalsabex.Broker.Api.BackupDestination)obj;
        // Status is written as tag 1 only when it is set. A null Status leaves no entry, and the
        // trailing 0 tag still marks the end.
        if (impl.Status != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1,stream);
        _cx.PutObject(impl.Status, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0,stream);
    }
    
    public void Bind(object obj)
    {}
    
    public void Unbind(object obj)
    {}
    
    public void Call(object obj,int methodid,byte[] r,ref int pos,Base.ResultCallback<byte[]> cb_result)
    {
        var impl = (Zalsabex.Broker.Api.BackupDestination)obj;
        switch(methodid){
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
        }
    }
}
