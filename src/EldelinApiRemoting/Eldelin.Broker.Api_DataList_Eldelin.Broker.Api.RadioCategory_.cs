/*
 * Mirrors a remote list of RadioCategory objects as a read-only local list, addressed by a
 * remoting context and object id. Each Populate call reads an item count and then the items from a
 * byte buffer into a fresh list that replaces the current one. Non-initial updates notify
 * IDataSource.Changed subscribers once the list is replaced. All reads are wrapped in Read, and
 * add, insert, remove and clear are rejected.
 */
using System;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadioCategory___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadioCategory___Proxy,RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.RadioCategory>, IList<Zalsabex.Broker.Api.RadioCategory>, ICollection<Zalsabex.Broker.Api.RadioCategory>, IEnumerable<Zalsabex.Broker.Api.RadioCategory>, System.Collections.IEnumerable
, System.IDataSource
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadioCategory___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// The shallow clone from MemberwiseClone carries over _cx, _oid and the current _backing
    /// reference unchanged.
    /// </summary>
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadioCategory___Proxy Copy()
    {
        var r = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadioCategory___Proxy)MemberwiseClone();

        _backing = new List<Zalsabex.Broker.Api.RadioCategory>(_backing);

        return r;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Advances pos past the count and every decoded item, so later fields in r can be read after
    /// it returns. For example, a count of 2 gives two GetObject calls and a list of two
    /// RadioCategory items. A negative count makes the List constructor throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var count = RemotingUtils.ReadInteger(r, ref pos);

        var new_backing = new List<Zalsabex.Broker.Api.RadioCategory>(count);

        for (var i = 0; i < count; i++) {
            // Each GetObject call consumes its own bytes from r.
            var v = (Zalsabex.Broker.Api.RadioCategory)_cx.GetObject(r, ref pos);
            new_backing.Add(v);
        }

        if (initial) {
            _backing = new_backing;
        }
        else {
            WriteBarrier(false);
            _backing = new_backing;

            FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// This proxy handles no remote events, so every notification throws MissingEventException with
    /// the id.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new MissingEventException("unknown event id: " + eid);
    }


    /// <summary>
    /// Shared by all instances; AddHandler and RemoveHandler use it as the key, and Populate passes
    /// it to FireEvent.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    
    
    
    /// <summary>
    /// Always false: the list is usable as soon as the proxy exists, and it starts out empty until
    /// Populate runs.
    /// </summary>
    public bool IsLoading { get { return false; } }

    /// <summary>
    /// The list is read-only to callers: these members throw NotSupportedException and IsReadOnly
    /// returns true.
    /// </summary>
    public void Insert(int index, global::Zalsabex.Broker.Api.RadioCategory item) { throw new NotSupportedException(); }
    public void RemoveAt(int index) { throw new NotSupportedException(); }
    public void Add(global::Zalsabex.Broker.Api.RadioCategory item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public bool Remove(global::Zalsabex.Broker.Api.RadioCategory item) { throw new NotSupportedException(); }
    public void CopyTo(global::Zalsabex.Broker.Api.RadioCategory[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(global::Zalsabex.Broker.Api.RadioCategory item) { return Read(self => self._backing.IndexOf(item)); }
    public global::Zalsabex.Broker.Api.RadioCategory this[int index] { get { return Read(self => self._backing[index]); } set { throw new NotSupportedException(); } }
    public bool Contains(global::Zalsabex.Broker.Api.RadioCategory item) { return Read(self => self._backing.Contains(item)); }
    public IEnumerator<Zalsabex.Broker.Api.RadioCategory> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    /// <summary>
    /// Like the typed indexer, an index that is out of range throws from List.
    /// </summary>
    object System.IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }


	List<Zalsabex.Broker.Api.RadioCategory> _backing = new List<Zalsabex.Broker.Api.RadioCategory>();
    
    public int property_count { get { return Count; } }
	public object subscript_get(int idx)
	{
		// Bounds-checked access: for an index below 0 or at or past Count it yields null, so a
		// list of three items returns null for idx 3.
		return Read(self=> { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; } );
	}
}
