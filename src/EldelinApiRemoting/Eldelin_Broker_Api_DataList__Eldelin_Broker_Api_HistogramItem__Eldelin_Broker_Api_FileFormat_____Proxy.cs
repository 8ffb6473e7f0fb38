/*
 * Mirrors a remote, read-only list of histogram items on the client side. Each instance is tied to
 * a remoting context and an object id. Populate decodes the list from a byte buffer and installs a
 * newly built list. After the first load, Populate also raises the Changed event. Reads go through
 * Read over the current list. Every mutating IList and ICollection member throws
 * NotSupportedException, so callers cannot edit the list through those interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Broker; using Eldelin.Broker.Api; using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>>, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>>, System.Collections.IEnumerable, System.IDataSource
{
//---------------- Fields -----------------
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Identifies the remote object within _cx and is exposed as IReferenceTypeProxy.ObjectId.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Populate replaces this list as a whole rather than editing it in place.
    /// </summary>
    private System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>>();
//---------------- Events -----------------
private static Event<System.DataSourceChangedDelegate> ChangedEvent = new Event<System.DataSourceChangedDelegate>();
//---------------- Static -----------------
//---------------- Constructors -----------------
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
//---------------- Methods -----------------
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat_____Proxy) MemberwiseClone();
        _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>>(_backing);
        return h;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context 
    { 
        get { return _cx; } 
    }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId 
    { 
        get { return _oid; } 
    }

    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The buffer holds an item count followed by that many encoded objects, and pos advances
        // past each one. For example, k = 3 leads to three GetObject calls, while k = 0 yields an
        // empty list. A negative k makes the List constructor throw ArgumentOutOfRangeException.
        var k = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        var values = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>>(k);
        for(var i = 0; i < k; i++)
        {
            var value = (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>)_cx.GetObject(r, ref pos);
            values.Add(value);
        }

        // The initial load installs the list without a write barrier and without raising Changed.
        if (initial)
        {
            _backing = values;
            return;
        }
        // The barrier runs before the swap, and Changed fires only after _backing holds the new
        // values, so handlers see the updated list.
        WriteBarrier(false);
        _backing = values;
        FireEvent<System.DataSourceChangedDelegate>(ChangedEvent, h => h(this));
    }

    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // No event ids are defined for this proxy, so every notification is rejected with the id
        // in the message.
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    // System.IDataSource Events:

    event System.DataSourceChangedDelegate System.IDataSource.Changed
    { 
        // Handlers are stored in ChangedEvent, which Populate fires on each non-initial update.
        add { AddHandler(ChangedEvent, value); } 
        remove { RemoveHandler(ChangedEvent, value); } 
    }

    public bool IsLoading 
    { 
        // Always false, because Populate fills the list synchronously.
        get { return false; } 
    }

    // System.Collections.Generic.IList Methods:

    public void Insert(int index, Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat> item)
    {
        throw new System.NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }

    // System.Collections.Generic.ICollection Methods:

    public void Add(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat> item)
    {
        throw new System.NotSupportedException();
    }

    public void Clear()
    {
        throw new System.NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat> item)
    {
        throw new System.NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>[] array, int arrayIndex)
    {
        // Copies from the list that Read returns, so ArgumentException or ArgumentNullException
        // come from List.CopyTo.
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count 
    { 
        get { return Read(self => self._backing.Count); } 
    }

    public bool IsReadOnly 
    { 
        // True, matching the mutators that throw NotSupportedException.
        get { return true; } 
    }

    // System.Collections.Generic.IList Properties:

    public int IndexOf(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat> item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat> this[int index]
    { 
        // An index out of range throws ArgumentOutOfRangeException from the list, unlike
        // subscript_get.
        get { return Read(self => self._backing[index]); } 
        set { throw new System.NotSupportedException(); } 
    }

    // System.Collections.Generic.ICollection Methods:

    public bool Contains(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat> item)
    {
        return Read(self => self._backing.Contains(item));
    }

    // System.Collections.Generic.IEnumerable Methods:

    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.FileFormat>> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return (Read(self => self._backing)).GetEnumerator();
    }

    object System.IDataSource.this[int index] 
    { 
        // Read returns the list, and the index is applied outside the Read call.
        get { return Read(self => self._backing)[index]; } 
    }

    public int property_count 
    { 
        // Same value as Count.
        get { return Count; } 
    }

    public object subscript_get(int idx)
    {
        // Out-of-range indexes give null instead of throwing. For example, with Count = 2, both
        // idx = 2 and idx = -1 return null.
        return Read(self => idx < 0 || idx >= self._backing.Count ? null : (object) self._backing[idx]);
    }
}
