/*
 * Holds the client's copy of a remote disc list. Populate decodes a count and that many discs into
 * a new list and swaps it in whole. The read members take the current list through Read, so each
 * works on one complete list. Updates after the first raise Changed after the swap. Every member
 * that would change the list throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

/// <summary>
/// The client's read-only copy of an album's discs, replaced whole from its updates; as the
/// remoting generator (Codegen) writes it.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Disc___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Disc___Proxy,Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Disc> {
    readonly IRemotingContext _cx;
    readonly long _oid;

    /// <summary>
    /// Starts empty, so Count is 0 and enumeration yields nothing before the first Populate; the
    /// list is only ever replaced, never changed in place.
    /// </summary>
    List<Zalsabex.Broker.Api.Disc> _backing = new List<Zalsabex.Broker.Api.Disc>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Disc___Proxy(IRemotingContext cx, long oid) {
        _cx  = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Disc___Proxy Copy() {
        var ret = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Disc___Proxy)MemberwiseClone();
        // After the shallow clone both objects point at one list; this gives this instance a fresh
        // copy, while the returned clone keeps the list it already had.
        _backing = new List<Zalsabex.Broker.Api.Disc>(_backing);
        return ret;
    }

    IRemotingContext IReferenceTypeProxy.Context  { get { return _cx;  } }
    long             IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// props is not used here: the record is a count followed by that many object references, each
    /// resolved by the context and each moving pos forward.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        int count = RemotingUtils.ReadInteger(r, ref pos);
        // The initial capacity is bounded by the bytes left, so a large count does not reserve a
        // large list up front; a count of 1000000 with 40 bytes left reserves 40 slots.
        var backing = new List<Zalsabex.Broker.Api.Disc>(System.Math.Min(count, r.Length - pos));
        for (int i = 0; i < count; i++) {
            Zalsabex.Broker.Api.Disc _item;
            _item = (Zalsabex.Broker.Api.Disc)_cx.GetObject(r, ref pos);
           backing.Add(_item);
        }
        // An initial fill swaps the list in with no barrier and no event; a later fill calls
        // WriteBarrier before the swap and raises Changed after it, so handlers see the new list.
        if (initial) {
            _backing = backing;
        } else {
            WriteBarrier();
            _backing = backing;
            FireEvent(ChangedEvent, h => h(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    //
    // DataList<Zalsabex.Broker.Api.Disc> implementation
    //
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate IDataSource.Changed {
        add    { AddHandler   (ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    public bool IsLoading { get { return false; } }
    public void Insert(int index, Zalsabex.Broker.Api.Disc item)          { throw new NotSupportedException(); }
    public void RemoveAt(int index)                 { throw new NotSupportedException(); }
    public void Add(Zalsabex.Broker.Api.Disc item)                        { throw new NotSupportedException(); }
    public void Clear()                             { throw new NotSupportedException(); }
    public bool Remove(Zalsabex.Broker.Api.Disc item)                     { throw new NotSupportedException(); }
    /// <summary>
    /// CopyTo and the enumerators take the current list inside Read and use it outside; because
    /// updates swap in a new list, an enumeration already under way is not disturbed.
    /// </summary>
    public void CopyTo(Zalsabex.Broker.Api.Disc[] array, int arrayIndex)  { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int Count                                { get { return Read(self => self._backing.Count); } }
    public bool IsReadOnly                          { get { return true; } }
    public int IndexOf(Zalsabex.Broker.Api.Disc item)                     { return Read (self => self._backing.IndexOf(item)); }
    public Zalsabex.Broker.Api.Disc this[int index] {
        get { return Read(self => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }
    public bool Contains(Zalsabex.Broker.Api.Disc item)                   { return Read(self => self._backing.Contains(item)); }
    public IEnumerator<Zalsabex.Broker.Api.Disc> GetEnumerator()          { return Read(self => self._backing).GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return ((System.Collections.IEnumerable)Read(self => self._backing)).GetEnumerator();
    }
    /// <summary>
    /// Unlike subscript_get, this indexer throws for an index out of range, as List indexing does.
    /// </summary>
    object IDataSource.this[int index]              { get { return Read(self => self._backing)[index]; } }
    public int property_count                       { get { return Count; } }
    /// <summary>
    /// Returns null for any index outside 0 to Count-1 instead of throwing; with 3 discs, both -1
    /// and 3 give null.
    /// </summary>
    public object subscript_get(int idx)            {
        return Read<object>(self => {
            if (idx < 0 || idx >= self._backing.Count) return null;
            return self._backing[idx];
        });
    }
}
