/*
 * Two read-only list proxies each keep a local copy of a remote list, identified by a remoting
 * context and an object id: one holds MediaSource values and one holds Part objects. Populate
 * decodes a count-prefixed sequence from a byte buffer into a new list and swaps it in. On every
 * fill after the first, it calls WriteBarrier before the swap and raises the Changed event
 * afterwards. All reads go through Read, so callers always get a whole list rather than one still
 * being decoded. Every mutating list member throws NotSupportedException, and neither proxy
 * handles any remote event id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Instant = System.DateTimeOffset;
using Guid = System.Guid;
using Zalsabex.Broker.Api;
using Concurrency = Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;

/// <summary>
/// Holds a local copy of a remote list of MediaSource values. The list changes only through
/// Populate, and the list interfaces are implemented read-only over it.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy : Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<Zalsabex.Broker.Api.MediaSource>, IList<Zalsabex.Broker.Api.MediaSource>, ICollection<Zalsabex.Broker.Api.MediaSource>, IEnumerable<Zalsabex.Broker.Api.MediaSource>, IEnumerable, IDataSource {
private readonly IRemotingContext _cx;
private readonly long _oid;
/// <summary>
/// Populate replaces this list wholesale and never edits it in place, so a list already handed out
/// by Read keeps its contents after a later update.
/// </summary>
private List<Zalsabex.Broker.Api.MediaSource> _backing = new List<Zalsabex.Broker.Api.MediaSource>();
internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy Copy() { Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy)MemberwiseClone(); _backing = new List<Zalsabex.Broker.Api.MediaSource>(_backing); return h; }
IRemotingContext IReferenceTypeProxy.Context { get{ return _cx; } }
long IReferenceTypeProxy.ObjectId { get{ return _oid; } }
/// <summary>
/// Reads a count and then that many entries from r, starting at pos and advancing pos past them;
/// props is not used here. For example, a count of 2 followed by two integers gives a two-element
/// list, and pos ends just after the second integer.
/// </summary>
internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
int k = RemotingUtils.ReadInteger(r, ref pos);
List<Zalsabex.Broker.Api.MediaSource> p = new List<Zalsabex.Broker.Api.MediaSource>(k);
// Each entry is one integer from the buffer, cast straight to MediaSource.
for(int v = 0; v < k; v++) { Zalsabex.Broker.Api.MediaSource x = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger(r, ref pos); p.Add(x); }
// The new list is fully built before it is assigned, so readers never see a partly filled list.
// The initial fill skips both the barrier and the event. Each later fill calls WriteBarrier before
// the swap and then raises Changed with this proxy as the argument.
if(initial) { _backing = p; }
else { WriteBarrier(false); _backing = p; FireEvent<DataSourceChangedDelegate>(ChangedEvent, delegate(DataSourceChangedDelegate h) { h(this); } ); }
}
void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int i) {
switch(eid) {
// No event ids are handled, so any notification for this object throws MissingEventException with
// the id in its message.
default: throw new MissingEventException("unknown event id: "+eid);
} }
/// <summary>
/// Handlers are registered through the base class under the static ChangedEvent key.
/// </summary>
event DataSourceChangedDelegate IDataSource.Changed { add{ AddHandler(ChangedEvent,value); }remove{ RemoveHandler(ChangedEvent,value); } }
public bool IsLoading { get{ return false; } }
/// <summary>
/// All mutators throw NotSupportedException, in line with IsReadOnly returning true; the contents
/// come only from Populate.
/// </summary>
public void Insert(int index, Zalsabex.Broker.Api.MediaSource item) { throw new NotSupportedException(); }
public void RemoveAt(int index) { throw new NotSupportedException(); }
public void Add(Zalsabex.Broker.Api.MediaSource item) { throw new NotSupportedException(); }
public void Clear() { throw new NotSupportedException(); }
public bool Remove(Zalsabex.Broker.Api.MediaSource item) { throw new NotSupportedException(); }
/// <summary>
/// Read only fetches the current list. CopyTo, and likewise the enumerators below, then work on
/// that returned list outside the Read call.
/// </summary>
public void CopyTo(Zalsabex.Broker.Api.MediaSource[] array, int arrayIndex) { Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy self) { return self._backing; } ).CopyTo(array, arrayIndex); }
public int Count { get{ return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy self) { return self._backing.Count; } ); } }
public bool IsReadOnly { get{ return true; } }
public int IndexOf(Zalsabex.Broker.Api.MediaSource item) { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy self) { return self._backing.IndexOf(item); } ); }
/// <summary>
/// An out-of-range index makes List throw ArgumentOutOfRangeException, unlike subscript_get, which
/// returns null.
/// </summary>
public Zalsabex.Broker.Api.MediaSource this[int index] { get { return  Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy self) { return self._backing[index]; } ); }
set { throw new NotSupportedException(); } }
public bool Contains(Zalsabex.Broker.Api.MediaSource item) { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy self) { return self._backing.Contains(item); } ); }
public IEnumerator<Zalsabex.Broker.Api.MediaSource> GetEnumerator() { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy self) { return self._backing; } ).GetEnumerator(); }
IEnumerator IEnumerable.GetEnumerator() { return ((IEnumerable)Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy self) { return self._backing; } )).GetEnumerator(); }
object IDataSource.this[int index] { get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy self) { return self._backing; } )[index]; } }
public int property_count { get{ return Count; } }
/// <summary>
/// Returns null instead of throwing when i is out of range. With three items, an i of -1 or 3 gives
/// null, and an i of 2 gives the last item.
/// </summary>
public object subscript_get(int i) { return  Read<object>(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MediaSource___Proxy self) { if(i<0 || i>=self._backing.Count) { return null; } else return self._backing[i]; } ); }
/// <summary>
/// Static, so every instance of this proxy type registers its handlers under this one key.
/// </summary>
private static Concurrency.Event<DataSourceChangedDelegate> ChangedEvent = new Concurrency.Event<DataSourceChangedDelegate>();
}

/// <summary>
/// Has the same shape as the MediaSource proxy, but its entries are object references resolved
/// through the remoting context.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy : Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<Zalsabex.Broker.Api.Part>, IList<Zalsabex.Broker.Api.Part>, ICollection<Zalsabex.Broker.Api.Part>, IEnumerable<Zalsabex.Broker.Api.Part>, IEnumerable, IDataSource {
private readonly IRemotingContext _cx;
private readonly long _oid;
private List<Zalsabex.Broker.Api.Part> _backing = new List<Zalsabex.Broker.Api.Part>();
internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy Copy() { Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy)MemberwiseClone(); _backing = new List<Zalsabex.Broker.Api.Part>(_backing); return h; }
IRemotingContext IReferenceTypeProxy.Context { get{ return _cx; } }
long IReferenceTypeProxy.ObjectId { get{ return _oid; } }
internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
int k = RemotingUtils.ReadInteger(r, ref pos);
List<Zalsabex.Broker.Api.Part> p = new List<Zalsabex.Broker.Api.Part>(k);
// Each entry is decoded by _cx.GetObject, which takes pos by reference, so the next entry is read
// from where the previous one left off.
for(int v = 0; v < k; v++) { Zalsabex.Broker.Api.Part x = (Zalsabex.Broker.Api.Part)_cx.GetObject(r, ref pos); p.Add(x); }
// As in the MediaSource proxy, the list is built first. The initial fill only assigns it; later
// fills call WriteBarrier, swap, and then raise Changed.
if(initial) { _backing = p; }
else { WriteBarrier(false); _backing = p; FireEvent<DataSourceChangedDelegate>(ChangedEvent, delegate(DataSourceChangedDelegate h) { h(this); } ); }
}
void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int i) {
switch(eid) {
// Any event id that reaches this proxy throws MissingEventException.
default: throw new MissingEventException("unknown event id: "+eid);
} }
event DataSourceChangedDelegate IDataSource.Changed { add{ AddHandler(ChangedEvent,value); }remove{ RemoveHandler(ChangedEvent,value); } }
public bool IsLoading { get{ return false; } }
public void Insert(int index, Zalsabex.Broker.Api.Part item) { throw new NotSupportedException(); }
public void RemoveAt(int index) { throw new NotSupportedException(); }
public void Add(Zalsabex.Broker.Api.Part item) { throw new NotSupportedException(); }
public void Clear() { throw new NotSupportedException(); }
public bool Remove(Zalsabex.Broker.Api.Part item) { throw new NotSupportedException(); }
public void CopyTo(Zalsabex.Broker.Api.Part[] array, int arrayIndex) { Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy self) { return self._backing; } ).CopyTo(array, arrayIndex); }
public int Count { get{ return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy self) { return self._backing.Count; } ); } }
public bool IsReadOnly { get{ return true; } }
public int IndexOf(Zalsabex.Broker.Api.Part item) { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy self) { return self._backing.IndexOf(item); } ); }
public Zalsabex.Broker.Api.Part this[int index] { get { return  Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy self) { return self._backing[index]; } ); }
set { throw new NotSupportedException(); } }
public bool Contains(Zalsabex.Broker.Api.Part item) { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy self) { return self._backing.Contains(item); } ); }
public IEnumerator<Zalsabex.Broker.Api.Part> GetEnumerator() { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy self) { return self._backing; } ).GetEnumerator(); }
IEnumerator IEnumerable.GetEnumerator() { return ((IEnumerable)Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy self) { return self._backing; } )).GetEnumerator(); }
/// <summary>
/// Non-generic indexer used through IDataSource. It indexes the list returned by Read and throws on
/// an out-of-range index, whereas subscript_get returns null.
/// </summary>
object IDataSource.this[int index] { get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy self) { return self._backing; } )[index]; } }
public int property_count { get{ return Count; } }
/// <summary>
/// An out-of-range i returns null; for example, an i equal to Count gives null.
/// </summary>
public object subscript_get(int i) { return  Read<object>(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Part___Proxy self) { if(i<0 || i>=self._backing.Count) { return null; } else return self._backing[i]; } ); }
/// <summary>
/// Shared by all instances of this type, and separate from the key used by the MediaSource proxy.
/// </summary>
private static Concurrency.Event<DataSourceChangedDelegate> ChangedEvent = new Concurrency.Event<DataSourceChangedDelegate>();
}
