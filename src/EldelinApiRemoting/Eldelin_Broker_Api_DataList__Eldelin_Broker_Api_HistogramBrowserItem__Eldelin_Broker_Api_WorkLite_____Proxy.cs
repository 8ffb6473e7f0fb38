/*
 * Exposes a read-only list of histogram browser items that mirrors a remote object, identified by
 * a remoting context and an object id. Populate decodes a count followed by that many objects from
 * a byte buffer and swaps them in as a new backing list in a single assignment. Fills after the
 * first also call WriteBarrier and raise the Changed event. Reads go through Read with a lambda
 * over the instance, and the list's mutating members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Proxy
        : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Proxy,RemotingThread>,
            IReferenceTypeProxy,
            DataList<HistogramBrowserItem<WorkLite>>
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    /// <summary>
    /// Populate replaces this reference with a new list and no shown code edits a list in place, so
    /// a list already returned by Read is not changed by a later update.
    /// </summary>
    private List<HistogramBrowserItem<WorkLite>> _backing = new List<HistogramBrowserItem<WorkLite>>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Proxy Copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Proxy)MemberwiseClone();
        _backing = new List<HistogramBrowserItem<WorkLite>>(_backing);
        return Copy;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get
        {
            return _cx;
        }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get
        {
            return _oid;
        }
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
       // The wire format is an integer count k followed by k objects decoded by the context, and k
       // also presizes the list. For example, k = 3 decodes three objects in order, with pos
       // advancing past each one.
       int k = RemotingUtils.ReadInteger(r, ref pos); 

       List<HistogramBrowserItem<WorkLite>> p = new List<HistogramBrowserItem<WorkLite>>(k);
       for (int i = 0 ; i < k ; ++i)
       {
          HistogramBrowserItem<WorkLite> v = (HistogramBrowserItem<WorkLite>)_cx.GetObject(r, ref pos);
          p.Add(v);
       }

       // The initial fill assigns the list without calling the barrier and without raising
       // Changed.
       if (initial)
       {
          _backing = p;
          return;
       }

       // Later fills call WriteBarrier before swapping the list, then notify each Changed handler
       // with this proxy.
       WriteBarrier(false);
       _backing = p;
       FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
         default:
            // No event ids are defined for this list, so any remote notification throws
            // MissingEventException.
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    event DataSourceChangedDelegate IDataSource.Changed
    {
        add
        {
            AddHandler(ChangedEvent, value);
        }
        remove
        {
            RemoveHandler(ChangedEvent, value);
        }
        }

        public bool IsLoading
        {
            get {
                return false;
        }
    }

    /// <summary>
    /// These mutators and the indexer setter all throw, so the contents change only through
    /// Populate.
    /// </summary>
    public void Insert(int @index, HistogramBrowserItem<WorkLite> @item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int @index)
    {
        throw new NotSupportedException();
    }

    public void Add(HistogramBrowserItem<WorkLite> @item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(HistogramBrowserItem<WorkLite> @item)
    {
        throw new NotSupportedException();
    }

    public void CopyTo(HistogramBrowserItem<WorkLite>[] @array, int @arrayIndex)
    {
        // Read only returns the list reference; the copy itself happens outside the lambda.
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get {
            return Read(self => self._backing.Count);
        }
    }

    public bool IsReadOnly
    {
        get {
            return true;
        }
    }

    public int IndexOf(HistogramBrowserItem<WorkLite> @item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public HistogramBrowserItem<WorkLite> this[int @index]
    {
        get {
            return Read(self => self._backing[index]);
        }
        set {
            throw new NotSupportedException();
        }
    }

    public bool Contains(HistogramBrowserItem<WorkLite> @item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<HistogramBrowserItem<WorkLite>> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    object System.IDataSource.this[int index]
    {
        get
        {
            // Unlike subscript_get, this indexer leaves the range check to List, so an
            // out-of-range index throws.
            return Read(self => self._backing)[index];
        }
    }

    public int property_count
    {
        get {
            return this.Count;
        }
    }

    public object subscript_get(int idx)
    {
        return Read(self => {
               // An out-of-range index returns null instead of throwing. For example, idx 5 on a
               // 3-item list gives null, and so does -1.
               if (idx < 0 || idx >= self._backing.Count)
                  return null;
               return self._backing[idx];
               });
    }

    /// <summary>
    /// This is static, so all instances share one event key, which AddHandler and RemoveHandler use
    /// to track each instance's handlers.
    /// </summary>
    private static readonly Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
}
