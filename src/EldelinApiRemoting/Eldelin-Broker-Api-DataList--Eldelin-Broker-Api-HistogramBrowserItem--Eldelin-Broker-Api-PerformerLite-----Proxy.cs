/*
 * Mirrors a remote list of histogram browser items as a read-only local list. The remoting layer
 * calls Populate, which decodes a count and then that many objects from a byte buffer and swaps
 * them in as the whole backing list. After the initial load, each swap also raises the data source
 * Changed event. Reads go through Read on the shared-object base, and the mutating list members
 * throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;


public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____Proxy : SharedObject<global::Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____Proxy, RemotingThread>, global::Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite>>, IList<global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite>>, ICollection<global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite>>, IEnumerable<global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite>>, IEnumerable, IDataSource
{
    /// <summary>
    /// Populate uses _cx to resolve each encoded item, and IReferenceTypeProxy exposes _cx together
    /// with _oid.
    /// </summary>
    readonly IRemotingContext _cx;
    readonly long _oid;

    /// <summary>
    /// Populate replaces this list as a whole rather than editing it in place, so a list reference
    /// taken earlier keeps its old contents.
    /// </summary>
    List<Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>> _backing = new List<Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>>();


    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>>(_backing);
        return copy;
    }


    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }


    /// <summary>
    /// pos is advanced past everything this method reads, so the caller can go on decoding from
    /// there. For example, a count of 3 leads to three GetObject calls, and each call consumes one
    /// encoded item.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var vl = RemotingUtils.ReadInteger(r, ref pos);
        var n = new List<Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>>(vl);
        for (var i = 0; i < vl; i++)
        {
            var g1 = (Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
            n.Add(g1);
        }
        // An initial load sets the list without calling WriteBarrier or raising Changed. A later
        // update calls WriteBarrier(false) before the swap and notifies subscribers after it.
        if(initial) {
            _backing = n;
        }
        else
        {
            WriteBarrier(false);
            _backing = n;
            FireEvent(ChangedEvent, h => h((IDataSource)this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid) {
        // No event ids are defined for this type, so any id falls to the default case and throws.
        default: throw new MissingEventException("unknown event id: "+eid);
        }
    }


    event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
    /// <summary>
    /// Always false, because the items arrive in a single Populate call rather than incrementally.
    /// </summary>
    public bool IsLoading { get { return false; } }

    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw NotSupportedException,
    /// which matches IsReadOnly returning true. The contents change only through Populate.
    /// </summary>
    public void Insert(int index, global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite> item) { throw new NotSupportedException(); }
    public void RemoveAt(int index) { throw new NotSupportedException(); }
    public void Add(global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite> item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public bool Remove(global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite> item) { throw new NotSupportedException(); }
    public void CopyTo(global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite>[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite> item) { return Read(self => self._backing.IndexOf(item)); }

    public global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite> this[int index]
    {
        get { return Read(self => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains(global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite> item) { return Read(self => self._backing.Contains(item)); }
    /// <summary>
    /// Enumerates the list that Read returns. Because Populate swaps in a new list, an enumeration
    /// already in progress is not disturbed by an update.
    /// </summary>
    public IEnumerator<global::Zalsabex.Broker.Api.HistogramBrowserItem<global::Zalsabex.Broker.Api.PerformerLite>> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }


    object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }
    public int property_count { get { return Count; } }
    /// <summary>
    /// Unlike the indexers, an index outside 0 to Count-1 gives null instead of throwing. For
    /// example, idx 5 on a 3-item list returns null.
    /// </summary>
    public object subscript_get(int idx) { return Read(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]); }

    /// <summary>
    /// A static key that AddHandler, RemoveHandler and FireEvent use for the Changed event.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
}
