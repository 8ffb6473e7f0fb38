/*
 * Client-side proxy for one remote WorkQueryInfo object, identified by a remoting context and an
 * object id. Populate decodes a keyed property stream into cached backing fields, and the property
 * getters return those cached values through Read. The four Get* methods and Dispose post work
 * that serializes arguments and invokes a numbered remote method. The Get* methods then decode a
 * count-prefixed list and post the result back to the caller's context. A non-initial Populate
 * clears the cache first and raises Changed after every field has been read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Eldelin;
using Eldelin.Concurrency;
using INT=System.Int32;

using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Remoting;
using Zalsabex;

public class Eldelin_Broker_Api_WorkQueryInfo_Proxy : SharedObject<Eldelin_Broker_Api_WorkQueryInfo_Proxy, RemotingThread>, IReferenceTypeProxy, WorkQueryInfo, IDisposable, IChanged<WorkQueryInfo> {
readonly IRemotingContext _cx;
readonly long _oid;
DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_WorkQueryInfo_periods;
DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_WorkQueryInfo_performancecount;
DataList<HistogramItem<NullDate>> _backing__Eldelin_Broker_Api_WorkQueryInfo_compositiondate;
DataList<HistogramItem<Location>> _backing__Eldelin_Broker_Api_WorkQueryInfo_locations;
DataList<HistogramItem<PerformerLite>> _backing__Eldelin_Broker_Api_WorkQueryInfo_composers;
DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_WorkQueryInfo_tags;
DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_WorkQueryInfo_forms;
DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_WorkQueryInfo_instrumentations;
int _backing__Eldelin_Broker_Api_WorkQueryInfo_filteredtotalcount;
internal Eldelin_Broker_Api_WorkQueryInfo_Proxy( IRemotingContext cx , long oid ) { _cx = cx; _oid = oid; }
/// <summary>
/// MemberwiseClone makes a shallow copy, so the clone shares the same context, object id and
/// DataList instances rather than holding duplicated lists.
/// </summary>
protected override Eldelin_Broker_Api_WorkQueryInfo_Proxy Copy() {
var proxy = (Eldelin_Broker_Api_WorkQueryInfo_Proxy) base.MemberwiseClone();
return proxy;
}
IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
long IReferenceTypeProxy.ObjectId { get { return _oid; } }


/// <summary>
/// Nulls all eight lists and zeroes the count, so a property missing from an update reads as null
/// or 0 instead of keeping its earlier value.
/// </summary>
internal void Reset() {
_backing__Eldelin_Broker_Api_WorkQueryInfo_periods=null;
_backing__Eldelin_Broker_Api_WorkQueryInfo_performancecount=null;
_backing__Eldelin_Broker_Api_WorkQueryInfo_compositiondate=null;
_backing__Eldelin_Broker_Api_WorkQueryInfo_locations=null;
_backing__Eldelin_Broker_Api_WorkQueryInfo_composers=null;
_backing__Eldelin_Broker_Api_WorkQueryInfo_tags=null;
_backing__Eldelin_Broker_Api_WorkQueryInfo_forms=null;
_backing__Eldelin_Broker_Api_WorkQueryInfo_instrumentations=null;
_backing__Eldelin_Broker_Api_WorkQueryInfo_filteredtotalcount = default;
}
/// <summary>
/// Reads properties from r starting at pos and leaves pos just past the terminating zero key, so
/// the caller can keep reading after the object.
/// </summary>
internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref INT pos) {
// Only updates run the barrier and reset; on initial population the fields still hold their
// defaults.
if(!initial) {
WriteBarrier(false);
Reset();
}
INT k;
// Each entry begins with a flex-int key, and a key of 0 ends the stream, so props[0] is never
// looked up.
while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
// The wire key indexes props directly, and a key outside the array throws
// IndexOutOfRangeException.
var p = props[k];
// The switch uses the mapped LocalId rather than the wire key, so the wire numbering can differ
// from these case numbers.
switch(p.LocalId) {
case 1: //WorkQueryInfo_periods
_backing__Eldelin_Broker_Api_WorkQueryInfo_periods =  (DataList<HistogramItem<string>>)_cx.GetObject(r , ref pos);
break;
case 2: //WorkQueryInfo_performancecount
_backing__Eldelin_Broker_Api_WorkQueryInfo_performancecount =  (DataList<HistogramItem<int>>)_cx.GetObject(r , ref pos);
break;
case 3: //WorkQueryInfo_compositiondate
_backing__Eldelin_Broker_Api_WorkQueryInfo_compositiondate =  (DataList<HistogramItem<NullDate>>)_cx.GetObject(r , ref pos);
break;
case 4: //WorkQueryInfo_locations
_backing__Eldelin_Broker_Api_WorkQueryInfo_locations =  (DataList<HistogramItem<Location>>)_cx.GetObject(r , ref pos);
break;
case 5: //WorkQueryInfo_composers
_backing__Eldelin_Broker_Api_WorkQueryInfo_composers =  (DataList<HistogramItem<PerformerLite>>)_cx.GetObject(r , ref pos);
break;
case 6: //WorkQueryInfo_tags
_backing__Eldelin_Broker_Api_WorkQueryInfo_tags =  (DataList<HistogramItem<TagLite>>)_cx.GetObject(r , ref pos);
break;
case 7: //WorkQueryInfo_forms
_backing__Eldelin_Broker_Api_WorkQueryInfo_forms =  (DataList<HistogramItem<string>>)_cx.GetObject(r , ref pos);
break;
case 8: //WorkQueryInfo_instrumentations
_backing__Eldelin_Broker_Api_WorkQueryInfo_instrumentations =  (DataList<HistogramItem<string>>)_cx.GetObject(r , ref pos);
break;
case 9:
// This is the only property read as a plain integer rather than as an object through the context.
_backing__Eldelin_Broker_Api_WorkQueryInfo_filteredtotalcount = RemotingUtils.ReadInteger(r, ref pos);
break;
default:
// Unknown ids are skipped through their mapping so pos moves past their bytes and later properties
// still decode.
p.Skip(r, ref pos);
break;
}
}
// Fires only once all fields are set, so handlers never see a half-populated proxy.
if(!initial) {
FireEvent(System_IChanged__Eldelin_Broker_Api_WorkQueryInfo___ChangedEvent, h=>h(this));
}
}

void IReferenceTypeProxy.NotifyEvent(INT eid, byte[] r, ref INT pos) {
// No case exists besides default, so every event id throws MissingEventException.
switch(eid) { default:
throw new MissingEventException("unknown event id: " + eid);
}
}

event Action<WorkQueryInfo> IChanged<WorkQueryInfo>.Changed {
add { AddHandler(System_IChanged__Eldelin_Broker_Api_WorkQueryInfo___ChangedEvent, value); }
remove { RemoveHandler(System_IChanged__Eldelin_Broker_Api_WorkQueryInfo___ChangedEvent, value); }
}

/// <summary>
/// Static key passed to AddHandler, RemoveHandler and FireEvent; one instance serves every proxy of
/// this class.
/// </summary>
static Event<Action<WorkQueryInfo>> System_IChanged__Eldelin_Broker_Api_WorkQueryInfo___ChangedEvent = new Event<Action<WorkQueryInfo>>();


/// <summary>
/// Posts the call, sends textfilter to remote method 978 and hands the decoded list to cb_result on
/// the captured client context.
/// </summary>
void WorkQueryInfo.GetComposers(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result) {
Post(clientcx => {

using(var _s = new MemoryStream()) {
RemotingUtils.WriteString(textfilter, _s);
_cx.CallMethod(_oid, 978, _s.ToArray(), result => {
if(result.IsSuccess) {
var r = 0;
var v = result.Value;
// The leading integer is read only to move past it.
RemotingUtils.ReadInteger(v, ref r);
// The second integer is the item count; for example, a count of 3 leads to three GetObject reads
// and a three-item list.
var c = RemotingUtils.ReadInteger(v, ref r);
// The count is used as the capacity, and a negative count makes the List constructor throw
// ArgumentOutOfRangeException.
var l = new System.Collections.Generic.List<HistogramItem<PerformerLite>>(c);
for( var i = 0 ; i < c ; ++i ) {
var item = (HistogramItem<PerformerLite>)_cx.GetObject(v, ref r);
l.Add(item);
}
// Both the success and the failure result go through clientcx.Post; with a null callback the
// result is dropped.
if(cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<HistogramItem<PerformerLite>>>(l)));
}
else {if(cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<HistogramItem<PerformerLite>>>(result)));}
});
}
});
}
/// <summary>
/// Same flow as GetComposers, but it calls method 979 and decodes TagLite items.
/// </summary>
void WorkQueryInfo.GetTags(string textfilter, ResultCallback<IList<HistogramItem<TagLite>>> cb_result) {
Post(clientcx => {

using(var _s = new MemoryStream()) {
RemotingUtils.WriteString(textfilter, _s);
_cx.CallMethod(_oid, 979, _s.ToArray(), result => {
if(result.IsSuccess) {
var r = 0;
var v = result.Value;
RemotingUtils.ReadInteger(v, ref r);
var c = RemotingUtils.ReadInteger(v, ref r);
var l = new System.Collections.Generic.List<HistogramItem<TagLite>>(c);
for( var i = 0 ; i < c ; ++i ) {
var item = (HistogramItem<TagLite>)_cx.GetObject(v, ref r);
l.Add(item);
}
if(cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<HistogramItem<TagLite>>>(l)));
}
else {if(cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<HistogramItem<TagLite>>>(result)));}
});
}
});
}
/// <summary>
/// Same flow as GetComposers, but it calls method 980 and decodes string items.
/// </summary>
void WorkQueryInfo.GetForms(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result) {
Post(clientcx => {

using(var _s = new MemoryStream()) {
RemotingUtils.WriteString(textfilter, _s);
_cx.CallMethod(_oid, 980, _s.ToArray(), result => {
if(result.IsSuccess) {
var r = 0;
var v = result.Value;
RemotingUtils.ReadInteger(v, ref r);
var c = RemotingUtils.ReadInteger(v, ref r);
var l = new System.Collections.Generic.List<HistogramItem<string>>(c);
for( var i = 0 ; i < c ; ++i ) {
var item = (HistogramItem<string>)_cx.GetObject(v, ref r);
l.Add(item);
}
if(cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<HistogramItem<string>>>(l)));
}
else {if(cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<HistogramItem<string>>>(result)));}
});
}
});
}
/// <summary>
/// Same flow as GetForms, but it calls method 981.
/// </summary>
void WorkQueryInfo.GetInstrumentations(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result) {
Post(clientcx => {

using(var _s = new MemoryStream()) {
RemotingUtils.WriteString(textfilter, _s);
_cx.CallMethod(_oid, 981, _s.ToArray(), result => {
if(result.IsSuccess) {
var r = 0;
var v = result.Value;
RemotingUtils.ReadInteger(v, ref r);
var c = RemotingUtils.ReadInteger(v, ref r);
var l = new System.Collections.Generic.List<HistogramItem<string>>(c);
for( var i = 0 ; i < c ; ++i ) {
var item = (HistogramItem<string>)_cx.GetObject(v, ref r);
l.Add(item);
}
if(cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<HistogramItem<string>>>(l)));
}
else {if(cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<HistogramItem<string>>>(result)));}
});
}
});
}
/// <summary>
/// Sends an empty payload to method 982 with no callback, so the caller never learns the outcome.
/// </summary>
void IDisposable.Dispose() => Post(clientcx => { using(var _s = new MemoryStream()) { _cx.CallMethod(_oid, 982, _s.ToArray()); } });
/// <summary>
/// Each getter returns the value from the last Populate through Read; a list is null if the server
/// never sent it or a later update left it out.
/// </summary>
DataList<HistogramItem<string>> WorkQueryInfo.Periods { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkQueryInfo_periods); }}
DataList<HistogramItem<int>> WorkQueryInfo.PerformanceCount { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkQueryInfo_performancecount); }}
DataList<HistogramItem<NullDate>> WorkQueryInfo.CompositionDate { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkQueryInfo_compositiondate); }}
DataList<HistogramItem<Location>> WorkQueryInfo.Locations { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkQueryInfo_locations); }}
DataList<HistogramItem<PerformerLite>> WorkQueryInfo.Composers { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkQueryInfo_composers); }}
DataList<HistogramItem<TagLite>> WorkQueryInfo.Tags { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkQueryInfo_tags); }}
DataList<HistogramItem<string>> WorkQueryInfo.Forms { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkQueryInfo_forms); }}
DataList<HistogramItem<string>> WorkQueryInfo.Instrumentations { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkQueryInfo_instrumentations); }}
/// <summary>
/// Reads 0 when no update has carried this property.
/// </summary>
int WorkQueryInfo.FilteredTotalCount { get { return Read(self => self._backing__Eldelin_Broker_Api_WorkQueryInfo_filteredtotalcount); } }
}
