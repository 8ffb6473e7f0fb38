/*
 * Read-only list proxies for remote data lists: one holds floats and the other holds OHDVendor
 * objects, and each is identified by a remoting context and an object id. Contents arrive only
 * through Populate, which decodes a count followed by that many elements from a byte buffer and
 * swaps in a freshly built list. Every fill after the first also raises the IDataSource Changed
 * event. Reads go through the base SharedObject's Read, and the IList mutators throw
 * NotSupportedException. The two classes match except for element type and how each element is
 * decoded.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Eldelin.Msg.Metadata;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__float___Proxy: SharedObject<Eldelin_Broker_Api_DataList__float___Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<float>, IList<float>, ICollection<float>, IEnumerable<float>, System.Collections.IEnumerable, System.IDataSource
{
    /// <summary>
    /// Static, so one event object serves every instance of this class; the Changed accessors and
    /// Populate pass it to the base AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent =
        new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
    
    private readonly IRemotingContext _cx;
    private readonly long             _oid;
    /// <summary>
    /// Populate and Copy assign a new list here rather than editing the current one, so a list
    /// already handed out by Read keeps its contents after an update.
    /// </summary>
    private List<float> _backing = new List<float>();

    internal Eldelin_Broker_Api_DataList__float___Proxy( IRemotingContext cx, long oid )
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__float___Proxy Copy()
    {
        // After this line the clone and this instance share one list; the next line gives this
        // instance its own copy, leaving the clone with the original list.
        var n = (Eldelin_Broker_Api_DataList__float___Proxy)MemberwiseClone();
        _backing = new List<float>(_backing); // copy-on-write
        return n;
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

    /// <summary>
    /// Buffer layout at pos is an integer count, then count floats; for count 3 the loop reads
    /// three floats and leaves pos just past the third. The props argument is not used here.
    /// </summary>
    internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos )
    {
        var count = RemotingUtils.ReadInteger(r, ref pos);
        List<float> dsx = new List<float>(count);
        for (int i = 0 ; i < count ; i++)
        {
            var x = RemotingUtils.ReadFloat(r, ref pos);

            dsx.Add(x);
        }

        // The first fill assigns directly with no barrier and no event; later fills call
        // WriteBarrier first, then swap the list and notify Changed handlers with this proxy.
        if (initial)
        {
            _backing = dsx;
        }
        else
        {
            WriteBarrier(false);

            _backing = dsx;

            FireEvent(ChangedEvent, (h) => h(this));
        }
    }
 
    /// <summary>
    /// This proxy defines no events, so any event id is rejected with MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos )
    {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }
    event System.DataSourceChangedDelegate System.IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
    public bool IsLoading { get { return false; } }
    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw, so contents change
    /// only through Populate, consistent with IsReadOnly returning true.
    /// </summary>
    public void Insert(Int32 index, float item)
    {
        throw new NotSupportedException();
    }
    public void RemoveAt(Int32 index)
    {
        throw new NotSupportedException();
    }
    public void Add(float item)
    {
        throw new NotSupportedException();
    }
    public void Clear()
    {
        throw new NotSupportedException();
    }
    public bool Remove(float item)
    {
        throw new NotSupportedException();
    }
    /// <summary>
    /// Copies the whole current list; List.CopyTo throws if array is null or lacks room from
    /// arrayIndex onward.
    /// </summary>
    public void CopyTo(float[] array, Int32 arrayIndex)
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
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(float item)
    {
        return Read(self => self._backing.IndexOf(item));
    }
    public float this[int index]
    {
        get
        {
            return Read(self => self._backing[index]);
        }
        set
        {
            throw new NotSupportedException();
        }
    }
    public bool Contains(float item)
    {
        return Read(self => self._backing.Contains(item));
    }
    /// <summary>
    /// Enumerates the list fetched by Read; because Populate swaps in a new list, this enumerator
    /// keeps walking the one it started with.
    /// </summary>
    public IEnumerator<float> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    /// <summary>
    /// Unlike subscript_get, an out-of-range index here throws from the List indexer.
    /// </summary>
    object System.IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }
    public int property_count { get { return Count; } }
    /// <summary>
    /// Returns null instead of throwing when idx is out of range: with two elements, idx 2 or -1
    /// gives null, while idx 1 gives the second float boxed as object.
    /// </summary>
    public object subscript_get(int idx)
    {
        return Read((self)=> { return ((idx < 0 || idx >= self._backing.Count)?null:(object)self._backing[idx]); });
    }
}
/// <summary>
/// Same structure as the float proxy, but each element is a remote OHDVendor object resolved
/// through the remoting context.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDVendor___Proxy: SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDVendor___Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDVendor>, IList<Zalsabex.Broker.Api.OHDVendor>, ICollection<Zalsabex.Broker.Api.OHDVendor>, IEnumerable<Zalsabex.Broker.Api.OHDVendor>, System.Collections.IEnumerable, System.IDataSource
{
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent =
        new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
    
    private readonly IRemotingContext _cx;
    private readonly long             _oid;
    private List<Zalsabex.Broker.Api.OHDVendor> _backing = new List<Zalsabex.Broker.Api.OHDVendor>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDVendor___Proxy( IRemotingContext cx, long oid )
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDVendor___Proxy Copy()
    {
        var n = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDVendor___Proxy)MemberwiseClone();
        // As in the float proxy, the clone keeps the original list and this instance gets the new
        // copy.
        _backing = new List<Zalsabex.Broker.Api.OHDVendor>(_backing); // copy-on-write
        return n;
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

    internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos )
    {
        var count = RemotingUtils.ReadInteger(r, ref pos);
        List<Zalsabex.Broker.Api.OHDVendor> dsx = new List<Zalsabex.Broker.Api.OHDVendor>(count);
        for (int i = 0 ; i < count ; i++)
        {
            // Each element is decoded by the context's GetObject, which advances pos past it; the
            // cast throws InvalidCastException if a non-null result is some other type.
            var x = (Zalsabex.Broker.Api.OHDVendor)_cx.GetObject(r, ref pos);

            dsx.Add(x);
        }

        // The first fill assigns the list with no barrier and no event; later fills call
        // WriteBarrier, swap the list and raise Changed.
        if (initial)
        {
            _backing = dsx;
        }
        else
        {
            WriteBarrier(false);

            _backing = dsx;

            FireEvent(ChangedEvent, (h) => h(this));
        }
    }
 
    void IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos )
    {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }
    event System.DataSourceChangedDelegate System.IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
    public bool IsLoading { get { return false; } }
    public void Insert(Int32 index, Zalsabex.Broker.Api.OHDVendor item)
    {
        throw new NotSupportedException();
    }
    public void RemoveAt(Int32 index)
    {
        throw new NotSupportedException();
    }
    public void Add(Zalsabex.Broker.Api.OHDVendor item)
    {
        throw new NotSupportedException();
    }
    public void Clear()
    {
        throw new NotSupportedException();
    }
    public bool Remove(Zalsabex.Broker.Api.OHDVendor item)
    {
        throw new NotSupportedException();
    }
    public void CopyTo(Zalsabex.Broker.Api.OHDVendor[] array, Int32 arrayIndex)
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
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(Zalsabex.Broker.Api.OHDVendor item)
    {
        return Read(self => self._backing.IndexOf(item));
    }
    public Zalsabex.Broker.Api.OHDVendor this[int index]
    {
        get
        {
            return Read(self => self._backing[index]);
        }
        set
        {
            throw new NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.OHDVendor item)
    {
        return Read(self => self._backing.Contains(item));
    }
    public IEnumerator<Zalsabex.Broker.Api.OHDVendor> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    object System.IDataSource.this[int index] { get { return (object)Read(self => self._backing)[index]; } }
    public int property_count { get { return Count; } }
    /// <summary>
    /// Out-of-range idx yields null rather than an exception, while an in-range idx returns the
    /// OHDVendor reference at that position.
    /// </summary>
    public object subscript_get(int idx)
    {
        return Read((self)=> { return ((idx < 0 || idx >= self._backing.Count)?null:(object)self._backing[idx]); });
    }
}
