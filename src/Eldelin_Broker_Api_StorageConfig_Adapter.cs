/*
 * Converts Eldelin.Broker.Api.StorageConfig objects for remoting. Serialize writes its Location
 * through the shared context, its ignore patterns as a length-prefixed list, and its flags and
 * delay as tagged values, ending with tag 0. Create and Populate hand ids and property bytes to
 * the matching proxy, and Call handles no methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eldelin.Broker.Remoting;

/// <summary>
/// Remoting adapter for Eldelin.Broker.Api.StorageConfig
/// </summary>
public class Eldelin_Broker_Api_StorageConfig_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_StorageConfig_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_StorageConfig_Proxy(_cx, oid);
    }

    public void Populate(
        PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var inst = (Eldelin_Broker_Api_StorageConfig_Proxy) obj;
        inst.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var inst = (Eldelin.Broker.Api.StorageConfig) obj;
        if (inst.Location != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(inst.Location, stream, false);
        }
        if (inst.IgnorePatterns != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            // BeginLengthPrefix returns a position that EndLengthPrefix takes back, so the two
            // calls have to stay paired around the whole list.
            var len_pos = RemotingUtils.BeginLengthPrefix(stream);
            // The count comes before the strings. An empty list still writes tag 2 and a count of
            // 0, since only null skips it. Both casts throw InvalidCastException if IgnorePatterns
            // does not implement the generic string collection interfaces.
            RemotingUtils.WriteInteger(((ICollection<string>) inst.IgnorePatterns).Count, stream);
            foreach (var item in (IEnumerable<string>) inst.IgnorePatterns)  {
                RemotingUtils.WriteString(item, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, len_pos);
        }
        if (inst.IgnoreItunes) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(inst.IgnoreItunes, stream);
        }
        if (inst.IgnorePlaylists) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(inst.IgnorePlaylists, stream);
        }
        // A delay of 0 is omitted, so zero and an absent tag look the same on the wire.
        if (inst.RescanDelay != 0) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(inst.RescanDelay, stream);
        }
        if (inst.RespectBgWorkSchedule) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteBoolean(inst.RespectBgWorkSchedule, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }
    
    public void Unbind(object obj)
    {
    }
    
    public void Call(
       object obj, int methodid,
       byte[] r, ref int pos,
       Base.ResultCallback<byte[]> cb_result)
    {
        var inst = (Eldelin.Broker.Api.StorageConfig) obj;
        switch (methodid) {
    }

        // Every methodid reaches this throw because the switch is empty.
        throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
