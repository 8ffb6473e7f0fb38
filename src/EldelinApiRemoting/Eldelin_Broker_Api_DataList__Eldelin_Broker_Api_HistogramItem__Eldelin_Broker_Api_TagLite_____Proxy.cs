/*
 * Exposes a remote object's list of histogram items as a read-only local list and data source.
 * Populate decodes a count followed by that many objects from a byte buffer and swaps in a fresh
 * backing list. Updates after the first go through a write barrier and then raise the Changed
 * event, while the initial population does neither. Reads go through Read, and every mutating
 * member throws NotSupportedException.
 */
#pragma warning disable 1591
#nullable disable
#pragma warning disable 8981, 8524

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
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_TagLite_____Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_TagLite_____Proxy, RemotingThread>, IReferenceTypeProxy, DataList<HistogramItem<TagLite>>, IList<HistogramItem<TagLite>>, ICollection<HistogramItem<TagLite>>, IEnumerable<HistogramItem<TagLite>>, IEnumerable, IDataSource
{
readonly IRemotingContext _cx;
readonly long _oid;
List<HistogramItem<TagLite>> _backing = new List<HistogramItem<TagLite>>();
internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_TagLite_____Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_TagLite_____Proxy Copy() { Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_TagLite_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_TagLite_____Proxy) MemberwiseClone(); _backing = new List<HistogramItem<TagLite>>(_backing); return h; }
IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
long IReferenceTypeProxy.ObjectId { get { return _oid; } }

/// <summary>
/// Decodes from r starting at pos and leaves pos just past the last item, so the caller can keep
/// decoding the same buffer. For example, a count of 3 followed by three encoded objects yields a
/// three-item list.
/// </summary>
internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
  int _T_count = RemotingUtils.ReadInteger(r, ref pos);
  // Builds a new list rather than filling _backing in place, so the previous list stays unchanged
  // while items are decoded.
  List<HistogramItem<TagLite>> _t__t_n = new List<HistogramItem<TagLite>>(_T_count);
  for (int _i = 0; _i < _T_count; ++_i) {
    HistogramItem<TagLite> _t__t__list_value = (HistogramItem<TagLite>) _cx.GetObject(r, ref pos);
    _t__t_n.Add(_t__t__list_value);
  }
  // On the initial population no write barrier is taken and no handlers are notified.
  if (initial)
    _backing = _t__t_n;
  else {
    WriteBarrier(false);
    _backing = _t__t_n;
    // Handlers receive this proxy as the changed IDataSource.
    FireEvent<DataSourceChangedDelegate>(ChangedEvent, delegate(DataSourceChangedDelegate h) { h((IDataSource) this); } ); } }
void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
  switch (eid) {
  default:
    // No events are defined for this type, so every event id is rejected.
    throw new MissingEventException("unknown event id: " + eid);
  }
}

static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
void InvokeChanged(DataSourceChangedDelegate h) { h((IDataSource) this); }
event DataSourceChangedDelegate IDataSource.Changed {
add { AddHandler<DataSourceChangedDelegate>(ChangedEvent, value); }
remove { RemoveHandler<DataSourceChangedDelegate>(ChangedEvent, value); } }
public bool IsLoading { get { return false; } }
/// <summary>
/// All mutators throw, matching IsReadOnly returning true; the contents change only through
/// Populate.
/// </summary>
public void Insert(int index, HistogramItem<TagLite> item) { throw new NotSupportedException(); }
public void RemoveAt(int index) { throw new NotSupportedException(); }
public void Add(HistogramItem<TagLite> item) { throw new NotSupportedException(); }
public void Clear() { throw new NotSupportedException(); }
public bool Remove(HistogramItem<TagLite> item) { throw new NotSupportedException(); }
public void CopyTo(HistogramItem<TagLite>[] array, int arrayIndex) { Read(self => self._backing).CopyTo(array, arrayIndex); }
public int Count { get { return Read(self => self._backing.Count); } }
public bool IsReadOnly { get { return true; } }
public int IndexOf(HistogramItem<TagLite> item) { return Read(self => self._backing.IndexOf(item)); }
public HistogramItem<TagLite> this[int index] {
// An out-of-range index throws from List, unlike subscript_get.
get { return Read(self => self._backing[index]); }
set { throw new NotSupportedException(); } }
public bool Contains(HistogramItem<TagLite> item) { return Read(self => self._backing.Contains(item)); }
public IEnumerator<HistogramItem<TagLite>> GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
IEnumerator IEnumerable.GetEnumerator() { return Read(self => self._backing).GetEnumerator(); }
object IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }
public int property_count { get { return Count; } }
/// <summary>
/// Returns null instead of throwing when idx is outside 0 to Count-1; for example, idx 5 on a
/// five-item list gives null.
/// </summary>
public object subscript_get(int idx) { return Read<object>(self => idx < 0 || idx >= self._backing.Count ? null : self._backing[idx]); } }
#pragma warning restore 1591
