/*
 * Presents a remote collection of TransportTrack objects as a local list that clients can read but
 * not modify. Populate reads an element count and the elements from a byte buffer through the
 * remoting context, builds a fresh list and installs it as the backing list. Reads are wrapped in
 * SharedObject's Read. Updates after the first one call WriteBarrier before the swap and fire the
 * IDataSource Changed event afterwards.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TransportTrack___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TransportTrack___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TransportTrack>, System.Collections.Generic.IList<Zalsabex.Broker.Api.TransportTrack>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.TransportTrack>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TransportTrack>, System.Collections.IEnumerable, System.IDataSource
{
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Never mutated after assignment; Populate installs a new list each time, so any list already
    /// handed out is left untouched.
    /// </summary>
    private List<Zalsabex.Broker.Api.TransportTrack> _backing = new List<Zalsabex.Broker.Api.TransportTrack>();
    /// <summary>
    /// The context decodes elements in Populate; the object id is exposed through
    /// IReferenceTypeProxy.ObjectId.
    /// </summary>
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TransportTrack___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TransportTrack___Proxy Copy()
    {
        var proxy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TransportTrack___Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.TransportTrack>(_backing);
        return proxy;
    }
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Each GetObject call consumes one encoded element and moves pos forward, so after the loop
    /// pos points at whatever follows the last element. A count of 0 produces an empty list.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        var items = new System.Collections.Generic.List<Zalsabex.Broker.Api.TransportTrack>(count);
        for (int n = 0; n < count; n++)
        {
            var item = (Zalsabex.Broker.Api.TransportTrack)_cx.GetObject(r, ref pos);
            items.Add(item);
        }
        // The first population sets the list quietly; later ones take WriteBarrier(false) before
        // replacing it and raise Changed once the new list is set.
        if (initial)
        {
            _backing = items;
        }
        else
        {
            WriteBarrier(false);
            _backing = items;
            FireEvent(ChangedEvent, h => h(this));
        }
    }
    /// <summary>
    /// This proxy recognises no event ids; every call throws MissingEventException naming the id.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new MissingEventException("unknown event id: " + eid);
    }
    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add { base.AddHandler(ChangedEvent, value); }
        remove { base.RemoveHandler(ChangedEvent, value); }
    }
    /// <summary>
    /// Event key shared by the Changed add and remove accessors and by FireEvent in Populate.
    /// </summary>
    static Eldelin.Concurrency.Event<DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<DataSourceChangedDelegate>();
    public bool IsLoading { get { return false; } }
    /// <summary>
    /// Writes are rejected: these members throw NotSupportedException, consistent with IsReadOnly.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.TransportTrack item) { throw new System.NotSupportedException(); }
    public void RemoveAt(int index) { throw new System.NotSupportedException(); }
    public void Add(Zalsabex.Broker.Api.TransportTrack item) { throw new System.NotSupportedException(); }
    public void Clear() { throw new System.NotSupportedException(); }
    public bool Remove(Zalsabex.Broker.Api.TransportTrack item) { throw new System.NotSupportedException(); }
    public void CopyTo(Zalsabex.Broker.Api.TransportTrack[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(Zalsabex.Broker.Api.TransportTrack item)
    {
        return Read(self => self._backing.IndexOf(item));
    }
    public Zalsabex.Broker.Api.TransportTrack this[int index]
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
    public bool Contains(Zalsabex.Broker.Api.TransportTrack item)
    {
        return Read(self => self._backing.Contains(item));
    }
    /// <summary>
    /// The enumerator runs over the list returned by Read, so a concurrent Populate cannot alter
    /// what it yields.
    /// </summary>
    public IEnumerator<Zalsabex.Broker.Api.TransportTrack> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    /// <summary>
    /// Unlike subscript_get, an index outside 0..Count-1 throws from List here.
    /// </summary>
    object System.IDataSource.this[int index]
    {
        get
        {
            return Read(self => self._backing)[index];
        }
    }
    public int property_count { get { return Count; } }
    /// <summary>
    /// Returns null for any idx below 0 or at least Count, e.g. idx 5 on a 5-item list.
    /// </summary>
    public object subscript_get(int idx) { return Read(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]); }
}
