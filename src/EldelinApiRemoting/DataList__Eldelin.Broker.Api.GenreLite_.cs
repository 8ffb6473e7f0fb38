/*
 * Mirrors a remote list of GenreLite objects as a local list that cannot be changed, keyed by a
 * remoting context and an object id. Populate reads an integer count, then that many objects from
 * the byte buffer, and builds a new list that replaces the backing list. Initial loads swap
 * silently, while later loads call WriteBarrier before the swap and raise Changed after it.
 * Queries read the backing list through Read, and Insert, Add, Remove, Clear and the setter all
 * throw NotSupportedException.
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
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GenreLite___Proxy: SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GenreLite___Proxy,RemotingThread>,IReferenceTypeProxy,DataList<GenreLite>,IList<GenreLite>,ICollection<GenreLite>,IEnumerable<GenreLite>,IEnumerable,IDataSource {
  private readonly IRemotingContext _cx;
  private readonly long _oid;
  /// <summary>
  /// Replaced, never edited, by Populate and Copy, so callers holding a list from Read or an
  /// enumerator over it see a stable snapshot.
  /// </summary>
  private List<GenreLite> _backing=new List<GenreLite>();
  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GenreLite___Proxy(IRemotingContext cx,long oid) {
    _cx=cx;
    _oid=oid;
  }
  
  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GenreLite___Proxy Copy() {
    var clone=(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GenreLite___Proxy)MemberwiseClone();
    _backing=new List<GenreLite>(_backing);
    return clone;
  }
  
  IRemotingContext IReferenceTypeProxy.Context {
    get { return _cx; }
  }
  long IReferenceTypeProxy.ObjectId {
    get { return _oid; }
  }
  /// <summary>
  /// pos moves past the count and every decoded object. For example, a count of 3 causes three
  /// GetObject calls, and the resulting three-item list becomes the contents.
  /// </summary>
  internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos) {
    int n=RemotingUtils.ReadInteger(r,ref pos);
    var restored=new List<GenreLite>(n);
    for (int i=0;i<n;++i) {
      var ob=(GenreLite)_cx.GetObject(r,ref pos);
      restored.Add(ob);
    }
    // Initial population skips both the write barrier and the Changed notification.
    if (initial) {
      _backing=restored;
    }
    else {
      WriteBarrier(false);
      _backing=restored;
      FireEvent(ChangedEvent,delegate(DataSourceChangedDelegate h) { h(this); });
    }
  }
  
  /// <summary>
  /// No event ids are defined for this list, so every notification throws.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos) {
    throw new MissingEventException("unknown event id: "+eid);
  }
  
  private static readonly Event<DataSourceChangedDelegate> ChangedEvent=new Event<DataSourceChangedDelegate>();
  event DataSourceChangedDelegate IDataSource.Changed {
    add { AddHandler(ChangedEvent,value); }
    remove { RemoveHandler(ChangedEvent,value); }
  }
  public bool IsLoading {
    get { return false; }
  }
  public void Insert(int index,GenreLite item) {
    throw new NotSupportedException();
  }
  public void RemoveAt(int index) {
    throw new NotSupportedException();
  }
  public void Add(GenreLite item) {
    throw new NotSupportedException();
  }
  public void Clear() {
    throw new NotSupportedException();
  }
  public bool Remove(GenreLite item) {
    throw new NotSupportedException();
  }
  public void CopyTo(GenreLite[] array,int arrayIndex) {
    Read(self => self._backing).CopyTo(array,arrayIndex);
  }
  public int Count {
    get { return Read(self => self._backing.Count); }
  }
  public bool IsReadOnly {
    get { return true; }
  }
  public int IndexOf(GenreLite item) {
    return Read(self => self._backing.IndexOf(item));
  }
  public GenreLite this[int index] {
    get { return Read(self => self._backing[index]); }
    set { throw new NotSupportedException(); }
  }
  public bool Contains(GenreLite item) {
    return Read(self => self._backing.Contains(item));
  }
  public IEnumerator<GenreLite> GetEnumerator() {
    return Read(self => self._backing).GetEnumerator();
  }
  IEnumerator IEnumerable.GetEnumerator() {
    return Read(self => self._backing).GetEnumerator();
  }
  /// <summary>
  /// An index outside 0..Count-1 throws ArgumentOutOfRangeException from List here.
  /// </summary>
  object IDataSource.this[int index] {
    get { return Read(self => self._backing)[index]; }
  }
  public int property_count {
    get { return Count; }
  }
  /// <summary>
  /// Bounds are checked inside Read, so idx 5 on a three-item list returns null rather than
  /// throwing.
  /// </summary>
  public object subscript_get(int idx) {
    return Read(self => { if (idx<0 || idx>=self._backing.Count) return null; else return self._backing[idx]; });
  }
}
