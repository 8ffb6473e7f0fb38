/*
 * Presents a remote list of HistogramItem<MediaSource> entries as a read-only IList and
 * IDataSource, keyed by a remoting context and an object id. Contents arrive only through
 * Populate, which reads a length-prefixed run of objects from a byte buffer and replaces the
 * entire backing list. Every update after the first also notifies Changed subscribers. Queries
 * such as Count, indexing, IndexOf, Contains, CopyTo and enumeration all go through Read on the
 * current list. Add, Insert, Remove, RemoveAt, Clear and the indexer setter throw
 * NotSupportedException.
 */
#nullable disable
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy :
    Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy,
                              Zalsabex.Broker.RemotingThread>,
    IReferenceTypeProxy,
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>,
    System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>,
    System.Collections.Generic.ICollection<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>,
    System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>,
    System.Collections.IEnumerable,
    System.IDataSource
{
    private readonly IRemotingContext _cx;
    private readonly long             _oid;

    /// <summary>
    /// Never mutated in place by this class: Populate assigns a freshly built list. A reference
    /// taken through Read therefore stays unchanged even if a later update arrives.
    /// </summary>
    private List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>> _backing = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy(IRemotingContext cx, long oid)
    { 
        _cx = cx; 
        _oid = oid; 
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy Copy()
    {
        var ret = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_MediaSource_____Proxy)MemberwiseClone();

        _backing = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>(_backing);

        return ret;
    }

    #region IReferenceTypeProxy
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

    /// <summary>
    /// Decodes one full snapshot: an integer element count, then each element through the context's
    /// GetObject, advancing pos past everything consumed. A count of 0 yields an empty list, which
    /// still replaces the old contents and, on a non-initial load, still fires Changed. props goes
    /// unused.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    { 
        // The count is also passed as the list's capacity, so the loop adds exactly s0 items
        // without regrowing.
        int    s0 = RemotingUtils.ReadInteger(r, ref pos);
        List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>    v0 = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>>(s0);
        for(int i0 = 0; i0 < s0; ++i0)
        {
           Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource> a0 = (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>)_cx.GetObject(r, ref pos);
            v0.Add(a0);
        }
        // Building v0 completely before the assignment keeps a decode failure from leaving a
        // partly filled list. The first load only assigns the list. Later loads run WriteBarrier
        // before the swap and raise Changed after it, passing this proxy to each handler.
        if(initial)
            { this._backing = v0; }
        else
        {
            WriteBarrier(false);
            this._backing = v0;
            FireEvent(ChangedEvent,
                      h => h.Invoke(this));
        }
    }

    /// <summary>
    /// This proxy has no events of its own, so every event id throws.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    { 
        throw new MissingEventException("unknown event id: " + eid.ToString()); 
    }
    #endregion

    #region IDataSource implementation

    /// <summary>
    /// Shared by every instance, since the field is static.
    /// </summary>
    static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent
                                       = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();

    event System.DataSourceChangedDelegate IDataSource.Changed
    { 
        add { AddHandler    (ChangedEvent, value); } 
        remove { RemoveHandler (ChangedEvent, value); } 
    }

    #endregion

    public bool IsLoading
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// All mutators throw, consistent with IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource> item)
    {
        throw new System.NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }

    public void Add(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource> item)
    {
        throw new System.NotSupportedException();
    }

    public void Clear()
    {
        throw new System.NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource> item)
    {
        throw new System.NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>[] array, int arrayIndex)
    {
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get
        {
            return Read(self => self._backing.Count);
        }
    }

    public bool IsReadOnly
    {
        get
        {
            return true;
        }
    }

    public int IndexOf(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource> item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    /// <summary>
    /// Delegates to List indexing, so an index outside 0..Count-1 throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource> this[int index]
    {
        get
        {
            return Read(self => self._backing[index]);
        }
        set
        {
            throw new System.NotSupportedException();
        }
    }

    public bool Contains(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource> item)
    {
        return Read(self => self._backing.Contains(item));
    }

    /// <summary>
    /// Enumerates the list current at the time of the call; a Populate that runs during the loop
    /// swaps in a different list and leaves this one untouched.
    /// </summary>
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.MediaSource>> GetEnumerator()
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
            return Read(self => self._backing)[index];
        }
    }

    /// <summary>
    /// Same value as Count.
    /// </summary>
    public int property_count
    {
        get
        {
            return Count;
        }
    }

    /// <summary>
    /// Unlike the indexer, returns null for any index outside the list: with two items, idx 2 gives
    /// null and idx 1 gives the second item.
    /// </summary>
    public object subscript_get(int idx)
    {
        return Read(self =>
        {
            if(idx < 0 || idx >= self._backing.Count)
                return null;
            return self._backing[idx];
        });
    }
}
