/*
 * Mirrors a remote list of CIFSServer objects as a read-only local list. Populate decodes a count
 * and that many objects from a byte buffer, then swaps in a freshly built list; any fill after the
 * first also calls WriteBarrier and raises the IDataSource Changed event. Reads go through the
 * inherited Read call, and every mutator throws NotSupportedException, so only Populate changes
 * the contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CIFSServer>, System.IDataSource {
  static Event<DataSourceChangedDelegate> s_eventSharedVectorChanged = new Event<DataSourceChangedDelegate>();

  private readonly IRemotingContext _cx;
  private readonly long _oid;

  /// <summary>
  /// Populate replaces this reference and never edits the old list in place, so a list handed out
  /// earlier by GetEnumerator or CopyTo keeps its contents.
  /// </summary>
  List<Zalsabex.Broker.Api.CIFSServer> _backing = new List<Zalsabex.Broker.Api.CIFSServer>();

  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Proxy(IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Proxy Copy() {
    Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Proxy t = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Proxy)base.MemberwiseClone();

    _backing = new List<Zalsabex.Broker.Api.CIFSServer>(_backing);
    
    return t;
  }
 
  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
  long IReferenceTypeProxy.ObjectId { get { return _oid; } }

  /// <summary>
  /// Reads an integer count, then that many objects. With a count of 3, GetObject runs three times,
  /// and each call moves pos past one object, so pos ends just after the last one.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    int count = RemotingUtils.ReadInteger(r, ref pos);

    List<Zalsabex.Broker.Api.CIFSServer> backing = new List<Zalsabex.Broker.Api.CIFSServer>(count);
    
    for (int i = 0; i < count; ++i) {
      Zalsabex.Broker.Api.CIFSServer e = (Zalsabex.Broker.Api.CIFSServer)_cx.GetObject(r, ref pos);
      backing.Add(e);
    }

    // The first fill assigns with no barrier and no event. Later fills call WriteBarrier before
    // the swap and then notify handlers, passing this proxy as the source.
    if (initial) {
      _backing = backing;
    } else {
      WriteBarrier(false);
      _backing = backing;
            
      FireEvent<DataSourceChangedDelegate>(s_eventSharedVectorChanged, delegate(DataSourceChangedDelegate h) {
        h((System.IDataSource)this);
      });
      
    }
  }

  /// <summary>
  /// No remote events are defined for this list, so any event id throws MissingEventException.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    throw new MissingEventException("unknown event id: " + eid);
  }

  event DataSourceChangedDelegate System.IDataSource.Changed {
    add { AddHandler<DataSourceChangedDelegate>(s_eventSharedVectorChanged, value); }
    remove { RemoveHandler<DataSourceChangedDelegate>(s_eventSharedVectorChanged, value); }
  }
  
  public bool IsLoading { get { return false; } }

  public void Insert(int index, Zalsabex.Broker.Api.CIFSServer item) {
    throw new NotSupportedException();
  }

  public void RemoveAt(int index) {
    throw new NotSupportedException();
  }

  public void Add(Zalsabex.Broker.Api.CIFSServer item) {
    throw new NotSupportedException();
  }

  public void Clear() {
    throw new NotSupportedException();
  }

  public bool Remove(Zalsabex.Broker.Api.CIFSServer item) {
    throw new NotSupportedException();
  }

  public void CopyTo(Zalsabex.Broker.Api.CIFSServer[] array, int arrayIndex) {
    Read(self => self._backing).CopyTo(array,arrayIndex);
  }

  public int Count { get { return Read(self => self._backing.Count); } }
  public bool IsReadOnly { get { return true; } }

  public int IndexOf(Zalsabex.Broker.Api.CIFSServer item) {
    return Read(self => self._backing.IndexOf(item));
  }

  /// <summary>
  /// An out-of-range index throws from List&lt;T&gt;. subscript_get returns null instead.
  /// </summary>
  public Zalsabex.Broker.Api.CIFSServer this[int index] { get { return Read(self => self._backing[index]); } set { throw new NotSupportedException(); } }
  public bool Contains(Zalsabex.Broker.Api.CIFSServer item) {
    return Read(self => self._backing.Contains(item));
  }

  public IEnumerator<Zalsabex.Broker.Api.CIFSServer> GetEnumerator() {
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
  /// The bounds check runs inside Read. With 3 items, idx -1 or 3 gives null, while 0 to 2 return
  /// the element.
  /// </summary>
  public object subscript_get(int idx) {
    
    return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CIFSServer___Proxy self) {
      if (idx < 0) {
        return null;
      }
      if (idx >= self._backing.Count) {
        return null;
      }
      
      return self._backing[idx];
      
    });
  }
}
