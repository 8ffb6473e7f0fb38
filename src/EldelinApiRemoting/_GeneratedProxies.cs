/*
 * Two read-only list proxies, one for PerformerWithExtras items and one for AlbumWithExtras items,
 * mirror a list identified by a remoting context and an object id. Populate decodes a count and
 * that many objects from a byte buffer, then replaces the whole backing list. A refresh after the
 * initial load calls WriteBarrier first and then raises IDataSource.Changed. Reads of the contents
 * pass a delegate to the SharedObject Read method and work on the list it returns. Every mutating
 * IList member throws NotSupportedException, so the contents change only through Populate.
 */
using System;
using Eldelin;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using System.Collections.Generic;

/// <summary>
/// Presents a remote list of PerformerWithExtras as IList and IDataSource; _cx and _oid identify
/// the list, and _backing holds the local items that Populate fills.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>, System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerWithExtras>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.PerformerWithExtras>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerWithExtras>, System.Collections.IEnumerable, System.IDataSource
{
    // constructor
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }


	//the remoting context
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	//the oid for this object
    readonly long _oid;

    /// <summary>
    /// Starts empty, so reads before the first Populate see Count 0; Populate replaces the list
    /// whole and never edits it in place.
    /// </summary>
    private List<Zalsabex.Broker.Api.PerformerWithExtras> _backing = new List<Zalsabex.Broker.Api.PerformerWithExtras>();

    /// <summary>
    /// SharedObject override that returns a member-by-member clone of this proxy; the clone keeps
    /// the same context and object id.
    /// </summary>
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy)this.MemberwiseClone();

        // Shallow copy anything that needs it
        _backing = new List<Zalsabex.Broker.Api.PerformerWithExtras>(_backing);

        return copy;
    }

	
    /// <summary>
    /// These are explicit interface members, so the context and id are reachable only through an
    /// IReferenceTypeProxy reference.
    /// </summary>
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }


	
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();


	
    /// <summary>
    /// Reads an integer count and then that many objects from r, starting at pos and leaving pos
    /// just past the last one; for example, a count of 3 leads to three GetObject calls and a new
    /// three-item list; props is not read here.
    /// </summary>
    internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos) {

        // A negative count makes the List constructor throw ArgumentOutOfRangeException before any
        // item is read.
        int ccount = RemotingUtils.ReadInteger(r, ref pos);

        List<Zalsabex.Broker.Api.PerformerWithExtras> newd = new List<Zalsabex.Broker.Api.PerformerWithExtras>(ccount);



        for (int h=0; h<ccount; h++) {
            // GetObject reads one object and advances pos, so items must be decoded in stream
            // order; a non-null object of another type makes the cast throw InvalidCastException.
            Zalsabex.Broker.Api.PerformerWithExtras o = (Zalsabex.Broker.Api.PerformerWithExtras)_cx.GetObject(r, ref pos);
            newd.Add(o);
        }


        // The initial load assigns the list directly, with no WriteBarrier call and no Changed
        // event.
        if (initial) {
            _backing = newd;
        }
        else {

            // WriteBarrier(false) runs before the swap, and FireEvent runs after it, so each
            // handler is passed this proxy with the new list already in place.
            WriteBarrier(false);

            _backing = newd;

            FireEvent<System.DataSourceChangedDelegate>(ChangedEvent, delegate(System.DataSourceChangedDelegate h) { h(this); });
        }
    }


    /// <summary>
    /// This proxy handles no event ids, so every notification throws MissingEventException with the
    /// id in its message.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    

    /// <summary>
    /// Handlers are added to and removed from ChangedEvent, the same Event that Populate fires
    /// after a refresh.
    /// </summary>
    event System.DataSourceChangedDelegate System.IDataSource.Changed { add { AddHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); } remove { RemoveHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); } }

    /// <summary>
    /// Always reports false, because the items arrive fully decoded in Populate.
    /// </summary>
    public bool IsLoading {
        get { return false; }
    }

    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw NotSupportedException,
    /// which matches IsReadOnly being true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.PerformerWithExtras item)
    { throw new System.NotSupportedException(); }

    public void RemoveAt(int index)
    { throw new System.NotSupportedException(); }

    public void Add(Zalsabex.Broker.Api.PerformerWithExtras item)
    { throw new System.NotSupportedException(); }

    public void Clear()
    { throw new System.NotSupportedException(); }

    public bool Remove(Zalsabex.Broker.Api.PerformerWithExtras item)
    { throw new System.NotSupportedException(); }

    /// <summary>
    /// The list is fetched through Read, and the copy runs outside the delegate; List.CopyTo throws
    /// for a null array or when too few slots remain after arrayIndex.
    /// </summary>
    public void CopyTo(Zalsabex.Broker.Api.PerformerWithExtras[] array,int arrayIndex)
    { Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing; }).CopyTo(array, arrayIndex); }

    public int Count {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing.Count; }); }
    }

    public bool IsReadOnly {
        get { return true; }
    }

    public int IndexOf(Zalsabex.Broker.Api.PerformerWithExtras item)
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing.IndexOf(item); }); }

    /// <summary>
    /// An index below 0 or at or past Count throws ArgumentOutOfRangeException from the List
    /// indexer.
    /// </summary>
    public Zalsabex.Broker.Api.PerformerWithExtras this[int index] {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing[index]; }); }
        set { throw new System.NotSupportedException(); }
    }

    public bool Contains(Zalsabex.Broker.Api.PerformerWithExtras item)
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing.Contains(item); }); }

    /// <summary>
    /// Enumerates the list that Read returned; a later Populate swaps in a new list, so a running
    /// enumeration keeps walking the old one.
    /// </summary>
    public IEnumerator<Zalsabex.Broker.Api.PerformerWithExtras> GetEnumerator()
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing; }).GetEnumerator(); }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing; }).GetEnumerator(); }

    /// <summary>
    /// Returns the item typed as object; bad indexes throw just as they do in the typed indexer.
    /// </summary>
    object System.IDataSource.this[int index] {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing; })[index]; }
    }

    /// <summary>
    /// Same value as Count.
    /// </summary>
    public int property_count {
        get { return Count; }
    }

    /// <summary>
    /// Returns null instead of throwing for a bad index; with Count 2, indexes -1 and 2 both yield
    /// null, while 1 yields the second item.
    /// </summary>
    public object subscript_get(int idx) {
        return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) {

            if (idx<0 || idx >= self._backing.Count) return null;
            else return self._backing[idx];


        });
    }


}


