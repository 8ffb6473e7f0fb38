/*
 * Adapts ImmediateBackupDestination objects for remoting in the same shape as the backup
 * destination adapter. Its Serialize writes two tagged fields, Location as tag 1 and the inherited
 * Status as tag 2, skipping each one that is null, then writes a closing 0 tag. No remote methods
 * are dispatched, and Call throws for any id.
 */
using System;
using System.IO;

public class Zalsabex_Broker_Api_ImmediateBackupDestination_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Zalsabex_Broker_Api_ImmediateBackupDestination_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ImmediateBackupDestination_Proxy(_cx, oid);
    }
    
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var impl = (Eldelin_Broker_Api_ImmediateBackupDestination_Proxy)obj;
        impl.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var impl = (Zalsabex.Broker.Api.ImmediateBackupDestination)obj;
        if (impl.Location != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1,stream);
        _cx.PutObject(impl.Location, stream, false);
        }
        // Status is declared on BackupDestination, so it is read through that type. Tag numbers
        // here belong to ImmediateBackupDestination, so Status is written as 2, while the base
        // adapter writes it as 1.
        if (((Zalsabex.Broker.Api.BackupDestination)impl).Status != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2,stream);
        _cx.PutObject(((Zalsabex.Broker.Api.BackupDestination)impl).Status, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0,stream);
    }
    
    public void Bind(object obj)
    {}
    
    public void Unbind(object obj)
    {}
    
    public void Call(object obj,int methodid,byte[] r,ref int pos,Base.ResultCallback<byte[]> cb_result)
    {
        var impl = (Zalsabex.Broker.Api.ImmediateBackupDestination)obj;
        switch(methodid){
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
        }
    }
}
