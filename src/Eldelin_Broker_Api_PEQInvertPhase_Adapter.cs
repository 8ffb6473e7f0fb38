/*
 * Moves PEQInvertPhase objects between code and the remoting stream. Serialize writes only the
 * Channels object, as tag 1 through the context's PutObject, then tag 0. Create and Populate go
 * through the matching proxy. Call has no methods to dispatch, so any id throws
 * MissingMethodException.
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

public class Eldelin_Broker_Api_PEQInvertPhase_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PEQInvertPhase_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_PEQInvertPhase_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The object must be a proxy from Create. pos is passed by ref, so the proxy's reads carry
        // back to the caller.
        var h = (Eldelin_Broker_Api_PEQInvertPhase_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var h = (Eldelin.Broker.Api.PEQInvertPhase)obj;
        // With null Channels the output is only the closing 0 tag.
        if (h.Channels != null) { RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(h.Channels, stream, false); }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// Binding and unbinding need no work for this type, so both are empty.
    /// </summary>
    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var m = (Eldelin.Broker.Api.PEQInvertPhase)obj;
        switch (methodid)
        {
            default:
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
