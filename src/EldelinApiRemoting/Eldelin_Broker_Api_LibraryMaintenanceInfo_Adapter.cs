/*
 * Converts a LibraryMaintenanceInfo, which holds five integer track counts, to and from the
 * broker's tagged binary record. Serialize writes only the counts that are non-zero, each as its
 * field id then the integer, and closes with id 0. Populate reads ids until that 0, assigns the
 * matching count and skips ids it does not handle. A count of zero is never sent, so the receiver
 * keeps whatever value it already held for it.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_LibraryMaintenanceInfo_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_LibraryMaintenanceInfo_Adapter(IRemotingContext cx) { _cx = cx; }


    public object Create(long oid)
    {
        return new LibraryMaintenanceInfo();
    }

    /// <summary>
    /// Counts are plain integers with no length prefix; a LocalId that is not handled here is
    /// consumed by the mapping's Skip.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var instance = (LibraryMaintenanceInfo)obj;

        while (true)
        {
            var fid = RemotingUtils.ReadFlexInt(r, ref pos);
            if (fid == 0) break;

            var m = props[fid];
            switch (m.LocalId)
            {
                case 1:
                    instance.AvailableTrackCount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 2:
                    instance.TotalTrackCount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 3:
                    instance.DeletedTrackCount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 4:
                    instance.UnconfiguredStorageTrackCount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 5:
                    instance.DisabledStorageTrackCount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    m.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var instance = (LibraryMaintenanceInfo)obj;
        // Example: with counts 120, 130, 10, 0 and 0, ids 1, 2 and 3 are written with their
        // values, followed by the terminating 0.
        if (instance.AvailableTrackCount != default(Int32)) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(instance.AvailableTrackCount, stream);
        }
        if (instance.TotalTrackCount != default(Int32)) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(instance.TotalTrackCount, stream);
        }
        if (instance.DeletedTrackCount != default(Int32)) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(instance.DeletedTrackCount, stream);
        }
        if (instance.UnconfiguredStorageTrackCount != default(Int32)) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(instance.UnconfiguredStorageTrackCount, stream);
        }
        if (instance.DisabledStorageTrackCount != default(Int32)) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(instance.DisabledStorageTrackCount, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// No methods are callable; each request gets Status.NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