/// <summary>
/// Same structure and behaviour as the PerformerWithExtras proxy above, applied to AlbumWithExtras
/// items.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumWithExtras>, System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumWithExtras>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.AlbumWithExtras>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AlbumWithExtras>, System.Collections.IEnumerable, System.IDataSource
{
    // constructor
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }


	//the remoting context
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	//the oid for this object
    readonly long _oid;

    private List<Zalsabex.Broker.Api.AlbumWithExtras> _backing = new List<Zalsabex.Broker.Api.AlbumWithExtras>();

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy)this.MemberwiseClone();

        // Shallow copy anything that needs it
        _backing = new List<Zalsabex.Broker.Api.AlbumWithExtras>(_backing);

        return copy;
    }

	
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }


	
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();


	
    /// <summary>
    /// Decodes a count and then that many AlbumWithExtras objects from r, advancing pos past each;
    /// a count of 0 yields an empty list.
    /// </summary>
    internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos) {

        int ccount = RemotingUtils.ReadInteger(r, ref pos);

        List<Zalsabex.Broker.Api.AlbumWithExtras> newd = new List<Zalsabex.Broker.Api.AlbumWithExtras>(ccount);



        for (int h=0; h<ccount; h++) {
            // A non-null object of another type makes the cast throw InvalidCastException, and
            // items are read strictly in stream order.
            Zalsabex.Broker.Api.AlbumWithExtras o = (Zalsabex.Broker.Api.AlbumWithExtras)_cx.GetObject(r, ref pos);
            newd.Add(o);
        }


        // The initial load skips WriteBarrier and raises no Changed event, while a refresh does
        // both around the swap.
        if (initial) {
            _backing = newd;
        }
        else {

            WriteBarrier(false);

            _backing = newd;

            FireEvent<System.DataSourceChangedDelegate>(ChangedEvent, delegate(System.DataSourceChangedDelegate h) { h(this); });
        }
    }


    /// <summary>
    /// No event ids are handled, so any id throws MissingEventException.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    

    event System.DataSourceChangedDelegate System.IDataSource.Changed { add { AddHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); } remove { RemoveHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); } }

    public bool IsLoading {
        get { return false; }
    }

    public void Insert(int index, Zalsabex.Broker.Api.AlbumWithExtras item)
    { throw new System.NotSupportedException(); }

    public void RemoveAt(int index)
    { throw new System.NotSupportedException(); }

    public void Add(Zalsabex.Broker.Api.AlbumWithExtras item)
    { throw new System.NotSupportedException(); }

    public void Clear()
    { throw new System.NotSupportedException(); }

    public bool Remove(Zalsabex.Broker.Api.AlbumWithExtras item)
    { throw new System.NotSupportedException(); }

    /// <summary>
    /// List.CopyTo throws for a null array or an array with too little room after arrayIndex.
    /// </summary>
    public void CopyTo(Zalsabex.Broker.Api.AlbumWithExtras[] array,int arrayIndex)
    { Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing; }).CopyTo(array, arrayIndex); }

    public int Count {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing.Count; }); }
    }

    public bool IsReadOnly {
        get { return true; }
    }

    public int IndexOf(Zalsabex.Broker.Api.AlbumWithExtras item)
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing.IndexOf(item); }); }

    public Zalsabex.Broker.Api.AlbumWithExtras this[int index] {
        // Out-of-range indexes throw ArgumentOutOfRangeException, and the setter is not supported.
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing[index]; }); }
        set { throw new System.NotSupportedException(); }
    }

    public bool Contains(Zalsabex.Broker.Api.AlbumWithExtras item)
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing.Contains(item); }); }

    /// <summary>
    /// The enumeration stays on the list that Read returned, even if Populate replaces it
    /// meanwhile.
    /// </summary>
    public IEnumerator<Zalsabex.Broker.Api.AlbumWithExtras> GetEnumerator()
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing; }).GetEnumerator(); }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing; }).GetEnumerator(); }

    object System.IDataSource.this[int index] {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing; })[index]; }
    }

    public int property_count {
        get { return Count; }
    }

    /// <summary>
    /// Returns null for an index below 0 or at or past Count, and the item otherwise.
    /// </summary>
    public object subscript_get(int idx) {
        return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) {

            if (idx<0 || idx >= self._backing.Count) return null;
            else return self._backing[idx];


        });
    }


}
