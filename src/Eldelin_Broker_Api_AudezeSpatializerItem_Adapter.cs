/*
 * Connects the spatializer settings object to the remoting layer. Create makes a proxy for an
 * object id, and Populate later fills that proxy from received bytes by handing off to it.
 * Serialize writes the live object's fields as tagged values and ends with tag 0. Call reads a
 * method id and one argument and forwards them to the matching setter, then replies through the
 * callback once that setter finishes. The shared context _cx creates proxies, writes nested
 * objects in Serialize and resolves object references in Call, while Bind and Unbind do nothing.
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

/// <summary>
/// Adapts the spatializer item. Every adjustable setting has a support flag, then default, maximum,
/// minimum and current values, in that fixed tag order.
/// </summary>
public class Eldelin_Broker_Api_AudezeSpatializerItem_Adapter : ITypeAdapter
{
    /// <summary>
    /// The remoting context is the only state the adapter holds, and every proxy it creates shares
    /// it.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AudezeSpatializerItem_Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Only the id and the context are given here; field values reach the proxy later through
    /// Populate.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_AudezeSpatializerItem_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_AudezeSpatializerItem_Proxy)obj;
        // pos is passed by reference, so the bytes the proxy consumes are already skipped when
        // control returns to the caller.
        h.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Tags run 1 to 36 without gaps. A new field needs a new number, and 0 stays reserved for the
    /// end marker.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        // The cast comes first, so an object of another type throws InvalidCastException before
        // any byte is written.
        var h = (Eldelin.Broker.Api.AudezeSpatializerItem)obj;
        // Booleans are written only when true, so the reader sees false and a missing tag the same
        // way.
        if (h.SupportsPreset) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteBoolean(h.SupportsPreset, stream); }
        // Object-valued fields are written by the context rather than inline, and a null value
        // leaves out both the tag and the value.
        if (h.SupportedPresets != null) { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(h.SupportedPresets, stream, false); }
        if (h.Preset != null) { RemotingUtils.WriteFlexInt(3, stream); _cx.PutObject(h.Preset, stream, false); }
        // The HRTF group uses tags 4 to 6, so each later group is shifted by three compared with
        // the preset list item.
        if (h.SupportsHRTF) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteBoolean(h.SupportsHRTF, stream); }
        if (h.SupportedHRTFs != null) { RemotingUtils.WriteFlexInt(5, stream); _cx.PutObject(h.SupportedHRTFs, stream, false); }
        if (h.HRTF != null) { RemotingUtils.WriteFlexInt(6, stream); _cx.PutObject(h.HRTF, stream, false); }
        // Each adjustable group takes five tags: support flag, default, maximum, minimum and
        // current. Bass gain uses 7 to 11, and each later group starts five higher: resonance
        // frequency at 12, resonance gain at 17, intertemporal distance at 22, crossfeed at 27 and
        // depth at 32 to 36.
        if (h.SupportsBassGainDb) { RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteBoolean(h.SupportsBassGainDb, stream); }
        // Zero values are never written, so a zero limit such as a minimum of 0 dB reaches the
        // reader only as an absent tag.
        if (h.DefaultBassGainDb != 0) { RemotingUtils.WriteFlexInt(8, stream); RemotingUtils.WriteDouble(h.DefaultBassGainDb, stream); }
        if (h.MaxBassGainDb != 0) { RemotingUtils.WriteFlexInt(9, stream); RemotingUtils.WriteDouble(h.MaxBassGainDb, stream); }
        if (h.MinBassGainDb != 0) { RemotingUtils.WriteFlexInt(10, stream); RemotingUtils.WriteDouble(h.MinBassGainDb, stream); }
        // The checks use double inequality, so -0.0 counts as zero and is skipped, while NaN
        // compares unequal to 0 and is written.
        if (h.BassGainDb != 0) { RemotingUtils.WriteFlexInt(11, stream); RemotingUtils.WriteDouble(h.BassGainDb, stream); }
        if (h.SupportsResonanceFrequency) { RemotingUtils.WriteFlexInt(12, stream); RemotingUtils.WriteBoolean(h.SupportsResonanceFrequency, stream); }
        if (h.DefaultResonanceFrequency != 0) { RemotingUtils.WriteFlexInt(13, stream); RemotingUtils.WriteDouble(h.DefaultResonanceFrequency, stream); }
        if (h.MaxResonanceFrequency != 0) { RemotingUtils.WriteFlexInt(14, stream); RemotingUtils.WriteDouble(h.MaxResonanceFrequency, stream); }
        if (h.MinResonanceFrequency != 0) { RemotingUtils.WriteFlexInt(15, stream); RemotingUtils.WriteDouble(h.MinResonanceFrequency, stream); }
        if (h.ResonanceFrequency != 0) { RemotingUtils.WriteFlexInt(16, stream); RemotingUtils.WriteDouble(h.ResonanceFrequency, stream); }
        if (h.SupportsResonanceGainDb) { RemotingUtils.WriteFlexInt(17, stream); RemotingUtils.WriteBoolean(h.SupportsResonanceGainDb, stream); }
        if (h.DefaultResonanceGainDb != 0) { RemotingUtils.WriteFlexInt(18, stream); RemotingUtils.WriteDouble(h.DefaultResonanceGainDb, stream); }
        if (h.MaxResonanceGainDb != 0) { RemotingUtils.WriteFlexInt(19, stream); RemotingUtils.WriteDouble(h.MaxResonanceGainDb, stream); }
        if (h.MinResonanceGainDb != 0) { RemotingUtils.WriteFlexInt(20, stream); RemotingUtils.WriteDouble(h.MinResonanceGainDb, stream); }
        if (h.ResonanceGainDb != 0) { RemotingUtils.WriteFlexInt(21, stream); RemotingUtils.WriteDouble(h.ResonanceGainDb, stream); }
        if (h.SupportsIntertemporalDistance) { RemotingUtils.WriteFlexInt(22, stream); RemotingUtils.WriteBoolean(h.SupportsIntertemporalDistance, stream); }
        if (h.DefaultIntertemporalDistance != 0) { RemotingUtils.WriteFlexInt(23, stream); RemotingUtils.WriteDouble(h.DefaultIntertemporalDistance, stream); }
        if (h.MaxIntertemporalDistance != 0) { RemotingUtils.WriteFlexInt(24, stream); RemotingUtils.WriteDouble(h.MaxIntertemporalDistance, stream); }
        if (h.MinIntertemporalDistance != 0) { RemotingUtils.WriteFlexInt(25, stream); RemotingUtils.WriteDouble(h.MinIntertemporalDistance, stream); }
        if (h.IntertemporalDistance != 0) { RemotingUtils.WriteFlexInt(26, stream); RemotingUtils.WriteDouble(h.IntertemporalDistance, stream); }
        if (h.SupportsCrossfeedGainDb) { RemotingUtils.WriteFlexInt(27, stream); RemotingUtils.WriteBoolean(h.SupportsCrossfeedGainDb, stream); }
        if (h.DefaultCrossfeedGainDb != 0) { RemotingUtils.WriteFlexInt(28, stream); RemotingUtils.WriteDouble(h.DefaultCrossfeedGainDb, stream); }
        if (h.MaxCrossfeedGainDb != 0) { RemotingUtils.WriteFlexInt(29, stream); RemotingUtils.WriteDouble(h.MaxCrossfeedGainDb, stream); }
        if (h.MinCrossfeedGainDb != 0) { RemotingUtils.WriteFlexInt(30, stream); RemotingUtils.WriteDouble(h.MinCrossfeedGainDb, stream); }
        if (h.CrossfeedGainDb != 0) { RemotingUtils.WriteFlexInt(31, stream); RemotingUtils.WriteDouble(h.CrossfeedGainDb, stream); }
        if (h.SupportsDepth) { RemotingUtils.WriteFlexInt(32, stream); RemotingUtils.WriteBoolean(h.SupportsDepth, stream); }
        if (h.DefaultDepth != 0) { RemotingUtils.WriteFlexInt(33, stream); RemotingUtils.WriteDouble(h.DefaultDepth, stream); }
        if (h.MaxDepth != 0) { RemotingUtils.WriteFlexInt(34, stream); RemotingUtils.WriteDouble(h.MaxDepth, stream); }
        if (h.MinDepth != 0) { RemotingUtils.WriteFlexInt(35, stream); RemotingUtils.WriteDouble(h.MinDepth, stream); }
        if (h.Depth != 0) { RemotingUtils.WriteFlexInt(36, stream); RemotingUtils.WriteDouble(h.Depth, stream); }
        // This terminator must come after every field, or the reader runs on into whatever
        // follows.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// Both methods are empty, so binding or unbinding an object has no effect in this adapter.
    /// </summary>
    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    /// <summary>
    /// Method ids 418 to 425 each map to one setter. A setter's success yields empty bytes, and its
    /// failure is passed back unchanged.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // The cast runs before the switch, so an object of the wrong type fails with
        // InvalidCastException even when the id is unknown, not with MissingMethodException.
        var m = (Eldelin.Broker.Api.AudezeSpatializerItem)obj;
        // Every case section shares the scope of this switch block, which is why each argument
        // variable needs its own name, i0 to i7.
        switch (methodid)
        {
        // These ids do not overlap with 415 to 417, which the preset list item's setters use.
        case 418:            var i0 = (Eldelin.Broker.Api.AudezePreset)_cx.GetObject(r, ref pos);
 // The reply is sent only when SetPreset invokes this delegate, so if the setter never calls it,
 // cb_result is never called either.
 m.SetPreset(i0, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;
        // The HRTF is read and cast as a preset object, the same type the preset setter takes.
        case 419:            var i1 = (Eldelin.Broker.Api.AudezePreset)_cx.GetObject(r, ref pos);
 m.SetHRTF(i1, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;
        // Numeric setters take one double read straight from the request bytes.
        case 420:            var i2 = RemotingUtils.ReadDouble(r, ref pos);
 // The adapter does not compare the value with the Min and Max fields before it calls the setter.
 m.SetBassGainDb(i2, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;
        case 421:            var i3 = RemotingUtils.ReadDouble(r, ref pos);
 m.SetResonanceFrequency(i3, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;
        case 422:            var i4 = RemotingUtils.ReadDouble(r, ref pos);
 m.SetResonanceGainDb(i4, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;
        case 423:            var i5 = RemotingUtils.ReadDouble(r, ref pos);
 m.SetIntertemporalDistance(i5, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;
        case 424:            var i6 = RemotingUtils.ReadDouble(r, ref pos);
 m.SetCrossfeedGainDb(i6, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;
        case 425:            var i7 = RemotingUtils.ReadDouble(r, ref pos);
 // Any id outside 418 to 425 throws instead of answering through the callback.
 m.SetDepth(i7, delegate(Base.Result result) { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } ); break;        default:
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
