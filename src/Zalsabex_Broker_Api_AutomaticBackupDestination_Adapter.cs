/*
 * Connects the automatic backup destination type to the remoting layer. Create wraps an object id
 * and the shared context in a client proxy, Populate hands incoming property bytes to that proxy,
 * and Serialize writes the real object's fields as numbered tags ending with a zero tag. Nested
 * Location and Status values are written through the same context's PutObject. Bind and Unbind do
 * nothing, and Call accepts no method ids.
 */
using System;
using System.IO;

/// <summary>
/// Adapter for automatic backup destinations. Any method id is rejected.
/// </summary>
public class Zalsabex_Broker_Api_AutomaticBackupDestination_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// One context serves every proxy this adapter builds and every nested object it writes.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Zalsabex_Broker_Api_AutomaticBackupDestination_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AutomaticBackupDestination_Proxy(_cx, oid);
    }
    
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The proxy reads its properties from r and moves pos past what it consumed.
        var impl = (Eldelin_Broker_Api_AutomaticBackupDestination_Proxy)obj;
        impl.Populate(props, initial, r, ref pos);
    }
    
    /// <summary>
    /// The integer fields are skipped when they are zero. Readers therefore cannot tell zero from
    /// absent, and must default a missing tag to 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var impl = (Zalsabex.Broker.Api.AutomaticBackupDestination)obj;
        if (impl.SecondsAfterMidnightUtc != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1,stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(impl.SecondsAfterMidnightUtc,stream);
        }
        if (impl.SecondsAfterMidnightLocal != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2,stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(impl.SecondsAfterMidnightLocal,stream);
        }
        if (impl.SecondsBetweenBackups != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3,stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(impl.SecondsBetweenBackups,stream);
        }
        if (impl.NumberOfBackupsKept != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4,stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(impl.NumberOfBackupsKept,stream);
        }
        // The object fields follow the integers at tags 5 and 6, and are skipped when null.
        if (impl.Location != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5,stream);
        _cx.PutObject(impl.Location, stream, false);
        }
        // Casting to BackupDestination reaches the inherited Status property.
        if (((Zalsabex.Broker.Api.BackupDestination)impl).Status != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6,stream);
        _cx.PutObject(((Zalsabex.Broker.Api.BackupDestination)impl).Status, stream, false);
        }
        // The zero tag must stay last, after every field, because it ends the record.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0,stream);
    }
    
    /// <summary>
    /// Nothing is tracked per object, so binding and unbinding need no work.
    /// </summary>
    public void Bind(object obj)
    {}
    
    public void Unbind(object obj)
    {}
    
    public void Call(object obj,int methodid,byte[] r,ref int pos,Base.ResultCallback<byte[]> cb_result)
    {
        // The cast runs before the switch, so an object of the wrong type fails with a cast error
        // rather than the missing-method one.
        var impl = (Zalsabex.Broker.Api.AutomaticBackupDestination)obj;
        switch(methodid){
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
        }
    }
}
