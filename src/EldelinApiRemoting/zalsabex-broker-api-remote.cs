/*
 * Keeps client-side, read-only copies of remote lists, one of VirtualQuerySection and one of
 * HistogramItem<double>, each tied to a remoting context and an object id. Populate decodes an
 * element count and then that many objects from a byte buffer, and swaps the result in as the
 * whole backing list. After the first fill it also raises the IDataSource Changed event. Reads go
 * through the SharedObject Read helper, and the IList members that would change the list throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;


/// <summary>
/// Proxy for a remote list of VirtualQuerySection items, which callers can read and watch for
/// changes but never edit.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_VirtualQuerySection___Proxy :
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_VirtualQuerySection___Proxy, Zalsabex.Broker.RemotingThread>,
        IReferenceTypeProxy,
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection>,
        IList<Zalsabex.Broker.Api.VirtualQuerySection>,
        System.IDataSource
{
    /// <summary>
    /// Used by Populate to decode each element from the incoming buffer.
    /// </summary>
    readonly IRemotingContext _cx;
    readonly Int64 _oid;

    /// <summary>
    /// Starts empty, so Count is 0 and enumeration yields nothing until Populate runs. Populate
    /// replaces this list with a new one and never changes it in place.
    /// </summary>
    List<Zalsabex.Broker.Api.VirtualQuerySection>  _backing = new List<Zalsabex.Broker.Api.VirtualQuerySection>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_VirtualQuerySection___Proxy(IRemotingContext cx, Int64 oid)
    { _cx = cx; _oid = oid; }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_VirtualQuerySection___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_VirtualQuerySection___Proxy that =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_VirtualQuerySection___Proxy)MemberwiseClone();

        _backing = new List<Zalsabex.Broker.Api.VirtualQuerySection>(_backing);

        return that;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref Int32 pos)
    {
        // The buffer holds a count followed by that many encoded objects; for example, a count of
        // 3 means three GetObject calls. A count of 0 yields an empty list, and a negative count
        // makes the List constructor throw.
        int  T_k_incoming_elems = RemotingUtils.ReadInteger(r, ref pos);

        var  ret = new List<Zalsabex.Broker.Api.VirtualQuerySection>(T_k_incoming_elems);
        for (int T_k = 0; T_k < T_k_incoming_elems; ++T_k)
        {
            // GetObject moves pos past each element, so items keep their buffer order. The cast
            // throws InvalidCastException if the decoded object is some other type.
            Zalsabex.Broker.Api.VirtualQuerySection  T_k_k = (Zalsabex.Broker.Api.VirtualQuerySection)_cx.GetObject(r, ref pos);

            ret.Add(T_k_k);
        }

        // The first fill only stores the list: it skips WriteBarrier and raises no Changed event,
        // so handlers are not told about the initial load.
        if (initial)
            _backing = ret;
        else
        {
            WriteBarrier(false);
            _backing = ret;

            // Raised after the new list is in place, so a handler that reads the proxy sees the
            // new items.
            FireEvent(ChangedEvent, h => h((System.IDataSource)this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(Int32 eid, byte[] r, ref Int32 pos)
    {
        // This proxy defines no remote events, so any event id that reaches it is rejected.
        throw new MissingEventException("unknown event id: " + eid);
    }


    /// <summary>
    /// Static, so a single Event object is shared by all instances of this class. Handlers are
    /// attached per instance through AddHandler and RemoveHandler.
    /// </summary>
    static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent
        = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();

    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    /// <summary>
    /// Always false, because the data arrives complete in each Populate call.
    /// </summary>
    public Boolean IsLoading { get { return false; } }


    /// <summary>
    /// These mutators, together with the indexer setter, throw because IsReadOnly reports true.
    /// </summary>
    public void Insert(Int32 index, Zalsabex.Broker.Api.VirtualQuerySection item) { throw new NotSupportedException(); }
    public void RemoveAt(Int32 index) { throw new NotSupportedException(); }
    public void Add(Zalsabex.Broker.Api.VirtualQuerySection item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public Boolean Remove(Zalsabex.Broker.Api.VirtualQuerySection item) { throw new NotSupportedException(); }

    /// <summary>
    /// Read returns the current list reference, and the copy runs on it outside Read. Populate
    /// swaps in new lists rather than editing old ones, so the list being copied does not change
    /// partway through.
    /// </summary>
    public void  CopyTo(Zalsabex.Broker.Api.VirtualQuerySection[] array, Int32 arrayIndex)
    { Read(self => self._backing).CopyTo(array, arrayIndex); }


    public Int32 Count { get { return Read(self => self._backing.Count); } }

    public Boolean IsReadOnly { get { return true; } }


    public Int32 IndexOf(Zalsabex.Broker.Api.VirtualQuerySection item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.VirtualQuerySection this[Int32 index]
    {
        // An out-of-range index throws ArgumentOutOfRangeException from List. subscript_get
        // returns null instead.
        get { return Read(self => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public Boolean Contains(Zalsabex.Broker.Api.VirtualQuerySection item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<Zalsabex.Broker.Api.VirtualQuerySection> GetEnumerator()
    {
        // The enumerator walks the list that was current when it was created. A later Populate
        // does not affect it.
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator  IEnumerable.GetEnumerator()
    { return ((IEnumerable)Read(self => self._backing)).GetEnumerator(); }

    /// <summary>
    /// No bounds check: an index outside the list throws, just as the typed indexer does.
    /// </summary>
    object  System.IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }

    public int  property_count { get { return Count; } }
    /// <summary>
    /// Checks the bounds inside the same Read as the lookup. With 3 items, an idx of 5 or -1 gives
    /// null, and an idx of 2 gives the last item.
    /// </summary>
    public object  subscript_get(int idx) { return Read(self => idx < 0 || idx >= self._backing.Count ? null : (object)self._backing[idx]); }
}


/// <summary>
/// Same proxy as the VirtualQuerySection one, but the remote list holds HistogramItem&lt;double&gt;
/// elements.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__double_____Proxy :
        Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__double_____Proxy, Zalsabex.Broker.RemotingThread>,
        IReferenceTypeProxy,
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<double>>,
        IList<Zalsabex.Broker.Api.HistogramItem<double>>,
        System.IDataSource
{
    readonly IRemotingContext _cx;
    readonly Int64 _oid;

    List<Zalsabex.Broker.Api.HistogramItem<double>>  _backing = new List<Zalsabex.Broker.Api.HistogramItem<double>>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__double_____Proxy(IRemotingContext cx, Int64 oid)
    { _cx = cx; _oid = oid; }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__double_____Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__double_____Proxy that =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__double_____Proxy)MemberwiseClone();

        _backing = new List<Zalsabex.Broker.Api.HistogramItem<double>>(_backing);

        return that;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref Int32 pos)
    {
        // Reads a count, then that many HistogramItem<double> objects; each cast throws if the
        // decoded object is another type.
        int  T_k_incoming_elems = RemotingUtils.ReadInteger(r, ref pos);

        var  ret = new List<Zalsabex.Broker.Api.HistogramItem<double>>(T_k_incoming_elems);
        for (int T_k = 0; T_k < T_k_incoming_elems; ++T_k)
        {
            Zalsabex.Broker.Api.HistogramItem<double>  T_k_k = (Zalsabex.Broker.Api.HistogramItem<double>)_cx.GetObject(r, ref pos);

            ret.Add(T_k_k);
        }

        // As above, only updates after the first one pass through WriteBarrier and raise Changed.
        if (initial)
            _backing = ret;
        else
        {
            WriteBarrier(false);
            _backing = ret;

            FireEvent(ChangedEvent, h => h((System.IDataSource)this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(Int32 eid, byte[] r, ref Int32 pos)
    {
        // No event ids are defined for this proxy.
        throw new MissingEventException("unknown event id: " + eid);
    }


    static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent
        = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();

    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    public Boolean IsLoading { get { return false; } }


    public void Insert(Int32 index, Zalsabex.Broker.Api.HistogramItem<double> item) { throw new NotSupportedException(); }
    public void RemoveAt(Int32 index) { throw new NotSupportedException(); }
    public void Add(Zalsabex.Broker.Api.HistogramItem<double> item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public Boolean Remove(Zalsabex.Broker.Api.HistogramItem<double> item) { throw new NotSupportedException(); }

    public void  CopyTo(Zalsabex.Broker.Api.HistogramItem<double>[] array, Int32 arrayIndex)
    { Read(self => self._backing).CopyTo(array, arrayIndex); }


    public Int32 Count { get { return Read(self => self._backing.Count); } }

    public Boolean IsReadOnly { get { return true; } }


    public Int32 IndexOf(Zalsabex.Broker.Api.HistogramItem<double> item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.HistogramItem<double> this[Int32 index]
    {
        get { return Read(self => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public Boolean Contains(Zalsabex.Broker.Api.HistogramItem<double> item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<Zalsabex.Broker.Api.HistogramItem<double>> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator  IEnumerable.GetEnumerator()
    { return ((IEnumerable)Read(self => self._backing)).GetEnumerator(); }

    object  System.IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }

    public int  property_count { get { return Count; } }
    /// <summary>
    /// Returns null for an idx below 0 or at or past Count, instead of throwing.
    /// </summary>
    public object  subscript_get(int idx) { return Read(self => idx < 0 || idx >= self._backing.Count ? null : (object)self._backing[idx]); }
}
