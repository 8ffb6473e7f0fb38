/*
 * Converts AutomaticBackupDestinationConfig objects to and from the remoting byte format, which is
 * a run of property-id/value pairs closed by a zero id. Serialize writes ids 1 to 4 for the three
 * schedule integers and the Location entry. Populate maps each incoming id through the props table
 * to a local id and sets the matching field, and ids it does not know go to the mapping's Skip.
 * The nested FileSystemEntry travels through the shared IRemotingContext in both directions. The
 * type has no remote methods: Bind and Unbind do nothing and Call reports NotSupported.
 */
using Base;
using System;
using System.IO;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex;
// EmitClientAdapterClass()
public class Eldelin_Broker_Api_AutomaticBackupDestinationConfig_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_AutomaticBackupDestinationConfig_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid) { return new Zalsabex.Broker.Api.AutomaticBackupDestinationConfig(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.AutomaticBackupDestinationConfig h = (Zalsabex.Broker.Api.AutomaticBackupDestinationConfig)obj;

        int propid;
        // Id 0 ends the property list, so no property may use it. A field whose id never arrives
        // keeps the value it had when Create made the object.
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[propid];
            // DeserializeProperties()
            switch (p.LocalId)
            {
                case 1: h.SecondsAfterMidnightUtc = RemotingUtils.ReadInteger(r, ref pos); break;
                case 2: h.SecondsBetweenBackups = RemotingUtils.ReadInteger(r, ref pos); break;
                case 3: h.NumberOfBackupsKept = RemotingUtils.ReadInteger(r, ref pos); break;
                case 4: h.Location = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject(r, ref pos); break;
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.AutomaticBackupDestinationConfig h = (Zalsabex.Broker.Api.AutomaticBackupDestinationConfig)obj;
        // SerializeProperties()
        if(h.SecondsAfterMidnightUtc != default(System.Int32))
        {
            // Zero integers are not written, so a zero reaches the reader only as an absent id.
            // The ids written here must equal the LocalId cases in Populate.
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(h.SecondsAfterMidnightUtc, stream); 
        }
        if(h.SecondsBetweenBackups != default(System.Int32))
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(h.SecondsBetweenBackups, stream); 
        }
        if(h.NumberOfBackupsKept != default(System.Int32))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(h.NumberOfBackupsKept, stream); 
        }
        if(h.Location != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.Location, stream, false); 
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
