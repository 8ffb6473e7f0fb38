/*
 * Converts a SyncTrackSpec, which holds two longs and a DateTime, to and from the remoting layer's
 * tagged binary form. Serialize writes only non-default fields followed by a 0 terminator, and
 * Populate reads id/value pairs until that terminator.
 */
using System;
using System.Linq;
using System.IO;


using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker.Api;

using Base;


public class Eldelin_Broker_Api_SyncTrackSpec_Adapter:ITypeAdapter
{
    IRemotingContext _cx;

    public Eldelin_Broker_Api_SyncTrackSpec_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.SyncTrackSpec();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.SyncTrackSpec _obj = (Zalsabex.Broker.Api.SyncTrackSpec)obj;

        int pid;
        // Each wire id indexes props and the case runs on its LocalId; properties with other local
        // ids are passed over by the mapping's Skip.
        while ((pid = RemotingUtils.ReadFlexInt(r,ref pos)) != 0)
        {
            var p = props[pid];
            switch (p.LocalId)
            {
            case 1:
                _obj.TrackId = RemotingUtils.ReadLong(r,ref pos);
                break;
            case 2:
                _obj.Timestamp = RemotingUtils.ReadLong(r,ref pos);
                break;
            case 3:
                _obj.SyncTimestamp = RemotingUtils.ReadDateTime(r,ref pos);
                break;
            default:
                p.Skip(r,ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.SyncTrackSpec _obj = (Zalsabex.Broker.Api.SyncTrackSpec)obj;

        // A zero TrackId or Timestamp and a default DateTime are not written, so after Populate
        // those fields keep the receiving object's values.
        if (_obj.TrackId != 0)
        {
            RemotingUtils.WriteFlexInt(1,stream);
            RemotingUtils.WriteLong(_obj.TrackId,stream);
        }
        if (_obj.Timestamp != 0)
        {
            RemotingUtils.WriteFlexInt(2,stream);
            RemotingUtils.WriteLong(_obj.Timestamp,stream);
        }
        if (_obj.SyncTimestamp != default(System.DateTime))
        {
            RemotingUtils.WriteFlexInt(3,stream);
            RemotingUtils.WriteDateTime(_obj.SyncTimestamp,stream);
        }
        // Terminator that ends Populate's loop.
        RemotingUtils.WriteFlexInt(0,stream);
    }

    public void Bind(object obj)
    {
        // no-op
    }

    public void Unbind(object obj)
    {
        // no-op
    }

    /// <summary>
    /// The callback runs before Call returns, so callers receive NotSupported synchronously.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // no methods to call

        cb_result(Status.NotSupported);
    }
}
