/*
 * Moves AudezePresetsItem objects between code and the remoting byte stream. Serialize writes each
 * set field as a tag number from 1 to 7, then its value, and ends with tag 0. Call reads one
 * argument from the request bytes at pos and forwards it to the matching setter. It then turns the
 * setter's result into a byte-array callback. Create and Populate work through the item's proxy
 * type.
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

public class Eldelin_Broker_Api_AudezePresetsItem_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AudezePresetsItem_Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_AudezePresetsItem_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // obj must be the proxy made by Create, or this cast fails.
        var h = (Eldelin_Broker_Api_AudezePresetsItem_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var h = (Eldelin.Broker.Api.AudezePresetsItem)obj;
        // A field that holds its default (false, null or 0) is left out entirely. For example, a
        // Mix of 0.0 produces no tag 5.
        if (h.SupportsPreset) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteBoolean(h.SupportsPreset, stream); }
        // Nested objects are written through the context's PutObject, not inline by this adapter.
        if (h.SupportedPresets != null) { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(h.SupportedPresets, stream, false); }
        if (h.Preset != null) { RemotingUtils.WriteFlexInt(3, stream); _cx.PutObject(h.Preset, stream, false); }
        if (h.SupportsMix) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteBoolean(h.SupportsMix, stream); }
        if (h.Mix != 0) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteDouble(h.Mix, stream); }
        if (h.SupportsFilterType) { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteBoolean(h.SupportsFilterType, stream); }
        if (h.FilterType != null) { RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteString(h.FilterType, stream); }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var m = (Eldelin.Broker.Api.AudezePresetsItem)obj;
        switch (methodid)
        {
        // Method ids 415, 416 and 417 select SetPreset, SetMix and SetFilterType. Each reads its
        // single argument from r, and pos moves past it.
        case 415:            var i0 = (Eldelin.Broker.Api.AudezePreset)_cx.GetObject(r, ref pos);
 // On success the caller gets an empty byte payload. On failure the setter's failure result is
 // wrapped and passed on.
 m.SetPreset(i0, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;
        case 416:            var i1 = RemotingUtils.ReadDouble(r, ref pos);
 m.SetMix(i1, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;
        case 417:            var i2 = RemotingUtils.ReadString(r, ref pos);
 // Any other id throws MissingMethodException naming the id; for example, 418 gives "unknown
 // method id: 418".
 m.SetFilterType(i2, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;        default:
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
