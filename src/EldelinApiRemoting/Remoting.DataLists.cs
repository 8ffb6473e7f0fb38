/*
 * Read-only client-side views of remote lists of HQPlayer and AirPlay audio devices, one class per
 * element type with identical logic. The remoting layer creates each view with a context and
 * object id, then calls Populate with a byte buffer to replace its contents. Every Populate call
 * after the first also raises the Changed event. All reads go through the Read helper of the
 * SharedObject base, which hands the current backing list to a lambda, while every mutating list
 * member throws NotSupportedException. Because Populate swaps in a new list rather than editing
 * the old one, a list obtained by an earlier read is never altered by it.
 */
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Exposes one set of contents through IList, the broker DataList interface and IDataSource, so
/// data-bound consumers and plain collection code see the same items.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HQPlayerAudioDevice___Proxy
  : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HQPlayerAudioDevice___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HQPlayerAudioDevice>, System.Collections.Generic.IList<Zalsabex.Broker.Api.HQPlayerAudioDevice>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.HQPlayerAudioDevice>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HQPlayerAudioDevice>, System.Collections.IEnumerable, System.IDataSource {
  /// <summary>
  /// Context used to decode element objects in Populate and exposed through IReferenceTypeProxy.
  /// </summary>
  readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  /// <summary>
  /// Identifier of the remote list this proxy stands for; fixed at construction.
  /// </summary>
  readonly long _oid;

  /// <summary>
  /// Starts empty, so Count is 0 and enumeration yields nothing until the first Populate.
  /// </summary>
  List<Zalsabex.Broker.Api.HQPlayerAudioDevice> _backing = new List<Zalsabex.Broker.Api.HQPlayerAudioDevice>();

  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HQPlayerAudioDevice___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HQPlayerAudioDevice___Proxy Copy() {
    var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HQPlayerAudioDevice___Proxy) this.MemberwiseClone();
    _backing = new List<Zalsabex.Broker.Api.HQPlayerAudioDevice>(_backing);
    return copy;
  }

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
    get { return _cx; }
  }

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
    get { return _oid; }
  }

  /// <summary>
  /// Reads a count followed by that many encoded objects from r, advancing pos past all of them;
  /// props is not consulted. For example, a buffer holding a count of 2 and two device objects
  /// yields a two-item list and leaves pos at the first byte after the second object.
  /// </summary>
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, System.Byte[] r, ref System.Int32 pos) {
    var count_1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
    // The whole new list is built before _backing is touched, so a decoding failure midway leaves
    // the old contents in place.
    var pnew = new List<Zalsabex.Broker.Api.HQPlayerAudioDevice>(count_1);
    for (int i = 0; i < count_1; i++) {
      var item = (Zalsabex.Broker.Api.HQPlayerAudioDevice) _cx.GetObject(r, ref pos);
      pnew.Add(item);
    }
    // The initial fill skips the write barrier and the Changed event; only later refreshes notify
    // listeners.
    if (initial) {
      _backing = pnew;
      return;
    }
    // Refreshes call the base class's write barrier before swapping in the new list, then fire
    // Changed once the new list is in place, so handlers read the new contents.
    WriteBarrier(false);
    _backing = pnew;

    FireEvent(ChangedEvent, h => h(this));
  }

  /// <summary>
  /// This list type defines no events, so any event id the remote side sends ends in
  /// MissingEventException.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(System.Int32 eid, System.Byte[] r, ref System.Int32 pos) {
    throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
  }

  /// <summary>
  /// Subscriptions go into the static ChangedEvent through the base class's AddHandler and
  /// RemoveHandler.
  /// </summary>
  event System.DataSourceChangedDelegate IDataSource.Changed {
    add { AddHandler(ChangedEvent, value); }
    remove { RemoveHandler(ChangedEvent, value); }
  }

  /// <summary>
  /// Static, so one Event object serves every instance of this class; FireEvent passes this
  /// instance to each handler.
  /// </summary>
  static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();

  /// <summary>
  /// Contents arrive whole in Populate, so the list never reports a pending load.
  /// </summary>
  public bool IsLoading { get { return false; } }
  
  /// <summary>
  /// Contents change only through Populate; this and the other mutators below always throw,
  /// matching IsReadOnly returning true.
  /// </summary>
  public void Insert(int index, Zalsabex.Broker.Api.HQPlayerAudioDevice item) {
    throw new NotSupportedException(); 
  }

  public void RemoveAt(int index) {
    throw new NotSupportedException(); 
  }

  public void Add(Zalsabex.Broker.Api.HQPlayerAudioDevice item) {
    throw new NotSupportedException(); 
  }

  public void Clear() {
    throw new NotSupportedException(); 
  }

  public bool Remove(Zalsabex.Broker.Api.HQPlayerAudioDevice item) {
    throw new NotSupportedException(); 
  }

  /// <summary>
  /// Copies the list returned by Read outside the read call; a Populate in between replaces
  /// _backing but leaves that list as it was.
  /// </summary>
  public void CopyTo(Zalsabex.Broker.Api.HQPlayerAudioDevice[] array, int arrayIndex) {
    Read(s => s._backing).CopyTo(array, arrayIndex); 
  }

  public int Count { get { return Read(s => s._backing.Count); } }
  
  public bool IsReadOnly { get { return true; } }

  public int IndexOf(Zalsabex.Broker.Api.HQPlayerAudioDevice item) {
    return Read(s => s._backing.IndexOf(item));
  }

  public Zalsabex.Broker.Api.HQPlayerAudioDevice this[int index] { 
    get { return Read(s => s._backing[index]); }
    set { throw new NotSupportedException(); }
  }

  public bool Contains(Zalsabex.Broker.Api.HQPlayerAudioDevice item) {
    return Read(s => s._backing.Contains(item));
  }

  /// <summary>
  /// The enumerator walks the list captured by Read, so it finishes over the contents from that
  /// moment even if Populate runs during the loop.
  /// </summary>
  public IEnumerator<Zalsabex.Broker.Api.HQPlayerAudioDevice> GetEnumerator() {
    return Read(s => s._backing).GetEnumerator(); 
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return Read(s => s._backing).GetEnumerator(); 
  }

  /// <summary>
  /// Unlike subscript_get, an out-of-range index throws from List indexing.
  /// </summary>
  object IDataSource.this[int index] {
    get { return Read(s => s._backing)[index]; }
  }

  /// <summary>
  /// Same value as Count.
  /// </summary>
  public int property_count { get { return Count; } }

  /// <summary>
  /// Bounds are checked inside the same Read call as the lookup, so null comes back for bad indices
  /// instead of an exception; with three items, idx 2 returns the last item while 3 or -1 return
  /// null.
  /// </summary>
  public object subscript_get(int idx) {
    return Read(self => { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; }); 
  }

}

