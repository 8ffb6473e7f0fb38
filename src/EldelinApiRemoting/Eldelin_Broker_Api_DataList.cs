/// <summary>
/// A read-only list proxy for a remote collection of DspChannel objects, identified by a remoting
/// context and an object id. Populate decodes a length-prefixed run of objects from a byte buffer
/// and swaps in a fresh backing list. On updates after the first, it passes a write barrier and
/// raises the data-source Changed event. All reads go through Read on the shared-object base, and
/// every mutating list member throws NotSupportedException, so Populate is the only way the
/// contents change.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspChannel___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspChannel___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.DspChannel>, System.Collections.Generic.IList<Zalsabex.Broker.Api.DspChannel>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.DspChannel>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.DspChannel>, System.Collections.IEnumerable, System.IDataSource
{
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    readonly long _oid;
    System.Collections.Generic.List<Zalsabex.Broker.Api.DspChannel> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.DspChannel>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspChannel___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspChannel___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspChannel___Proxy)MemberwiseClone();
        _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.DspChannel>(_backing);
        return h;
    }
    #region IReferenceTypeProxy implementation
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Reads an integer count from r at pos, then that many objects through _cx.GetObject, which
    /// moves pos past each one. For example, a count of 3 yields a three-element list and leaves
    /// pos after the third object. With initial set, the list is stored without a barrier or event.
    /// Otherwise WriteBarrier(false) comes before the swap and Changed fires after it.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int arrayDimension0ActualLength = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        var list = new System.Collections.Generic.List<Zalsabex.Broker.Api.DspChannel>(arrayDimension0ActualLength);
        for (int i = 0; i < arrayDimension0ActualLength; i++)
        {
            Zalsabex.Broker.Api.DspChannel elem = (Zalsabex.Broker.Api.DspChannel)_cx.GetObject(r, ref pos);
            list.Add(elem);
        }
        // The backing list is replaced rather than edited, so a list reference already handed out
        // by Read keeps its old contents.
        if (initial) _backing = list;
        else
        {
            WriteBarrier(false);
            _backing = list;
            
            FireEvent(ChangedEvent, h => h(this));
        }
    }
    /// <summary>
    /// No event ids are defined for this type, so every id throws MissingEventException.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
    #endregion
    /// <summary>
    /// Static, so one event key is shared by all instances of this proxy type; handlers are stored
    /// per instance through the base AddHandler and RemoveHandler.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { base.AddHandler(ChangedEvent, value); }
        remove { base.RemoveHandler(ChangedEvent, value); }
    }
    /// <summary>
    /// Always false, because Populate delivers the whole list in one call.
    /// </summary>
    public bool IsLoading
    {
        get {
            return false;
        }
    }
    /// <summary>
    /// Mutating members throw, because contents come only from Populate.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.DspChannel item) { throw new System.NotSupportedException(); }
    public void RemoveAt(int index) { throw new System.NotSupportedException(); }
    public void Add(Zalsabex.Broker.Api.DspChannel item) { throw new System.NotSupportedException(); }
    public void Clear() { throw new System.NotSupportedException(); }
    public bool Remove(Zalsabex.Broker.Api.DspChannel item) { throw new System.NotSupportedException(); }
    /// <summary>
    /// Read returns the list reference itself, and the copy happens outside the Read call.
    /// </summary>
    public void CopyTo(Zalsabex.Broker.Api.DspChannel[] array, int arrayIndex) { Read(p => p._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(p => p._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(Zalsabex.Broker.Api.DspChannel item) { return Read(p => p._backing.IndexOf(item)); }
    public Zalsabex.Broker.Api.DspChannel this[int index] {
        get {
            return Read(p => p._backing[index]); 
        }
        set {
            throw new System.NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.DspChannel item) { return Read(p => p._backing.Contains(item)); }
    /// <summary>
    /// Enumerates the list instance current at the time of the call; a later Populate swaps in a
    /// new list and does not disturb this enumerator.
    /// </summary>
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.DspChannel> GetEnumerator() { return Read(p => p._backing).GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Read(p => p._backing).GetEnumerator(); }
    /// <summary>
    /// Uses the list indexer, so an out-of-range index throws, unlike subscript_get.
    /// </summary>
    object System.IDataSource.this[int index] { get { return Read(p => p._backing)[index]; } }
    public int property_count { get { return Count; } }
    /// <summary>
    /// A bounds-checked lookup: for a two-element list, idx 2 or -1 returns null instead of
    /// throwing.
    /// </summary>
    public object subscript_get(int idx)
    {
        return Read(
            p => {
                if (idx < 0 || idx >= p._backing.Count) return null;
                return p._backing[idx];
            }
        );
    }
}
/// <summary>
/// A read-only list proxy for a remote collection of PEQDelayRule objects, built exactly like the
/// DspChannel proxy above. Populate reads a count and that many objects from the remoting buffer
/// and replaces the backing list. On non-initial updates it also passes a write barrier and fires
/// Changed. Reads go through Read, and mutating list members throw NotSupportedException.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQDelayRule___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQDelayRule___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQDelayRule>, System.Collections.Generic.IList<Zalsabex.Broker.Api.PEQDelayRule>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.PEQDelayRule>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PEQDelayRule>, System.Collections.IEnumerable, System.IDataSource
{
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    readonly long _oid;
    System.Collections.Generic.List<Zalsabex.Broker.Api.PEQDelayRule> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.PEQDelayRule>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQDelayRule___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQDelayRule___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQDelayRule___Proxy)MemberwiseClone();
        _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.PEQDelayRule>(_backing);
        return h;
    }
    #region IReferenceTypeProxy implementation
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Decodes a count followed by that many objects, each read through _cx.GetObject, which moves
    /// pos forward. A count of 0 yields an empty list and consumes only the integer. Initial loads
    /// store the list silently, while later loads go through WriteBarrier(false), swap the list,
    /// then raise Changed.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int arrayDimension0ActualLength = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        var list = new System.Collections.Generic.List<Zalsabex.Broker.Api.PEQDelayRule>(arrayDimension0ActualLength);
        for (int i = 0; i < arrayDimension0ActualLength; i++)
        {
            Zalsabex.Broker.Api.PEQDelayRule elem = (Zalsabex.Broker.Api.PEQDelayRule)_cx.GetObject(r, ref pos);
            list.Add(elem);
        }
        if (initial) _backing = list;
        else
        {
            WriteBarrier(false);
            _backing = list;
            
            FireEvent(ChangedEvent, h => h(this));
        }
    }
    /// <summary>
    /// No event ids are defined for this type, so any id throws MissingEventException.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
    #endregion
    /// <summary>
    /// A static key shared across instances; the base class keeps the actual handlers for each
    /// instance.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { base.AddHandler(ChangedEvent, value); }
        remove { base.RemoveHandler(ChangedEvent, value); }
    }
    public bool IsLoading
    {
        get {
            return false;
        }
    }
    /// <summary>
    /// All mutation is rejected, because the list mirrors remote state and changes only through
    /// Populate.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.PEQDelayRule item) { throw new System.NotSupportedException(); }
    public void RemoveAt(int index) { throw new System.NotSupportedException(); }
    public void Add(Zalsabex.Broker.Api.PEQDelayRule item) { throw new System.NotSupportedException(); }
    public void Clear() { throw new System.NotSupportedException(); }
    public bool Remove(Zalsabex.Broker.Api.PEQDelayRule item) { throw new System.NotSupportedException(); }
    /// <summary>
    /// Copies from the list reference obtained inside Read; since Populate swaps lists instead of
    /// editing them, that reference stays consistent.
    /// </summary>
    public void CopyTo(Zalsabex.Broker.Api.PEQDelayRule[] array, int arrayIndex) { Read(p => p._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(p => p._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(Zalsabex.Broker.Api.PEQDelayRule item) { return Read(p => p._backing.IndexOf(item)); }
    public Zalsabex.Broker.Api.PEQDelayRule this[int index] {
        get {
            return Read(p => p._backing[index]); 
        }
        set {
            throw new System.NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.PEQDelayRule item) { return Read(p => p._backing.Contains(item)); }
    /// <summary>
    /// The enumerator walks whichever list was current at the call, even if a later Populate
    /// replaces it.
    /// </summary>
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.PEQDelayRule> GetEnumerator() { return Read(p => p._backing).GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Read(p => p._backing).GetEnumerator(); }
    /// <summary>
    /// Throws on a bad index, whereas subscript_get returns null.
    /// </summary>
    object System.IDataSource.this[int index] { get { return Read(p => p._backing)[index]; } }
    public int property_count { get { return Count; } }
    /// <summary>
    /// Returns null for any index outside 0 to Count - 1, for example 5 on a five-element list.
    /// </summary>
    public object subscript_get(int idx)
    {
        return Read(
            p => {
                if (idx < 0 || idx >= p._backing.Count) return null;
                return p._backing[idx];
            }
        );
    }
}
