/*
 * Keeps a client-side, read-only copy of a remote list of RadianceFilter objects, addressed by a
 * remoting context and an object id. Populate decodes a count-prefixed sequence of objects from a
 * byte buffer and replaces the whole list, raising Changed for every fill except the initial one.
 * Each read hands a lambda over _backing to Read from the SharedObject base, and each mutating
 * member throws NotSupportedException.
 */
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;
using System.Collections;
using System.Collections.Generic;
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<RadianceFilter>, IList<RadianceFilter>, ICollection<RadianceFilter>, IEnumerable<RadianceFilter>, IEnumerable, IDataSource {
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Only ever swapped for a fresh list, never modified in place here, so an enumerator or CopyTo
    /// source obtained through Read keeps seeing the list it started with.
    /// </summary>
    List<RadianceFilter> _backing = new List<RadianceFilter>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Proxy Copy() {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Proxy)(MemberwiseClone());
        _backing = new List<RadianceFilter>((IEnumerable<RadianceFilter>)_backing);
        return h;
    }
    IRemotingContext IReferenceTypeProxy.
    Context {
        get {
            return _cx;
        }
    }
    long IReferenceTypeProxy.
    ObjectId {
        get {
            return _oid;
        }
    }
    /// <summary>
    /// Decodes an integer count, then fetches that many objects through the context, each call
    /// moving pos forward; with a count of 2 the new list holds two RadianceFilter entries read
    /// back to back.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        int k = RemotingUtils.ReadInteger(r, ref pos);
        List<RadianceFilter> p = new List<RadianceFilter>(k);
        for (int v = 0; v < k; v++) {
            RadianceFilter x = (RadianceFilter)(_cx.GetObject(r, ref pos));
            p.Add(x);
        }
        // An initial fill sets the list silently. Any later fill runs WriteBarrier(false) before
        // replacing the list, then calls each Changed handler with this proxy.
        if (initial) {
            _backing = p;
        } else {
            WriteBarrier(false);
            _backing = p;
            FireEvent(ChangedEvent, delegate(DataSourceChangedDelegate h) {
                    h(this);
                });
        }
    }
    /// <summary>
    /// Every event id is rejected with MissingEventException; updates reach this proxy only through
    /// Populate.
    /// </summary>
    void IReferenceTypeProxy.
    NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }
    /// <summary>
    /// One static Event instance serves all proxies of this type as the argument to AddHandler,
    /// RemoveHandler and FireEvent.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate IDataSource.
    Changed {
        add {
            AddHandler(ChangedEvent, value);
        }
        remove {
            RemoveHandler(ChangedEvent, value);
        }
    }
    public bool IsLoading {
        get {
            return false;
        }
    }
    public void Insert(int index, RadianceFilter item) {
        throw new NotSupportedException();
    }
    public void RemoveAt(int index) {
        throw new NotSupportedException();
    }
    public void Add(RadianceFilter item) {
        throw new NotSupportedException();
    }
    public void Clear() {
        throw new NotSupportedException();
    }
    public bool Remove(RadianceFilter item) {
        throw new NotSupportedException();
    }
    /// <summary>
    /// Copies from the list current at the time of the Read call, so a concurrent Populate does not
    /// alter what is copied.
    /// </summary>
    public void CopyTo(RadianceFilter[] array, int arrayIndex) {
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }
    public int Count {
        get {
            return Read(self => self._backing.Count);
        }
    }
    public bool IsReadOnly {
        get {
            return true;
        }
    }
    public int IndexOf(RadianceFilter item) {
        return Read<int>(self => self._backing.IndexOf(item));
    }
    public RadianceFilter this[int index] {
        get {
            return Read<RadianceFilter>(self => self._backing[index]);
        }
        set {
            throw new NotSupportedException();
        }
    }
    public bool Contains(RadianceFilter item) {
        return Read<bool>(self => self._backing.Contains(item));
    }
    public IEnumerator<RadianceFilter> GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }
    IEnumerator IEnumerable.
    GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }
    /// <summary>
    /// The list is fetched inside Read and indexed outside it, so a bad index throws from List
    /// rather than returning null.
    /// </summary>
    object IDataSource.
    this[int index] {
        get {
            return Read(self => self._backing)[index];
        }
    }
    public int property_count {
        get {
            return Count;
        }
    }
    /// <summary>
    /// Returns null for any index outside 0 to Count-1: with four items, idx 4 and idx -2 both give
    /// null rather than an exception.
    /// </summary>
    public object subscript_get(int idx) {
        return Read<object>(self => (idx < 0 || !(idx < self._backing.Count) ? (object)null : (object)(self._backing[idx])));
    }
}
