/*
 * A read-only client-side view of a remote list of HistogramItem<int> values, tied to a remoting
 * context and object id. Populate decodes the serialized contents and swaps in a fresh list,
 * raising Changed on each update after the first. All reads go through the base class Read
 * accessor, and each mutating member throws NotSupportedException.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;

// ReSharper disable InconsistentNaming
// ReSharper disable PartialTypeWithSinglePart

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__int_____Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__int_____Proxy, RemotingThread>, IReferenceTypeProxy, DataList<HistogramItem<int>>
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    /// <summary>
    /// One static event key for all instances, passed to AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    private static readonly Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

    /// <summary>
    /// Populate replaces this list rather than mutating it, so a list already returned by Read,
    /// such as one being enumerated, keeps its old contents after an update.
    /// </summary>
    private List<HistogramItem<int>> _backing = new List<HistogramItem<int>>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__int_____Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__int_____Proxy Copy() { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__int_____Proxy)MemberwiseClone(); _backing = new List<HistogramItem<int>>(_backing); return h; } // special for lists

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The format is an integer count followed by that many objects; a count of 3 makes three
        // GetObject calls, each advancing pos past one item, and a count of 0 gives an empty list.
        var n = RemotingUtils.ReadInteger(r, ref pos); var p = new List<HistogramItem<int>>(n);
        for (var i = 0; i < n; i++)
        {
            var x = (HistogramItem<int>) _cx.GetObject(r, ref pos);
            p.Add(x);
        }
        // The initial fill assigns directly, with no write barrier or event; later fills call
        // WriteBarrier before the swap and then notify subscribers.
        if (initial) _backing = p;
        else { WriteBarrier(false); _backing = p; FireEvent(ChangedEvent, h => h(this)); }
    }

    /// <summary>
    /// No remote event ids are handled, so any id throws; Changed is raised from Populate instead.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) { throw new MissingEventException("unknown event id: " + eid); }

    event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

    public bool IsLoading { get { return false; } }
    /// <summary>
    /// These throw because the list is read-only, as IsReadOnly reports.
    /// </summary>
    public void Insert(int index, HistogramItem<int> item) { throw new NotSupportedException(); }
    public void RemoveAt(int index) { throw new NotSupportedException(); }
    public void Add(HistogramItem<int> item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public bool Remove(HistogramItem<int> item) { throw new NotSupportedException(); }

    public void CopyTo(HistogramItem<int>[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(HistogramItem<int> item) { return Read(self => self._backing.IndexOf(item)); }

    public HistogramItem<int> this[int index]
    {
        get { return Read(self => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains(HistogramItem<int> item) { return Read(self => self._backing.Contains(item)); }
    public IEnumerator<HistogramItem<int>> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }

    public int property_count { get { return Count; } }
    /// <summary>
    /// Unlike the indexer, an out-of-range index returns null; with Count 2, idx 2 or -1 gives
    /// null.
    /// </summary>
    public object subscript_get(int idx) { return Read(self => { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; }); }
}
