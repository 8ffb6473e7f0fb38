/*
 * Mirrors a remote, read-only list of HistogramItem<PerformerType> values, identified by a
 * remoting context and an object id. Populate decodes a length-prefixed run of objects from a byte
 * buffer through that context and replaces the whole backing list at once. On later updates it
 * also raises Changed. Readers reach the list through the base class's Read, and every mutating
 * list member throws NotSupportedException.
 */
using Zalsabex.Broker.Remoting;
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>>, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>>, System.Collections.IEnumerable, System.IDataSource {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Replaced as a whole by Populate and never edited in place, so a reader holds either the old
    /// list or the new one.
    /// </summary>
    private System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    /// <summary>
    /// Builds the copy with a member-wise clone of this proxy.
    /// </summary>
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy Copy() {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_PerformerType_____Proxy)(object)base.MemberwiseClone();
        _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>>((System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>>)_backing);
        return h;
    }
    Zalsabex.Broker.Remoting.IRemotingContext IReferenceTypeProxy.Context {
        get { return _cx; }
    }
    long IReferenceTypeProxy.ObjectId {
        get { return _oid; }
    }
    /// <summary>
    /// The count prefix tells how many objects follow, and each GetObject call moves pos past one
    /// object. For example, with a count of 3 the loop reads three objects and _backing becomes a
    /// three-item list. A count of 0 gives an empty list.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        int k = RemotingUtils.ReadInteger(r, ref pos);
        // Filling a fresh list keeps readers from ever seeing a half-filled _backing.
        var p = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>>(k);
        for (int v = 0; v < k; v++) {
            Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType> x = (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>)_cx.GetObject(r, ref pos);
            p.Add(x);
        }
        // The first fill only assigns the list. Later refreshes call WriteBarrier(false) before
        // the swap and then notify Changed subscribers, passing this proxy.
        if (initial) _backing = p; else {
        WriteBarrier(false);
        _backing = p;
        FireEvent(ChangedEvent, (System.DataSourceChangedDelegate h) => h(this));
        }
    }
    /// <summary>
    /// This proxy handles no remote events, so any event id throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
    event System.DataSourceChangedDelegate System.IDataSource.Changed {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    public bool IsLoading {
        get {
            return false;
        }
    }
    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw NotSupportedException,
    /// which matches IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType> item) {
        throw new System.NotSupportedException();
    }
    public void RemoveAt(int index) {
        throw new System.NotSupportedException();
    }
    public void Add(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType> item) {
        throw new System.NotSupportedException();
    }
    public void Clear() {
        throw new System.NotSupportedException();
    }
    public bool Remove(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType> item) {
        throw new System.NotSupportedException();
    }
    public void CopyTo(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>[] array, int arrayIndex) {
        // The list reference comes from Read, and the copy runs on that reference.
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
    public int IndexOf(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType> item) {
        return Read(self => self._backing.IndexOf(item));
    }
    public Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType> this[int index] {
        get {
            return Read(self => self._backing[index]);
        }
        set {
            throw new System.NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType> item) {
        return Read(self => self._backing.Contains(item));
    }
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerType>> GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }
    object System.IDataSource.this[int index] {
        get {
            // An out-of-range index here throws from List, unlike subscript_get.
            return Read(self => self._backing)[index];
        }
    }
    /// <summary>
    /// Reports the same value as Count.
    /// </summary>
    public int property_count {
        get {
            return Count;
        }
    }
    /// <summary>
    /// Returns null instead of throwing when the index is out of range. With 2 items, idx -1 and
    /// idx 2 both give null, and idx 1 gives the second item.
    /// </summary>
    public object subscript_get(int idx) {
        return Read(self => { if (idx < 0 || idx >= self._backing.Count) return null; else return self._backing[idx]; });
    }
    /// <summary>
    /// Static, so all instances share it. It serves as the key for AddHandler, RemoveHandler and
    /// FireEvent.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
}
