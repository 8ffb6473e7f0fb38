/*
 * Moves PEQGain objects between code and the remoting stream. Serialize writes gain and channels
 * as tagged fields ended by tag 0. Call handles the single remote setter, SetGainDb, by reading a
 * double from the request bytes. Create and Populate route through the PEQGain proxy.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Base;
using Base.Http;
using Base.Json;
using Base.Fs;
using Base.ProtoBuf;
using Base.Platform.Foundation.Data;
using Base.Code;
using Base.Platform.Foundation.Science;
using Base.Time;
using Base.Data.Core;
using Base;
using Base.RemoteCall;
using Base.Security;
using Handshake = Base.RemoteCall.Handshake;
using ResultCallback = Base.ResultCallback;
using Eldelin.Broker.Remoting;

public class Eldelin_Broker_Api_PEQGain_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PEQGain_Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Each object id gets a new proxy bound to this adapter's context.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_PEQGain_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_PEQGain_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var h = (Eldelin.Broker.Api.PEQGain)obj;
        // A gain of exactly 0 dB writes nothing. In the output, a zero gain therefore looks the
        // same as one that was never set.
        if (h.GainDb != 0) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteDouble(h.GainDb, stream); }
        if (h.Channels != null) { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(h.Channels, stream, false); }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var m = (Eldelin.Broker.Api.PEQGain)obj;
        switch (methodid)
        {
        // Id 414 is the only accepted method. The double is read at pos, which moves past it, and
        // the setter's success is reported as empty bytes.
        case 414:            var i0 = RemotingUtils.ReadDouble(r, ref pos);
 m.SetGainDb(i0, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;        default:
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
