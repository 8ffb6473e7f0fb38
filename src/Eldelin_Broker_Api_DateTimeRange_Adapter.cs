/*
 * Reads and writes a DateTimeRange as a sequence of tagged fields. Tag 1 holds Start, tag 2 holds
 * End, and tag 0 ends the record. Populate and Serialize follow the same tag-then-value layout
 * that the other adapters use.
 */
using System;
using System.IO;

using Base;
using Zalsabex.Broker.Remoting;

// Eldelin.Broker.Api.DateTimeRange
// Eldelin.Broker.Api.DateTimeRange

public class Eldelin_Broker_Api_DateTimeRange_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DateTimeRange_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin.Broker.Api.DateTimeRange();
    }

    /// <summary>
    /// The loop stops at tag 0, and ids with no case are skipped through their mapping. An endpoint
    /// that is absent from the record stays at its current value.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin.Broker.Api.DateTimeRange v = (Eldelin.Broker.Api.DateTimeRange)obj;
        int key;
        while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[key];
            switch (p.LocalId) {
            case 1:
                v.Start = RemotingUtils.ReadDateTime(r, ref pos);
                break;
            case 2:
                v.End = RemotingUtils.ReadDateTime(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream) {
        Eldelin.Broker.Api.DateTimeRange x = (Eldelin.Broker.Api.DateTimeRange)obj;
        // An endpoint equal to default(DateTime) is omitted. A range with only End set is
        // therefore written as tag 2, its value, then 0.
        if (x.Start != default(DateTime)) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteDateTime(x.Start, stream);
        }
        if (x.End != default(DateTime)) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteDateTime(x.End, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// This type exposes no callable methods, so every call reports NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
