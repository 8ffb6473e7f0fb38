/*
 * Keeps a read-only local copy of a remote list of Product objects, tied to a remoting context and
 * object id. Populate decodes a count and that many objects from a byte buffer, then swaps in a
 * new list. When the update is not flagged initial, it also raises Changed. The readers go through
 * Read, and every mutating member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Product___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Product___Proxy,RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Product>, IList<Zalsabex.Broker.Api.Product>, ICollection<Zalsabex.Broker.Api.Product>, IEnumerable<Zalsabex.Broker.Api.Product>, System.Collections.IEnumerable
, System.IDataSource
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Product___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone gives a shallow copy, so the clone starts out sharing _cx, _oid and the same
    /// _backing list reference.
    /// </summary>
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Product___Proxy Copy()
    {
        var r = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Product___Proxy)MemberwiseClone();

        _backing = new List<Zalsabex.Broker.Api.Product>(_backing);

        return r;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Reads from pos and leaves it just past the last object, so the caller can keep decoding the
    /// same buffer. Example: a count of 3 means three GetObject calls, each advancing pos, and a
    /// three-item list. A count of 0 still replaces the old list with an empty one.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var count = RemotingUtils.ReadInteger(r, ref pos);

        var new_backing = new List<Zalsabex.Broker.Api.Product>(count);

        for (var i = 0; i < count; i++) {
            // The cast throws InvalidCastException if the context hands back an object of another
            // type.
            var v = (Zalsabex.Broker.Api.Product)_cx.GetObject(r, ref pos);
            new_backing.Add(v);
        }

        if (initial) {
            _backing = new_backing;
        }
        else {
            // WriteBarrier runs before the swap, and Changed fires only after it, so handlers that
            // read the list see the new contents.
            WriteBarrier(false);
            _backing = new_backing;

            FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// No events are declared for this list, so any event id ends in MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new MissingEventException("unknown event id: " + eid);
    }


    /// <summary>
    /// One static Event instance is the key for handlers of every proxy of this type, and Populate
    /// fires it.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    
    
    
    public bool IsLoading { get { return false; } }

    /// <summary>
    /// Contents change only through Populate.
    /// </summary>
    public void Insert(int index, global::Zalsabex.Broker.Api.Product item) { throw new NotSupportedException(); }
    public void RemoveAt(int index) { throw new NotSupportedException(); }
    public void Add(global::Zalsabex.Broker.Api.Product item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public bool Remove(global::Zalsabex.Broker.Api.Product item) { throw new NotSupportedException(); }
    public void CopyTo(global::Zalsabex.Broker.Api.Product[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(global::Zalsabex.Broker.Api.Product item) { return Read(self => self._backing.IndexOf(item)); }
    /// <summary>
    /// An index outside 0..Count-1 throws ArgumentOutOfRangeException from List, unlike
    /// subscript_get.
    /// </summary>
    public global::Zalsabex.Broker.Api.Product this[int index] { get { return Read(self => self._backing[index]); } set { throw new NotSupportedException(); } }
    public bool Contains(global::Zalsabex.Broker.Api.Product item) { return Read(self => self._backing.Contains(item)); }
    public IEnumerator<Zalsabex.Broker.Api.Product> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    object System.IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }


	List<Zalsabex.Broker.Api.Product> _backing = new List<Zalsabex.Broker.Api.Product>();
    
    public int property_count { get { return Count; } }
	/// <summary>
	/// Returns null for an out-of-range index instead of throwing; with two items, idx -1 or 2 both
	/// give null.
	/// </summary>
	public object subscript_get(int idx)
	{
		return Read(self=> { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; } );
	}
}
