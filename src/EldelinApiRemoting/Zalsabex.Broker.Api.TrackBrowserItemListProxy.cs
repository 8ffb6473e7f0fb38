/*
 * Mirrors a remote list of TrackBrowserItem objects as a read-only DataList, keyed by the remoting
 * context and object id it is built with. Populate decodes a count followed by that many objects
 * from a byte buffer and swaps in a freshly built list. On every fill after the first it calls
 * WriteBarrier before the swap and raises Changed after it. All reads go through Read on the
 * current list, and each mutating member throws, so content changes only through Populate.
 */
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System.Collections.Generic;
using System.Linq;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy :
    SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy, RemotingThread>,
    IReferenceTypeProxy,
    DataList<TrackBrowserItem>
{
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Replaced as a whole by Populate, never edited in place, so a list already handed out keeps
    /// its old contents.
    /// </summary>
    List<TrackBrowserItem> _backing = new List<TrackBrowserItem>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackBrowserItem___Proxy) MemberwiseClone();
        _backing = new List<TrackBrowserItem>(_backing);
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The wire layout is an integer count, then that many objects read by the context, each
        // advancing pos; a count of 0 yields an empty list.
        var count = RemotingUtils.ReadInteger(r, ref pos);
        var newbacking = new List<TrackBrowserItem>(count);
        for (var i = 0; i < count; i++) {
            var item = (TrackBrowserItem)_cx.GetObject(r, ref pos);
            newbacking.Add(item);
        }
        // The first fill swaps silently; only later fills call WriteBarrier and fire Changed, so
        // subscribers never see the initial load.
        if (initial) {
            _backing = newbacking;
        }
        else {
            WriteBarrier();
            _backing = newbacking;
            FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // This proxy defines no events of its own, so any id from the remote side is rejected.
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    public bool IsLoading
    {
        get { return false; }
    }
    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw, matching IsReadOnly
    /// returning true.
    /// </summary>
    public void Insert(int index, TrackBrowserItem item)
    {
        throw new System.NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }

    public void Add(TrackBrowserItem item)
    {
        throw new System.NotSupportedException();
    }

    public void Clear()
    {
        throw new System.NotSupportedException();
    }

    public bool Remove(TrackBrowserItem item)
    {
        throw new System.NotSupportedException();
    }

    public void CopyTo(TrackBrowserItem[] array, int arrayIndex)
    {
        // CopyTo, GetEnumerator and the IDataSource indexer take the list out of Read and use it
        // afterwards, working on whichever list was current at that moment.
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

    public int IndexOf(TrackBrowserItem item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public TrackBrowserItem this[int index]
    {
        get { return Read(self => self._backing[index]); }
        set { throw new System.NotSupportedException(); }
    }

    public bool Contains(TrackBrowserItem item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<TrackBrowserItem> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    object /* TrackBrowserItem */ System.IDataSource.this[int index]
    {
        // An out-of-range index throws from the list indexer here, unlike subscript_get.
        get { return Read(self => self._backing)[index]; }
    }

    public int property_count
    {
        get { return Count; }
    }

    public object subscript_get(int idx)
    {
        return Read<object /* TrackBrowserItem */>(self => {
            // Bounds are checked rather than thrown: with 3 items, idx 3 or -1 returns null and
            // idx 2 returns the last item.
            if (idx < 0 || idx >= self._backing.Count) return null;
            return self._backing[idx];
        });
    }
}
