/// <summary>
/// Client-side read-only list that mirrors a remote list of PerformerShowsGroup objects, identified
/// by a remoting context and an object id. Populate decodes a count and that many objects from a
/// byte buffer, then swaps in a freshly built list, raising Changed on every update except the
/// initial one. All reads go through the base class's Read, and every mutating IList member throws
/// NotSupportedException, so Populate is the only way contents change. Because _backing is replaced
/// rather than edited, a list reference a reader already holds keeps its contents.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerShowsGroup___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerShowsGroup___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerShowsGroup>, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerShowsGroup>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.PerformerShowsGroup>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerShowsGroup>, System.Collections.IEnumerable, System.IDataSource 
{
    /// <summary>
    /// Current snapshot of the remote list; it is replaced as a whole and never edited in place
    /// once assigned.
    /// </summary>
    private System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerShowsGroup> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerShowsGroup>();
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerShowsGroup___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerShowsGroup___Proxy Copy()
    {
        var proxy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerShowsGroup___Proxy)MemberwiseClone();
        _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerShowsGroup>(_backing);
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
    /// Reads an integer count from r at pos, then count objects through _cx.GetObject, each
    /// advancing pos; for example count 3 gives three GetObject calls and a three-item list, and
    /// count 0 an empty list. The list is built locally before assignment, so _backing never holds
    /// a half-filled list.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        var newbacking = new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerShowsGroup>(count);
        for(var i = 0; i < count; i++)
        {
            var x = (Zalsabex.Broker.Api.PerformerShowsGroup)_cx.GetObject(r, ref pos);
            newbacking.Add(x);
        }
        // The first fill skips the barrier and the event; later fills call WriteBarrier(false)
        // before the swap and fire Changed after it, so handlers see the new contents.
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
    /// Every event id throws MissingEventException with the id in its message.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    /// <summary>
    /// Static key shared by all instances, passed to the base class's AddHandler, RemoveHandler and
    /// FireEvent.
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
    /// Each mutating member throws NotSupportedException, in line with IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.PerformerShowsGroup item)
    {
        throw new System.NotSupportedException();
    }
    
    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }
    
    public void Add(Zalsabex.Broker.Api.PerformerShowsGroup item)
    {
        throw new System.NotSupportedException();
    }
    
    public void Clear()
    {
        throw new System.NotSupportedException();
    }
    
    public bool Remove(Zalsabex.Broker.Api.PerformerShowsGroup item)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Read returns the list reference, and the copy then runs on that snapshot outside Read; a
    /// later Populate does not alter it.
    /// </summary>
    public void CopyTo(Zalsabex.Broker.Api.PerformerShowsGroup[] array, int arrayIndex)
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
    
    public int IndexOf(Zalsabex.Broker.Api.PerformerShowsGroup item)
    {
        return Read(self => self._backing.IndexOf(item));
    }
    
    public Zalsabex.Broker.Api.PerformerShowsGroup this[int index]
    {
        get { return Read(self => self._backing[index]); }
        set { throw new System.NotSupportedException(); }
    }
    
    public bool Contains(Zalsabex.Broker.Api.PerformerShowsGroup item)
    {
        return Read(self => self._backing.Contains(item));
    }
    
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.PerformerShowsGroup> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    
    /// <summary>
    /// Unlike subscript_get, an out-of-range index here throws from the List indexer rather than
    /// returning null.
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
    /// Returns null for any index below zero or at or past Count, so idx 3 on a three-item list
    /// gives null instead of an exception.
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
