/*
 * Connects broker-side types to a remoting context by telling it how to create, fill, write and
 * invoke each one. Values travel as a run of records, each a flex-int number followed by that
 * field's value, closed by a zero; Populate reads such a run and Serialize writes one. RemoteState
 * is handled as a reference type: its adapter creates a proxy that keeps the context and object
 * id, and incoming state is passed to that proxy, which has no fields and skips every record. The
 * other four adapters treat the two edit types, each over Review and Biography, as plain values
 * rebuilt field by field.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker.Api;

/// <summary>
/// Every object this adapter creates is a proxy. Serialize writes an empty record run, and Call
/// accepts no method ids.
/// </summary>
public class Eldelin_Broker_Api_RemoteState_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_RemoteState_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// The oid is stored in the proxy and later returned through IReferenceTypeProxy.ObjectId,
    /// alongside the context.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_RemoteState_Proxy(_cx, oid); }
    /// <summary>
    /// The cast assumes obj came from Create; an object of any other type throws
    /// InvalidCastException.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var p = (Eldelin_Broker_Api_RemoteState_Proxy)obj; p.Populate(props, initial, r, ref pos); }
    /// <summary>
    /// Only the zero terminator is written, so the receiving Populate loop stops at once and reads
    /// no fields.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) { var v = (Zalsabex.Broker.Api.RemoteState)obj; Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    /// <summary>
    /// No method ids are handled, so every call fails with an exception here instead of through
    /// cb_result. The value adapters below report NotSupported through the callback instead.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { var v = (Zalsabex.Broker.Api.RemoteState)obj; throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid); }
}

/// <summary>
/// Local handle for a remote RemoteState, identified only by its context and object id; it holds no
/// property values of its own.
/// </summary>
public class Eldelin_Broker_Api_RemoteState_Proxy :
    Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_RemoteState_Proxy, Zalsabex.Broker.RemotingThread>,
    Zalsabex.Broker.Remoting.IReferenceTypeProxy,
    Zalsabex.Broker.Api.RemoteState
{
    /// <summary>
    /// Both fields are set once in the constructor and are what the IReferenceTypeProxy members
    /// return.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long        _oid;
    
    internal Eldelin_Broker_Api_RemoteState_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
    /// <summary>
    /// MemberwiseClone is a shallow copy, so the copy shares the same context reference and object
    /// id.
    /// </summary>
    protected override Eldelin_Broker_Api_RemoteState_Proxy Copy() { var copy = (Eldelin_Broker_Api_RemoteState_Proxy)MemberwiseClone(); return copy; }
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
    
    internal void
    Reset()
    {
    }
    
    /// <summary>
    /// Brings the proxy up to date from a record run; props maps each incoming index to a local
    /// property mapping.
    /// </summary>
    internal void
    Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,
             bool initial, byte[] r, ref int pos)
    {
        // Updates (initial false) call WriteBarrier(false) and then Reset before any record is
        // consumed. The first fill skips both calls. Reset has nothing to clear because the proxy
        // has no fields.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        // Reads indexes until it reaches a zero. Each nonzero index goes straight into props, so
        // an index past the array's end throws IndexOutOfRangeException.
        for (int i;
             (i = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            var m = props[i];
            // Every value is skipped, but Skip must still run: it moves pos past the value so that
            // the next ReadFlexInt lands on an index rather than inside value bytes.
            m.Skip(r, ref pos);
        }
    }
    /// <summary>
    /// No events are handled; any event id throws MissingEventException.
    /// </summary>
    void
    Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(
        int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
}

/// <summary>
/// Treats EditOptionalRefInfo of Review as a value: Create ignores oid and returns a fresh
/// instance, and Bind and Unbind do nothing.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Review___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Review___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Review>(); }
    /// <summary>
    /// The incoming index i selects props[i], and the switch runs on that mapping's LocalId, so the
    /// sender's numbering may differ from the local field numbers 1 to 11. Ids not listed fall
    /// through to Skip. The initial flag is not consulted, so a field absent from the run keeps
    /// whatever value obj already holds; for a new object from Create, that is its default.
    /// Reference fields come through _cx.GetObject and are cast, so an object of another type
    /// throws InvalidCastException.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var v = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Review>)obj; for (int i; (i = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) { var m = props[i]; switch (m.LocalId) { case 1: v.LocalValue = (Zalsabex.Broker.Api.Review)_cx.GetObject(r, ref pos); break; case 2: v.MetadataValue = (Zalsabex.Broker.Api.Review)_cx.GetObject(r, ref pos); break; case 3: v.BaseValue = (Zalsabex.Broker.Api.Review)_cx.GetObject(r, ref pos); break; case 4: v.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 5: v.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 6: v.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break; case 7: v.EditValue = (Zalsabex.Broker.Api.Review)_cx.GetObject(r, ref pos); break; case 8: v.Value = (Zalsabex.Broker.Api.Review)_cx.GetObject(r, ref pos); break; case 9: v.HasLocalLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 10: v.HasMetadataLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 11: v.HasEditLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; default: m.Skip(r, ref pos); break; } } }
    /// <summary>
    /// Writes only fields that differ from their default: non-null references, true booleans, and a
    /// PreferLocalValue that has a value. Each is written as its local number followed by its
    /// value, and a closing zero ends the run. For example, with only HasEditLayer true, the output
    /// is 11, true, 0, and a fresh object reading it sets HasEditLayer and leaves every other field
    /// at its default. References go out through PutObject with false as the last argument.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) { var v = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Review>)obj; if (v.LocalValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(v.LocalValue, stream, false); } if (v.MetadataValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(v.MetadataValue, stream, false); } if (v.BaseValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); _cx.PutObject(v.BaseValue, stream, false); } if (v.ClearBaseValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.ClearBaseValue, stream); } if (v.BasePreferLocalValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.BasePreferLocalValue, stream); } if (v.PreferLocalValue.HasValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(v.PreferLocalValue, stream); } if (v.EditValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream); _cx.PutObject(v.EditValue, stream, false); } if (v.Value != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream); _cx.PutObject(v.Value, stream, false); } if (v.HasLocalLayer) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.HasLocalLayer, stream); } if (v.HasMetadataLayer) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.HasMetadataLayer, stream); } if (v.HasEditLayer) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.HasEditLayer, stream); } Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    /// <summary>
    /// Method calls are refused through cb_result with Status.NotSupported rather than by throwing.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) { cb_result((Base.Result<byte[]>)Base.Status.NotSupported); }
}

/// <summary>
/// Same value handling for EditOptionalRef of Review, a smaller type with five fields: two optional
/// booleans, two booleans and one reference.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_Review___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_Review___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Review>(); }
    /// <summary>
    /// Dispatches on props[i].LocalId as above. ClearBaseValue and PreferLocalValue are read as
    /// optional booleans, and an id outside 1 to 5 is skipped.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var v = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Review>)obj; for (int i; (i = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) { var m = props[i]; switch (m.LocalId) { case 1: v.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break; case 2: v.ClearEdits = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 3: v.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break; case 4: v.ClearPreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 5: v.EditValue = (Zalsabex.Broker.Api.Review)_cx.GetObject(r, ref pos); break; default: m.Skip(r, ref pos); break; } } }
    /// <summary>
    /// ClearBaseValue is written when it is not null and PreferLocalValue when it has a value, so a
    /// stored false in either still goes on the wire. A false ClearEdits or ClearPreferLocalValue
    /// is omitted. Example: ClearBaseValue false and ClearEdits true give 1, optional false, 2,
    /// true, 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) { var v = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Review>)obj; if (v.ClearBaseValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(v.ClearBaseValue, stream); } if (v.ClearEdits) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.ClearEdits, stream); } if (v.PreferLocalValue.HasValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(v.PreferLocalValue, stream); } if (v.ClearPreferLocalValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.ClearPreferLocalValue, stream); } if (v.EditValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); _cx.PutObject(v.EditValue, stream, false); } Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) { cb_result((Base.Result<byte[]>)Base.Status.NotSupported); }
}

/// <summary>
/// Matches the Review info adapter in field numbers and in its read and write rules; only the
/// referenced type in the casts and the created instance differ.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Biography___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Biography___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Biography>(); }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var v = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Biography>)obj; for (int i; (i = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) { var m = props[i]; switch (m.LocalId) { case 1: v.LocalValue = (Zalsabex.Broker.Api.Biography)_cx.GetObject(r, ref pos); break; case 2: v.MetadataValue = (Zalsabex.Broker.Api.Biography)_cx.GetObject(r, ref pos); break; case 3: v.BaseValue = (Zalsabex.Broker.Api.Biography)_cx.GetObject(r, ref pos); break; case 4: v.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 5: v.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 6: v.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break; case 7: v.EditValue = (Zalsabex.Broker.Api.Biography)_cx.GetObject(r, ref pos); break; case 8: v.Value = (Zalsabex.Broker.Api.Biography)_cx.GetObject(r, ref pos); break; case 9: v.HasLocalLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 10: v.HasMetadataLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 11: v.HasEditLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; default: m.Skip(r, ref pos); break; } } }
    public void Serialize(object obj, System.IO.Stream stream) { var v = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Biography>)obj; if (v.LocalValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(v.LocalValue, stream, false); } if (v.MetadataValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(v.MetadataValue, stream, false); } if (v.BaseValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); _cx.PutObject(v.BaseValue, stream, false); } if (v.ClearBaseValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.ClearBaseValue, stream); } if (v.BasePreferLocalValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.BasePreferLocalValue, stream); } if (v.PreferLocalValue.HasValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(v.PreferLocalValue, stream); } if (v.EditValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream); _cx.PutObject(v.EditValue, stream, false); } if (v.Value != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream); _cx.PutObject(v.Value, stream, false); } if (v.HasLocalLayer) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.HasLocalLayer, stream); } if (v.HasMetadataLayer) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.HasMetadataLayer, stream); } if (v.HasEditLayer) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.HasEditLayer, stream); } Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) { cb_result((Base.Result<byte[]>)Base.Status.NotSupported); }
}

/// <summary>
/// Biography counterpart of the EditOptionalRef adapter, with the same five fields and numbers.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_Biography___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_Biography___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Biography>(); }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var v = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Biography>)obj; for (int i; (i = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) { var m = props[i]; switch (m.LocalId) { case 1: v.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break; case 2: v.ClearEdits = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 3: v.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break; case 4: v.ClearPreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; case 5: v.EditValue = (Zalsabex.Broker.Api.Biography)_cx.GetObject(r, ref pos); break; default: m.Skip(r, ref pos); break; } } }
    /// <summary>
    /// Fields are written in ascending local number order and end with zero. The reader does not
    /// depend on that order, because it dispatches each record by its number.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) { var v = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Biography>)obj; if (v.ClearBaseValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(v.ClearBaseValue, stream); } if (v.ClearEdits) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.ClearEdits, stream); } if (v.PreferLocalValue.HasValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(v.PreferLocalValue, stream); } if (v.ClearPreferLocalValue) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(v.ClearPreferLocalValue, stream); } if (v.EditValue != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); _cx.PutObject(v.EditValue, stream, false); } Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream); }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) { cb_result((Base.Result<byte[]>)Base.Status.NotSupported); }
}
