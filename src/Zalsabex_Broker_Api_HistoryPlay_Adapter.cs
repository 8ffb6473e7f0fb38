/*
 * Adapts HistoryPlay to the remoting wire format. Create and Populate handle proxies for remote
 * ids, Serialize writes the non-default properties as tags 1 to 9 and ends with tag 0, and Call
 * accepts no method ids at all.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;

public class Zalsabex_Broker_Api_HistoryPlay_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Zalsabex_Broker_Api_HistoryPlay_Adapter(IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Each call returns a new proxy tied to this adapter's context.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_HistoryPlay_Proxy(_cx, oid);
    }
    /// <summary>
    /// Delegates to the proxy; pos is passed by reference so the proxy's reads advance the caller's
    /// position.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_HistoryPlay_Proxy x = (Eldelin_Broker_Api_HistoryPlay_Proxy) obj;
        x.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Skips SecondsPlayed when it is 0, Time when it equals default(DateTime), which is
    /// DateTime.MinValue, and each bool when it is false. Example: a play with Track set, 30
    /// seconds played and everything else default writes tag 1 with the track object, tag 2 with
    /// 30, and then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        global::Zalsabex.Broker.Api.HistoryPlay x = (global::Zalsabex.Broker.Api.HistoryPlay) obj;
        if (x.Track != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(x.Track, stream, false);
        }
        if (x.SecondsPlayed != default(int)) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(x.SecondsPlayed, stream);
        }
        if (x.Time != default(DateTime)) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteDateTime(x.Time, stream);
        }
        if (x.IsFromSwim != default(bool)) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(x.IsFromSwim, stream);
        }
        if (x.IsFromMix != default(bool)) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(x.IsFromMix, stream);
        }
        // Tags 6 to 9 are read through the HistoryPlayBase cast; a BrokerId equal to Guid.Empty
        // and a HistoryPlayId of 0 are not written.
        if (((global::Zalsabex.Broker.Api.HistoryPlayBase)x).BrokerId != default(Guid)) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteGuid(((global::Zalsabex.Broker.Api.HistoryPlayBase)x).BrokerId, stream);
        }
        if (((global::Zalsabex.Broker.Api.HistoryPlayBase)x).HistoryPlayId != default(long)) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteLong(((global::Zalsabex.Broker.Api.HistoryPlayBase)x).HistoryPlayId, stream);
        }
        if (((global::Zalsabex.Broker.Api.HistoryPlayBase)x).Broker != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(((global::Zalsabex.Broker.Api.HistoryPlayBase)x).Broker, stream, false);
        }
        if (((global::Zalsabex.Broker.Api.HistoryPlayBase)x).TrackBase != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(((global::Zalsabex.Broker.Api.HistoryPlayBase)x).TrackBase, stream, false);
        }
        // Tag 0 terminates the record.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// The cast runs before dispatch, so an object that is not a HistoryPlay throws
    /// InvalidCastException; otherwise every method id reaches default and throws
    /// MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        global::Zalsabex.Broker.Api.HistoryPlay x = (global::Zalsabex.Broker.Api.HistoryPlay) obj;
        switch (methodid) {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
