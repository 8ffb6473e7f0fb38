/*
 * Adapters that convert a set of broker API value types to a tagged binary form and back, one
 * adapter class per type. Each adapter keeps the shared IRemotingContext it uses to write and read
 * nested objects. Serialize writes each non-null field as a flex-int tag followed by its value,
 * and closes the record with a zero tag. Populate reads tags until it reaches that zero, turns
 * each tag into a local field id through the PropertyMapping table, and skips any id it does not
 * handle. A caller first gets an empty instance from Create and then fills it with Populate; no
 * adapter offers callable methods.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using RemotingUtils = Zalsabex.Broker.Remoting.RemotingUtils;

/// <summary>
/// Adapter for WorkMapping, whose two fields are both references to WorkBase objects and are
/// handled by the remoting context rather than encoded here.
/// </summary>
public class Eldelin_Broker_Api_WorkMapping_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// Shared context that encodes and decodes every nested object reference; the same instance is
    /// used in both directions.
    /// </summary>
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_WorkMapping_Adapter(Zalsabex.Broker.Remoting.IRemotingContext  cx) {
        _cx = cx;
    }

    /// <summary>
    /// Returns a blank instance and ignores oid, so every field keeps its constructor default until
    /// Populate assigns it.
    /// </summary>
    public object Create(long oid) {
        return new WorkMapping();
    }

    /// <summary>
    /// Reads tag/value pairs from r starting at pos and leaves pos just past the zero terminator,
    /// so the caller can go on reading from there. Fields can arrive in any order, and a field that
    /// is absent keeps its current value, which stays null after Create.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (WorkMapping)obj;
        // A zero tag ends the record; any other value is a wire tag, not a field id.
        for (int tag; (tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            // The wire tag indexes props to get the mapping, and LocalId chooses the field. A tag
            // outside the array's bounds throws IndexOutOfRangeException.
            var p = props[tag];
            switch (p.LocalId) {
                case 1:
                    // GetObject advances pos past the nested object. A result of another type
                    // throws InvalidCastException, while a null reference casts without error.
                    h.SourceWork = (WorkBase)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    h.TargetWork = (WorkBase)_cx.GetObject(r, ref pos);
                    break;
                // Any id this adapter does not know is handed to the mapping's own Skip, which
                // moves pos past the value so the loop can read the next tag.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes local ids 1 and 2 straight to the stream as tags, in that order, and leaves null
    /// fields out completely. A reader therefore cannot tell a null field from one that was never
    /// sent.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var h = (WorkMapping)obj;
        // A null field writes no bytes at all, not even its tag.
        if (h.SourceWork != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.SourceWork, stream, false);
        }
        if (h.TargetWork != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.TargetWork, stream, false);
        }
        // This zero terminator is required; without it Populate would read the next record's bytes
        // as further tags.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Does nothing; this value type has no binding state.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// Every methodid gets NotSupported through the callback. args and pos are neither read nor
    /// moved.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
/// <summary>
/// Same layout as the WorkMapping adapter, except that fields 1 and 2 hold WorkLite references.
/// </summary>
public class Eldelin_Broker_Api_WorkMappingInfo_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_WorkMappingInfo_Adapter(Zalsabex.Broker.Remoting.IRemotingContext  cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new WorkMappingInfo();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (WorkMappingInfo)obj;
        for (int tag; (tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            var p = props[tag];
            switch (p.LocalId) {
                case 1:
                    // The cast is to WorkLite, so a WorkBase that is not a WorkLite fails here
                    // with InvalidCastException.
                    h.SourceWork = (WorkLite)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    h.TargetWork = (WorkLite)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes tags 1 and 2 only for fields that are not null, then the zero terminator.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var h = (WorkMappingInfo)obj;
        if (h.SourceWork != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.SourceWork, stream, false);
        }
        if (h.TargetWork != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.TargetWork, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// Always answers NotSupported; this type has no remote methods.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
/// <summary>
/// Adapter for a type made of two lists, one of PerformerBase items to remove and one of
/// PerformerMapping items to add. Each list goes on the wire as a length-prefixed block.
/// </summary>
public class Eldelin_Broker_Api_PerformerMappingEdit_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformerMappingEdit_Adapter(Zalsabex.Broker.Remoting.IRemotingContext  cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new PerformerMappingEdit();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (PerformerMappingEdit)obj;
        for (int tag; (tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            var p = props[tag];
            switch (p.LocalId) {
                case 1:
                    // Discards the first integer, which sits where Serialize places its length
                    // prefix; the element count comes next.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int n_RemoveMappings = RemotingUtils.ReadInteger(r, ref pos);
                    // Clamps the initial capacity to the bytes left in r. For example, a count of
                    // 1000 with 40 bytes left gives capacity 40, and a negative count gives 0. A
                    // hostile count cannot force a huge allocation, and the list still grows if
                    // needed.
                    h.RemoveMappings = new List<PerformerBase>(Math.Max(0, Math.Min(n_RemoveMappings, r.Length - pos)));
                    // A zero or negative count skips this loop and leaves an empty list, not null.
                    // An empty list is distinct from a field that was left out.
                    for (int i = 0; i < n_RemoveMappings; i++) {
                        var x = (PerformerBase)_cx.GetObject(r, ref pos);
                        h.RemoveMappings.Add(x);
                    }
                    break;
                case 2:
                    // As with RemoveMappings, the length prefix is read and ignored before the
                    // count.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int n_AddMappings = RemotingUtils.ReadInteger(r, ref pos);
                    h.AddMappings = new List<PerformerMapping>(Math.Max(0, Math.Min(n_AddMappings, r.Length - pos)));
                    for (int i = 0; i < n_AddMappings; i++) {
                        // Each element is a full nested object decoded by the context, which
                        // advances pos over it.
                        var x = (PerformerMapping)_cx.GetObject(r, ref pos);
                        h.AddMappings.Add(x);
                    }
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// An empty list is still written as tag, prefix and a count of 0, while a null list writes
    /// nothing. That keeps the empty-versus-null difference across the wire.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var h = (PerformerMappingEdit)obj;
        if (h.RemoveMappings != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            // Reserves room for the length of this block; the returned position is where
            // EndLengthPrefix writes the length back.
            var _pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.RemoveMappings.Count, stream);
            foreach (var x in h.RemoveMappings) {
                _cx.PutObject(x, stream, false);
            }
            // Writes the block's final length into the reserved slot; it has to come after the
            // last element has been written.
            RemotingUtils.EndLengthPrefix(stream, _pos);
        }
        if (h.AddMappings != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            // Same framing as RemoveMappings: tag, reserved length, count, elements, then the
            // length filled in.
            var _pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.AddMappings.Count, stream);
            foreach (var x in h.AddMappings) {
                _cx.PutObject(x, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, _pos);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
/// <summary>
/// Adapter for a type with a single list, Mappings, of PerformerMappingInfo objects, framed the
/// same way as the lists in PerformerMappingEdit.
/// </summary>
public class Eldelin_Broker_Api_PerformerMappingEditInfo_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformerMappingEditInfo_Adapter(Zalsabex.Broker.Remoting.IRemotingContext  cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new PerformerMappingEditInfo();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (PerformerMappingEditInfo)obj;
        for (int tag; (tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            var p = props[tag];
            switch (p.LocalId) {
                case 1:
                    // The ignored integer is the length-prefix slot; the element count follows it.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int n_Mappings = RemotingUtils.ReadInteger(r, ref pos);
                    // Capacity is bounded by the bytes left in r, so a large or negative count
                    // cannot over-allocate.
                    h.Mappings = new List<PerformerMappingInfo>(Math.Max(0, Math.Min(n_Mappings, r.Length - pos)));
                    for (int i = 0; i < n_Mappings; i++) {
                        var x = (PerformerMappingInfo)_cx.GetObject(r, ref pos);
                        h.Mappings.Add(x);
                    }
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// A null Mappings list sends only the zero terminator.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var h = (PerformerMappingEditInfo)obj;
        if (h.Mappings != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            var _pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.Mappings.Count, stream);
            foreach (var x in h.Mappings) {
                _cx.PutObject(x, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, _pos);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
/// <summary>
/// Adapter for PerformerMapping, which pairs a source PerformerBase with a target PerformerBase;
/// each is written only when it is not null.
/// </summary>
public class Eldelin_Broker_Api_PerformerMapping_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformerMapping_Adapter(Zalsabex.Broker.Remoting.IRemotingContext  cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new PerformerMapping();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (PerformerMapping)obj;
        for (int tag; (tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            var p = props[tag];
            switch (p.LocalId) {
                case 1:
                    // The source comes from field 1 and the target from field 2, matching the ids
                    // written in Serialize.
                    h.SourcePerformer = (PerformerBase)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    h.TargetPerformer = (PerformerBase)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes source before target, though Populate does not depend on that order.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var h = (PerformerMapping)obj;
        if (h.SourcePerformer != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.SourcePerformer, stream, false);
        }
        if (h.TargetPerformer != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.TargetPerformer, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
/// <summary>
/// Same layout as the PerformerMapping adapter, but both references are cast to PerformerLite.
/// </summary>
public class Eldelin_Broker_Api_PerformerMappingInfo_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformerMappingInfo_Adapter(Zalsabex.Broker.Remoting.IRemotingContext  cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new PerformerMappingInfo();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (PerformerMappingInfo)obj;
        for (int tag; (tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            var p = props[tag];
            switch (p.LocalId) {
                case 1:
                    h.SourcePerformer = (PerformerLite)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    h.TargetPerformer = (PerformerLite)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// A PerformerMappingInfo with both fields null encodes to the zero terminator alone.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var h = (PerformerMappingInfo)obj;
        if (h.SourcePerformer != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.SourcePerformer, stream, false);
        }
        if (h.TargetPerformer != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.TargetPerformer, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
/// <summary>
/// Adapter for parameters made of a list of PerformerBase objects and a list of language preference
/// strings. Both lists are length-prefixed and start with a count.
/// </summary>
public class Eldelin_Broker_Api_PerformerEditInfoParameters_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformerEditInfoParameters_Adapter(Zalsabex.Broker.Remoting.IRemotingContext  cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new PerformerEditInfoParameters();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (PerformerEditInfoParameters)obj;
        for (int tag; (tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            var p = props[tag];
            switch (p.LocalId) {
                case 1:
                    // Discards the length-prefix value before reading how many performers follow.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int n_Performers = RemotingUtils.ReadInteger(r, ref pos);
                    h.Performers = new List<PerformerBase>(Math.Max(0, Math.Min(n_Performers, r.Length - pos)));
                    for (int i = 0; i < n_Performers; i++) {
                        var x = (PerformerBase)_cx.GetObject(r, ref pos);
                        h.Performers.Add(x);
                    }
                    break;
                case 2:
                    RemotingUtils.ReadInteger(r, ref pos);
                    int n_LanguagePreferences = RemotingUtils.ReadInteger(r, ref pos);
                    // Capacity is clamped just as for object lists; strings are read inline with
                    // ReadString and not through the context.
                    h.LanguagePreferences = new List<string>(Math.Max(0, Math.Min(n_LanguagePreferences, r.Length - pos)));
                    for (int i = 0; i < n_LanguagePreferences; i++) {
                        // Each string is decoded directly from r, and ReadString advances pos past
                        // it.
                        var x = RemotingUtils.ReadString(r, ref pos);
                        h.LanguagePreferences.Add(x);
                    }
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream) {
        var h = (PerformerEditInfoParameters)obj;
        if (h.Performers != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            var _pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.Performers.Count, stream);
            foreach (var x in h.Performers) {
                _cx.PutObject(x, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, _pos);
        }
        if (h.LanguagePreferences != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            // The block length includes the count and every encoded string that follows.
            var _pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.LanguagePreferences.Count, stream);
            foreach (var x in h.LanguagePreferences) {
                // Strings go out through RemotingUtils directly and not as context-managed
                // objects.
                RemotingUtils.WriteString(x, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, _pos);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
/// <summary>
/// Adapter for album parameters with the same wire layout as PerformerEditInfoParameters, but the
/// object list holds AlbumBase items.
/// </summary>
public class Eldelin_Broker_Api_AlbumEditInfoParameters_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_AlbumEditInfoParameters_Adapter(Zalsabex.Broker.Remoting.IRemotingContext  cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new AlbumEditInfoParameters();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (AlbumEditInfoParameters)obj;
        for (int tag; (tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            var p = props[tag];
            switch (p.LocalId) {
                case 1:
                    // Length prefix read and dropped; n_Albums is the count that follows it.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int n_Albums = RemotingUtils.ReadInteger(r, ref pos);
                    // For example, a count of 5 with 2 bytes left gives a capacity of 2; the list
                    // still grows to 5 as elements are added.
                    h.Albums = new List<AlbumBase>(Math.Max(0, Math.Min(n_Albums, r.Length - pos)));
                    for (int i = 0; i < n_Albums; i++) {
                        var x = (AlbumBase)_cx.GetObject(r, ref pos);
                        h.Albums.Add(x);
                    }
                    break;
                case 2:
                    RemotingUtils.ReadInteger(r, ref pos);
                    int n_LanguagePreferences = RemotingUtils.ReadInteger(r, ref pos);
                    h.LanguagePreferences = new List<string>(Math.Max(0, Math.Min(n_LanguagePreferences, r.Length - pos)));
                    for (int i = 0; i < n_LanguagePreferences; i++) {
                        var x = RemotingUtils.ReadString(r, ref pos);
                        h.LanguagePreferences.Add(x);
                    }
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Albums is written before LanguagePreferences, each only when not null, and then the zero
    /// terminator.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var h = (AlbumEditInfoParameters)obj;
        if (h.Albums != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            var _pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.Albums.Count, stream);
            foreach (var x in h.Albums) {
                _cx.PutObject(x, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, _pos);
        }
        if (h.LanguagePreferences != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            var _pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.LanguagePreferences.Count, stream);
            foreach (var x in h.LanguagePreferences) {
                RemotingUtils.WriteString(x, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, _pos);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
/// <summary>
/// Adapter for EditTagResult, which has a single field, DuplicatedTag, read and written as a
/// TagLite reference.
/// </summary>
public class Eldelin_Broker_Api_EditTagResult_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_EditTagResult_Adapter(Zalsabex.Broker.Remoting.IRemotingContext  cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new EditTagResult();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (EditTagResult)obj;
        for (int tag; (tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            var p = props[tag];
            switch (p.LocalId) {
                case 1:
                    // Field 1 is the only id handled; every other id is skipped.
                    h.DuplicatedTag = (TagLite)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream) {
        var h = (EditTagResult)obj;
        // A null DuplicatedTag gives a record made of the zero terminator alone.
        if (h.DuplicatedTag != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.DuplicatedTag, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
/// <summary>
/// Adapter for CreateTagResult, which has two TagLite references, NewTag as field 1 and
/// DuplicatedTag as field 2; either, both or neither may be present.
/// </summary>
public class Eldelin_Broker_Api_CreateTagResult_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_CreateTagResult_Adapter(Zalsabex.Broker.Remoting.IRemotingContext  cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new CreateTagResult();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (CreateTagResult)obj;
        for (int tag; (tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;) {
            var p = props[tag];
            switch (p.LocalId) {
                case 1:
                    // NewTag and DuplicatedTag are set independently; a record that carries only
                    // one of them leaves the other unchanged.
                    h.NewTag = (TagLite)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    h.DuplicatedTag = (TagLite)_cx.GetObject(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Each tag is written only if its field is not null, so a result that carries just a duplicate
    /// encodes tag 2 followed by the terminator.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var h = (CreateTagResult)obj;
        if (h.NewTag != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.NewTag, stream, false);
        }
        if (h.DuplicatedTag != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.DuplicatedTag, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// Any method call on this type gets NotSupported at once through the callback.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
