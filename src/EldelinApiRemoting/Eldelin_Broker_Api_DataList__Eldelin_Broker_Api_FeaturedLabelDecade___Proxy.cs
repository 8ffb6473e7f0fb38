/// <summary>
/// Mirrors a remote list of FeaturedLabelDecade objects, identified by a remoting context and an
/// object id, as a read-only IList and IDataSource. Populate decodes an item count and that many
/// objects from a byte buffer, builds a fresh list and swaps it into _backing. On any fill after
/// the first, it calls WriteBarrier before the swap and raises Changed afterwards. Readers go
/// through base.Read with lambdas over _backing, and every IList mutator throws
/// NotSupportedException. Because _backing is only ever reassigned and never edited, a list
/// returned by Read keeps the contents it had when it was read.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedLabelDecade>, System.Collections.Generic.IList<Zalsabex.Broker.Api.FeaturedLabelDecade>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.FeaturedLabelDecade>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.FeaturedLabelDecade>, System.Collections.IEnumerable, System.IDataSource {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Starts empty, so Count is 0 and lookups find nothing before the first Populate.
    /// </summary>
    private System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedLabelDecade> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedLabelDecade>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy Copy() {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy)(object)base.MemberwiseClone();
        _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedLabelDecade>((System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.FeaturedLabelDecade>)_backing);
        return copy;
    }
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }
    /// <summary>
    /// Reads an integer count, then that many encoded objects resolved by the context. pos advances
    /// past everything consumed, so the caller can keep reading after the list. For example, a
    /// count of 3 leads to three GetObject calls and a three-item list.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        int count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        // The count only sets capacity; a negative count makes the List constructor throw
        // ArgumentOutOfRangeException before any object is read.
        System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedLabelDecade> items = new System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedLabelDecade>(count);
        for (int i = 0; i < count; i++) {
            Zalsabex.Broker.Api.FeaturedLabelDecade item = (Zalsabex.Broker.Api.FeaturedLabelDecade)(object)_cx.GetObject(r, ref pos);
            items.Add(item);
        }
        // The first fill assigns directly and raises no event. Later fills notify handlers only
        // after the new list is in place, so a handler that reads Count or items sees the new
        // contents.
        if (initial) {
            _backing = items;
        } else {
            base.WriteBarrier(false);
            _backing = items;
            base.FireEvent<System.DataSourceChangedDelegate>(ChangedEvent, new System.Action<System.DataSourceChangedDelegate>((System.DataSourceChangedDelegate handler) => handler.Invoke((System.IDataSource)this)));
        }
    }
    /// <summary>
    /// No event ids are handled for this list type, so every id throws MissingEventException
    /// carrying that id.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid.ToString());
    }
    event System.DataSourceChangedDelegate System.IDataSource.Changed {
        add {
            base.AddHandler<System.DataSourceChangedDelegate>((Eldelin.Concurrency.Event)ChangedEvent, value);
        }
        remove {
            base.RemoveHandler<System.DataSourceChangedDelegate>((Eldelin.Concurrency.Event)ChangedEvent, value);
        }
    }
    public bool IsLoading {
        get {
            return false;
        }
    }
    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw NotSupportedException,
    /// which matches IsReadOnly returning true; contents change only through Populate.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.FeaturedLabelDecade item) {
        throw new System.NotSupportedException();
    }
    public void RemoveAt(int index) {
        throw new System.NotSupportedException();
    }
    public void Add(Zalsabex.Broker.Api.FeaturedLabelDecade item) {
        throw new System.NotSupportedException();
    }
    public void Clear() {
        throw new System.NotSupportedException();
    }
    public bool Remove(Zalsabex.Broker.Api.FeaturedLabelDecade item) {
        throw new System.NotSupportedException();
    }
    public void CopyTo(Zalsabex.Broker.Api.FeaturedLabelDecade[] array, int arrayIndex) {
        // Copies from the list that is current at the moment of the Read; List.CopyTo throws if
        // array is null or too short from arrayIndex onward.
        base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedLabelDecade>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy self) => self._backing).CopyTo(array, arrayIndex);
    }
    public int Count {
        get {
            return base.Read<int>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy self) => self._backing.Count);
        }
    }
    public bool IsReadOnly {
        get {
            return true;
        }
    }
    public int IndexOf(Zalsabex.Broker.Api.FeaturedLabelDecade item) {
        return base.Read<int>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy self) => self._backing.IndexOf(item));
    }
    public Zalsabex.Broker.Api.FeaturedLabelDecade this[int index] {
        get {
            return base.Read<Zalsabex.Broker.Api.FeaturedLabelDecade>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy self) => self._backing[index]);
        }
        set {
            throw new System.NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.FeaturedLabelDecade item) {
        return base.Read<bool>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy self) => self._backing.Contains(item));
    }
    /// <summary>
    /// The enumerator walks the list obtained at call time. A later Populate swaps in a new list
    /// without touching the old one, so an ongoing enumeration keeps seeing the old items and does
    /// not fail.
    /// </summary>
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.FeaturedLabelDecade> GetEnumerator() {
        return (System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.FeaturedLabelDecade>)(object)base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedLabelDecade>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy self) => self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return ((System.Collections.IEnumerable)base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedLabelDecade>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy self) => self._backing)).GetEnumerator();
    }
    /// <summary>
    /// Unlike subscript_get, an out-of-range index here throws ArgumentOutOfRangeException from the
    /// List indexer.
    /// </summary>
    object System.IDataSource.this[int index] {
        get {
            return base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedLabelDecade>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy self) => self._backing)[index];
        }
    }
    public int property_count {
        get {
            return Count;
        }
    }
    /// <summary>
    /// The bounds check and the fetch run inside the same Read, so both see the same list. Out of
    /// range returns null instead of throwing; with 2 items, idx 1 returns the second item, while
    /// idx 2 or -1 returns null.
    /// </summary>
    public object subscript_get(int idx) {
        return base.Read<object>(new System.Func<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy, object>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedLabelDecade___Proxy self) => {
            if (idx < 0 || !(idx < self._backing.Count)) return null; else return self._backing[idx];
        } ));
    }
    /// <summary>
    /// Static, so one Event object is shared by every instance of this class; Changed add/remove
    /// and FireEvent all pass it to the base class.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
}
