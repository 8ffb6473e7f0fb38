/*
 * Presents a remote list of WorkBrowserItem objects as a read-only DataList tied to one remoting
 * context and object id. Remote updates arrive through Populate, which reads a count and that many
 * objects from the buffer into a new list and then swaps it in. Fills after the first call
 * WriteBarrier before the swap and raise Changed after it, while the first fill does neither.
 * Readers reach the current list through Read, and every mutating member throws
 * NotSupportedException.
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

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkBrowserItem___Proxy :
    SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkBrowserItem___Proxy, RemotingThread>,
    IReferenceTypeProxy,
    DataList<WorkBrowserItem>
{
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Only ever reassigned by Populate, so a list captured by an earlier reader is not altered by
    /// later updates.
    /// </summary>
    List<WorkBrowserItem> _backing = new List<WorkBrowserItem>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkBrowserItem___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkBrowserItem___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkBrowserItem___Proxy) MemberwiseClone();
        _backing = new List<WorkBrowserItem>(_backing);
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
        // Expects an integer item count followed by that many encoded objects; pos ends just past
        // the last one.
        var count = RemotingUtils.ReadInteger(r, ref pos);
        var newbacking = new List<WorkBrowserItem>(count);
        for (var i = 0; i < count; i++) {
            var item = (WorkBrowserItem)_cx.GetObject(r, ref pos);
            newbacking.Add(item);
        }
        // Skipping the event on the initial fill means Changed reports only updates after the
        // first load.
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
        // No event ids are handled for this proxy, so every notification raises
        // MissingEventException.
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
    /// The list cannot be changed locally; these members throw, and IsReadOnly reports true.
    /// </summary>
    public void Insert(int index, WorkBrowserItem item)
    {
        throw new System.NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }

    public void Add(WorkBrowserItem item)
    {
        throw new System.NotSupportedException();
    }

    public void Clear()
    {
        throw new System.NotSupportedException();
    }

    public bool Remove(WorkBrowserItem item)
    {
        throw new System.NotSupportedException();
    }

    public void CopyTo(WorkBrowserItem[] array, int arrayIndex)
    {
        // The list is fetched through Read and then copied or enumerated outside it, using the
        // list that was current when Read returned.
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

    public int IndexOf(WorkBrowserItem item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public WorkBrowserItem this[int index]
    {
        get { return Read(self => self._backing[index]); }
        set { throw new System.NotSupportedException(); }
    }

    public bool Contains(WorkBrowserItem item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<WorkBrowserItem> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    object /* WorkBrowserItem */ System.IDataSource.this[int index]
    {
        // Indexes the returned list directly, so an invalid index throws here.
        get { return Read(self => self._backing)[index]; }
    }

    public int property_count
    {
        get { return Count; }
    }

    public object subscript_get(int idx)
    {
        return Read<object /* WorkBrowserItem */>(self => {
            // Returns null instead of throwing: with 2 items, idx 2 gives null and idx 1 gives the
            // second item.
            if (idx < 0 || idx >= self._backing.Count) return null;
            return self._backing[idx];
        });
    }
}
