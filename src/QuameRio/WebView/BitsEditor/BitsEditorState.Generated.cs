/*
 * Typed write helpers over a StateTxn<BitsEditorState>. Each cursor holds only the transaction
 * and, for item cursors, a key. Every write reads __t.Root, builds a changed copy with a record
 * `with` expression and assigns it back to __t.Root. The root cursor hands out one cursor per
 * state field: list fields (Groups, Bits, AnsweredWrites, Presets) get Update, Clear, Add, Upsert
 * and a key indexer, while the other fields shown get only Set. Items are matched by Path for
 * groups and bits, by WriteId for answered writes and by Name for presets.
 */
using System;

using Zendazo;
namespace QuameRio.WebView.BitsEditor;

/// <summary>
/// Each property builds a fresh field cursor that shares the same __t, so writes made through any
/// of them land on the same Root in the order they are called. Being ref structs, these cursors
/// cannot be boxed, stored in class fields or captured by lambdas.
/// </summary>
public readonly ref struct BitsEditorStateCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorStateCursor(StateTxn<BitsEditorState> t) { __t = t; }
    public BitsEditorState_GroupsCursor Groups => new(__t);
    public BitsEditorState_BitsCursor Bits => new(__t);
    public BitsEditorState_HasApplianceCursor HasAppliance => new(__t);
    public BitsEditorState_RemoteOverridesCursor RemoteOverrides => new(__t);
    public BitsEditorState_ApplianceOverridesCursor ApplianceOverrides => new(__t);
    public BitsEditorState_NoticeCursor Notice => new(__t);
    public BitsEditorState_AnsweredWritesCursor AnsweredWrites => new(__t);
    public BitsEditorState_RemoteRestartsPendingCursor RemoteRestartsPending => new(__t);
    public BitsEditorState_ApplianceRestartsPendingCursor ApplianceRestartsPending => new(__t);
    public BitsEditorState_CanRestartRemoteCursor CanRestartRemote => new(__t);
    public BitsEditorState_CanRestartApplianceCursor CanRestartAppliance => new(__t);
    public BitsEditorState_PresetsCursor Presets => new(__t);
    public BitsEditorState_PresetErrorsCursor PresetErrors => new(__t);
    public BitsEditorState_RevisionCursor Revision => new(__t);
}

