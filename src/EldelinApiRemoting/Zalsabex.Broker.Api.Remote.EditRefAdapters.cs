/*
 * Converts broker API edit wrappers to and from the remoting byte format, with one ITypeAdapter
 * for each closed generic type. Create makes an empty instance. Populate then reads tagged fields
 * from a byte array into that instance. Serialize writes the same fields to a stream, each as a
 * flex-int tag followed by its value, and ends with a zero tag. The tags Serialize writes equal
 * the local ids Populate switches on, so the two sides must change together. Fields at their
 * default, null or empty value are left out, references to other objects pass through the shared
 * IRemotingContext, and no adapter offers callable methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;

/// <summary>
/// Adapter for EditRequiredRef&lt;string&gt;. Its four fields use local ids 1 to 4 in both
/// directions.
/// </summary>
public class Eldelin_Broker_Api_EditRequiredRef__string___Adapter
    : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_EditRequiredRef__string___Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Returns a new instance with every field at its default, ready for Populate to fill.
    /// </summary>
    public object Create(long oid)
    {
        var o = new Zalsabex.Broker.Api.EditRequiredRef<System.String>();
        return o;
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException if obj is any other type, including EditRequiredRef
        // with a different type argument.
        var s = (Zalsabex.Broker.Api.EditRequiredRef<System.String>)obj;
        int k;
        // Reads tags until a zero tag arrives. k is an index into props, and the mapping's
        // LocalId, not k itself, picks the field. A field missing from the stream keeps its
        // current value, so populating an existing object overwrites only what was sent. A k
        // outside the props array throws.
        while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch(p.LocalId)
            {
            case 1:
                s.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 2:
                s.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 3:
                s.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 4:
                s.EditValue = RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                // An id this adapter does not know is passed over by the mapping itself. This
                // leaves the read position on the next tag, so later fields still parse.
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    /// <summary>
    /// Writes a field's tag and value only when the field differs from its default. False bools,
    /// empty nullables and null strings are left out, and Populate then leaves those fields
    /// untouched. For example, ClearEdits true and EditValue "x" with everything else at default
    /// writes tag 1, true, tag 4, "x", then 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var s = (Zalsabex.Broker.Api.EditRequiredRef<System.String>)obj;
        // ClearEdits : bool
        if (s.ClearEdits != default(bool)) {
            // These tag numbers equal the case labels in Populate. Renumbering one side alone
            // makes the other side read the wrong field.
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(s.ClearEdits, stream);
        }
        // PreferLocalValue : bool?
        if (s.PreferLocalValue.HasValue) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalBoolean(s.PreferLocalValue, stream);
        }
        // ClearPreferLocalValue : bool
        if (s.ClearPreferLocalValue != default(bool)) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(s.ClearPreferLocalValue, stream);
        }
        // EditValue : string
        if (s.EditValue != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(s.EditValue, stream);
        }
        // The zero tag ends the object and stops Populate's loop, so it is written even when no
        // field was.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// No methods are offered. Every methodid is answered through the callback with NotSupported
    /// before the method returns.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        switch(methodid)
        {
        default:
            cb_result((Result<byte[]>)Status.NotSupported); return;
        }
    }
}

/// <summary>
/// Adapter for EditOptionalRef&lt;NullDate&gt;. It adds ClearBaseValue ahead of the edit flags,
/// which moves the ids to 1 to 5. Its value goes through a custom value codec rather than a
/// RemotingUtils primitive.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRef__Eldelin_NullDate___Adapter
    : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalRef__Eldelin_NullDate___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        var o = new Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>();
        return o;
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var s = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)obj;
        int k;
        while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch(p.LocalId)
            {
            case 1:
                s.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 2:
                s.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 3:
                s.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 4:
                s.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                // The integer in front of the NullDate is read and thrown away. Serialize wraps
                // the same value in BeginLengthPrefix and EndLengthPrefix, so the codec's Read
                // starts at the value itself.
                RemotingUtils.ReadInteger(r, ref pos);
                // Casting to ICustomValue<NullDate> fixes the element type. Serialize uses the
                // same registered codec through WriteTo, which keeps reading and writing
                // symmetric.
                s.EditValue = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, Stream stream)
    {
        var s = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)obj;
        // ClearBaseValue : bool?
        if (s.ClearBaseValue.HasValue) {
            // ClearBaseValue is a nullable bool, so a set value of false is still sent and only an
            // empty value is left out. ClearEdits differs: there, false is dropped.
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalBoolean(s.ClearBaseValue, stream);
        }
        // ClearEdits : bool
        if (s.ClearEdits != default(bool)) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(s.ClearEdits, stream);
        }
        // PreferLocalValue : bool?
        if (s.PreferLocalValue.HasValue) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalBoolean(s.PreferLocalValue, stream);
        }
        // ClearPreferLocalValue : bool
        if (s.ClearPreferLocalValue != default(bool)) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(s.ClearPreferLocalValue, stream);
        }
        // EditValue : Zalsabex.NullDate
        if (s.EditValue != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            // p0 holds what BeginLengthPrefix returns and is handed back to EndLengthPrefix after
            // the codec writes. The two calls must therefore bracket WriteTo exactly.
            int p0 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(s.EditValue, stream);
            RemotingUtils.EndLengthPrefix(stream, p0);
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
        switch(methodid)
        {
        default:
            cb_result((Result<byte[]>)Status.NotSupported); return;
        }
    }
}

/// <summary>
/// Adapter for EditOptionalRef&lt;Description&gt;. It uses the same five ids as the NullDate
/// adapter, but sends its value as an object through the remoting context.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_Description___Adapter
    : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_Description___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        var o = new Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Description>();
        return o;
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var s = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Description>)obj;
        int k;
        while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch(p.LocalId)
            {
            case 1:
                s.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 2:
                s.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 3:
                s.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 4:
                s.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                // GetObject reads the next object from the byte array through the shared context.
                // The cast throws if a non-null object of another type comes back.
                s.EditValue = (Zalsabex.Broker.Api.Description)_cx.GetObject(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, Stream stream)
    {
        var s = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Description>)obj;
        // ClearBaseValue : bool?
        if (s.ClearBaseValue.HasValue) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalBoolean(s.ClearBaseValue, stream);
        }
        // ClearEdits : bool
        if (s.ClearEdits != default(bool)) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(s.ClearEdits, stream);
        }
        // PreferLocalValue : bool?
        if (s.PreferLocalValue.HasValue) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalBoolean(s.PreferLocalValue, stream);
        }
        // ClearPreferLocalValue : bool
        if (s.ClearPreferLocalValue != default(bool)) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(s.ClearPreferLocalValue, stream);
        }
        // EditValue : Zalsabex.Broker.Api.Description
        if (s.EditValue != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            // The value is written through the context with no length prefix, which matches the
            // plain GetObject call in Populate.
            _cx.PutObject(s.EditValue, stream, false);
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
        switch(methodid)
        {
        default:
            cb_result((Result<byte[]>)Status.NotSupported); return;
        }
    }
}

/// <summary>
/// Adapter for EditList&lt;CatalogNumber&gt;. It carries the four edit flags plus two lists,
/// AddValues and RemoveValues. Each list is sent as a length-prefixed block that holds a count and
/// then that many objects.
/// </summary>
public class Eldelin_Broker_Api_EditList__Eldelin_Broker_Api_CatalogNumber___Adapter
    : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_EditList__Eldelin_Broker_Api_CatalogNumber___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        var o = new Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.CatalogNumber>();
        return o;
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var s = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.CatalogNumber>)obj;
        int k;
        while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch(p.LocalId)
            {
            case 1:
                s.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 2:
                s.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 3:
                s.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 4:
                s.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                // Discards the integer written ahead of the list block, then reads the element
                // count. For example, a prefix, then 2, then object A, then object B yields a
                // two-item list.
                RemotingUtils.ReadInteger(r, ref pos);
                int n5 = RemotingUtils.ReadInteger(r, ref pos);
                // A new list replaces any existing one instead of being appended to, and it is
                // sized to the count just read. A count of 0 gives an empty list, not null.
                s.AddValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.CatalogNumber>(n5);
                for (int i5 = 0; i5 < n5; ++i5) {
                    // Each element is read through the context and cast. An element of the wrong
                    // type throws mid-loop, leaving the list partly filled.
                    var i5_0 = (Zalsabex.Broker.Api.CatalogNumber)_cx.GetObject(r, ref pos);
                    s.AddValues.Add(i5_0);
                }
                break;
            case 6:
                // Uses the same layout as AddValues, read into RemoveValues.
                RemotingUtils.ReadInteger(r, ref pos);
                int n6 = RemotingUtils.ReadInteger(r, ref pos);
                s.RemoveValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.CatalogNumber>(n6);
                for (int i6 = 0; i6 < n6; ++i6) {
                    var i6_0 = (Zalsabex.Broker.Api.CatalogNumber)_cx.GetObject(r, ref pos);
                    s.RemoveValues.Add(i6_0);
                }
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, Stream stream)
    {
        var s = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.CatalogNumber>)obj;
        // ClearBaseValue : bool?
        if (s.ClearBaseValue.HasValue) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalBoolean(s.ClearBaseValue, stream);
        }
        // ClearEdits : bool
        if (s.ClearEdits != default(bool)) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(s.ClearEdits, stream);
        }
        // PreferLocalValue : bool?
        if (s.PreferLocalValue.HasValue) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalBoolean(s.PreferLocalValue, stream);
        }
        // ClearPreferLocalValue : bool
        if (s.ClearPreferLocalValue != default(bool)) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(s.ClearPreferLocalValue, stream);
        }
        // AddValues : List
        if (s.AddValues != null) {
            // A list that is empty but not null is still written, as a count of 0, so the receiver
            // gets an empty list rather than none. Only a null list is left out.
            RemotingUtils.WriteFlexInt(5, stream);
            int p5 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(s.AddValues.Count, stream);
            // Elements are written one by one after the count, in list order, which is the order
            // Populate adds them back.
            foreach(var i5 in s.AddValues) {
                _cx.PutObject((object)i5, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, p5);
        }
        // RemoveValues : List
        if (s.RemoveValues != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            // RemoveValues gets its own prefix bracket, separate from the one for AddValues, so
            // each block is framed on its own.
            int p6 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(s.RemoveValues.Count, stream);
            foreach(var i6 in s.RemoveValues) {
                _cx.PutObject((object)i6, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, p6);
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
        switch(methodid)
        {
        default:
            cb_result((Result<byte[]>)Status.NotSupported); return;
        }
    }
}

/// <summary>
/// Adapter for EditOptionalRef&lt;Instrumentation&gt;. Its layout matches the Description adapter
/// id for id; only the referenced type differs.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_Instrumentation___Adapter
    : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_Instrumentation___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        var o = new Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Instrumentation>();
        return o;
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var s = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Instrumentation>)obj;
        int k;
        while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch(p.LocalId)
            {
            case 1:
                s.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 2:
                s.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 3:
                s.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 4:
                s.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                // An object that is not an Instrumentation fails this cast and stops the read.
                s.EditValue = (Zalsabex.Broker.Api.Instrumentation)_cx.GetObject(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, Stream stream)
    {
        var s = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Instrumentation>)obj;
        // ClearBaseValue : bool?
        if (s.ClearBaseValue.HasValue) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalBoolean(s.ClearBaseValue, stream);
        }
        // ClearEdits : bool
        if (s.ClearEdits != default(bool)) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(s.ClearEdits, stream);
        }
        // PreferLocalValue : bool?
        if (s.PreferLocalValue.HasValue) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalBoolean(s.PreferLocalValue, stream);
        }
        // ClearPreferLocalValue : bool
        if (s.ClearPreferLocalValue != default(bool)) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(s.ClearPreferLocalValue, stream);
        }
        // EditValue : Zalsabex.Broker.Api.Instrumentation
        if (s.EditValue != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(s.EditValue, stream, false);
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
        switch(methodid)
        {
        default:
            cb_result((Result<byte[]>)Status.NotSupported); return;
        }
    }
}

/// <summary>
/// Adapter for EditRequiredRefInfo&lt;WorkLite&gt;. Unlike the edit requests, it carries local,
/// metadata, base, edit and resulting values, two preference flags and three layer-presence flags,
/// under ids 1 to 10.
/// </summary>
public class Eldelin_Broker_Api_EditRequiredRefInfo__Eldelin_Broker_Api_WorkLite___Adapter
    : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_EditRequiredRefInfo__Eldelin_Broker_Api_WorkLite___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        var o = new Zalsabex.Broker.Api.EditRequiredRefInfo<Zalsabex.Broker.Api.WorkLite>();
        return o;
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var s = (Zalsabex.Broker.Api.EditRequiredRefInfo<Zalsabex.Broker.Api.WorkLite>)obj;
        int k;
        while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch(p.LocalId)
            {
            case 1:
                // All five WorkLite fields are read through the context the same way; only the id
                // decides which property receives the object.
                s.LocalValue = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
                break;
            case 2:
                s.MetadataValue = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
                break;
            case 3:
                s.BaseValue = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
                break;
            case 4:
                // BasePreferLocalValue is a plain bool and PreferLocalValue a nullable one, so
                // each uses its own reader. Swapping the readers would misread the bytes that
                // follow.
                s.BasePreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                s.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 6:
                s.EditValue = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
                break;
            case 7:
                s.Value = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
                break;
            case 8:
                s.HasLocalLayer = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 9:
                s.HasMetadataLayer = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 10:
                s.HasEditLayer = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    /// <summary>
    /// Writes fields in id order from 1 to 10. Because ids are fixed, a field left at its default
    /// is skipped without renumbering the rest. For example, with only Value and HasEditLayer set,
    /// it writes tag 7, the object, tag 10, true, then 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var s = (Zalsabex.Broker.Api.EditRequiredRefInfo<Zalsabex.Broker.Api.WorkLite>)obj;
        // LocalValue : Zalsabex.Broker.Api.WorkLite
        if (s.LocalValue != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(s.LocalValue, stream, false);
        }
        // MetadataValue : Zalsabex.Broker.Api.WorkLite
        if (s.MetadataValue != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(s.MetadataValue, stream, false);
        }
        // BaseValue : Zalsabex.Broker.Api.WorkLite
        if (s.BaseValue != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(s.BaseValue, stream, false);
        }
        // BasePreferLocalValue : bool
        if (s.BasePreferLocalValue != default(bool)) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(s.BasePreferLocalValue, stream);
        }
        // PreferLocalValue : bool?
        if (s.PreferLocalValue.HasValue) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteOptionalBoolean(s.PreferLocalValue, stream);
        }
        // EditValue : Zalsabex.Broker.Api.WorkLite
        if (s.EditValue != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(s.EditValue, stream, false);
        }
        // Value : Zalsabex.Broker.Api.WorkLite
        if (s.Value != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(s.Value, stream, false);
        }
        // HasLocalLayer : bool
        if (s.HasLocalLayer != default(bool)) {
            // A false flag is not sent. The receiver ends up with false only because Create starts
            // every flag at false, not because of anything in the stream.
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(s.HasLocalLayer, stream);
        }
        // HasMetadataLayer : bool
        if (s.HasMetadataLayer != default(bool)) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(s.HasMetadataLayer, stream);
        }
        // HasEditLayer : bool
        if (s.HasEditLayer != default(bool)) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(s.HasEditLayer, stream);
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
        switch(methodid)
        {
        default:
            cb_result((Result<byte[]>)Status.NotSupported); return;
        }
    }
}

/// <summary>
/// Adapter for EditRequiredVal&lt;long&gt;. It is laid out like the string adapter with ids 1 to 4,
/// but its edit value is a nullable long.
/// </summary>
public class Eldelin_Broker_Api_EditRequiredVal__long___Adapter
    : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_EditRequiredVal__long___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid)
    {
        var o = new Zalsabex.Broker.Api.EditRequiredVal<System.Int64>();
        return o;
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var s = (Zalsabex.Broker.Api.EditRequiredVal<System.Int64>)obj;
        int k;
        while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch(p.LocalId)
            {
            case 1:
                s.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 2:
                s.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 3:
                s.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 4:
                // EditValue is read as a nullable long, matching the WriteOptionalLong call in
                // Serialize.
                s.EditValue = RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, Stream stream)
    {
        var s = (Zalsabex.Broker.Api.EditRequiredVal<System.Int64>)obj;
        // ClearEdits : bool
        if (s.ClearEdits != default(bool)) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(s.ClearEdits, stream);
        }
        // PreferLocalValue : bool?
        if (s.PreferLocalValue.HasValue) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalBoolean(s.PreferLocalValue, stream);
        }
        // ClearPreferLocalValue : bool
        if (s.ClearPreferLocalValue != default(bool)) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(s.ClearPreferLocalValue, stream);
        }
        // EditValue : long?
        if (s.EditValue.HasValue) {
            // Only a missing value is left out, so an edit value of 0 is still sent. The plain
            // bool flags differ: there, false is dropped.
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalLong(s.EditValue, stream);
        }
        // The terminating zero tag is written whether or not any field was, as in every adapter
        // here.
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
        switch(methodid)
        {
        default:
            // This adapter, like the others, rejects every method id with NotSupported.
            cb_result((Result<byte[]>)Status.NotSupported); return;
        }
    }
}
