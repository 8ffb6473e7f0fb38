using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/* File ProxyTypes.cs */
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize_____Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize_____Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>>, IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>>, ICollection<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>>, IEnumerable<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>>, IEnumerable, System.IDataSource
{
    /// <summary>
    /// The context and object id identify the remote object; they are exposed only through the
    /// explicit IReferenceTypeProxy members below.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Holds the current snapshot of items; Populate swaps in a freshly built list instead of
    /// editing this one in place.
    /// </summary>
    private List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>> _backing = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>>();

    //////////////////////////////////////////////////
    // created from a broker stub:
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize_____Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }

    //////////////////////////////////////////////////
    // fork, constructs an actual instance using the
    // proxy as a kind of serialization object
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize_____Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize_____Proxy)this.MemberwiseClone();
        this._backing = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>>(_backing);
        return copy;
    }

    //////////////////////////////////////////////////
    // proxy interface
    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return this._cx; }
    }
    long IReferenceTypeProxy.ObjectId
    {
        get { return this._oid; }
    }

    //////////////////////////////////////////////////
    // populate the state when new props arrive
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Wire layout: an integer count followed by that many objects, each decoded by the
        // context, which advances pos past them. For example, a count of 3 reads three objects in
        // order, and the first one decoded becomes index 0.
        var count = RemotingUtils.ReadInteger(r, ref pos);
        var list = new List<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>>(count);
        for(var i=0;i<count;i++)
        {
            var item = (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>)_cx.GetObject(r, ref pos);
            list.Add(item);
        }
        // On the initial load the list is assigned directly, with no write barrier and no Changed
        // event, so handlers hear only about later updates.
        if(initial)
        {
            _backing = list;
            return;
        }
        // On later updates the write barrier is called before the swap, and Changed is raised
        // afterwards with this proxy as its argument.
        this.WriteBarrier(false);
        _backing = list;
        this.FireEvent<DataSourceChangedDelegate>(ChangedEvent, h=>h(this));
    }
    //////////////////////////////////////////////////
    // throw the event
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // This type defines no events, so any event id sent to it is rejected with an exception.
        throw new MissingEventException("unknown event id: " + eid);
    }
    //////////////////////////////////////////////////
    // API interfaces
    event DataSourceChangedDelegate System.IDataSource.Changed
    {
        add
        {
            this.AddHandler(ChangedEvent, value);
        }
        remove
        {
            this.RemoveHandler(ChangedEvent, value);
        }
    }
    /// <summary>
    /// The event key is static and shared by all instances, while AddHandler and RemoveHandler are
    /// called on the individual instance.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    /// <summary>
    /// Items are decoded completely inside Populate, so the list never reports that it is still
    /// loading.
    /// </summary>
    public bool IsLoading { get { return false; } }
    /// <summary>
    /// All mutating members throw NotSupportedException; the contents change only through Populate,
    /// which matches IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize> item) { throw new NotSupportedException(); }
    public void RemoveAt(int index) { throw new NotSupportedException(); }
    public void Add(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize> item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public bool Remove(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize> item) { throw new NotSupportedException(); }
    /// <summary>
    /// Readers go through Read, which hands this object to the lambda; for CopyTo and the
    /// enumerators, the list is fetched inside Read and used after Read returns.
    /// </summary>
    public void CopyTo(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>[] array, int arrayIndex) { Read(h => h._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(h => h._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize> item) { return this.Read(h => h._backing.IndexOf(item)); }
    public Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize> this[int index]
    {
        get
        {
            // An out-of-range index throws from List, unlike subscript_get, which returns null in
            // that case.
            return this.Read(h => h._backing[index]);
        }
        set
        {
            throw new NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize> item) { return this.Read(h => h._backing.Contains(item)); }
    public IEnumerator<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.ImageSize>> GetEnumerator() { return Read(h => h._backing).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return Read(h => h._backing).GetEnumerator(); }



    object IDataSource.this[int index]
    {
        // Performs the same lookup as the typed indexer but returns object; the indexing happens
        // after Read has returned the list.
        get { return Read(h => h._backing)[index]; }
    }

    /// <summary>
    /// Same value as Count.
    /// </summary>
    public int property_count
    {
        get { return Count; }
    }
    public object subscript_get(int idx)
    {
        // The bounds check is done inside Read; for example, with 2 items an idx of 2 or -1 yields
        // null instead of throwing.
        return this.Read((self) =>
            {
                if (idx < 0 || idx >= self._backing.Count) return null;
                return self._backing[idx];
            }
        );
    }
}
