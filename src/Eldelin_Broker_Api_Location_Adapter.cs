/*
 * Converts Eldelin.Broker.Api.Location objects for remoting. Serialize writes up to 22 tagged
 * properties, skipping any that hold their default (empty Guid, zero enum, false or null), and
 * closes with tag 0. Nested ImportInfo and Config objects are written through the shared
 * IRemotingContext, which Create also hands to each new proxy. Populate leaves property decoding
 * to the proxy, and Call exposes no methods.
 */
using System;
using System.IO;
using Eldelin.Broker.Remoting;

/// <summary>
/// Remoting adapter for Eldelin.Broker.Api.Location
/// </summary>
public class Eldelin_Broker_Api_Location_Adapter : ITypeAdapter
{
    /// <summary>
    /// Used by Create, which passes it to each new proxy, and by Serialize for nested objects.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Location_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Location_Proxy(_cx, oid);
    }

    public void Populate(
        PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var inst = (Eldelin_Broker_Api_Location_Proxy) obj;
        inst.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var inst = (Eldelin.Broker.Api.Location) obj;
        // Guid.Empty counts as unset, so a location with no id writes no tag 1.
        if (inst.LocationId != Guid.Empty) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteGuid(inst.LocationId, stream);
        }
        // Category and Type are enums sent as their integer values. An enum whose value is 0 is
        // never written, so on the wire it cannot be told apart from an absent tag.
        if ((int) inst.Category != 0) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger((int) inst.Category, stream);
        }
        if ((int) inst.Type != 0) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger((int) inst.Type, stream);
        }
        // Booleans follow the same rule: only true is written, so every flag present on the wire
        // carries true. A location that is online, enabled and scanning writes tags 4, 9 and 17,
        // each followed by true.
        if (inst.IsOnline) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(inst.IsOnline, stream);
        }
        if (inst.Name != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(inst.Name, stream);
        }
        if (inst.DisplayName != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(inst.DisplayName, stream);
        }
        if (inst.FocusDisplayName != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(inst.FocusDisplayName, stream);
        }
        if (inst.OfflineReason != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(inst.OfflineReason, stream);
        }
        if (inst.IsEnabled) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(inst.IsEnabled, stream);
        }
        if (inst.SupportsRemove) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(inst.SupportsRemove, stream);
        }
        if (inst.SupportsEnableDisable) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(inst.SupportsEnableDisable, stream);
        }
        if (inst.SupportsForceScan) {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(inst.SupportsForceScan, stream);
        }
        if (inst.SupportsImport) {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteBoolean(inst.SupportsImport, stream);
        }
        if (inst.SupportsRealTimeWatching) {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteBoolean(inst.SupportsRealTimeWatching, stream);
        }
        if (inst.SupportsLocationEdit) {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteBoolean(inst.SupportsLocationEdit, stream);
        }
        if (inst.SupportsOptionsEdit) {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteBoolean(inst.SupportsOptionsEdit, stream);
        }
        if (inst.IsScanning) {
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteBoolean(inst.IsScanning, stream);
        }
        // Nullable counts and times are written only when they have a value. A count of 0 is still
        // written, unlike the zero enums above.
        if (inst.ScannedFileCount != null) {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteOptionalInteger(inst.ScannedFileCount, stream);
        }
        if (inst.LastScanTime != null) {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteOptionalDateTime(inst.LastScanTime, stream);
        }
        if (inst.MusicFileCount != null) {
            RemotingUtils.WriteFlexInt(20, stream);
            RemotingUtils.WriteOptionalInteger(inst.MusicFileCount, stream);
        }
        if (inst.ImportInfo != null) {
            RemotingUtils.WriteFlexInt(21, stream);
            // ImportInfo and Config are nested objects, so they are written through the context
            // rather than field by field here.
            _cx.PutObject(inst.ImportInfo, stream, false);
        }
        if (inst.Config != null) {
            RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(inst.Config, stream, false);
        }
        // Tag 0 closes the record after whichever tags were written.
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
        var inst = (Eldelin.Broker.Api.Location) obj;
        switch (methodid) {
    }

        // No method ids are handled, so every call ends in this exception.
        throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
