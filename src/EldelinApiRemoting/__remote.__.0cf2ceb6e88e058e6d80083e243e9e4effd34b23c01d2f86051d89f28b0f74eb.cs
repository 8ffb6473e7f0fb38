/// <summary>
/// Mirrors a remote list of ImprovedItem objects as a read-only local list. The remoting layer
/// creates it with a context and an object id, then calls Populate to decode a count and item
/// references from a byte buffer into a new list that replaces the backing list. After the first
/// fill, each replacement is preceded by WriteBarrier(false) and followed by a Changed event.
/// Readers reach the list only through the base class's Read method, passing a delegate over the
/// instance, and every mutating IList member throws NotSupportedException.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy :
    Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy,Zalsabex.Broker.RemotingThread>,
    Zalsabex.Broker.Remoting.IReferenceTypeProxy,
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ImprovedItem>,
    System.Collections.Generic.IList<Zalsabex.Broker.Api.ImprovedItem>,
    System.Collections.Generic.ICollection<Zalsabex.Broker.Api.ImprovedItem>,
	System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.ImprovedItem>,
    System.Collections.IEnumerable,
    System.IDataSource
{
	/// <summary>
	/// Static, so one Event object is shared by every proxy of this type; the Changed accessors add
	/// and remove handlers on it through the base class.
	/// </summary>
	private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent =
		new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();


    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Together with _cx, this id is what the proxy exposes through IReferenceTypeProxy.
    /// </summary>
    readonly long              _oid;

    /// <summary>
    /// Starts empty, so reads before the first Populate see zero items; the code here replaces the
    /// list as a whole rather than editing it in place.
    /// </summary>
    System.Collections.Generic.List<Zalsabex.Broker.Api.ImprovedItem> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.ImprovedItem>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy)MemberwiseClone();
        _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.ImprovedItem>(_backing);
        return h;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Wire layout is an integer count followed by that many object references, each decoded by
        // the context with pos advanced past it; for example, size 3 makes three GetObject calls
        // and leaves pos after the third.
        int size          = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        // Filling a local list and assigning it at the end keeps _backing from ever holding a
        // half-filled list.
        var   local_backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.ImprovedItem>(size);
        for (int n = 0; n < size; n++)
        {
            var index0 = (Zalsabex.Broker.Api.ImprovedItem)_cx.GetObject(r, ref pos);
            local_backing.Add(index0);
        }
        // The first fill assigns directly, with no barrier and no event; later fills call the
        // barrier before the swap and then raise Changed.
        if (initial) {
            _backing = local_backing;
        } else {
            WriteBarrier(false);
            _backing = local_backing;
            FireEvent<System.DataSourceChangedDelegate>(ChangedEvent, this.InvokeChanged);
        }
    }

    /// <summary>
    /// Adapter handed to FireEvent so that each handler is called with this proxy.
    /// </summary>
    void InvokeChanged(System.DataSourceChangedDelegate h) => h(this);

    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // No remote events are declared for this type, so every event id throws.
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    event System.DataSourceChangedDelegate System.IDataSource.Changed {
        add    { AddHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); }
        remove { RemoveHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); }
    }

	public bool IsLoading {
        get { return false; }
    }

    /// <summary>
    /// Like the other mutators it throws, which matches IsReadOnly being true and leaves Populate
    /// as the only writer of the contents.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.ImprovedItem item)
    {
        throw new System.NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }

    public void Add(Zalsabex.Broker.Api.ImprovedItem item)
    {
        throw new System.NotSupportedException();
    }

    public void Clear()
    {
        throw new System.NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.ImprovedItem item)
    {
        throw new System.NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.ImprovedItem[] array, int arrayIndex)
    {
        // Each read runs through the base class's Read with a delegate over the instance; the
        // static lambdas capture nothing, while the others capture their argument.
        Read<System.Collections.Generic.List<Zalsabex.Broker.Api.ImprovedItem>>(static p=>p._backing).CopyTo(array, arrayIndex);
    }

    public int Count { get {
        return Read<int>(static p=>p._backing.Count);
    }}

    public bool IsReadOnly { get { return true; } }

    public int IndexOf(Zalsabex.Broker.Api.ImprovedItem item)
    {
        return Read<int>(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy self) { return self._backing.IndexOf(item); });
    }

    public Zalsabex.Broker.Api.ImprovedItem this[int index] { get {
        // An out-of-range index throws from the List<T> indexer, and the setter always throws.
        return Read<Zalsabex.Broker.Api.ImprovedItem>(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy self) { return self._backing[index]; });
    } set {
        throw new System.NotSupportedException();
    }}

    public bool Contains(Zalsabex.Broker.Api.ImprovedItem item)
    {
        return Read<bool>(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy self) { return self._backing.Contains(item); });
    }

    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.ImprovedItem> GetEnumerator()
    {
        return Read<System.Collections.Generic.List<Zalsabex.Broker.Api.ImprovedItem>>(static p=>p._backing).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read<System.Collections.Generic.List<Zalsabex.Broker.Api.ImprovedItem>>(static p=>p._backing).GetEnumerator();
    }

    /// <summary>
    /// Uses the same List&lt;T&gt; indexer, so a bad index throws here, unlike subscript_get.
    /// </summary>
    object System.IDataSource.this[int index] { get { return Read<System.Collections.Generic.List<Zalsabex.Broker.Api.ImprovedItem>>(static p=>p._backing)[index]; } }
    public int property_count { get { return Count; } }
    /// <summary>
    /// Returns null instead of throwing for an out-of-range index; with 3 items, an idx of -1 or 3
    /// gives null and an idx of 2 gives the last item.
    /// </summary>
    public object     subscript_get(int idx) { return Read<object>(delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ImprovedItem___Proxy self) { if (idx < 0 || idx >= self._backing.Count) return null; else return self._backing[idx]; }); }
}
