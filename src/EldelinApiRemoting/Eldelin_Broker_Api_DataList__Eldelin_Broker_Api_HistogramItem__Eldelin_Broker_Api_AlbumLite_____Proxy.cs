/*
 * Mirrors a remote read-only list of HistogramItem<AlbumLite> on the client side. The remoting
 * layer fills it through Populate, which decodes a count followed by that many objects. After the
 * first fill, each later fill replaces the whole list and raises IDataSource.Changed. Reads such
 * as Count, the indexers, IndexOf, Contains, CopyTo and enumeration go through the base class's
 * Read with a lambda that receives an instance. Every mutating IList member throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

// *********************************************************************
// DataList<HistogramItem<AlbumLite>> Proxy
// *********************************************************************

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumLite_____Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumLite_____Proxy, RemotingThread>, IReferenceTypeProxy, DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>>, IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>>, ICollection<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>>, IEnumerable<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>>, System.Collections.IEnumerable, System.IDataSource {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Populate swaps in a new list rather than editing this one, so a list already handed out by
    /// Read is never modified.
    /// </summary>
    private List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>> _backing = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumLite_____Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumLite_____Proxy Copy() {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumLite_____Proxy) MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>>(_backing);
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Decodes from r starting at pos and leaves pos just past the last item. For example, a count
    /// of 3 leads to three GetObject calls.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        var n = RemotingUtils.ReadInteger(r, ref pos);
        var v = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>>(n);
        for (var i = 0; i < n; i++) {
            var item = (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(r, ref pos);
            v.Add(item);
        }
        // The first fill only stores the list. It takes no write barrier and raises no Changed
        // event.
        if (initial) {
            _backing = v;
        } else {
            // Later fills take the write barrier before replacing the list, then notify
            // subscribers with this object as the source.
            WriteBarrier(false);
            _backing = v;
            FireEvent(ChangedEvent, h => h((IDataSource) this));
        }
    }

    /// <summary>
    /// A single static event key shared by all instances, passed to AddHandler, RemoveHandler and
    /// FireEvent.
    /// </summary>
    static Event<System.DataSourceChangedDelegate> ChangedEvent = new Event<System.DataSourceChangedDelegate>();

    /// <summary>
    /// This type declares no remote events, so any event id from the remote side throws.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new MissingEventException("unknown event id: " + eid);
    }

    event System.DataSourceChangedDelegate System.IDataSource.Changed {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    /// <summary>
    /// Contents arrive only whole through Populate, so no loading state is reported.
    /// </summary>
    public bool IsLoading { get { return false; } }

    /// <summary>
    /// The list changes only through Populate. Each mutator throws, which matches IsReadOnly
    /// returning true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite> item) {
        throw new NotSupportedException();
    }
    public void RemoveAt(int index) {
        throw new NotSupportedException();
    }
    public void Add(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite> item) {
        throw new NotSupportedException();
    }
    public void Clear() {
        throw new NotSupportedException();
    }
    public bool Remove(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite> item) {
        throw new NotSupportedException();
    }
    public void CopyTo(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>[] array, int arrayIndex) {
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count { get { return Read(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite> item) {
        return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite> this[int index] {
        get {
            return Read(self => self._backing[index]);
        }
        set {
            throw new NotSupportedException();
        }
    }

    public bool Contains(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite> item) {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.AlbumLite>> GetEnumerator() {
        // Enumerates the list captured at call time. A later Populate replaces the list but does
        // not alter it, so the enumeration is unaffected.
        return Read(self => self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }

    /// <summary>
    /// Out-of-range indexes throw from List, unlike subscript_get.
    /// </summary>
    object System.IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }

    #region Dynamic Methods
    public int property_count {
        get {
            return Count;
        }
    }
    /// <summary>
    /// Returns null for an out-of-range index instead of throwing. For example, with 3 items, idx
    /// -1 or idx 3 yields null.
    /// </summary>
    public object subscript_get(int idx) {
        return Read(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]);
    }
    #endregion
}
