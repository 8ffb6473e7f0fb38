/*
 * Two classes mirror remote list objects as read-only local lists, one holding TopSearchResult
 * items and one holding AlbumLiteVersions items. Each instance is tied to a remoting context and
 * an object id, and its items arrive through Populate. Populate decodes a count followed by that
 * many objects from a byte buffer and swaps them in as a new list. On loads after the first, it
 * calls WriteBarrier(false) before the swap and raises Changed after it. Every read passes through
 * the base class's Read, and each member that would change the list throws NotSupportedException.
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
using AlbumLiteVersions = Zalsabex.Broker.Api.AlbumLiteVersions;

/// <summary>
/// Read-only list view of a remote TopSearchResult list, addressed by the context and object id
/// passed to the constructor.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TopSearchResult___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TopSearchResult___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<TopSearchResult>, IList<TopSearchResult>, ICollection<TopSearchResult>, IEnumerable<TopSearchResult>, IEnumerable, IDataSource {
  private readonly IRemotingContext _cx;
  private readonly long _oid;
  /// <summary>
  /// Starts empty, so reads made before the first Populate see zero items; Populate replaces this
  /// list as a whole rather than editing it.
  /// </summary>
  private List<TopSearchResult> _backing = new List<TopSearchResult>();
  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TopSearchResult___Proxy(IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }
  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TopSearchResult___Proxy Copy() {
    Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TopSearchResult___Proxy ans = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TopSearchResult___Proxy) MemberwiseClone();
    _backing = new List<TopSearchResult>(_backing);
    return ans;
  }

  IRemotingContext IReferenceTypeProxy.Context {
    get {
      return _cx;
    }
  }

  long IReferenceTypeProxy.ObjectId {
    get {
      return _oid;
    }
  }

  /// <summary>
  /// Reads a length prefix and then that many objects, advancing pos past all of them. For example,
  /// a prefix of 2 leads to two GetObject calls, and pos ends just after the second object. A
  /// negative prefix makes the List constructor throw ArgumentOutOfRangeException before any object
  /// is read. The props argument is not used here.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    int len = RemotingUtils.ReadInteger(r, ref pos);
    List<TopSearchResult> backing = new List<TopSearchResult>(len);
    for (int i = 0; i < len; i++) {
      TopSearchResult loaded_x = (TopSearchResult) _cx.GetObject(r, ref pos);
      backing.Add(loaded_x);
    }
    // The first load assigns the list directly, with no barrier and no Changed event. Later loads
    // call WriteBarrier(false) before the swap and notify handlers after it, so handlers see the
    // new contents.
    if (initial) {
      _backing = backing;
    } else {
      WriteBarrier(false);
      _backing = backing;
      FireEvent(ChangedEvent, h => h(this));
    }
  }

  /// <summary>
  /// This list defines no remote events, so any event id is rejected.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    throw new MissingEventException("unknown event id: " + eid);
  }

  /// <summary>
  /// Static, so one Event object is shared by all instances of this class; AddHandler and
  /// RemoveHandler are called on the instance.
  /// </summary>
  private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

  event DataSourceChangedDelegate IDataSource.Changed {
    add {
      AddHandler(ChangedEvent, value);
    }
    remove {
      RemoveHandler(ChangedEvent, value);
    }
  }

  public bool IsLoading {
    get {
      return false;
    }
  }

  /// <summary>
  /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw, matching IsReadOnly
  /// returning true.
  /// </summary>
  public void Insert(int index, TopSearchResult item) {
    throw new NotSupportedException();
  }

  public void RemoveAt(int index) {
    throw new NotSupportedException();
  }

  public void Add(TopSearchResult item) {
    throw new NotSupportedException();
  }

  public void Clear() {
    throw new NotSupportedException();
  }

  public bool Remove(TopSearchResult item) {
    throw new NotSupportedException();
  }

  public void CopyTo(TopSearchResult[] array, int arrayIndex) {
    Read(self => self._backing).CopyTo(array, arrayIndex);
  }

  public int Count {
    get {
      return Read(self => self._backing.Count);
    }
  }

  public bool IsReadOnly {
    get {
      return true;
    }
  }

  public int IndexOf(TopSearchResult item) {
    return Read(self => self._backing.IndexOf(item));
  }

  public TopSearchResult this[int index] {
    get {
      return Read(self => self._backing[index]);
    }
    set {
      throw new NotSupportedException();
    }
  }

  public bool Contains(TopSearchResult item) {
    return Read(self => self._backing.Contains(item));
  }

  /// <summary>
  /// Iterates whichever list Read returns. Populate installs a new list instead of editing the old
  /// one, so a later update does not alter a list that is already being enumerated.
  /// </summary>
  public IEnumerator<TopSearchResult> GetEnumerator() {
    return Read(self => self._backing).GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return Read(self => self._backing).GetEnumerator();
  }

  object IDataSource.this[int index] {
    get {
      return Read(self => self._backing)[index];
    }
  }

  public int property_count {
    get {
      return Count;
    }
  }

  /// <summary>
  /// Unlike the indexer, which lets List throw ArgumentOutOfRangeException, an out-of-range index
  /// yields null here. With three items, subscript_get(3) returns null, while this[3] throws.
  /// </summary>
  public object subscript_get(int idx) {
    return Read(self => {
      if (idx >= 0 && idx < self._backing.Count)
        return self._backing[idx];
      else
        return null;
    });
  }

}
/// <summary>
/// Same read-only proxy shape as the TopSearchResult list, holding AlbumLiteVersions items.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLiteVersions___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLiteVersions___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<AlbumLiteVersions>, IList<AlbumLiteVersions>, ICollection<AlbumLiteVersions>, IEnumerable<AlbumLiteVersions>, IEnumerable, IDataSource {
  private readonly IRemotingContext _cx;
  private readonly long _oid;
  private List<AlbumLiteVersions> _backing = new List<AlbumLiteVersions>();
  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLiteVersions___Proxy(IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }
  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLiteVersions___Proxy Copy() {
    Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLiteVersions___Proxy ans = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLiteVersions___Proxy) MemberwiseClone();
    _backing = new List<AlbumLiteVersions>(_backing);
    return ans;
  }

  IRemotingContext IReferenceTypeProxy.Context {
    get {
      return _cx;
    }
  }

  long IReferenceTypeProxy.ObjectId {
    get {
      return _oid;
    }
  }

  /// <summary>
  /// Decodes a count and then that many AlbumLiteVersions objects, moving pos past each one. A
  /// negative count throws from the List constructor.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    int len = RemotingUtils.ReadInteger(r, ref pos);
    List<AlbumLiteVersions> backing = new List<AlbumLiteVersions>(len);
    for (int i = 0; i < len; i++) {
      AlbumLiteVersions loaded_x = (AlbumLiteVersions) _cx.GetObject(r, ref pos);
      backing.Add(loaded_x);
    }
    // The initial load only assigns the list. Updates call WriteBarrier(false), swap in the list,
    // and then fire Changed.
    if (initial) {
      _backing = backing;
    } else {
      WriteBarrier(false);
      _backing = backing;
      FireEvent(ChangedEvent, h => h(this));
    }
  }

  /// <summary>
  /// No event ids are defined for this list, so every notification throws MissingEventException.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    throw new MissingEventException("unknown event id: " + eid);
  }

  /// <summary>
  /// One Event instance is shared across all instances of this class.
  /// </summary>
  private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

  event DataSourceChangedDelegate IDataSource.Changed {
    add {
      AddHandler(ChangedEvent, value);
    }
    remove {
      RemoveHandler(ChangedEvent, value);
    }
  }

  public bool IsLoading {
    get {
      return false;
    }
  }

  public void Insert(int index, AlbumLiteVersions item) {
    throw new NotSupportedException();
  }

  public void RemoveAt(int index) {
    throw new NotSupportedException();
  }

  public void Add(AlbumLiteVersions item) {
    throw new NotSupportedException();
  }

  public void Clear() {
    throw new NotSupportedException();
  }

  public bool Remove(AlbumLiteVersions item) {
    throw new NotSupportedException();
  }

  /// <summary>
  /// Copies the current items into the caller's array starting at arrayIndex; List.CopyTo throws if
  /// the array is too short.
  /// </summary>
  public void CopyTo(AlbumLiteVersions[] array, int arrayIndex) {
    Read(self => self._backing).CopyTo(array, arrayIndex);
  }

  public int Count {
    get {
      return Read(self => self._backing.Count);
    }
  }

  public bool IsReadOnly {
    get {
      return true;
    }
  }

  public int IndexOf(AlbumLiteVersions item) {
    return Read(self => self._backing.IndexOf(item));
  }

  public AlbumLiteVersions this[int index] {
    get {
      return Read(self => self._backing[index]);
    }
    set {
      throw new NotSupportedException();
    }
  }

  public bool Contains(AlbumLiteVersions item) {
    return Read(self => self._backing.Contains(item));
  }

  public IEnumerator<AlbumLiteVersions> GetEnumerator() {
    return Read(self => self._backing).GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return Read(self => self._backing).GetEnumerator();
  }

  object IDataSource.this[int index] {
    get {
      return Read(self => self._backing)[index];
    }
  }

  public int property_count {
    get {
      return Count;
    }
  }

  /// <summary>
  /// Returns null instead of throwing when idx is negative or not less than Count. For example,
  /// with an empty list, any idx gives null.
  /// </summary>
  public object subscript_get(int idx) {
    return Read(self => {
      if (idx >= 0 && idx < self._backing.Count)
        return self._backing[idx];
      else
        return null;
    });
  }

}
