/// <summary>
/// Mirrors a remote object, identified by a remoting context and an object id, as a read-only list
/// of HistogramItem&lt;string&gt;. Its contents come only from Populate, which decodes a
/// count-prefixed run of objects from a byte buffer into a fresh list and swaps it in whole;
/// updates after the first one also raise the Changed event. Every read goes through base.Read
/// against the current list, and every mutating member throws NotSupportedException.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<string>>, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.HistogramItem<string>>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistogramItem<string>>, System.Collections.IEnumerable, System.IDataSource
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Holds the current snapshot. Populate replaces it with a new list rather than editing it in
    /// place, so a list reference already handed out keeps its old contents.
    /// </summary>
    private System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<string>> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<string>>();
    
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy Copy()
    {
        // MemberwiseClone gives a shallow copy, so the clone starts with the same context, object
        // id and list reference.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy)base.MemberwiseClone();
        _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<string>>(_backing);
        return h;
    }
    
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get
        {
            return _cx;
        }
    }
    
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get
        {
            return _oid;
        }
    }
    
    /// <summary>
    /// Reads a 32-bit-style count and then that many objects, each decoded by the context. For
    /// example, a count of 3 means three GetObject calls, each moving pos forward past one encoded
    /// object. On return, pos is just past the list.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int k = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        // Pre-sizes the list to the decoded count. A count of zero yields an empty list, which
        // still replaces the old one.
        System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<string>> p = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<string>>(k);
        for(int v = 0; v < k; v++)
        {
            Zalsabex.Broker.Api.HistogramItem<string> x = (Zalsabex.Broker.Api.HistogramItem<string>)_cx.GetObject(r, ref pos);
            p.Add(x);
        }
        // The first fill swaps the list in with no write barrier and no event.
        if(initial)
        {
            _backing = p;
            return;
        }
        // Later fills pass through the write barrier before swapping the list. Listeners are then
        // told after the new list is in place, so a handler reading the list sees the new items.
        base.WriteBarrier(false);
        _backing = p;
        base.FireEvent<System.DataSourceChangedDelegate>(ChangedEvent, delegate(System.DataSourceChangedDelegate h)
        {
            h.Invoke(this);
        });
    }
    
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // This type handles no remote events, so every event id ends in this exception.
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
    
    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add
        {
            base.AddHandler<System.DataSourceChangedDelegate>(ChangedEvent, value);
        }
        remove
        {
            base.RemoveHandler<System.DataSourceChangedDelegate>(ChangedEvent, value);
        }
    }
    
    /// <summary>
    /// Static key that the add, remove and fire calls pass to the base class to find this event's
    /// handlers.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
    
    public bool IsLoading
    {
        get
        {
            // Data arrives synchronously in Populate, so this proxy never reports a load in
            // progress.
            return false;
        }
    }
    
    public void Insert(int index, Zalsabex.Broker.Api.HistogramItem<string> item)
    {
        throw new System.NotSupportedException();
    }
    
    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }
    
    public void Add(Zalsabex.Broker.Api.HistogramItem<string> item)
    {
        throw new System.NotSupportedException();
    }
    
    public void Clear()
    {
        throw new System.NotSupportedException();
    }
    
    public bool Remove(Zalsabex.Broker.Api.HistogramItem<string> item)
    {
        throw new System.NotSupportedException();
    }
    
    public void CopyTo(Zalsabex.Broker.Api.HistogramItem<string>[] array, int arrayIndex)
    {
        // Copies from the list returned by Read. The usual List.CopyTo exceptions apply when the
        // array is too short.
        base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<string>>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy self) => self._backing).CopyTo(array, arrayIndex);
    }
    
    public int Count
    {
        get
        {
            return base.Read<int>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy self) => self._backing.Count);
        }
    }
    
    public bool IsReadOnly
    {
        get
        {
            return true;
        }
    }
    
    public int IndexOf(Zalsabex.Broker.Api.HistogramItem<string> item)
    {
        return base.Read<int>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy self) => self._backing.IndexOf(item));
    }
    
    public Zalsabex.Broker.Api.HistogramItem<string> this[int index]
    {
        get
        {
            // An index outside 0..Count-1 throws from List, unlike subscript_get.
            return base.Read<Zalsabex.Broker.Api.HistogramItem<string>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy self) => self._backing[index]);
        }
        set
        {
            // The list is read-only, as IsReadOnly reports.
            throw new System.NotSupportedException();
        }
    }
    
    public bool Contains(Zalsabex.Broker.Api.HistogramItem<string> item)
    {
        return base.Read<bool>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy self) => self._backing.Contains(item));
    }
    
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.HistogramItem<string>> GetEnumerator()
    {
        // The enumerator walks the list taken at this call. A later Populate swaps in a new list
        // and does not disturb an enumeration that is already running.
        return (System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.HistogramItem<string>>)base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<string>>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy self) => self._backing).GetEnumerator();
    }
    
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return ((System.Collections.IEnumerable)base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<string>>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy self) => self._backing)).GetEnumerator();
    }
    
    /// <summary>
    /// Gives no range check, so a bad index throws, as the typed indexer does.
    /// </summary>
    object System.IDataSource.this[int index] { get { return base.Read<System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<string>>>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy self) => self._backing)[index]; } }
    public int property_count { get { return Count; } }
    
    /// <summary>
    /// Returns null instead of throwing when idx is out of range. For example, with 2 items both -1
    /// and 2 give null, while 1 gives the second item.
    /// </summary>
    public object subscript_get(int idx) {
        return base.Read<object>(
          delegate (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__string_____Proxy self) { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; }
        ); }
}
