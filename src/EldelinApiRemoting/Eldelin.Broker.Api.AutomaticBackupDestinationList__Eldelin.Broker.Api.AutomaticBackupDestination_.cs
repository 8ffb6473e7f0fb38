/*
 * Mirrors a remote list of AutomaticBackupDestination objects as a read-only local list. Populate
 * decodes a count and that many objects from the remoting buffer, then swaps in a newly built
 * list, so the held list is replaced rather than edited. Every read goes through SharedObject's
 * Read; a later update passes WriteBarrier and then raises Changed for IDataSource listeners. All
 * mutating members throw NotSupportedException.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutomaticBackupDestination___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutomaticBackupDestination___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutomaticBackupDestination>, System.Collections.Generic.IList<Zalsabex.Broker.Api.AutomaticBackupDestination>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.AutomaticBackupDestination>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AutomaticBackupDestination>, System.Collections.IEnumerable, System.IDataSource
{
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Replaced whole by Populate and never changed in place, so a list obtained through Read stays
    /// a stable snapshot.
    /// </summary>
    private List<Zalsabex.Broker.Api.AutomaticBackupDestination> _backing = new List<Zalsabex.Broker.Api.AutomaticBackupDestination>();
    /// <summary>
    /// Keeps the context used to decode elements and the object id reported through
    /// IReferenceTypeProxy.
    /// </summary>
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutomaticBackupDestination___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutomaticBackupDestination___Proxy Copy()
    {
        var proxy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AutomaticBackupDestination___Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.AutomaticBackupDestination>(_backing);
        return proxy;
    }
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Reads an integer count, then calls GetObject once per element, each call advancing pos; with
    /// a count of 3, pos ends just past the third object. The list is complete before it is
    /// published, so readers never see part of it.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        var items = new System.Collections.Generic.List<Zalsabex.Broker.Api.AutomaticBackupDestination>(count);
        for (int n = 0; n < count; n++)
        {
            var item = (Zalsabex.Broker.Api.AutomaticBackupDestination)_cx.GetObject(r, ref pos);
            items.Add(item);
        }
        // The initial load assigns directly, with no barrier and no event; a later load calls
        // WriteBarrier(false) first and notifies Changed handlers only after the new list is in
        // place.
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
    /// No event ids are handled, so any notification for this object throws MissingEventException.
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
    /// Key passed to AddHandler, RemoveHandler and FireEvent for the IDataSource Changed event.
    /// </summary>
    static Eldelin.Concurrency.Event<DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<DataSourceChangedDelegate>();
    public bool IsLoading { get { return false; } }
    /// <summary>
    /// Each mutator throws NotSupportedException, in line with IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.AutomaticBackupDestination item) { throw new System.NotSupportedException(); }
    public void RemoveAt(int index) { throw new System.NotSupportedException(); }
    public void Add(Zalsabex.Broker.Api.AutomaticBackupDestination item) { throw new System.NotSupportedException(); }
    public void Clear() { throw new System.NotSupportedException(); }
    public bool Remove(Zalsabex.Broker.Api.AutomaticBackupDestination item) { throw new System.NotSupportedException(); }
    public void CopyTo(Zalsabex.Broker.Api.AutomaticBackupDestination[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(Zalsabex.Broker.Api.AutomaticBackupDestination item)
    {
        return Read(self => self._backing.IndexOf(item));
    }
    public Zalsabex.Broker.Api.AutomaticBackupDestination this[int index]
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
    public bool Contains(Zalsabex.Broker.Api.AutomaticBackupDestination item)
    {
        return Read(self => self._backing.Contains(item));
    }
    /// <summary>
    /// Enumerates the list captured by Read; because Populate swaps lists instead of editing one,
    /// an enumeration in progress keeps walking the old list.
    /// </summary>
    public IEnumerator<Zalsabex.Broker.Api.AutomaticBackupDestination> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    /// <summary>
    /// Indexes the captured list directly, so an out-of-range index throws from List instead of
    /// yielding null.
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
    /// Bounds-checked lookup: with 2 items, idx 2 or -1 returns null.
    /// </summary>
    public object subscript_get(int idx) { return Read(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]); }
}