/// <summary>
/// Each call reads Root.Groups anew and writes back a whole new Root, so two calls in a row see
/// each other's result.
/// </summary>
public readonly ref struct BitsEditorState_GroupsCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_GroupsCursor(StateTxn<BitsEditorState> t) { __t = t; }
    /// <summary>
    /// The array returned by op is stored as is, whether it is reordered, shortened or empty.
    /// </summary>
    public void Update(Func<EquatableArray<BitsGroup>, EquatableArray<BitsGroup>> op) { var __cur = __t.Root.Groups; __t.Root = __t.Root with { Groups = op(__cur) }; }
    public void Clear() => __t.Root = __t.Root with { Groups = EquatableArray<BitsGroup>.Empty };
    /// <summary>
    /// Add appends without looking for an existing Path, so it can create duplicate keys; keyed
    /// operations afterwards only reach the first of them.
    /// </summary>
    public void Add(BitsGroup item) { var __cur = __t.Root.Groups; __t.Root = __t.Root with { Groups = __cur.Add(item) }; }
    /// <summary>
    /// FindIndex takes the first group whose Path equals key. Only then does update run, and its
    /// result replaces that group in place; otherwise ifNew is appended at the end. The caller
    /// builds ifNew whether or not it is used. Example: with paths [x, a], Upsert("a", ...)
    /// replaces index 1, while Upsert("b", ...) yields [x, a, b].
    /// </summary>
    public void Upsert(string key, Func<BitsGroup, BitsGroup> update, BitsGroup ifNew) { var __cur = __t.Root.Groups; var __i = __cur.FindIndex(__e => __e.Path.Equals(key)); __t.Root = __t.Root with { Groups = __i >= 0 ? __cur.SetItem(__i, update(__cur[__i])) : __cur.Add(ifNew) }; }
    /// <summary>
    /// The indexer does no lookup itself; each call on the item cursor searches the current list
    /// again.
    /// </summary>
    public BitsEditorState_Groups_ItemCursor this[string key] => new(__t, key);
}
public readonly ref struct BitsEditorState_Groups_ItemCursor
{
    private readonly StateTxn<BitsEditorState> __t; private readonly string __key;
    internal BitsEditorState_Groups_ItemCursor(StateTxn<BitsEditorState> t, string key) { __t = t; __key = key; }
    /// <summary>
    /// __key is copied into a local because a lambda inside a struct cannot capture its instance
    /// fields through this. When no group has the key, op is never called and Root is not assigned.
    /// </summary>
    public void Update(Func<BitsGroup, BitsGroup> op) { var __k = __key; var __cur = __t.Root.Groups; var __i = __cur.FindIndex(__e => __e.Path.Equals(__k)); if (__i >= 0) __t.Root = __t.Root with { Groups = __cur.SetItem(__i, op(__cur[__i])) }; }
    /// <summary>
    /// The first match is replaced, or value is appended when there is none. value's own Path is
    /// not checked against the key, so Groups["a"].Set(g) with g.Path == "b" turns the "a" entry
    /// into a "b" entry.
    /// </summary>
    public void Set(BitsGroup value) { var __k = __key; var __cur = __t.Root.Groups; var __i = __cur.FindIndex(__e => __e.Path.Equals(__k)); __t.Root = __t.Root with { Groups = __i >= 0 ? __cur.SetItem(__i, value) : __cur.Add(value) }; }
    /// <summary>
    /// Only the first match is removed; a missing key leaves Root untouched.
    /// </summary>
    public void Remove() { var __k = __key; var __cur = __t.Root.Groups; var __i = __cur.FindIndex(__e => __e.Path.Equals(__k)); if (__i >= 0) __t.Root = __t.Root with { Groups = __cur.RemoveAt(__i) }; }
}
/// <summary>
/// Behaves like the Groups cursor, but works on Root.Bits and matches elements by Path.
/// </summary>
public readonly ref struct BitsEditorState_BitsCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_BitsCursor(StateTxn<BitsEditorState> t) { __t = t; }
    public void Update(Func<EquatableArray<BitsBit>, EquatableArray<BitsBit>> op) { var __cur = __t.Root.Bits; __t.Root = __t.Root with { Bits = op(__cur) }; }
    public void Clear() => __t.Root = __t.Root with { Bits = EquatableArray<BitsBit>.Empty };
    public void Add(BitsBit item) { var __cur = __t.Root.Bits; __t.Root = __t.Root with { Bits = __cur.Add(item) }; }
    /// <summary>
    /// Example: with bit paths [p, q], Upsert("q", u, n) stores u(old q) at index 1 and n is
    /// discarded; Upsert("r", u, n) appends n and never calls u.
    /// </summary>
    public void Upsert(string key, Func<BitsBit, BitsBit> update, BitsBit ifNew) { var __cur = __t.Root.Bits; var __i = __cur.FindIndex(__e => __e.Path.Equals(key)); __t.Root = __t.Root with { Bits = __i >= 0 ? __cur.SetItem(__i, update(__cur[__i])) : __cur.Add(ifNew) }; }
    public BitsEditorState_Bits_ItemCursor this[string key] => new(__t, key);
}
/// <summary>
/// Behaves like the group item cursor: Update and Remove do nothing on a missing key, and Set
/// appends.
/// </summary>
public readonly ref struct BitsEditorState_Bits_ItemCursor
{
    private readonly StateTxn<BitsEditorState> __t; private readonly string __key;
    internal BitsEditorState_Bits_ItemCursor(StateTxn<BitsEditorState> t, string key) { __t = t; __key = key; }
    public void Update(Func<BitsBit, BitsBit> op) { var __k = __key; var __cur = __t.Root.Bits; var __i = __cur.FindIndex(__e => __e.Path.Equals(__k)); if (__i >= 0) __t.Root = __t.Root with { Bits = __cur.SetItem(__i, op(__cur[__i])) }; }
    public void Set(BitsBit value) { var __k = __key; var __cur = __t.Root.Bits; var __i = __cur.FindIndex(__e => __e.Path.Equals(__k)); __t.Root = __t.Root with { Bits = __i >= 0 ? __cur.SetItem(__i, value) : __cur.Add(value) }; }
    public void Remove() { var __k = __key; var __cur = __t.Root.Bits; var __i = __cur.FindIndex(__e => __e.Path.Equals(__k)); if (__i >= 0) __t.Root = __t.Root with { Bits = __cur.RemoveAt(__i) }; }
}
/// <summary>
/// Scalar cursors offer only Set, which overwrites one property of Root and copies every other
/// field unchanged.
/// </summary>
public readonly ref struct BitsEditorState_HasApplianceCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_HasApplianceCursor(StateTxn<BitsEditorState> t) { __t = t; }
    public void Set(bool value) => __t.Root = __t.Root with { HasAppliance = value };
}
public readonly ref struct BitsEditorState_RemoteOverridesCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_RemoteOverridesCursor(StateTxn<BitsEditorState> t) { __t = t; }
    /// <summary>
    /// The count is not range-checked here, so a negative or stale value is stored exactly as
    /// given.
    /// </summary>
    public void Set(int value) => __t.Root = __t.Root with { RemoteOverrides = value };
}
public readonly ref struct BitsEditorState_ApplianceOverridesCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_ApplianceOverridesCursor(StateTxn<BitsEditorState> t) { __t = t; }
    public void Set(int value) => __t.Root = __t.Root with { ApplianceOverrides = value };
}
public readonly ref struct BitsEditorState_NoticeCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_NoticeCursor(StateTxn<BitsEditorState> t) { __t = t; }
    /// <summary>
    /// Any string, including null, is stored unchanged.
    /// </summary>
    public void Set(string value) => __t.Root = __t.Root with { Notice = value };
}
/// <summary>
/// Answered writes are matched by WriteId rather than Path, so the keys used with Upsert and the
/// indexer must be write ids.
/// </summary>
public readonly ref struct BitsEditorState_AnsweredWritesCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_AnsweredWritesCursor(StateTxn<BitsEditorState> t) { __t = t; }
    public void Update(Func<EquatableArray<BitsWriteAnswered>, EquatableArray<BitsWriteAnswered>> op) { var __cur = __t.Root.AnsweredWrites; __t.Root = __t.Root with { AnsweredWrites = op(__cur) }; }
    public void Clear() => __t.Root = __t.Root with { AnsweredWrites = EquatableArray<BitsWriteAnswered>.Empty };
    public void Add(BitsWriteAnswered item) { var __cur = __t.Root.AnsweredWrites; __t.Root = __t.Root with { AnsweredWrites = __cur.Add(item) }; }
    /// <summary>
    /// Example: with write ids [w1], Upsert("w2", u, n) gives [w1, n]; calling it again with "w2"
    /// now finds index 1 and applies u.
    /// </summary>
    public void Upsert(string key, Func<BitsWriteAnswered, BitsWriteAnswered> update, BitsWriteAnswered ifNew) { var __cur = __t.Root.AnsweredWrites; var __i = __cur.FindIndex(__e => __e.WriteId.Equals(key)); __t.Root = __t.Root with { AnsweredWrites = __i >= 0 ? __cur.SetItem(__i, update(__cur[__i])) : __cur.Add(ifNew) }; }
    public BitsEditorState_AnsweredWrites_ItemCursor this[string key] => new(__t, key);
}
public readonly ref struct BitsEditorState_AnsweredWrites_ItemCursor
{
    private readonly StateTxn<BitsEditorState> __t; private readonly string __key;
    internal BitsEditorState_AnsweredWrites_ItemCursor(StateTxn<BitsEditorState> t, string key) { __t = t; __key = key; }
    public void Update(Func<BitsWriteAnswered, BitsWriteAnswered> op) { var __k = __key; var __cur = __t.Root.AnsweredWrites; var __i = __cur.FindIndex(__e => __e.WriteId.Equals(__k)); if (__i >= 0) __t.Root = __t.Root with { AnsweredWrites = __cur.SetItem(__i, op(__cur[__i])) }; }
    /// <summary>
    /// As with groups, value replaces the first entry with the key even if value.WriteId differs
    /// from the key.
    /// </summary>
    public void Set(BitsWriteAnswered value) { var __k = __key; var __cur = __t.Root.AnsweredWrites; var __i = __cur.FindIndex(__e => __e.WriteId.Equals(__k)); __t.Root = __t.Root with { AnsweredWrites = __i >= 0 ? __cur.SetItem(__i, value) : __cur.Add(value) }; }
    public void Remove() { var __k = __key; var __cur = __t.Root.AnsweredWrites; var __i = __cur.FindIndex(__e => __e.WriteId.Equals(__k)); if (__i >= 0) __t.Root = __t.Root with { AnsweredWrites = __cur.RemoveAt(__i) }; }
}
/// <summary>
/// There is no increment here, so the caller computes the new pending count and passes it in whole.
/// </summary>
public readonly ref struct BitsEditorState_RemoteRestartsPendingCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_RemoteRestartsPendingCursor(StateTxn<BitsEditorState> t) { __t = t; }
    public void Set(int value) => __t.Root = __t.Root with { RemoteRestartsPending = value };
}
public readonly ref struct BitsEditorState_ApplianceRestartsPendingCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_ApplianceRestartsPendingCursor(StateTxn<BitsEditorState> t) { __t = t; }
    public void Set(int value) => __t.Root = __t.Root with { ApplianceRestartsPending = value };
}
/// <summary>
/// Set stores the flag as given; nothing here links it to the restart counters or to HasAppliance.
/// </summary>
public readonly ref struct BitsEditorState_CanRestartRemoteCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_CanRestartRemoteCursor(StateTxn<BitsEditorState> t) { __t = t; }
    public void Set(bool value) => __t.Root = __t.Root with { CanRestartRemote = value };
}
public readonly ref struct BitsEditorState_CanRestartApplianceCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_CanRestartApplianceCursor(StateTxn<BitsEditorState> t) { __t = t; }
    public void Set(bool value) => __t.Root = __t.Root with { CanRestartAppliance = value };
}
/// <summary>
/// Presets are matched by Name; Add does not check names, so a duplicate Name hides the later
/// preset from keyed calls.
/// </summary>
public readonly ref struct BitsEditorState_PresetsCursor
{
    private readonly StateTxn<BitsEditorState> __t;
    internal BitsEditorState_PresetsCursor(StateTxn<BitsEditorState> t) { __t = t; }
    public void Update(Func<EquatableArray<BitsPreset>, EquatableArray<BitsPreset>> op) { var __cur = __t.Root.Presets; __t.Root = __t.Root with { Presets = op(__cur) }; }
    public void Clear() => __t.Root = __t.Root with { Presets = EquatableArray<BitsPreset>.Empty };
    public void Add(BitsPreset item) { var __cur = __t.Root.Presets; __t.Root = __t.Root with { Presets = __cur.Add(item) }; }
    public void Upsert(string key, Func<BitsPreset, BitsPreset> update, BitsPreset ifNew) { var __cur = __t.Root.Presets; var __i = __cur.FindIndex(__e => __e.Name.Equals(key)); __t.Root = __t.Root with { Presets = __i >= 0 ? __cur.SetItem(__i, update(__cur[__i])) : __cur.Add(ifNew) }; }
    public BitsEditorState_Presets_ItemCursor this[string key] => new(__t, key);
}
/// <summary>
/// Same lookup rules as the other item cursors, keyed by Name: Update and Remove act on the first
/// match only.
/// </summary>
public readonly ref struct BitsEditorState_Presets_ItemCursor
{
    private readonly StateTxn<BitsEditorState> __t; private readonly string __key;
    internal BitsEditorState_Presets_ItemCursor(StateTxn<BitsEditorState> t, string key) { __t = t; __key = key; }
    public void Update(Func<BitsPreset, BitsPreset> op) { var __k = __key; var __cur = __t.Root.Presets; var __i = __cur.FindIndex(__e => __e.Name.Equals(__k)); if (__i >= 0) __t.Root = __t.Root with { Presets = __cur.SetItem(__i, op(__cur[__i])) }; }
    public void Set(BitsPreset value) { var __k = __key; var __cur = __t.Root.Presets; var __i = __cur.FindIndex(__e => __e.Name.Equals(__k)); __t.Root = __t.Root with { Presets = __i >= 0 ? __cur.SetItem(__i, value) : __cur.Add(value) }; }
    public void Remove() { var __k = __key; var __cur = __t.Root.Presets; var __i = __cur.FindIndex(__e => __e.Name.Equals(__k)); if (__i >= 0) __t.Root = __t.Root with { Presets = __cur.RemoveAt(__i) }; }
}
