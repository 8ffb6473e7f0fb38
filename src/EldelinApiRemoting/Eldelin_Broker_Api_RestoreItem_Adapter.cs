/*
 * Converts RestoreItem objects, which hold descriptive strings and two DateTime values, to and
 * from the remoting format of id/value pairs ended by a zero id. Serialize leaves out null strings
 * and dates equal to default(DateTime). Populate maps each incoming id through props to a local id
 * and sets only the fields whose ids arrive. Call always answers NotSupported, and Bind and Unbind
 * do nothing.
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
public class Eldelin_Broker_Api_RestoreItem_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_RestoreItem_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid) { return new Zalsabex.Broker.Api.RestoreItem(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.RestoreItem h = (Zalsabex.Broker.Api.RestoreItem)obj;

        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[propid];
            // DeserializeProperties()
            switch (p.LocalId)
            {
                case 1: h.MachineName = RemotingUtils.ReadString(r, ref pos); break;
                case 2: h.MachineId = RemotingUtils.ReadString(r, ref pos); break;
                case 3: h.BackupName = RemotingUtils.ReadString(r, ref pos); break;
                // Date and DateUtc use the same ReadDateTime and WriteDateTime pair, and this
                // adapter does no conversion between them.
                case 4: h.Date = RemotingUtils.ReadDateTime(r, ref pos); break;
                case 5: h.DateUtc = RemotingUtils.ReadDateTime(r, ref pos); break;
                case 6: h.Description = RemotingUtils.ReadString(r, ref pos); break;
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.RestoreItem h = (Zalsabex.Broker.Api.RestoreItem)obj;
        // SerializeProperties()
        if(h.MachineName != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.MachineName, stream); 
        }
        if(h.MachineId != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(h.MachineId, stream); 
        }
        if(h.BackupName != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(h.BackupName, stream); 
        }
        if(h.Date != default(System.DateTime))
        {
            // A DateTime equal to default(DateTime) is not sent, so when id 4 or 5 is missing the
            // reader keeps the value the object already has.
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteDateTime(h.Date, stream); 
        }
        if(h.DateUtc != default(System.DateTime))
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteDateTime(h.DateUtc, stream); 
        }
        if(h.Description != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(h.Description, stream); 
        }
        // The closing zero id is written even when every field was skipped, so an all-default item
        // goes out as the zero id alone.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
