/*
 * Mirrors a remote list of Credit objects as a read-only local list, identified by a remoting
 * context and an object id. Populate decodes a count-prefixed sequence of objects from a byte
 * buffer into a fresh list and swaps it in as the backing list; on non-initial updates it first
 * calls WriteBarrier and afterwards raises Changed. Every read member goes through Read over that
 * backing list. Every mutating member throws NotSupportedException.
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
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Credit___Proxy: SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Credit___Proxy,RemotingThread>,IReferenceTypeProxy,DataList<Credit>,IList<Credit>,ICollection<Credit>,IEnumerable<Credit>,IEnumerable,IDataSource {
  private readonly IRemotingContext _cx;
  private readonly long _oid;
  /// <summary>
  /// Only Populate and Copy assign this field, and both assign a new list, so a list returned from
  /// Read is never modified in place later by this class.
  /// </summary>
  private List<Credit> _backing=new List<Credit>();
  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Credit___Proxy(IRemotingContext cx,long oid) {
    _cx=cx;
    _oid=oid;
  }
  
  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Credit___Proxy Copy() {
    var clone=(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Credit___Proxy)MemberwiseClone();
    _backing=new List<Credit>(_backing);
    return clone;
  }
  
  IRemotingContext IReferenceTypeProxy.Context {
    get { return _cx; }
  }
  long IReferenceTypeProxy.ObjectId {
    get { return _oid; }
  }
  /// <summary>
  /// Buffer layout is an integer count followed by that many objects, each decoded by the context,
  /// with pos advanced past them. For example, count 2 reads two objects and replaces the list
  /// wholesale.
  /// </summary>
  internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos) {
    int n=RemotingUtils.ReadInteger(r,ref pos);
    var restored=new List<Credit>(n);
    for (int i=0;i<n;++i) {
      var ob=(Credit)_cx.GetObject(r,ref pos);
      restored.Add(ob);
    }
    // The first load assigns directly with no barrier and no Changed event.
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
  /// This list declares no remote events, so any id is rejected.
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
  public void Insert(int index,Credit item) {
    throw new NotSupportedException();
  }
  public void RemoveAt(int index) {
    throw new NotSupportedException();
  }
  public void Add(Credit item) {
    throw new NotSupportedException();
  }
  public void Clear() {
    throw new NotSupportedException();
  }
  public bool Remove(Credit item) {
    throw new NotSupportedException();
  }
  public void CopyTo(Credit[] array,int arrayIndex) {
    Read(self => self._backing).CopyTo(array,arrayIndex);
  }
  public int Count {
    get { return Read(self => self._backing.Count); }
  }
  public bool IsReadOnly {
    get { return true; }
  }
  public int IndexOf(Credit item) {
    return Read(self => self._backing.IndexOf(item));
  }
  public Credit this[int index] {
    get { return Read(self => self._backing[index]); }
    set { throw new NotSupportedException(); }
  }
  public bool Contains(Credit item) {
    return Read(self => self._backing.Contains(item));
  }
  public IEnumerator<Credit> GetEnumerator() {
    return Read(self => self._backing).GetEnumerator();
  }
  IEnumerator IEnumerable.GetEnumerator() {
    return Read(self => self._backing).GetEnumerator();
  }
  /// <summary>
  /// Unlike subscript_get, an out-of-range index here throws, as List indexing does.
  /// </summary>
  object IDataSource.this[int index] {
    get { return Read(self => self._backing)[index]; }
  }
  public int property_count {
    get { return Count; }
  }
  /// <summary>
  /// Returns null instead of throwing when idx is out of range. For example, idx -1 or idx equal to
  /// Count yields null.
  /// </summary>
  public object subscript_get(int idx) {
    return Read(self => { if (idx<0 || idx>=self._backing.Count) return null; else return self._backing[idx]; });
  }
}
