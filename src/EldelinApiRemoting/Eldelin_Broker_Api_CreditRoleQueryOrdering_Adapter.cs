/*
 * Encodes and decodes CreditRoleQueryOrdering values for the remoting layer as keyed fields closed
 * by a zero key. Two enum fields travel as plain integers and are left out when they are zero. The
 * Performers list is written as a length-prefixed block that holds a count and then each performer
 * as a nested object, written through the remoting context. Populate walks keys through the props
 * table and skips fields whose local id it does not handle, so the read position stays aligned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_CreditRoleQueryOrdering_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_CreditRoleQueryOrdering_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new CreditRoleQueryOrdering();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var ordering = (CreditRoleQueryOrdering)obj;
        int key;

        while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var mapping = props[key];

            switch (mapping.LocalId)
            {
                case 1:
                    ordering.Ordering = (CreditRoleOrdering)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 2:
                    ordering.Direction = (OrderingDirection)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 3:
                    // This first integer is read and discarded. It fills the slot that Serialize
                    // reserves with BeginLengthPrefix, and the element count follows it.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var count = RemotingUtils.ReadInteger(r, ref pos);
                    // A count of 0 on the wire gives an empty list here, not null, so null and
                    // empty stay distinct.
                    ordering.Performers = new List<PerformerLite>(count);
                    for (var i = 0; i < count; i++)
                    {
                        var performer = (PerformerLite)_cx.GetObject(r, ref pos);
                        ordering.Performers.Add(performer);
                    }
                    break;
                default:
                    mapping.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var ordering = (CreditRoleQueryOrdering)obj;

        if (ordering.Ordering != 0)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)ordering.Ordering, stream);
        }
        if (ordering.Direction != 0)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger((int)ordering.Direction, stream);
        }
        if (ordering.Performers != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            // The length prefix is opened before the count and closed after the last performer, so
            // the block covers the count plus all nested objects.
            var lengthPosition = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(ordering.Performers.Count, stream);
            foreach (var performer in ordering.Performers)
            {
                _cx.PutObject(performer, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, lengthPosition);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result.Invoke((Result<byte[]>)Status.NotSupported);
    }
}
