/*
 * Converts a LibraryMaintenance request, which holds three clean-up flags, to and from the
 * broker's tagged binary record. Serialize writes a flag only when it is true, as its field id and
 * the boolean, and ends with id 0. Populate assigns each flag it reads and skips other ids through
 * their mappings.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_LibraryMaintenance_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_LibraryMaintenance_Adapter(IRemotingContext cx) { _cx = cx; }


    public object Create(long oid)
    {
        return new LibraryMaintenance();
    }

    /// <summary>
    /// Flags absent from the record are left as they are on obj; for a fresh instance from Create,
    /// that is its constructed value.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var instance = (LibraryMaintenance)obj;

        while (true)
        {
            var fid = RemotingUtils.ReadFlexInt(r, ref pos);
            if (fid == 0) break;

            var m = props[fid];
            switch (m.LocalId)
            {
                case 1:
                    instance.CleanUpDeletedTracks = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 2:
                    instance.CleanUpUnconfiguredStorageTracks = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 3:
                    instance.CleanUpDisabledStorageTracks = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                default:
                    m.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Example: with only CleanUpDisabledStorageTracks set, the record is id 3, the value true,
    /// then the terminating 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var instance = (LibraryMaintenance)obj;
        if (instance.CleanUpDeletedTracks) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(instance.CleanUpDeletedTracks, stream);
        }
        if (instance.CleanUpUnconfiguredStorageTracks) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(instance.CleanUpUnconfiguredStorageTracks, stream);
        }
        if (instance.CleanUpDisabledStorageTracks) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(instance.CleanUpDisabledStorageTracks, stream);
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
    /// Calls are refused with Status.NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
