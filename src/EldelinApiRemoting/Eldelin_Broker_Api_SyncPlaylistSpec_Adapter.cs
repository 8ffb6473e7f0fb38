/*
 * Converts a SyncPlaylistSpec to and from the remoting layer's tagged binary form. Serialize emits
 * an id and value for each non-default property and ends with 0. Populate reads pairs until that
 * 0, resolves each id through the props table and skips ids it does not handle. TrackIds travels
 * as a length-prefixed list of longs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker.Api;

using Base;


public class Eldelin_Broker_Api_SyncPlaylistSpec_Adapter:ITypeAdapter
{
    IRemotingContext _cx;

    public Eldelin_Broker_Api_SyncPlaylistSpec_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Ignores oid and returns a blank spec for Populate to fill.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.SyncPlaylistSpec();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.SyncPlaylistSpec _obj = (Zalsabex.Broker.Api.SyncPlaylistSpec)obj;

        int pid;
        // Ids are looked up in props and dispatched on LocalId, so the sender's numbering may
        // differ. Entries whose LocalId has no case are passed over by the mapping's own Skip.
        while ((pid = RemotingUtils.ReadFlexInt(r,ref pos)) != 0)
        {
            var p = props[pid];
            switch (p.LocalId)
            {
            case 1:
                _obj.PlaylistId = RemotingUtils.ReadSooid(r,ref pos);
                break;
            case 2:
                _obj.Name = RemotingUtils.ReadString(r,ref pos);
                break;
            case 3:
                _obj.Description = RemotingUtils.ReadString(r,ref pos);
                break;
            case 4:
                _obj.Timestamp = RemotingUtils.ReadLong(r,ref pos);
                break;
            case 5:
                {
                    // Reads the value linked to Serialize's length prefix, then the element count;
                    // a count of 3 reads three longs in order.
                    var adjpref = RemotingUtils.ReadInteger(r,ref pos);
                    int n_36 = RemotingUtils.ReadInteger(r,ref pos);
                    // A list read from the wire replaces any list the object already held rather
                    // than appending to it.
                    _obj.TrackIds = new List<long>(InitialCapacity(n_36, r, pos));
                    for (int i=0; i<n_36; i++)
                    {
                        long v_37 = RemotingUtils.ReadLong(r,ref pos);
                        _obj.TrackIds.Add(v_37);
                    }
                }
                break;
            default:
                p.Skip(r,ref pos);
                break;
            }
        }
    }

    /// <summary>
    /// Clamps the pre-allocation to the bytes still unread, never below zero. Count 10 with 4 bytes
    /// left gives capacity 4, and the list grows past that as elements are added.
    /// </summary>
    private static int InitialCapacity(int count, byte[] r, int pos)
    {
        return Math.Max(0, Math.Min(count, r.Length - pos));
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.SyncPlaylistSpec _obj = (Zalsabex.Broker.Api.SyncPlaylistSpec)obj;

        // Compared against the type's default value; an unset PlaylistId is not sent, so the
        // receiver keeps its own value.
        if (_obj.PlaylistId != default(System.Sooid))
        {
            RemotingUtils.WriteFlexInt(1,stream);
            RemotingUtils.WriteSooid(_obj.PlaylistId,stream);
        }
        if (_obj.Name != null)
        {
            RemotingUtils.WriteFlexInt(2,stream);
            RemotingUtils.WriteString(_obj.Name,stream);
        }
        if (_obj.Description != null)
        {
            RemotingUtils.WriteFlexInt(3,stream);
            RemotingUtils.WriteString(_obj.Description,stream);
        }
        if (_obj.Timestamp != 0)
        {
            RemotingUtils.WriteFlexInt(4,stream);
            RemotingUtils.WriteLong(_obj.Timestamp,stream);
        }
        // Null lists are omitted, but an empty list still writes a count of 0, so the receiver
        // gets an empty list rather than null.
        if (_obj.TrackIds != null)
        {
            RemotingUtils.WriteFlexInt(5,stream);
            int b_38 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(_obj.TrackIds.Count,stream);
            foreach (long i_39 in _obj.TrackIds)
            {
                RemotingUtils.WriteLong(i_39,stream);
            }
            RemotingUtils.EndLengthPrefix(stream,b_38);
        }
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

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // no methods to call

        cb_result(Status.NotSupported);
    }
}
