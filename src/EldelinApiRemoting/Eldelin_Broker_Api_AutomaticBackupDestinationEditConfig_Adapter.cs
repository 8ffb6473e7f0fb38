/*
 * Converts AutomaticBackupDestinationEditConfig objects to and from the remoting format of
 * id/value pairs ended by a zero id. Its three integers are nullable, and it adds a HasLocation
 * flag next to Location. Serialize writes a property only when it is non-null or true. Populate
 * maps each incoming id through props to a local id, reads the optional integers and the flag, and
 * fetches Location through the IRemotingContext. Call always answers NotSupported, and Bind and
 * Unbind do nothing.
 */
using Base;
using System.IO;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex;
// EmitClientAdapterClass()
public class Eldelin_Broker_Api_AutomaticBackupDestinationEditConfig_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_AutomaticBackupDestinationEditConfig_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid) { return new Zalsabex.Broker.Api.AutomaticBackupDestinationEditConfig(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.AutomaticBackupDestinationEditConfig h = (Zalsabex.Broker.Api.AutomaticBackupDestinationEditConfig)obj;

        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id indexes props directly, so an id past the end of the array throws
            // IndexOutOfRangeException instead of reaching the default Skip.
            PropertyMapping p = props[propid];
            // DeserializeProperties()
            switch (p.LocalId)
            {
                case 1: h.SecondsAfterMidnightUtc = RemotingUtils.ReadOptionalInteger(r, ref pos); break;
                case 2: h.SecondsBetweenBackups = RemotingUtils.ReadOptionalInteger(r, ref pos); break;
                case 3: h.NumberOfBackupsKept = RemotingUtils.ReadOptionalInteger(r, ref pos); break;
                case 4: h.HasLocation = RemotingUtils.ReadBoolean(r, ref pos); break;
                case 5: h.Location = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject(r, ref pos); break;
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.AutomaticBackupDestinationEditConfig h = (Zalsabex.Broker.Api.AutomaticBackupDestinationEditConfig)obj;
        // SerializeProperties()
        if(h.SecondsAfterMidnightUtc != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalInteger(h.SecondsAfterMidnightUtc, stream); 
        }
        if(h.SecondsBetweenBackups != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalInteger(h.SecondsBetweenBackups, stream); 
        }
        if(h.NumberOfBackupsKept != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalInteger(h.NumberOfBackupsKept, stream); 
        }
        // HasLocation is sent apart from Location. With HasLocation true and Location null, id 4
        // is written and id 5 is not, so the reader gets the flag without an entry.
        if(h.HasLocation)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(h.HasLocation, stream); 
        }
        if(h.Location != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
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
