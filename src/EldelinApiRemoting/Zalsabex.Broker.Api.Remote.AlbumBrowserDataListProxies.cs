/*
 * Client-side read-only lists that mirror remote list objects, one for album browser items and one
 * for performer album groups, filled by decoding a byte buffer. Each proxy keeps its remote
 * context and object id and exposes them through IReferenceTypeProxy. Populate decodes a count
 * followed by that many objects resolved through the context, then swaps the new list in. On fills
 * after the first, it calls WriteBarrier before the swap and raises the Changed event after it.
 * The public members read the list through the inherited Read helper, and every mutating list
 * member throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Holds AlbumBrowserItem elements. Context and object id are fixed at construction, and only the
/// element list changes afterwards.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Proxy, RemotingThread>, IReferenceTypeProxy, System.IDataSource, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumBrowserItem>, IList<Zalsabex.Broker.Api.AlbumBrowserItem>, ICollection<Zalsabex.Broker.Api.AlbumBrowserItem>, IEnumerable<Zalsabex.Broker.Api.AlbumBrowserItem> {
  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Proxy(IRemotingContext cx, long oid) {
    _cx=cx;
    _oid=oid;
  }

  readonly IRemotingContext _cx;
  readonly long _oid;
  /// <summary>
  /// Starts empty, so Count is 0 until Populate runs. Populate replaces the list as a whole and
  /// never edits it in place.
  /// </summary>
  List<Zalsabex.Broker.Api.AlbumBrowserItem> _backing=new List<Zalsabex.Broker.Api.AlbumBrowserItem>();

  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Proxy Copy() {
    var that=(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Proxy)this.MemberwiseClone();
    _backing=new List<Zalsabex.Broker.Api.AlbumBrowserItem>(_backing);
    return that;
  }

  IRemotingContext IReferenceTypeProxy.Context {
    get{
      return _cx;
    }
  }
  long IReferenceTypeProxy.ObjectId {
    get{
      return _oid;
    }
  }

  /// <summary>
  /// Expected layout at pos is an integer count k followed by k encoded objects, each decoded by
  /// the context and cast to the element type. pos ends just past the last object. Example: a count
  /// of 2 followed by two objects yields a two-element list in wire order. If an object of another
  /// type is decoded, the cast throws before _backing is touched. props is not read here.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    var k=RemotingUtils.ReadInteger(r, ref pos);
    // The list is built completely before it is assigned, so _backing never holds a partly decoded
    // list.
    var t=new List<Zalsabex.Broker.Api.AlbumBrowserItem>(k);
    for (var j=0;j<k;j++) {
      var v=(Zalsabex.Broker.Api.AlbumBrowserItem)_cx.GetObject(r, ref pos);
      t. Add(v);
    }
    // The first fill sets the list silently. Later fills call WriteBarrier before the swap and
    // fire Changed after it, so handlers already see the new contents.
    if (initial) {
      _backing=t;
    } else {
      WriteBarrier(false);
      _backing=t;
      FireEvent<DataSourceChangedDelegate>(ChangedEvent, h=> h(this));
    }
  }

  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    // This proxy defines no event ids, so any notification throws with the id in the message.
    throw new MissingEventException("unknown event id: " + eid);
  }

  /// <summary>
  /// Static, so every instance of this class passes the same Event object to AddHandler,
  /// RemoveHandler and FireEvent.
  /// </summary>
  static Event<DataSourceChangedDelegate> ChangedEvent=new Event<DataSourceChangedDelegate>();
  event DataSourceChangedDelegate System.IDataSource.Changed {
    add{
      AddHandler(ChangedEvent, value);
    }
    remove{
      RemoveHandler(ChangedEvent, value);
    }
  }

  /// <summary>
  /// Always false, because contents arrive whole in Populate.
  /// </summary>
  public bool IsLoading {
    get{
      return false;
    }
  }
  /// <summary>
  /// Only Populate can change the contents. This member and Add, RemoveAt, Clear, Remove and the
  /// indexer setter all throw, which matches IsReadOnly being true.
  /// </summary>
  public void Insert(int index, Zalsabex.Broker.Api.AlbumBrowserItem item) {
    throw new System.NotSupportedException();
  }
  public void RemoveAt(int index) {
    throw new System.NotSupportedException();
  }
  public void Add(Zalsabex.Broker.Api.AlbumBrowserItem item) {
    throw new System.NotSupportedException();
  }
  public void Clear() {
    throw new System.NotSupportedException();
  }
  public bool Remove(Zalsabex.Broker.Api.AlbumBrowserItem item) {
    throw new System.NotSupportedException();
  }

  public void CopyTo(Zalsabex.Broker.Api.AlbumBrowserItem[] array, int arrayIndex) {
    Read(self=>self._backing).CopyTo(array,arrayIndex);
  }
  public int Count {
    get{
      return Read(self=>self._backing.Count);
    }
  }
  public bool IsReadOnly {
    get{
      return true;
    }
  }

  public int IndexOf(Zalsabex.Broker.Api.AlbumBrowserItem item) {
    return Read(self=>self._backing.IndexOf(item));
  }
  public Zalsabex.Broker.Api.AlbumBrowserItem this[int index] {
    get{
      // An out-of-range index throws ArgumentOutOfRangeException from List. subscript_get returns
      // null in that case instead.
      return Read(self=>self._backing[index]);
    }
    set{
      throw new System.NotSupportedException();
    }
  }
  public bool Contains(Zalsabex.Broker.Api.AlbumBrowserItem item) {
    return Read(self=>self._backing.Contains(item));
  }
  /// <summary>
  /// Enumerates the list object that is current at the time of the call. Populate installs a new
  /// list rather than altering this one, so an enumeration already running keeps the old contents
  /// after an update.
  /// </summary>
  public IEnumerator<Zalsabex.Broker.Api.AlbumBrowserItem> GetEnumerator(){
    return Read(self=>self._backing).GetEnumerator();
  }
  IEnumerator IEnumerable.GetEnumerator(){
    return ((IEnumerable)Read(self=>self._backing)).GetEnumerator();
  }

  object System.IDataSource.this[int index] {
    get {
      return Read(self=>self._backing)[index];
    }
  }

  public int property_count {
    get{
      return Count;
    }
  }

  /// <summary>
  /// Lenient indexer. Example with 3 items: idx 2 returns the last item, while idx 3 or -1 returns
  /// null. The bounds check and the access run in the same delegate against the same self.
  /// </summary>
  public object subscript_get(int idx) {
    return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Proxy self) {
     if (idx<0||idx>=self._backing.Count) return null;
     return self._backing[idx]; 
    });
  }

}

/// <summary>
/// Same structure and wire format as the AlbumBrowserItem proxy, but with PerformerAlbumsGroup
/// elements.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Proxy, RemotingThread>, IReferenceTypeProxy, System.IDataSource, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerAlbumsGroup>, IList<Zalsabex.Broker.Api.PerformerAlbumsGroup>, ICollection<Zalsabex.Broker.Api.PerformerAlbumsGroup>, IEnumerable<Zalsabex.Broker.Api.PerformerAlbumsGroup> {
  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Proxy(IRemotingContext cx, long oid) {
    _cx=cx;
    _oid=oid;
  }

  readonly IRemotingContext _cx;
  readonly long _oid;
  List<Zalsabex.Broker.Api.PerformerAlbumsGroup> _backing=new List<Zalsabex.Broker.Api.PerformerAlbumsGroup>();

  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Proxy Copy() {
    var that=(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Proxy)this.MemberwiseClone();
    _backing=new List<Zalsabex.Broker.Api.PerformerAlbumsGroup>(_backing);
    return that;
  }

  IRemotingContext IReferenceTypeProxy.Context {
    get{
      return _cx;
    }
  }
  long IReferenceTypeProxy.ObjectId {
    get{
      return _oid;
    }
  }

  /// <summary>
  /// Reads a count and then that many objects cast to PerformerAlbumsGroup. Only fills after the
  /// first call WriteBarrier and fire Changed.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    var k=RemotingUtils.ReadInteger(r, ref pos);
    var t=new List<Zalsabex.Broker.Api.PerformerAlbumsGroup>(k);
    for (var j=0;j<k;j++) {
      var v=(Zalsabex.Broker.Api.PerformerAlbumsGroup)_cx.GetObject(r, ref pos);
      t. Add(v);
    }
    if (initial) {
      _backing=t;
    } else {
      WriteBarrier(false);
      _backing=t;
      FireEvent<DataSourceChangedDelegate>(ChangedEvent, h=> h(this));
    }
  }

  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    throw new MissingEventException("unknown event id: " + eid);
  }

  /// <summary>
  /// This static Event is separate from the other class's and is shared by all instances of this
  /// class.
  /// </summary>
  static Event<DataSourceChangedDelegate> ChangedEvent=new Event<DataSourceChangedDelegate>();
  event DataSourceChangedDelegate System.IDataSource.Changed {
    add{
      AddHandler(ChangedEvent, value);
    }
    remove{
      RemoveHandler(ChangedEvent, value);
    }
  }

  public bool IsLoading {
    get{
      return false;
    }
  }
  public void Insert(int index, Zalsabex.Broker.Api.PerformerAlbumsGroup item) {
    throw new System.NotSupportedException();
  }
  public void RemoveAt(int index) {
    throw new System.NotSupportedException();
  }
  public void Add(Zalsabex.Broker.Api.PerformerAlbumsGroup item) {
    throw new System.NotSupportedException();
  }
  public void Clear() {
    throw new System.NotSupportedException();
  }
  public bool Remove(Zalsabex.Broker.Api.PerformerAlbumsGroup item) {
    throw new System.NotSupportedException();
  }

  public void CopyTo(Zalsabex.Broker.Api.PerformerAlbumsGroup[] array, int arrayIndex) {
    Read(self=>self._backing).CopyTo(array,arrayIndex);
  }
  public int Count {
    get{
      return Read(self=>self._backing.Count);
    }
  }
  public bool IsReadOnly {
    get{
      return true;
    }
  }

  public int IndexOf(Zalsabex.Broker.Api.PerformerAlbumsGroup item) {
    return Read(self=>self._backing.IndexOf(item));
  }
  /// <summary>
  /// An out-of-range index throws from List, unlike subscript_get.
  /// </summary>
  public Zalsabex.Broker.Api.PerformerAlbumsGroup this[int index] {
    get{
      return Read(self=>self._backing[index]);
    }
    set{
      throw new System.NotSupportedException();
    }
  }
  public bool Contains(Zalsabex.Broker.Api.PerformerAlbumsGroup item) {
    return Read(self=>self._backing.Contains(item));
  }
  /// <summary>
  /// Enumerates the list that is current at the call. A later Populate swaps in a new list without
  /// altering this one.
  /// </summary>
  public IEnumerator<Zalsabex.Broker.Api.PerformerAlbumsGroup> GetEnumerator(){
    return Read(self=>self._backing).GetEnumerator();
  }
  IEnumerator IEnumerable.GetEnumerator(){
    return ((IEnumerable)Read(self=>self._backing)).GetEnumerator();
  }

  object System.IDataSource.this[int index] {
    get {
      return Read(self=>self._backing)[index];
    }
  }

  /// <summary>
  /// Returns the same value as Count.
  /// </summary>
  public int property_count {
    get{
      return Count;
    }
  }

  /// <summary>
  /// Returns null when idx is outside 0 to Count-1 instead of throwing.
  /// </summary>
  public object subscript_get(int idx) {
    return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Proxy self) {
     if (idx<0||idx>=self._backing.Count) return null;
     return self._backing[idx]; 
    });
  }

}
