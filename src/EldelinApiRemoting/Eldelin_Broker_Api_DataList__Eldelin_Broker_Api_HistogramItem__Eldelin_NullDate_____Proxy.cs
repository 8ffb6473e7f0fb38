/*
 * Mirrors a remote list of histogram items on the client as a read-only list and data source. The
 * proxy is built with a remoting context and object id, and Populate then fills it from a
 * serialized payload: a count followed by that many objects decoded through the context. Each
 * later Populate swaps in a whole new list and raises Changed. Every read goes through the base
 * class's Read accessor, and mutating members throw NotSupportedException.
 */
#pragma warning disable 1591, 0414
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;

/// <summary>
/// Object representing a server-side instance of DataList&lt;Eldelin.Broker.Api.HistogramItem&lt;Zalsabex.NullDate&gt;&gt;
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_NullDate_____Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_NullDate_____Proxy,RemotingThread>, IReferenceTypeProxy, DataList<HistogramItem<NullDate>> {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Populate replaces this list as a whole rather than editing it, so a reference taken under
    /// Read keeps the contents it had at that moment.
    /// </summary>
    private List<HistogramItem<NullDate>> _backing = new List<HistogramItem<NullDate>>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_NullDate_____Proxy (IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_NullDate_____Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_NullDate_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_NullDate_____Proxy)MemberwiseClone();
        _backing = new List<HistogramItem<NullDate>>(_backing);
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get {
        return _cx;
    }}
    long IReferenceTypeProxy.ObjectId { get {
        return _oid;
    }}
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // Payload layout is an integer count, then that many objects each decoded by the context;
        // a count of 2 consumes the integer and two objects, leaving pos just past the second.
        var count = r.ReadInteger(ref pos);
        var m = new List<HistogramItem<NullDate>>(count);
        for (var i = 0; i < count; i++) {
            var el = (HistogramItem<NullDate>)_cx.GetObject(r, ref pos);
            m.Add(el);
        }
        // The first fill assigns directly and raises no event; later fills pass through
        // WriteBarrier before the swap and then notify Changed subscribers with this proxy.
        if (initial) {
            _backing = m;
        } else {
            WriteBarrier(false);
            _backing = m;
            FireEvent(ChangedEvent, h => h(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        // No remote events are declared for this list, so any event id is rejected.
        throw new MissingEventException("unknown event id: "+eid);
    }

    event DataSourceChangedDelegate IDataSource.Changed { add {
        AddHandler(ChangedEvent, value);
    } remove {
        RemoveHandler(ChangedEvent, value);
    }}

    /// <summary>
    /// Static event key passed to AddHandler, RemoveHandler and FireEvent for the Changed event.
    /// </summary>
    private static readonly Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

    public bool IsLoading { get {
        return false;
    }}

    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw; the contents change
    /// only through Populate.
    /// </summary>
    public void Insert(int index, HistogramItem<NullDate> item) {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index) {
        throw new NotSupportedException();
    }

    public void Add(HistogramItem<NullDate> item) {
        throw new NotSupportedException();
    }

    public void Clear() {
        throw new NotSupportedException();
    }

    public bool Remove(HistogramItem<NullDate> item) {
        throw new NotSupportedException();
    }

    public void CopyTo(HistogramItem<NullDate>[] array, int arrayIndex) {
        // Only the list reference is fetched under Read; the copy then runs on that list, which
        // Populate never edits in place.
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count { get {
        return Read(self => self._backing.Count);
    }}

    public bool IsReadOnly { get {
        return true;
    }}

    public int IndexOf(HistogramItem<NullDate> item) {
        return Read(self => self._backing.IndexOf(item));
    }

    public HistogramItem<NullDate> this[int index] {
        get {
            return Read(self => self._backing[index]);
        }
        set {
            throw new NotSupportedException();
        }
    }

    public bool Contains(HistogramItem<NullDate> item) {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<HistogramItem<NullDate>> GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }

    object IDataSource.this[int index] { get {
        return Read(self => self._backing)[index];
    }}

    public int property_count { get {
        return Count;
    }}

    public object subscript_get(int idx) {
        return Read<object>(self => {
            // Unlike the indexer, an out-of-range index yields null instead of throwing: with
            // three items, idx 3 or -1 returns null.
            if (idx < 0 || idx >= self._backing.Count) return null;
            return self._backing[idx];
        });
    }
}
#pragma warning restore 1591
