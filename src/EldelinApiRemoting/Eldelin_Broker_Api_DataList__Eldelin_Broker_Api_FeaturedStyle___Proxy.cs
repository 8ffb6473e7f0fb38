/// <summary>
/// Presents a remote list of FeaturedStyle objects, keyed by a remoting context and an object id,
/// as a read-only IList and IDataSource. Populate reads a count and that many objects from a byte
/// buffer into a new list and assigns it to _backing. After the first fill, each refill goes
/// through WriteBarrier and then raises Changed with this proxy as the source. Every read goes
/// through base.Read, and the IList mutators throw NotSupportedException. _backing is only replaced
/// as a whole, never modified, so a list obtained by a reader stays stable.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedStyle>, System.Collections.Generic.IList<Zalsabex.Broker.Api.FeaturedStyle>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.FeaturedStyle>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.FeaturedStyle>, System.Collections.IEnumerable, System.IDataSource {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Empty until Populate runs, so Count starts at 0.
    /// </summary>
    private System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedStyle> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedStyle>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy Copy() {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy)(object)base.MemberwiseClone();
        _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedStyle>((System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.FeaturedStyle>)_backing);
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
    /// Layout consumed: one integer count, then count encoded objects decoded by _cx.GetObject,
    /// with pos moved past all of them. A count of 0 yields an empty list; on a refill, it still
    /// raises Changed.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        int count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedStyle> items = new System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedStyle>(count);
        for (int i = 0; i < count; i++) {
            Zalsabex.Broker.Api.FeaturedStyle item = (Zalsabex.Broker.Api.FeaturedStyle)(object)_cx.GetObject(r, ref pos);
            items.Add(item);
        }
        // An initial fill raises no event. A refill replaces the list before firing Changed, so
        // handlers observe the new items.
        if (initial) {
            _backing = items;
        } else {
            base.WriteBarrier(false);
            _backing = items;
            base.FireEvent<System.DataSourceChangedDelegate>(ChangedEvent, new System.Action<System.DataSourceChangedDelegate>((System.DataSourceChangedDelegate handler) => handler.Invoke((System.IDataSource)this)));
        }
    }
    /// <summary>
    /// This list type defines no events, so any incoming id throws MissingEventException naming
    /// that id.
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
    /// All mutators, including the indexer setter, throw NotSupportedException; the list changes
    /// only when Populate replaces it.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.FeaturedStyle item) {
        throw new System.NotSupportedException();
    }
    public void RemoveAt(int index) {
        throw new System.NotSupportedException();
    }
    public void Add(Zalsabex.Broker.Api.FeaturedStyle item) {
        throw new System.NotSupportedException();
    }
    public void Clear() {
        throw new System.NotSupportedException();
    }
    public bool Remove(Zalsabex.Broker.Api.FeaturedStyle item) {
        throw new System.NotSupportedException();
    }
    public void CopyTo(Zalsabex.Broker.Api.FeaturedStyle[] array, int arrayIndex) {
        // Copies the list current at the time of the Read; List.CopyTo throws on a null array or
        // too little room after arrayIndex.
        base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedStyle>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy self) => self._backing).CopyTo(array, arrayIndex);
    }
    public int Count {
        get {
            return base.Read<int>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy self) => self._backing.Count);
        }
    }
    public bool IsReadOnly {
        get {
            return true;
        }
    }
    public int IndexOf(Zalsabex.Broker.Api.FeaturedStyle item) {
        return base.Read<int>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy self) => self._backing.IndexOf(item));
    }
    public Zalsabex.Broker.Api.FeaturedStyle this[int index] {
        get {
            return base.Read<Zalsabex.Broker.Api.FeaturedStyle>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy self) => self._backing[index]);
        }
        set {
            throw new System.NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.FeaturedStyle item) {
        return base.Read<bool>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy self) => self._backing.Contains(item));
    }
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.FeaturedStyle> GetEnumerator() {
        // Enumerates the list captured at call time; a concurrent Populate assigns a new list
        // rather than editing this one, so the enumeration neither fails nor sees the update.
        return (System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.FeaturedStyle>)(object)base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedStyle>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy self) => self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return ((System.Collections.IEnumerable)base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedStyle>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy self) => self._backing)).GetEnumerator();
    }
    /// <summary>
    /// Throws ArgumentOutOfRangeException for a bad index, whereas subscript_get returns null.
    /// </summary>
    object System.IDataSource.this[int index] {
        get {
            return base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.FeaturedStyle>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy self) => self._backing)[index];
        }
    }
    /// <summary>
    /// Same value as Count, obtained through its Read call.
    /// </summary>
    public int property_count {
        get {
            return Count;
        }
    }
    /// <summary>
    /// The index is checked against the same list it is read from, inside one Read. With 3 items,
    /// idx 0 to 2 return items, and idx 3 or -1 return null.
    /// </summary>
    public object subscript_get(int idx) {
        return base.Read<object>(new System.Func<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy, object>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedStyle___Proxy self) => {
            if (idx < 0 || !(idx < self._backing.Count)) return null; else return self._backing[idx];
        } ));
    }
    /// <summary>
    /// A single static Event shared by all instances of this class, passed to the base class when
    /// handlers are added, removed or fired.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
}
