/*
 * Client-side proxies for remote signal path element objects. Each proxy keeps an IRemotingContext
 * and a long object id, exposed through IReferenceTypeProxy, plus one private backing field per
 * remote property. Populate fills those fields by reading property ids and values from a byte
 * buffer until it reaches a zero id. The interface getters return the fields through the base
 * class's Read. On a later update, Populate first calls WriteBarrier(false) and Reset, so any
 * property the update leaves out falls back to its default instead of keeping its old value.
 */
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.IO.Compression;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Dynamic;
using System.Linq.Expressions;

/// <summary>
/// Proxy for a speaker placement element with one string property, Mode, filled by Populate and
/// read through the interface getter.
/// </summary>
public class Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.SpeakerPlacementSignalPathElement
{
    /// <summary>
    /// Context and object id are fixed at construction and only handed out through the
    /// IReferenceTypeProxy members, which identify which remote object this proxy mirrors.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Holds the last Mode value decoded by Populate; null until a buffer carries the mode
    /// property, and set back to null by Reset on each non-initial update.
    /// </summary>
    private string _backing__Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_mode;
    /// <summary>
    /// Internal, so proxies are built inside this assembly with an id issued by the context; no
    /// properties are read here, so every backing field starts at its default until Populate runs.
    /// </summary>
    internal Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx; _oid = oid;
    }
    /// <summary>
    /// MemberwiseClone copies the context, id and backing fields; strings and nullable doubles
    /// cannot be changed in place, so the copy and the original share nothing that one can alter
    /// under the other.
    /// </summary>
    protected override Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_Proxy)MemberwiseClone();
        return p;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Sets every backing field to its default; Populate calls it before a non-initial update so
    /// that properties missing from the buffer end up null.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_mode = default(String);
    }
    /// <summary>
    /// Decodes one property list for this object from r starting at pos, and leaves pos just past
    /// the terminating zero id so the caller can keep reading the same buffer.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, Byte[] r, ref Int32 pos)
    {
        // Only updates after the first one clear state; on the initial fill the fields are still
        // at their defaults, so WriteBarrier and Reset are not called.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        Int32 pid;
        // A property id of 0 ends the list, so id 0 never names a property; every value reader
        // takes pos by ref, so the next ReadFlexInt starts right after the previous value.
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The wire id indexes the props table, and the switch goes by its LocalId: for
            // example, wire id 3 whose mapping has LocalId 1 fills Mode. An id at or past
            // props.Length throws IndexOutOfRangeException.
            var p = props[pid];
            switch (p.LocalId) {
            case /*mode*/ 1:
                _backing__Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_mode = RemotingUtils.ReadString(r, ref pos);
                break;
            // Properties this proxy does not store still take up bytes in the buffer; Skip moves
            // pos past them so that the next id is read from the right place.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    /// <summary>
    /// No event ids are handled for this type, so every notification throws MissingEventException
    /// with the id in its message.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// The getter does not touch the field directly; it passes a selector lambda to the base
    /// class's Read, which applies it to the object.
    /// </summary>
    String Zalsabex.Broker.Api.SpeakerPlacementSignalPathElement.Mode { get { return Read(self => self._backing__Eldelin_Broker_Api_SpeakerPlacementSignalPathElement_mode); } }
}

/// <summary>
/// Multi-band EQ proxy with two properties, a nullable double Value and a string PresetName, each
/// decoded under its own LocalId.
/// </summary>
public class Eldelin_Broker_Api_MultiBandEQSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_MultiBandEQSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.MultiBandEQSignalPathElement
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Nullable, so a missing or reset value reads as null rather than 0.
    /// </summary>
    private Double? _backing__Eldelin_Broker_Api_MultiBandEQSignalPathElement_value;
    private String _backing__Eldelin_Broker_Api_MultiBandEQSignalPathElement_presetname;
    internal Eldelin_Broker_Api_MultiBandEQSignalPathElement_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx; _oid = oid;
    }
    protected override Eldelin_Broker_Api_MultiBandEQSignalPathElement_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_MultiBandEQSignalPathElement_Proxy)MemberwiseClone();
        return p;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Clears both fields together, so after a non-initial update that carries only preset-name,
    /// Value reads null.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_MultiBandEQSignalPathElement_value = default(Double?);
        _backing__Eldelin_Broker_Api_MultiBandEQSignalPathElement_presetname = default(String);
    }
    internal void Populate(PropertyMapping[] props, bool initial, Byte[] r, ref Int32 pos)
    {
        // Both fields are cleared before decoding, so each update must carry every property it
        // wants to keep set.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        Int32 pid;
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // LocalId 1 decodes an optional double and LocalId 2 a string; the order in which they
            // arrive does not matter, and if an id repeats, the last value read wins.
            var p = props[pid];
            switch (p.LocalId) {
            case /*value*/ 1:
                // ReadOptionalDouble produces a Double?, so the buffer itself can leave this
                // property null even when it is present.
                _backing__Eldelin_Broker_Api_MultiBandEQSignalPathElement_value = RemotingUtils.ReadOptionalDouble(r, ref pos);
                break;
            case /*preset-name*/ 2:
                _backing__Eldelin_Broker_Api_MultiBandEQSignalPathElement_presetname = RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    /// <summary>
    /// No events are defined for this element, so any event id raises MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// Both getters go through Read, the same way the other proxies in this file read their fields.
    /// </summary>
    Double? Zalsabex.Broker.Api.MultiBandEQSignalPathElement.Value { get { return Read(self => self._backing__Eldelin_Broker_Api_MultiBandEQSignalPathElement_value); } }
    String Zalsabex.Broker.Api.MultiBandEQSignalPathElement.PresetName { get { return Read(self => self._backing__Eldelin_Broker_Api_MultiBandEQSignalPathElement_presetname); } }
}

/// <summary>
/// EQ proxy holding a string Subtype (LocalId 1) and a nullable double GainDb (LocalId 2).
/// </summary>
public class Eldelin_Broker_Api_EQSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_EQSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.EQSignalPathElement
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private String _backing__Eldelin_Broker_Api_EQSignalPathElement_subtype;
    /// <summary>
    /// Gain in decibels as decoded; null when absent from the last update or never set.
    /// </summary>
    private Double? _backing__Eldelin_Broker_Api_EQSignalPathElement_gaindb;
    internal Eldelin_Broker_Api_EQSignalPathElement_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx; _oid = oid;
    }
    protected override Eldelin_Broker_Api_EQSignalPathElement_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_EQSignalPathElement_Proxy)MemberwiseClone();
        return p;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_EQSignalPathElement_subtype = default(String);
        _backing__Eldelin_Broker_Api_EQSignalPathElement_gaindb = default(Double?);
    }
    /// <summary>
    /// Follows the same loop as the other proxies: optional clear, then id/value pairs until id 0,
    /// with unknown LocalIds skipped.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, Byte[] r, ref Int32 pos)
    {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        Int32 pid;
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // For example, a buffer holding id a, a string, id b, a double and then 0, where
            // props[a].LocalId is 1 and props[b].LocalId is 2, sets Subtype and then GainDb and
            // stops.
            var p = props[pid];
            switch (p.LocalId) {
            case /*subtype*/ 1:
                _backing__Eldelin_Broker_Api_EQSignalPathElement_subtype = RemotingUtils.ReadString(r, ref pos);
                break;
            case /*gain-db*/ 2:
                _backing__Eldelin_Broker_Api_EQSignalPathElement_gaindb = RemotingUtils.ReadOptionalDouble(r, ref pos);
                break;
            // Skipping keeps the cursor aligned for properties that have a mapping entry but no
            // field in this proxy.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// Subtype and GainDb are exposed as explicit interface members only, so callers reach them
    /// through the EQSignalPathElement interface.
    /// </summary>
    String Zalsabex.Broker.Api.EQSignalPathElement.Subtype { get { return Read(self => self._backing__Eldelin_Broker_Api_EQSignalPathElement_subtype); } }
    Double? Zalsabex.Broker.Api.EQSignalPathElement.GainDb { get { return Read(self => self._backing__Eldelin_Broker_Api_EQSignalPathElement_gaindb); } }
}

/// <summary>
/// Audio distribution proxy with one string property, Method, decoded under LocalId 1.
/// </summary>
public class Eldelin_Broker_Api_AudioDistributionSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_AudioDistributionSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.AudioDistributionSignalPathElement
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private String _backing__Eldelin_Broker_Api_AudioDistributionSignalPathElement_method;
    internal Eldelin_Broker_Api_AudioDistributionSignalPathElement_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx; _oid = oid;
    }
    protected override Eldelin_Broker_Api_AudioDistributionSignalPathElement_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_AudioDistributionSignalPathElement_Proxy)MemberwiseClone();
        return p;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_AudioDistributionSignalPathElement_method = default(String);
    }
    /// <summary>
    /// On a non-initial call Method is reset to null before decoding, so an update without the
    /// method property clears it.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, Byte[] r, ref Int32 pos)
    {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        Int32 pid;
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[pid];
            switch (p.LocalId) {
            case /*method*/ 1:
                // ReadString consumes the value bytes through ref pos, so the next loop pass reads
                // the following property id.
                _backing__Eldelin_Broker_Api_AudioDistributionSignalPathElement_method = RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// Returns the Method value decoded by the most recent Populate, through the base Read.
    /// </summary>
    String Zalsabex.Broker.Api.AudioDistributionSignalPathElement.Method { get { return Read(self => self._backing__Eldelin_Broker_Api_AudioDistributionSignalPathElement_method); } }
}

// DownmixToMono signal path element, with no additional configuration
public class Eldelin_Broker_Api_DownmixToMonoSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_DownmixToMonoSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DownmixToMonoSignalPathElement
{
    /// <summary>
    /// The context and id are still stored because IReferenceTypeProxy exposes them, even though
    /// this type has no properties of its own.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_DownmixToMonoSignalPathElement_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx; _oid = oid;
    }
    protected override Eldelin_Broker_Api_DownmixToMonoSignalPathElement_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_DownmixToMonoSignalPathElement_Proxy)MemberwiseClone();
        return p;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Empty because there are no backing fields, but Populate still calls it so that it follows
    /// the same update sequence as the other proxies.
    /// </summary>
    internal void Reset()
    {
    }
    internal void Populate(PropertyMapping[] props, bool initial, Byte[] r, ref Int32 pos)
    {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        Int32 pid;
        // Every property id is still read and its value skipped, so pos ends after the terminating
        // zero id even though nothing is stored.
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[pid];
            switch (p.LocalId) {
            // With no cases, every mapped property goes to Skip.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
}

// InvertPhase signal path element, with no additional configuration
public class Eldelin_Broker_Api_InvertPhaseSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_InvertPhaseSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.InvertPhaseSignalPathElement
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_InvertPhaseSignalPathElement_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx; _oid = oid;
    }
    protected override Eldelin_Broker_Api_InvertPhaseSignalPathElement_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_InvertPhaseSignalPathElement_Proxy)MemberwiseClone();
        return p;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }
    internal void Reset()
    {
    }
    /// <summary>
    /// Same skip-only decoding as the downmix proxy: ids are read until 0 and each value is
    /// skipped.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, Byte[] r, ref Int32 pos)
    {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        Int32 pid;
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[pid];
            switch (p.LocalId) {
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    /// <summary>
    /// No event ids are recognised, so any notification throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
}

// Delay signal path element
public class Eldelin_Broker_Api_DelaySignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_DelaySignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DelaySignalPathElement
{
    /// <summary>
    /// Delay proxy with a single nullable double DelayMs under LocalId 1.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private Double? _backing__Eldelin_Broker_Api_DelaySignalPathElement_delayms;
    internal Eldelin_Broker_Api_DelaySignalPathElement_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx; _oid = oid;
    }
    protected override Eldelin_Broker_Api_DelaySignalPathElement_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_DelaySignalPathElement_Proxy)MemberwiseClone();
        return p;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_DelaySignalPathElement_delayms = default(Double?);
    }
    /// <summary>
    /// As in the other proxies, a later update first clears DelayMs, so it only stays set if the
    /// new buffer carries delay-ms again.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, Byte[] r, ref Int32 pos)
    {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        Int32 pid;
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[pid];
            switch (p.LocalId) {
            case /*delay-ms*/ 1:
                // Stores a Double?, so a present but empty optional value leaves DelayMs null.
                _backing__Eldelin_Broker_Api_DelaySignalPathElement_delayms = RemotingUtils.ReadOptionalDouble(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// Reads DelayMs through the base Read, like the other proxy getters.
    /// </summary>
    Double? Zalsabex.Broker.Api.DelaySignalPathElement.DelayMs { get { return Read(self => self._backing__Eldelin_Broker_Api_DelaySignalPathElement_delayms); } }
}

/// <summary>
/// Balance proxy carrying both a numeric Value (LocalId 1) and a StringValue (LocalId 2), decoded
/// independently.
/// </summary>
public class Eldelin_Broker_Api_BalanceSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_BalanceSignalPathElement_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.BalanceSignalPathElement
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    private Double? _backing__Eldelin_Broker_Api_BalanceSignalPathElement_value;
    /// <summary>
    /// Decoded separately from the numeric value; nothing here keeps the two consistent, so either
    /// can be null while the other is set.
    /// </summary>
    private String _backing__Eldelin_Broker_Api_BalanceSignalPathElement_stringvalue;
    internal Eldelin_Broker_Api_BalanceSignalPathElement_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx; _oid = oid;
    }
    protected override Eldelin_Broker_Api_BalanceSignalPathElement_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_BalanceSignalPathElement_Proxy)MemberwiseClone();
        return p;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Both balance fields go back to null together, before a non-initial update is decoded.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_BalanceSignalPathElement_value = default(Double?);
        _backing__Eldelin_Broker_Api_BalanceSignalPathElement_stringvalue = default(String);
    }
    internal void Populate(PropertyMapping[] props, bool initial, Byte[] r, ref Int32 pos)
    {
        // The clear happens only when initial is false; on the first fill, the constructor's
        // defaults take its place.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        Int32 pid;
        while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[pid];
            switch (p.LocalId) {
            case /*value*/ 1:
                // LocalId 1 reads an optional double and LocalId 2 a string; any other LocalId is
                // skipped, so this proxy can read buffers that carry extra properties.
                _backing__Eldelin_Broker_Api_BalanceSignalPathElement_value = RemotingUtils.ReadOptionalDouble(r, ref pos);
                break;
            case /*string-value*/ 2:
                _backing__Eldelin_Broker_Api_BalanceSignalPathElement_stringvalue = RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
        if (!initial) {
        }
    }
    void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// Value and StringValue each return their own field through Read, with no conversion between
    /// them.
    /// </summary>
    Double? Zalsabex.Broker.Api.BalanceSignalPathElement.Value { get { return Read(self => self._backing__Eldelin_Broker_Api_BalanceSignalPathElement_value); } }
    String Zalsabex.Broker.Api.BalanceSignalPathElement.StringValue { get { return Read(self => self._backing__Eldelin_Broker_Api_BalanceSignalPathElement_stringvalue); } }
}
