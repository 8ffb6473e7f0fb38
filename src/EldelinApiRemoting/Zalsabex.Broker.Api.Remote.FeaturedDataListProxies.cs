/*
 * Two read-only list proxies, one for FeaturedDecade and one for FeaturedTrack, mirror a remote
 * list known by a remoting context and an object id. Populate decodes a count and that many
 * objects from a byte buffer, then swaps in a new List. On a non-initial load it calls
 * WriteBarrier before the swap and raises the IDataSource Changed event after it. Readers reach
 * the current list through the SharedObject Read helper, and every mutating IList member throws
 * NotSupportedException. Apart from the element type, the two classes are identical.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// Proxy whose contents change only through Populate, never through its IList members.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedDecade___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedDecade___Proxy, RemotingThread>, IReferenceTypeProxy, global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FeaturedDecade>, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.FeaturedDecade>, global::System.Collections.Generic.ICollection<global::Zalsabex.Broker.Api.FeaturedDecade>, global::System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.FeaturedDecade>, global::System.Collections.IEnumerable, global::System.IDataSource
{
    /// <summary>
    /// Remoting context that decodes the list's elements in Populate and is exposed as
    /// IReferenceTypeProxy.Context.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Identifier of the remote object, exposed as IReferenceTypeProxy.ObjectId.
    /// </summary>
    private readonly long _oid;
    /// <summary>
    /// Starts empty, so Count is 0 and enumeration yields nothing until the first Populate.
    /// </summary>
    private List<global::Zalsabex.Broker.Api.FeaturedDecade> _backing = new List<global::Zalsabex.Broker.Api.FeaturedDecade>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedDecade___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// Shallow-copies the proxy with MemberwiseClone, so the copy shares _cx and _oid with this
    /// instance.
    /// </summary>
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedDecade___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedDecade___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedDecade___Proxy)MemberwiseClone();
        _backing = new List<global::Zalsabex.Broker.Api.FeaturedDecade>(_backing);
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context
    { 
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId
    { 
        get { return _oid; }
    }

    /// <summary>
    /// The props argument is not read here. Only the count and the element objects are consumed
    /// from r, and pos is advanced past them.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // A count of 0 produces an empty list and reads no element objects.
        int c2449 = RemotingUtils.ReadInteger(r, ref pos);
        var buff2450 = new List<global::Zalsabex.Broker.Api.FeaturedDecade>(c2449);
        // Elements are read in order. For example, a count of 3 makes three GetObject calls, and
        // each one moves pos past one encoded object.
        for (int i = 0; i < c2449; i++)
        {
            // The cast throws InvalidCastException if the decoded object is not a FeaturedDecade.
            global::Zalsabex.Broker.Api.FeaturedDecade v = (global::Zalsabex.Broker.Api.FeaturedDecade)_cx.GetObject(r, ref pos);
            buff2450.Add(v);
        }
        // The first load replaces the list without the barrier and without an event.
        if (initial)
        {
            _backing = buff2450;
        }

        else
        {
            // The barrier is called before the list is replaced, and the event is raised only
            // after the new list is in place, so handlers see the new contents.
            WriteBarrier(false);
            _backing = buff2450;
            FireEvent(ChangedEvent, (h) => h(this));
        }
    }

    /// <summary>
    /// The list defines no remote events, so every event id is rejected.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    /// <summary>
    /// Handlers are stored under the static ChangedEvent key through the SharedObject AddHandler
    /// and RemoveHandler helpers.
    /// </summary>
    event DataSourceChangedDelegate global::System.IDataSource.Changed
    { 
        add { AddHandler(ChangedEvent, value); }

        remove { RemoveHandler(ChangedEvent, value); }
    }

    public bool IsLoading
    { 
        get { return false; }
    }

    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw, which matches
    /// IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, global::Zalsabex.Broker.Api.FeaturedDecade item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(global::Zalsabex.Broker.Api.FeaturedDecade item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(global::Zalsabex.Broker.Api.FeaturedDecade item)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// List.CopyTo throws if array is null or too small to hold Count items from arrayIndex onward.
    /// </summary>
    public void CopyTo(global::Zalsabex.Broker.Api.FeaturedDecade[] array, int arrayIndex)
    {
        Read((self) => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    { 
        get { return Read((self) => self._backing.Count); }
    }

    public bool IsReadOnly
    { 
        get { return true; }
    }

    public int IndexOf(global::Zalsabex.Broker.Api.FeaturedDecade item)
    {
        return Read((self) => self._backing.IndexOf(item));
    }

    /// <summary>
    /// An index outside 0 to Count-1 throws from List, unlike subscript_get below.
    /// </summary>
    public global::Zalsabex.Broker.Api.FeaturedDecade this[int index]
    { 
        get { return Read((self) => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains(global::Zalsabex.Broker.Api.FeaturedDecade item)
    {
        return Read((self) => self._backing.Contains(item));
    }

    /// <summary>
    /// The List enumerator is boxed and cast to the generic interface, so it enumerates whichever
    /// list Read returned.
    /// </summary>
    public IEnumerator<FeaturedDecade> GetEnumerator()
    {
        return ((IEnumerator<FeaturedDecade>)Read((self) => self._backing).GetEnumerator());
    }

    IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
    {
        return Read((self) => self._backing).GetEnumerator();
    }

    object global::System.IDataSource.this[int index]
    { 
        // The list is fetched inside Read, but it is indexed after Read returns.
        get { return Read((self) => self._backing)[index]; }
    }

    /// <summary>
    /// The field is static, so it is one event key shared by every instance of this class.
    /// </summary>
    private static Eldelin.Concurrency.Event<DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<DataSourceChangedDelegate>();
    /// <summary>
    /// Same value as Count.
    /// </summary>
    public int property_count
    {
        get {
            return Count;
        }
    }
    /// <summary>
    /// Returns null instead of throwing for a bad index. For example, with 2 items, idx 2 and idx
    /// -1 both give null, while idx 1 gives the second item.
    /// </summary>
    public object subscript_get (int idx)
    {
        return Read((self) => {
            if (idx < 0 || idx >= self._backing.Count) return null;
            else return self._backing[idx];
}
        );
    }
}
/// <summary>
/// Same structure as the FeaturedDecade proxy, with FeaturedTrack elements.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedTrack___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedTrack___Proxy, RemotingThread>, IReferenceTypeProxy, global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FeaturedTrack>, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.FeaturedTrack>, global::System.Collections.Generic.ICollection<global::Zalsabex.Broker.Api.FeaturedTrack>, global::System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.FeaturedTrack>, global::System.Collections.IEnumerable, global::System.IDataSource
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Empty until the first Populate call.
    /// </summary>
    private List<global::Zalsabex.Broker.Api.FeaturedTrack> _backing = new List<global::Zalsabex.Broker.Api.FeaturedTrack>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedTrack___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy that shares _cx and _oid.
    /// </summary>
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedTrack___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedTrack___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedTrack___Proxy)MemberwiseClone();
        _backing = new List<global::Zalsabex.Broker.Api.FeaturedTrack>(_backing);
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context
    { 
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId
    { 
        get { return _oid; }
    }

    /// <summary>
    /// Reads a count, then that many FeaturedTrack objects decoded by _cx, and leaves pos after the
    /// last one.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int c2451 = RemotingUtils.ReadInteger(r, ref pos);
        var buff2452 = new List<global::Zalsabex.Broker.Api.FeaturedTrack>(c2451);
        for (int i = 0; i < c2451; i++)
        {
            global::Zalsabex.Broker.Api.FeaturedTrack v = (global::Zalsabex.Broker.Api.FeaturedTrack)_cx.GetObject(r, ref pos);
            buff2452.Add(v);
        }
        // On the initial load the list is swapped in with no barrier and no Changed event.
        if (initial)
        {
            _backing = buff2452;
        }

        else
        {
            // The barrier comes before the swap and the event after it, the same order as in the
            // FeaturedDecade proxy.
            WriteBarrier(false);
            _backing = buff2452;
            FireEvent(ChangedEvent, (h) => h(this));
        }
    }

    /// <summary>
    /// No event ids exist for this list, so all of them throw MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    event DataSourceChangedDelegate global::System.IDataSource.Changed
    { 
        add { AddHandler(ChangedEvent, value); }

        remove { RemoveHandler(ChangedEvent, value); }
    }

    public bool IsLoading
    { 
        get { return false; }
    }

    /// <summary>
    /// All mutating members throw NotSupportedException, because the contents come only from
    /// Populate.
    /// </summary>
    public void Insert(int index, global::Zalsabex.Broker.Api.FeaturedTrack item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(global::Zalsabex.Broker.Api.FeaturedTrack item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(global::Zalsabex.Broker.Api.FeaturedTrack item)
    {
        throw new NotSupportedException();
    }

    public void CopyTo(global::Zalsabex.Broker.Api.FeaturedTrack[] array, int arrayIndex)
    {
        Read((self) => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    { 
        get { return Read((self) => self._backing.Count); }
    }

    public bool IsReadOnly
    { 
        get { return true; }
    }

    public int IndexOf(global::Zalsabex.Broker.Api.FeaturedTrack item)
    {
        return Read((self) => self._backing.IndexOf(item));
    }

    public global::Zalsabex.Broker.Api.FeaturedTrack this[int index]
    { 
        // Out-of-range indexes throw ArgumentOutOfRangeException from List.
        get { return Read((self) => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains(global::Zalsabex.Broker.Api.FeaturedTrack item)
    {
        return Read((self) => self._backing.Contains(item));
    }

    public IEnumerator<FeaturedTrack> GetEnumerator()
    {
        return ((IEnumerator<FeaturedTrack>)Read((self) => self._backing).GetEnumerator());
    }

    IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
    {
        return Read((self) => self._backing).GetEnumerator();
    }

    object global::System.IDataSource.this[int index]
    { 
        // Indexes the list after Read has returned it.
        get { return Read((self) => self._backing)[index]; }
    }

    /// <summary>
    /// A static key, so a single key serves all FeaturedTrack proxies.
    /// </summary>
    private static Eldelin.Concurrency.Event<DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<DataSourceChangedDelegate>();
    public int property_count
    {
        get {
            return Count;
        }
    }
    /// <summary>
    /// Bounds-checked read that returns null for idx &lt; 0 or idx &gt;= Count.
    /// </summary>
    public object subscript_get (int idx)
    {
        return Read((self) => {
            if (idx < 0 || idx >= self._backing.Count) return null;
            else return self._backing[idx];
}
        );
    }
}