/// <summary>
/// Same logic as the HQPlayer proxy above, for AirPlay devices.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AirPlayAudioDevice___Proxy
  : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AirPlayAudioDevice___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AirPlayAudioDevice>, System.Collections.Generic.IList<Zalsabex.Broker.Api.AirPlayAudioDevice>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.AirPlayAudioDevice>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AirPlayAudioDevice>, System.Collections.IEnumerable, System.IDataSource {
  readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  readonly long _oid;

  List<Zalsabex.Broker.Api.AirPlayAudioDevice> _backing = new List<Zalsabex.Broker.Api.AirPlayAudioDevice>();

  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AirPlayAudioDevice___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AirPlayAudioDevice___Proxy Copy() {
    var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AirPlayAudioDevice___Proxy) this.MemberwiseClone();
    _backing = new List<Zalsabex.Broker.Api.AirPlayAudioDevice>(_backing);
    return copy;
  }

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
    get { return _cx; }
  }

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
    get { return _oid; }
  }

  /// <summary>
  /// Decoding works as in the HQPlayer proxy: a count, then that many objects, each cast to
  /// AirPlayAudioDevice; an object of another type throws InvalidCastException before _backing
  /// changes.
  /// </summary>
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, System.Byte[] r, ref System.Int32 pos) {
    var count_1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
    var pnew = new List<Zalsabex.Broker.Api.AirPlayAudioDevice>(count_1);
    for (int i = 0; i < count_1; i++) {
      var item = (Zalsabex.Broker.Api.AirPlayAudioDevice) _cx.GetObject(r, ref pos);
      pnew.Add(item);
    }
    if (initial) {
      _backing = pnew;
      return;
    }
    // Only refreshes after the first fill reach here; the barrier precedes the swap and the event
    // follows it.
    WriteBarrier(false);
    _backing = pnew;

    FireEvent(ChangedEvent, h => h(this));
  }

  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(System.Int32 eid, System.Byte[] r, ref System.Int32 pos) {
    throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
  }

  event System.DataSourceChangedDelegate IDataSource.Changed {
    add { AddHandler(ChangedEvent, value); }
    remove { RemoveHandler(ChangedEvent, value); }
  }

  /// <summary>
  /// Separate from the HQPlayer proxy's ChangedEvent, since each class declares its own static
  /// field; shared across all AirPlay list instances.
  /// </summary>
  static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();

  public bool IsLoading { get { return false; } }
  
  public void Insert(int index, Zalsabex.Broker.Api.AirPlayAudioDevice item) {
    throw new NotSupportedException(); 
  }

  public void RemoveAt(int index) {
    throw new NotSupportedException(); 
  }

  public void Add(Zalsabex.Broker.Api.AirPlayAudioDevice item) {
    throw new NotSupportedException(); 
  }

  public void Clear() {
    throw new NotSupportedException(); 
  }

  public bool Remove(Zalsabex.Broker.Api.AirPlayAudioDevice item) {
    throw new NotSupportedException(); 
  }

  public void CopyTo(Zalsabex.Broker.Api.AirPlayAudioDevice[] array, int arrayIndex) {
    Read(s => s._backing).CopyTo(array, arrayIndex); 
  }

  public int Count { get { return Read(s => s._backing.Count); } }
  
  public bool IsReadOnly { get { return true; } }

  public int IndexOf(Zalsabex.Broker.Api.AirPlayAudioDevice item) {
    return Read(s => s._backing.IndexOf(item));
  }

  public Zalsabex.Broker.Api.AirPlayAudioDevice this[int index] { 
    get { return Read(s => s._backing[index]); }
    set { throw new NotSupportedException(); }
  }

  public bool Contains(Zalsabex.Broker.Api.AirPlayAudioDevice item) {
    return Read(s => s._backing.Contains(item));
  }

  public IEnumerator<Zalsabex.Broker.Api.AirPlayAudioDevice> GetEnumerator() {
    return Read(s => s._backing).GetEnumerator(); 
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return Read(s => s._backing).GetEnumerator(); 
  }

  /// <summary>
  /// Throws for an out-of-range index; callers wanting null should use subscript_get.
  /// </summary>
  object IDataSource.this[int index] {
    get { return Read(s => s._backing)[index]; }
  }

  public int property_count { get { return Count; } }

  /// <summary>
  /// Returns null for idx below 0 or at or past Count, otherwise the device at idx.
  /// </summary>
  public object subscript_get(int idx) {
    return Read(self => { if (idx < 0 || idx >= self._backing.Count) return null; return self._backing[idx]; }); 
  }

}
