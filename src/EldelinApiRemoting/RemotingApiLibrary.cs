/*
 * Two read-only list proxies mirror a remote list object, one holding Profile items and one
 * holding Zone items; each is identified by a remoting context and an object id. Populate decodes
 * an item count and that many objects from a byte buffer, then swaps in a freshly built list.
 * After the initial load it passes the write barrier before the swap and fires the Changed
 * data-source event afterwards. Every read goes through the shared-object Read call against the
 * current backing list, and every mutating IList member throws NotSupportedException, so the
 * contents change only when Populate receives new data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Profile___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Profile___Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Profile>, IList<Zalsabex.Broker.Api.Profile>, ICollection<Zalsabex.Broker.Api.Profile>, IEnumerable<Zalsabex.Broker.Api.Profile>, System.Collections.IEnumerable, System.IDataSource
{
    /// <summary>
    /// Used in Populate to decode each item, and exposed together with _oid through the
    /// IReferenceTypeProxy members.
    /// </summary>
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Populate always replaces this list and never mutates it, so a list already returned by Read,
    /// for example one being enumerated, is not changed under its reader.
    /// </summary>
    List<Zalsabex.Broker.Api.Profile> _backing = new List<Zalsabex.Broker.Api.Profile>();
    
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Profile___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Profile___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Profile___Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.Profile>(_backing);
        return h;
    }
    IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context => _cx;
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId => _oid;
    
    /// <summary>
    /// The buffer holds a count and then the items; with a count of 3, three GetObject calls
    /// advance pos past three encoded objects. A count of 0 yields an empty list, which still
    /// replaces the old contents. The props argument is not read here.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var k = RemotingUtils.ReadInteger(r, ref pos);
        var p = new List<Zalsabex.Broker.Api.Profile>(k);
        for (var i = 0; i < k; i++) {
            var v = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
            p.Add(v);
        }
        // The first population stores the list without the write barrier and without raising
        // Changed.
        if (initial) {
            _backing = p;
        } else {
            // The barrier comes before the swap, and the event comes only once the new list is in
            // place, so handlers that read Count or items see the new contents.
            WriteBarrier(false);
            _backing = p;
            FireEvent(ChangedEvent, (h => h(this)));
        }
    }

    /// <summary>
    /// This proxy handles no remote events, so every event id reaches the throw.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new MissingEventException("unknown event id: " + eid);
    }
    event DataSourceChangedDelegate IDataSource.Changed 
    { 
        add { AddHandler(ChangedEvent, value); } 
        remove { RemoveHandler(ChangedEvent, value); } 
    }
    /// <summary>
    /// A single static key that AddHandler, RemoveHandler and FireEvent use for the Changed event.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    public bool IsLoading => false;
    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw NotSupportedException,
    /// which matches IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, Profile item)
    {
        throw new NotSupportedException();
    }
    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }
    public void Add(Profile item)
    {
        throw new NotSupportedException();
    }
    public void Clear()
    {
        throw new NotSupportedException();
    }
    public bool Remove(Profile item)
    {
        throw new NotSupportedException();
    }
    public void CopyTo(Profile[] array, int arrayIndex)
    {
        // Read returns the current list reference, and the copy or enumeration then runs over that
        // list outside the Read call; a later Populate does not affect it because that list is
        // never modified.
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }
    public int Count => Read(self => self._backing.Count);
    public bool IsReadOnly => true;
    public int IndexOf(Profile item)
    {
        return Read(self => self._backing.IndexOf(item));
    }
    public Profile this[int index] 
    {
        get { 
            return Read(self => self._backing[index]);
        }
        set {
            throw new NotSupportedException();
        }
        
    }
    public bool Contains(Profile item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<Profile> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    /// <summary>
    /// Unlike subscript_get, this indexer relies on List indexing, so an index outside 0..Count-1
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }
    
    public int property_count => Count;
    /// <summary>
    /// Out-of-range indices return null instead of throwing; with 2 items, idx -1 or 2 gives null,
    /// and idx 1 gives the second item.
    /// </summary>
    public object subscript_get(int idx)
    {
        return Read<object>(self => {
            if (idx < 0 || idx >= self._backing.Count) return null;
            return self._backing[idx];
        });
    }
}
/// <summary>
/// Same design as the Profile proxy, with Zone items: a read-only mirror that is refilled by
/// Populate and read through Read.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Zone___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Zone___Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Zone>, IList<Zalsabex.Broker.Api.Zone>, ICollection<Zalsabex.Broker.Api.Zone>, IEnumerable<Zalsabex.Broker.Api.Zone>, System.Collections.IEnumerable, System.IDataSource
{
    readonly IRemotingContext _cx;
    readonly long _oid;
    List<Zalsabex.Broker.Api.Zone> _backing = new List<Zalsabex.Broker.Api.Zone>();
    
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Zone___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Zone___Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Zone___Proxy)MemberwiseClone();
        _backing = new List<Zalsabex.Broker.Api.Zone>(_backing);
        return h;
    }
    IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context => _cx;
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId => _oid;
    
    /// <summary>
    /// The decoding is the same as for profiles: a count followed by that many objects, each cast
    /// to Zone, collected into a new list that replaces _backing.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        var k = RemotingUtils.ReadInteger(r, ref pos);
        var p = new List<Zalsabex.Broker.Api.Zone>(k);
        for (var i = 0; i < k; i++) {
            var v = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
            p.Add(v);
        }
        if (initial) {
            _backing = p;
        } else {
            // After the first load, the barrier runs before the replacement and Changed fires
            // after it, in that order.
            WriteBarrier(false);
            _backing = p;
            FireEvent(ChangedEvent, (h => h(this)));
        }
    }

    /// <summary>
    /// No Zone-list events are handled, so any notification throws MissingEventException.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new MissingEventException("unknown event id: " + eid);
    }
    event DataSourceChangedDelegate IDataSource.Changed 
    { 
        add { AddHandler(ChangedEvent, value); } 
        remove { RemoveHandler(ChangedEvent, value); } 
    }
    static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    public bool IsLoading => false;
    public void Insert(int index, Zone item)
    {
        throw new NotSupportedException();
    }
    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }
    public void Add(Zone item)
    {
        throw new NotSupportedException();
    }
    public void Clear()
    {
        throw new NotSupportedException();
    }
    public bool Remove(Zone item)
    {
        throw new NotSupportedException();
    }
    public void CopyTo(Zone[] array, int arrayIndex)
    {
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }
    public int Count => Read(self => self._backing.Count);
    public bool IsReadOnly => true;
    public int IndexOf(Zone item)
    {
        return Read(self => self._backing.IndexOf(item));
    }
    public Zone this[int index] 
    {
        get { 
            return Read(self => self._backing[index]);
        }
        set {
            throw new NotSupportedException();
        }
        
    }
    public bool Contains(Zone item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<Zone> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }
    /// <summary>
    /// An index outside 0..Count-1 throws here, whereas subscript_get below returns null.
    /// </summary>
    object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }
    
    public int property_count => Count;
    /// <summary>
    /// The same bounds check as for profiles: a negative index or one at or past Count returns
    /// null.
    /// </summary>
    public object subscript_get(int idx)
    {
        return Read<object>(self => {
            if (idx < 0 || idx >= self._backing.Count) return null;
            return self._backing[idx];
        });
    }
}
