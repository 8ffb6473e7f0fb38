/*
 * Presents a remote list of AuxFile objects as a read-only IList and data source. Populate decodes
 * a count and that many object references from a payload, resolving each through the remoting
 * context into a new list that replaces the current one. Reads go through Read on the shared
 * object, mutating list members all throw NotSupportedException, and updates after the first one
 * raise Changed.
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

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AuxFile___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AuxFile___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<AuxFile>, IList<AuxFile>, ICollection<AuxFile>, IEnumerable<AuxFile>, IEnumerable, System.IDataSource
{
    /// <summary>
    /// Resolves object references while populating and is exposed as Context.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Remote object identity, exposed as ObjectId.
    /// </summary>
    readonly long _oid;


    /// <summary>
    /// Replaced as a whole by Populate and never edited in place.
    /// </summary>
    List<AuxFile>     _backing = new List<AuxFile>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AuxFile___Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }


    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AuxFile___Proxy Copy()
    {
        var copy          = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AuxFile___Proxy) MemberwiseClone();
        this._backing     = new List<AuxFile>(this._backing);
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
    /// The count comes first, then count object references read in order, with pos advanced past
    /// them by ref. For example, a count of 2 gives a two-item list, and a count of 0 gives an
    /// empty one. props is unused.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var count             = RemotingUtils.ReadInteger(r, ref pos);
        var new_backing       = new List<AuxFile>(count);
        for (int i = 0; i < count; i++) {
            
            var item      = (AuxFile) _cx.GetObject(r, ref pos);
            new_backing.Add(item);
        }


        // Only non-initial updates call WriteBarrier(false) before the swap and fire Changed
        // afterwards. The initial load does neither.
        if (initial) {
            _backing = (List<AuxFile>) new_backing;
            
        }
        else {
            WriteBarrier(false);
            _backing = (List<AuxFile>) new_backing;
            
            FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));

        }
    }
        
    /// <summary>
    /// This list defines no events, so every incoming id throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {

        throw new MissingEventException("unknown event id: "+eid);
    }

    /// <summary>
    /// Static key passed by the Changed accessors and by FireEvent.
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
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw, matching IsReadOnly.
    /// </summary>
    public void Insert(int index, AuxFile item) {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index) {
        throw new NotSupportedException();
    }

    public void Add(AuxFile item) {
        throw new NotSupportedException();
    }

    public void Clear() {
        throw new NotSupportedException();
    }

    public bool Remove(AuxFile item) {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Throws as List.CopyTo does when the array is too short from arrayIndex.
    /// </summary>
    public void CopyTo(AuxFile[] array, int arrayIndex) {
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count {
        get { return Read(self => self._backing.Count); }
    }
    public bool IsReadOnly {
        get { return true; }
    }

    public int IndexOf(AuxFile item) {
	return Read(self => self._backing.IndexOf(item));
    }

    public AuxFile this[int index] {
	// An index outside 0 to Count-1 throws ArgumentOutOfRangeException, unlike subscript_get.
	get { return Read(self => self._backing[index]); }
	set { throw new NotSupportedException(); }
    }

    public bool Contains(AuxFile item) {
	return Read(self => self._backing.Contains(item));
    }

    /// <summary>
    /// Because Populate assigns a new list instead of changing this one, an update does not disturb
    /// an enumeration in progress.
    /// </summary>
    public IEnumerator<AuxFile> GetEnumerator() {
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
    /// Returns null rather than throwing when idx is negative or at least Count. For example, with
    /// 3 items, idx 3 gives null.
    /// </summary>
    public object subscript_get(int idx)
    {

        return Read(self => ((idx >= 0 && idx < self._backing.Count)) ? ((object) self._backing[idx]) : null);
    }
}
