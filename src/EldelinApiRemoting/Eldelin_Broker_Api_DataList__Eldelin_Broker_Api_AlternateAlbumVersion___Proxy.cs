/*
 * Presents a remote list of AlternateAlbumVersion objects as a read-only IList and data source.
 * The remoting side calls Populate with a payload of a count followed by that many object
 * references. Each reference is resolved through the remoting context into a fresh list, which
 * then replaces the old one. Every read goes through Read on the shared object, and every mutating
 * list member throws NotSupportedException. Updates after the first one raise the Changed event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlternateAlbumVersion___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlternateAlbumVersion___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<AlternateAlbumVersion>, IList<AlternateAlbumVersion>, ICollection<AlternateAlbumVersion>, IEnumerable<AlternateAlbumVersion>, IEnumerable, System.IDataSource
{
    /// <summary>
    /// Resolves object references in payloads and is exposed as the proxy's Context.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Identity of the remote object, exposed as ObjectId.
    /// </summary>
    readonly long _oid;


    /// <summary>
    /// Populate never edits an existing list; it builds a new one and swaps the reference.
    /// </summary>
    List<AlternateAlbumVersion>     _backing = new List<AlternateAlbumVersion>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlternateAlbumVersion___Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }


    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlternateAlbumVersion___Proxy Copy()
    {
        var copy          = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlternateAlbumVersion___Proxy) MemberwiseClone();
        this._backing     = new List<AlternateAlbumVersion>(this._backing);
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return this._cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return this._oid; }
    }

    /// <summary>
    /// Reads a count, then that many objects in payload order, passing pos by ref so the caller's
    /// position ends past the list. For example, a count of 3 yields a three-item list, and a count
    /// of 0 yields an empty list. props is not read.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var count             = RemotingUtils.ReadInteger(r, ref pos);
        var new_backing       = new List<AlternateAlbumVersion>(count);
        for (int i = 0; i < count; i++) {
            
            var item      = (AlternateAlbumVersion) _cx.GetObject(r, ref pos);
            new_backing.Add(item);
        }


        // The first population swaps the list in directly. Later ones call WriteBarrier(false)
        // before the swap and then notify Changed handlers with this proxy.
        if (initial) {
            _backing = (List<AlternateAlbumVersion>) new_backing;
            
        }
        else {
            WriteBarrier(false);
            _backing = (List<AlternateAlbumVersion>) new_backing;
            
            FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));

        }
    }
        
    /// <summary>
    /// No event ids are defined for this list, so any id from the remote side throws
    /// MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {

        throw new MissingEventException("unknown event id: "+eid);
    }

    /// <summary>
    /// The single static key that the Changed add, remove and FireEvent calls all pass.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate System.IDataSource.Changed {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    
    public bool IsLoading
    {
        get
        {

            return false;

        }
    }
    
    /// <summary>
    /// Consumers cannot change the list, matching IsReadOnly: Insert, RemoveAt, Add, Clear, Remove
    /// and the indexer setter all throw.
    /// </summary>
    public void Insert(int index, AlternateAlbumVersion item) {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index) {
        throw new NotSupportedException();
    }

    public void Add(AlternateAlbumVersion item) {
        throw new NotSupportedException();
    }

    public void Clear() {
        throw new NotSupportedException();
    }

    public bool Remove(AlternateAlbumVersion item) {
        throw new NotSupportedException();
    }

    public void CopyTo(AlternateAlbumVersion[] array, int arrayIndex) {
        // Throws as List.CopyTo does if the array cannot hold Count items from arrayIndex.
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count {
        get { return Read(self => self._backing.Count); }
    }
    public bool IsReadOnly {
        get { return true; }
    }

    public int IndexOf(AlternateAlbumVersion item) {
	return Read(self => self._backing.IndexOf(item));
    }

    public AlternateAlbumVersion this[int index] {
	// Throws ArgumentOutOfRangeException outside 0 to Count-1, unlike subscript_get.
	get { return Read(self => self._backing[index]); }
	set { throw new NotSupportedException(); }
    }

    public bool Contains(AlternateAlbumVersion item) {
	return Read(self => self._backing.Contains(item));
    }

    /// <summary>
    /// Populate assigns a new list rather than changing this one, so an update does not disturb a
    /// running enumeration.
    /// </summary>
    public IEnumerator<AlternateAlbumVersion> GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }

    object System.IDataSource.this[int index] {
	get { return Read(self => self._backing)[index]; }
    }

    public int property_count { get { return Count; } }

    /// <summary>
    /// Returns null instead of throwing for an out-of-range idx. For example, with 2 items, idx 2
    /// or -1 gives null.
    /// </summary>
    public object subscript_get(int idx)
    {

        return Read(self => ((idx >= 0 && idx < self._backing.Count)) ? ((object) self._backing[idx]) : null);
    }
}
