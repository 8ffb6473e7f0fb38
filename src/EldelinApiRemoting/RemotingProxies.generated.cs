/*
 * Defines two read-only list proxies, one holding Image items and one holding CatalogNumber items,
 * each tied to a remoting context and an object id. Populate decodes a count and then that many
 * objects from a byte buffer through the context, and replaces the whole list at once. After every
 * load except the first, it raises the Changed event. Every read goes through the inherited Read
 * helper with a lambda over the object. Mutators throw NotSupportedException, so only a new
 * Populate call changes the contents, and NotifyEvent rejects every event id.
 */
#pragma warning disable 628, 1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// Client-side view of a remote list of Image, whose context and object id are exposed through
/// IReferenceTypeProxy.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Image___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Image___Proxy, global::Zalsabex.Broker.RemotingThread> , Zalsabex.Broker.Remoting.IReferenceTypeProxy, global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Image>, System.Collections.Generic.IList<global::Zalsabex.Broker.Api.Image>, System.Collections.Generic.ICollection<global::Zalsabex.Broker.Api.Image>, System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.Image>, System.Collections.IEnumerable, System.IDataSource

{
    
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    
    /// <summary>
    /// Starts empty, so reads before the first Populate report a Count of 0. The shown code
    /// replaces this list as a whole and never edits it in place, so an enumerator handed out
    /// earlier keeps walking the list it started on.
    /// </summary>
    private System.Collections.Generic.List<global::Zalsabex.Broker.Api.Image> _backing  =  new System.Collections.Generic.List<global::Zalsabex.Broker.Api.Image>();
    
    
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Image___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Image___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Image___Proxy clone = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Image___Proxy) MemberwiseClone();
        
        _backing = new System.Collections.Generic.List<global::Zalsabex.Broker.Api.Image>(_backing);
        
        return clone;
    }
    
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
    
    /// <summary>
    /// Reads a leading integer count, then exactly that many objects through _cx.GetObject, each
    /// call advancing pos. For example, a count of 2 consumes the count and two encoded objects and
    /// leaves pos just past the second. A count of 0 yields an empty list. The props argument is
    /// not read here.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int num = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        // The new list is assigned only after every item has decoded. If GetObject or the cast
        // throws midway, _backing keeps its previous contents.
        var new_backing = new System.Collections.Generic.List<global::Zalsabex.Broker.Api.Image>(num);
        
        for (int i = 0; i < num; i++)
        {
            Zalsabex.Broker.Api.Image subject = (Zalsabex.Broker.Api.Image) _cx.GetObject(r, ref pos);
            new_backing.Add(subject);
        }
        
        // The initial load assigns the list with no barrier call and no Changed event. Later
        // refreshes take the else branch.
        if (initial) _backing = new_backing;
        else
        {
            // WriteBarrier(false) runs before the reference swap. Changed fires only after
            // _backing points at the new list, with this proxy passed to each handler.
            WriteBarrier(false);
            _backing = new_backing;
            
            FireEvent<global::System.DataSourceChangedDelegate>(ChangedEvent, h => h(this));
        }
    }
    
    /// <summary>
    /// This list declares no remote events, so any event id is rejected with a
    /// MissingEventException that carries the id.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
    
    /// <summary>
    /// Handlers are stored against the static ChangedEvent key through the inherited AddHandler and
    /// RemoveHandler.
    /// </summary>
    event global::System.DataSourceChangedDelegate global::System.IDataSource.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    
    /// <summary>
    /// IsLoading is always false. Every mutator below, including the indexer setter, throws
    /// NotSupportedException, which is consistent with IsReadOnly returning true.
    /// </summary>
    public bool IsLoading { get { return false; } }
    public void Insert(int index, global::Zalsabex.Broker.Api.Image item) { throw new NotSupportedException(); }
    public void RemoveAt(int index) { throw new NotSupportedException(); }
    public void Add(global::Zalsabex.Broker.Api.Image item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public bool Remove(global::Zalsabex.Broker.Api.Image item) { throw new NotSupportedException(); }
    /// <summary>
    /// CopyTo and the enumerators fetch the list reference through Read and then work on it outside
    /// the lambda. The other members do all their work inside Read.
    /// </summary>
    public void CopyTo(global::Zalsabex.Broker.Api.Image[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(global::Zalsabex.Broker.Api.Image item) { return Read(self => self._backing.IndexOf(item)); }
    /// <summary>
    /// The getter defers to List indexing, so an index outside 0..Count-1 throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public global::Zalsabex.Broker.Api.Image this[int index] { get { return Read(self => self._backing[index]); } set { throw new NotSupportedException(); }}
    public bool Contains(global::Zalsabex.Broker.Api.Image item) { return Read(self => self._backing.Contains(item)); }
    public System.Collections.Generic.IEnumerator<global::Zalsabex.Broker.Api.Image> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; }}
    /// <summary>
    /// Forwards to Count, so it goes through Read as well.
    /// </summary>
    public int property_count { get { return Count; } }
    /// <summary>
    /// Unlike the indexers, an out-of-range index returns null instead of throwing. With three
    /// items, idx 3 or -1 gives null, while idx 2 gives the third item.
    /// </summary>
    public object subscript_get(int idx) { return Read(self => (idx < 0 || idx >= self._backing.Count) ? null : (object) self._backing[idx]); }
    
    /// <summary>
    /// A single static Event shared by every instance of this class. It serves as the key passed to
    /// AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    private static Eldelin.Concurrency.Event<global::System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<global::System.DataSourceChangedDelegate>();
}

