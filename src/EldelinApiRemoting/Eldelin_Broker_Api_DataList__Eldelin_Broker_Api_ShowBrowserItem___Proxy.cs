/// <summary>
/// Client-side read-only list that mirrors a remote list of ShowBrowserItem objects, addressed by a
/// remoting context and an object id. Populate reads a count and that many objects from a byte
/// buffer and replaces the whole backing list, raising Changed after every update but the initial
/// one. Reads are routed through the base class's Read, and all mutating IList members throw
/// NotSupportedException, leaving Populate as the sole source of new contents. Since the list is
/// swapped instead of modified, any reference a caller already obtained stays stable.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ShowBrowserItem___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ShowBrowserItem___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ShowBrowserItem>, System.Collections.Generic.IList<Zalsabex.Broker.Api.ShowBrowserItem>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.ShowBrowserItem>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.ShowBrowserItem>, System.Collections.IEnumerable, System.IDataSource 
{
    /// <summary>
    /// Snapshot of the remote contents, only ever replaced whole by Populate or Copy.
    /// </summary>
    private System.Collections.Generic.List<Zalsabex.Broker.Api.ShowBrowserItem> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.ShowBrowserItem>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ShowBrowserItem___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ShowBrowserItem___Proxy Copy()
    {
        var proxy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ShowBrowserItem___Proxy)MemberwiseClone();
        _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.ShowBrowserItem>(_backing);
        return proxy;
    }
    
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    readonly long _oid;

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }
    
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }
    
    /// <summary>
    /// Decodes an integer count at pos, then calls _cx.GetObject count times, each moving pos
    /// forward; a count of 2 yields a two-item list, a count of 0 an empty one. Filling a local
    /// list first means _backing is only ever assigned complete lists.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        var newbacking = new System.Collections.Generic.List<Zalsabex.Broker.Api.ShowBrowserItem>(count);
        for(var i = 0; i < count; i++)
        {
            var x = (Zalsabex.Broker.Api.ShowBrowserItem)_cx.GetObject(r, ref pos);
            newbacking.Add(x);
        }
        // Initial fills assign directly; later ones call WriteBarrier(false) first and fire
        // Changed only after the new list is in place.
        if(initial)
        {
            _backing = newbacking;
        }
        else
        {
            WriteBarrier(false);
            _backing = newbacking;
            FireEvent(ChangedEvent, h => h(this));
        }
    }
    
    /// <summary>
    /// Any event id throws MissingEventException naming that id.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    /// <summary>
    /// One static key for every instance, given to AddHandler, RemoveHandler and FireEvent in the
    /// base class.
    /// </summary>
    static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();

    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    
    public bool IsLoading
    {
        get { return false; }
    }
    
    /// <summary>
    /// All mutators throw NotSupportedException, consistent with IsReadOnly being true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.ShowBrowserItem item)
    {
        throw new System.NotSupportedException();
    }
    
    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }
    
    public void Add(Zalsabex.Broker.Api.ShowBrowserItem item)
    {
        throw new System.NotSupportedException();
    }
    
    public void Clear()
    {
        throw new System.NotSupportedException();
    }
    
    public bool Remove(Zalsabex.Broker.Api.ShowBrowserItem item)
    {
        throw new System.NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.ShowBrowserItem[] array, int arrayIndex)
    {
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get { return Read(self => self._backing.Count); }
    }

    public bool IsReadOnly
    {
        get { return true; }
    }
    
    public int IndexOf(Zalsabex.Broker.Api.ShowBrowserItem item)
    {
        return Read(self => self._backing.IndexOf(item));
    }
    
    public Zalsabex.Broker.Api.ShowBrowserItem this[int index]
    {
        get { return Read(self => self._backing[index]); }
        set { throw new System.NotSupportedException(); }
    }
    
    public bool Contains(Zalsabex.Broker.Api.ShowBrowserItem item)
    {
        return Read(self => self._backing.Contains(item));
    }
    
    /// <summary>
    /// Enumerates the list reference returned by Read outside of Read; a later Populate assigns a
    /// new list, so this enumeration still walks the old one.
    /// </summary>
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.ShowBrowserItem> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    
    /// <summary>
    /// Out-of-range indexes throw from the List indexer here, whereas subscript_get returns null.
    /// </summary>
    object System.IDataSource.this[int index]
    {
        get { return Read(self => self._backing)[index]; }
    }
    
    public int property_count
    {
        get { return Count; }
    }

    /// <summary>
    /// Gives null for idx below zero or not less than Count, e.g. idx -1 or idx 4 on a four-item
    /// list.
    /// </summary>
    public object subscript_get(int idx)
    {
        var val = Read(self =>
        {
            if (idx < 0 || idx >= self._backing.Count)
                return null;

            return self._backing[idx];
        });

        return val;
    }
}
