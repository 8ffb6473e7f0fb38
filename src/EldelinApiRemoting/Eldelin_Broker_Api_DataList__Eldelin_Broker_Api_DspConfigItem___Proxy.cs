/*
 * Mirrors, on the client side, a remote list of DspConfigItem objects addressed by a remoting
 * context and an object id. Contents arrive only through Populate, which decodes a count-prefixed
 * run of objects from a byte buffer and swaps in a whole new list, raising Changed on each update
 * after the first. All reads pass a lambda over _backing to Read from the SharedObject base, and
 * every mutating member throws NotSupportedException.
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
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<DspConfigItem>, IList<DspConfigItem>, ICollection<DspConfigItem>, IEnumerable<DspConfigItem>, IEnumerable, IDataSource {
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Populate replaces this list wholesale and never edits it in place, so a list already handed
    /// out by Read for enumeration or CopyTo stays stable while a newer one is installed.
    /// </summary>
    List<DspConfigItem> _backing = new List<DspConfigItem>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Proxy Copy() {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Proxy)(MemberwiseClone());
        _backing = new List<DspConfigItem>((IEnumerable<DspConfigItem>)_backing);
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
    /// Reads an integer count, then that many objects through the context, with pos advanced past
    /// each; a count of 3 means three GetObject calls into a list of capacity 3.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        int k = RemotingUtils.ReadInteger(r, ref pos);
        List<DspConfigItem> p = new List<DspConfigItem>(k);
        for (int v = 0; v < k; v++) {
            DspConfigItem x = (DspConfigItem)(_cx.GetObject(r, ref pos));
            p.Add(x);
        }
        // The first fill installs the list directly with no event. Later fills call
        // WriteBarrier(false) before the swap, then invoke every Changed handler with this proxy.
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
    /// Any event id throws, because this list defines no remote events; its changes come only
    /// through Populate.
    /// </summary>
    void IReferenceTypeProxy.
    NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }
    /// <summary>
    /// One static Event, shared by all proxies of this type, is what AddHandler, RemoveHandler and
    /// FireEvent receive.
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
    public void Insert(int index, DspConfigItem item) {
        throw new NotSupportedException();
    }
    public void RemoveAt(int index) {
        throw new NotSupportedException();
    }
    public void Add(DspConfigItem item) {
        throw new NotSupportedException();
    }
    public void Clear() {
        throw new NotSupportedException();
    }
    public bool Remove(DspConfigItem item) {
        throw new NotSupportedException();
    }
    public void CopyTo(DspConfigItem[] array, int arrayIndex) {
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
    public int IndexOf(DspConfigItem item) {
        return Read<int>(self => self._backing.IndexOf(item));
    }
    public DspConfigItem this[int index] {
        get {
            return Read<DspConfigItem>(self => self._backing[index]);
        }
        set {
            throw new NotSupportedException();
        }
    }
    public bool Contains(DspConfigItem item) {
        return Read<bool>(self => self._backing.Contains(item));
    }
    public IEnumerator<DspConfigItem> GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }
    IEnumerator IEnumerable.
    GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }
    /// <summary>
    /// Takes the current list inside Read and indexes it afterwards, so an out-of-range index
    /// throws from List rather than yielding null.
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
    /// Unlike the indexers, an out-of-range index gives null instead of throwing: with three items,
    /// both idx 3 and idx -1 return null.
    /// </summary>
    public object subscript_get(int idx) {
        return Read<object>(self => (idx < 0 || !(idx < self._backing.Count) ? (object)null : (object)(self._backing[idx])));
    }
}