/// <summary>
/// Same proxy as the Image list above, holding CatalogNumber items instead; its members behave the
/// same way.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CatalogNumber___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CatalogNumber___Proxy, global::Zalsabex.Broker.RemotingThread> , Zalsabex.Broker.Remoting.IReferenceTypeProxy, global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.CatalogNumber>, System.Collections.Generic.IList<global::Zalsabex.Broker.Api.CatalogNumber>, System.Collections.Generic.ICollection<global::Zalsabex.Broker.Api.CatalogNumber>, System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.CatalogNumber>, System.Collections.IEnumerable, System.IDataSource

{
    
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    
    /// <summary>
    /// Starts empty and is only ever replaced as a whole, never edited, so earlier enumerators stay
    /// on the list they began with.
    /// </summary>
    private System.Collections.Generic.List<global::Zalsabex.Broker.Api.CatalogNumber> _backing  =  new System.Collections.Generic.List<global::Zalsabex.Broker.Api.CatalogNumber>();
    
    
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CatalogNumber___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CatalogNumber___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CatalogNumber___Proxy clone = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CatalogNumber___Proxy) MemberwiseClone();
        
        _backing = new System.Collections.Generic.List<global::Zalsabex.Broker.Api.CatalogNumber>(_backing);
        
        return clone;
    }
    
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
    
    /// <summary>
    /// Decodes a count, then that many CatalogNumber objects through _cx.GetObject, advancing pos
    /// past each one. The props argument is unused.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int num = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        // Assigning only after the loop leaves _backing untouched if decoding throws.
        var new_backing = new System.Collections.Generic.List<global::Zalsabex.Broker.Api.CatalogNumber>(num);
        
        for (int i = 0; i < num; i++)
        {
            Zalsabex.Broker.Api.CatalogNumber subject = (Zalsabex.Broker.Api.CatalogNumber) _cx.GetObject(r, ref pos);
            new_backing.Add(subject);
        }
        
        // The initial load swaps silently. Later loads call WriteBarrier(false), swap the list,
        // then raise Changed with this proxy.
        if (initial) _backing = new_backing;
        else
        {
            WriteBarrier(false);
            _backing = new_backing;
            
            FireEvent<global::System.DataSourceChangedDelegate>(ChangedEvent, h => h(this));
        }
    }
    
    /// <summary>
    /// No events are declared, so every id raises MissingEventException.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
    
    /// <summary>
    /// Handlers are keyed by the static ChangedEvent and fire after each non-initial Populate.
    /// </summary>
    event global::System.DataSourceChangedDelegate global::System.IDataSource.Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    
    public bool IsLoading { get { return false; } }
    /// <summary>
    /// Every mutator throws NotSupportedException, consistent with IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, global::Zalsabex.Broker.Api.CatalogNumber item) { throw new NotSupportedException(); }
    public void RemoveAt(int index) { throw new NotSupportedException(); }
    public void Add(global::Zalsabex.Broker.Api.CatalogNumber item) { throw new NotSupportedException(); }
    public void Clear() { throw new NotSupportedException(); }
    public bool Remove(global::Zalsabex.Broker.Api.CatalogNumber item) { throw new NotSupportedException(); }
    /// <summary>
    /// The list reference is taken through Read and then copied outside the lambda.
    /// </summary>
    public void CopyTo(global::Zalsabex.Broker.Api.CatalogNumber[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
    public int Count { get { return Read(self => self._backing.Count); } }
    public bool IsReadOnly { get { return true; } }
    public int IndexOf(global::Zalsabex.Broker.Api.CatalogNumber item) { return Read(self => self._backing.IndexOf(item)); }
    /// <summary>
    /// The getter throws ArgumentOutOfRangeException outside 0..Count-1, and the setter throws
    /// NotSupportedException.
    /// </summary>
    public global::Zalsabex.Broker.Api.CatalogNumber this[int index] { get { return Read(self => self._backing[index]); } set { throw new NotSupportedException(); }}
    public bool Contains(global::Zalsabex.Broker.Api.CatalogNumber item) { return Read(self => self._backing.Contains(item)); }
    public System.Collections.Generic.IEnumerator<global::Zalsabex.Broker.Api.CatalogNumber> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
    object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; }}
    public int property_count { get { return Count; } }
    /// <summary>
    /// Returns null rather than throwing for idx below 0 or at or beyond Count.
    /// </summary>
    public object subscript_get(int idx) { return Read(self => (idx < 0 || idx >= self._backing.Count) ? null : (object) self._backing[idx]); }
    
    /// <summary>
    /// A static key shared by all instances of this class for handler registration and firing.
    /// </summary>
    private static Eldelin.Concurrency.Event<global::System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<global::System.DataSourceChangedDelegate>();
}
