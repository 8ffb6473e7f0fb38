/*
 * Mirrors one remote tag object on the client: it caches the tag's property values, refreshes them
 * from serialized updates, raises change and delete notifications, and forwards two query calls to
 * the remote side. Populate decodes a field stream into the backing fields, and the interface
 * getters return those fields through Read. After a non-initial update Populate clears every field
 * first and raises Changed once decoding ends. NotifyEvent turns a remote event id into the
 * Deleted notification. GetItems and GetImages serialize their arguments, call a numbered remote
 * method on this object's id, decode the reply with the same context and post the result back to
 * the caller's context.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_ExplicitTag_Proxy : SharedObject<Eldelin_Broker_Api_ExplicitTag_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.ExplicitTag, Tag, TagLite, TagBase, ExplicitTagLite {//AUTO

/// <summary>
/// _cx and _oid are set once at construction and identify the remote object; every remote call and
/// every nested object decode goes through _cx.
/// </summary>
private readonly IRemotingContext _cx;//AUTO
private readonly long _oid;//AUTO
/// <summary>
/// Each backing field holds the last value decoded by Populate and belongs to one LocalId case
/// there, so adding a property means adding a field, a Reset line, a switch case and a getter.
/// </summary>
private int _backing__Eldelin_Broker_Api_ExplicitTag_itemcount;//AUTO
private Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_Tag_image;//AUTO
private string _backing__Eldelin_Broker_Api_Tag_description;//AUTO
private DataList<Zalsabex.Broker.Api.Image> _backing__Eldelin_Broker_Api_Tag_sampleimages;//AUTO
private string _backing__Eldelin_Broker_Api_TagLite_filterkey;//AUTO
private string _backing__Eldelin_Broker_Api_TagLite_sortkey;//AUTO
private string _backing__Eldelin_Broker_Api_TagLite_name;//AUTO
private Zalsabex.Broker.Api.Profile _backing__Eldelin_Broker_Api_TagLite_profile;//AUTO
private string _backing__Eldelin_Broker_Api_TagLite_type;//AUTO
private string _backing__Eldelin_Broker_Api_TagLite_subtype;//AUTO
private bool _backing__Eldelin_Broker_Api_TagLite_isreadonly;//AUTO
private bool _backing__Eldelin_Broker_Api_TagLite_isdeletable;//AUTO
private bool _backing__Eldelin_Broker_Api_TagLite_isavailable;//AUTO
private DateTime _backing__Eldelin_Broker_Api_TagLite_createdtime;//AUTO
private DateTime _backing__Eldelin_Broker_Api_TagLite_modifiedtime;//AUTO
private DataList<TagLite> _backing__Eldelin_Broker_Api_TagLite_tags;//AUTO
private Sooid _backing__Eldelin_Broker_Api_TagBase_tagid;//AUTO
private Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_TagBase_broker;//AUTO

internal Eldelin_Broker_Api_ExplicitTag_Proxy(IRemotingContext cx, long oid) {//AUTO
	_cx = cx;//AUTO
	_oid = oid;//AUTO
}//AUTO

/// <summary>
/// MemberwiseClone copies the fields shallowly, so the copy shares the context, id, lists and
/// referenced objects of the original.
/// </summary>
protected override Eldelin_Broker_Api_ExplicitTag_Proxy Copy() {//AUTO
	var h = (Eldelin_Broker_Api_ExplicitTag_Proxy) MemberwiseClone();//AUTO
	return h;//AUTO
}//AUTO

IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }//AUTO
long IReferenceTypeProxy.ObjectId { get { return _oid; } }//AUTO

/// <summary>
/// The event objects are static, so one object per event kind is shared by all proxies of this
/// class; handlers are added, removed and raised through the base class's instance methods.
/// </summary>
static Event<Action<Tag>> Eldelin_Broker_Api_Tag_DeletedEvent = new Event<Action<Tag>>();//AUTO
static Event<Action<TagLite>> Eldelin_Broker_Api_TagLite_ChangedEvent = new Event<Action<TagLite>>();//AUTO

/// <summary>
/// Clearing every field means that on an update, any field the new record omits ends up null, zero,
/// false or default instead of keeping its old value.
/// </summary>
internal void Reset() {//AUTO
	_backing__Eldelin_Broker_Api_ExplicitTag_itemcount = 0;//AUTO
	_backing__Eldelin_Broker_Api_Tag_image = null;//AUTO
	_backing__Eldelin_Broker_Api_Tag_description = null;//AUTO
	_backing__Eldelin_Broker_Api_Tag_sampleimages = null;//AUTO
	_backing__Eldelin_Broker_Api_TagLite_filterkey = null;//AUTO
	_backing__Eldelin_Broker_Api_TagLite_sortkey = null;//AUTO
	_backing__Eldelin_Broker_Api_TagLite_name = null;//AUTO
	_backing__Eldelin_Broker_Api_TagLite_profile = null;//AUTO
	_backing__Eldelin_Broker_Api_TagLite_type = null;//AUTO
	_backing__Eldelin_Broker_Api_TagLite_subtype = null;//AUTO
	_backing__Eldelin_Broker_Api_TagLite_isreadonly = default(bool);//AUTO
	_backing__Eldelin_Broker_Api_TagLite_isdeletable = default(bool);//AUTO
	_backing__Eldelin_Broker_Api_TagLite_isavailable = default(bool);//AUTO
	_backing__Eldelin_Broker_Api_TagLite_createdtime = default(DateTime);//AUTO
	_backing__Eldelin_Broker_Api_TagLite_modifiedtime = default(DateTime);//AUTO
	_backing__Eldelin_Broker_Api_TagLite_tags = null;//AUTO
	_backing__Eldelin_Broker_Api_TagBase_tagid = default(Sooid);//AUTO
	_backing__Eldelin_Broker_Api_TagBase_broker = null;//AUTO
}//AUTO

/// <summary>
/// The record is a run of pairs, each a flex-encoded field id followed by that field's value, and a
/// zero id ends it. props maps the wire id to a LocalId: if props[4].LocalId is 7, id 4 is followed
/// by a string that becomes the name. pos ends just past the terminator so the caller can keep
/// reading from r.
/// </summary>
internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {//AUTO
	// On an update (initial is false) WriteBarrier runs before any field is cleared, then Reset
	// wipes the old values; on the first fill the fields already hold their defaults.
	if (!initial) {//AUTO
		WriteBarrier();//AUTO
		Reset();//AUTO
	}//AUTO
	int fid;//AUTO
	// A zero id ends the record; an id outside the bounds of props throws
	// IndexOutOfRangeException.
	while ((fid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {//AUTO
		var m = props[fid];//AUTO
		switch (m.LocalId) {//AUTO
		case  1: _backing__Eldelin_Broker_Api_ExplicitTag_itemcount = RemotingUtils.ReadInteger(r, ref pos);	break;//AUTO
		case  2: _backing__Eldelin_Broker_Api_Tag_image = (Zalsabex.Broker.Api.Image) _cx.GetObject(r, ref pos);	break;//AUTO
		case  3: _backing__Eldelin_Broker_Api_Tag_description = RemotingUtils.ReadString(r, ref pos);	break;//AUTO
		case  4: _backing__Eldelin_Broker_Api_Tag_sampleimages = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>) _cx.GetObject(r, ref pos);	break;//AUTO
		case  5: _backing__Eldelin_Broker_Api_TagLite_filterkey = RemotingUtils.ReadString(r, ref pos);	break;//AUTO
		case  6: _backing__Eldelin_Broker_Api_TagLite_sortkey = RemotingUtils.ReadString(r, ref pos);	break;//AUTO
		case  7: _backing__Eldelin_Broker_Api_TagLite_name = RemotingUtils.ReadString(r, ref pos);	break;//AUTO
		case  8: _backing__Eldelin_Broker_Api_TagLite_profile = (Zalsabex.Broker.Api.Profile) _cx.GetObject(r, ref pos);	break;//AUTO
		case  9: _backing__Eldelin_Broker_Api_TagLite_type = RemotingUtils.ReadString(r, ref pos);	break;//AUTO
		case 10: _backing__Eldelin_Broker_Api_TagLite_subtype = RemotingUtils.ReadString(r, ref pos);	break;//AUTO
		case 11: _backing__Eldelin_Broker_Api_TagLite_isreadonly = RemotingUtils.ReadBoolean(r, ref pos);	break;//AUTO
		case 12: _backing__Eldelin_Broker_Api_TagLite_isdeletable = RemotingUtils.ReadBoolean(r, ref pos);	break;//AUTO
		case 13: _backing__Eldelin_Broker_Api_TagLite_isavailable = RemotingUtils.ReadBoolean(r, ref pos);	break;//AUTO
		case 14: _backing__Eldelin_Broker_Api_TagLite_createdtime = RemotingUtils.ReadDateTime(r, ref pos);	break;//AUTO
		case 15: _backing__Eldelin_Broker_Api_TagLite_modifiedtime = RemotingUtils.ReadDateTime(r, ref pos);	break;//AUTO
		case 16: _backing__Eldelin_Broker_Api_TagLite_tags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>) _cx.GetObject(r, ref pos);	break;//AUTO
		case 17: _backing__Eldelin_Broker_Api_TagBase_tagid = RemotingUtils.ReadSooid(r, ref pos);	break;//AUTO
		case 18: _backing__Eldelin_Broker_Api_TagBase_broker = (Zalsabex.Broker.Api.Broker) _cx.GetObject(r, ref pos);	break;//AUTO
		// A field with no local counterpart is still consumed through its mapping's Skip, so the
		// next id is read from the right position.
		default: m.Skip(r, ref pos); break;//AUTO
		}//AUTO
	}//AUTO
	// Changed is raised only for updates and only after every field is decoded, so handlers see
	// the complete new state.
	if (!initial) {//AUTO
		FireEvent<Action<TagLite>>(Eldelin_Broker_Api_TagLite_ChangedEvent, h => h(this));//AUTO
	}//AUTO
}//AUTO

/// <summary>
/// Only event id 158 is handled here, and its payload in r is not read; any other id throws
/// MissingEventException.
/// </summary>
void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {//AUTO
	switch (eid) {//AUTO
	case 158: FireEvent<Action<Tag>>(Eldelin_Broker_Api_Tag_DeletedEvent, h => h(this)); break;//AUTO
	default: throw new MissingEventException("unknown event id: " + eid);//AUTO
	}//AUTO
}//AUTO

event Action<Tag> Tag.Deleted {//AUTO
	add { AddHandler<Action<Tag>>(Eldelin_Broker_Api_Tag_DeletedEvent, value); }//AUTO
	remove { RemoveHandler<Action<Tag>>(Eldelin_Broker_Api_Tag_DeletedEvent, value); }//AUTO
}//AUTO

event Action<TagLite> TagLite.Changed {//AUTO
	add { AddHandler<Action<TagLite>>(Eldelin_Broker_Api_TagLite_ChangedEvent, value); }//AUTO
	remove { RemoveHandler<Action<TagLite>>(Eldelin_Broker_Api_TagLite_ChangedEvent, value); }//AUTO
}//AUTO

/// <summary>
/// GetItems does its work inside Post, encodes criteria as a single object and calls remote method
/// 853. On success the reply holds one object read from offset 0 and cast to Query&lt;TagItem&gt;;
/// on failure the failed result is wrapped instead. Either way the callback is posted to clientcx,
/// and with a null callback the call is still sent but its result is dropped.
/// </summary>
void Zalsabex.Broker.Api.ExplicitTag.GetItems(TagItemQueryCriteria criteria, Base.ResultCallback<Query<TagItem>> cb_result) {//AUTO
	Post(clientcx => {//AUTO
		using (var rqs = new System.IO.MemoryStream()) {//AUTO
			_cx.PutObject(criteria, rqs, false);//AUTO
			// ToArray copies the stream's bytes into a new array, so the request stays intact
			// after the using block disposes the stream, even if the reply comes later.
			_cx.CallMethod(_oid, 853, rqs.ToArray(), result => {//AUTO
				if (result.IsSuccess) {//AUTO
					var tr = 0;//AUTO
					var tx = result.Value;//AUTO
					var ret = (Query<TagItem>) _cx.GetObject(tx, ref tr);//AUTO
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Query<TagItem>>(ret)));//AUTO
				} else {//AUTO
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Query<TagItem>>(result)));//AUTO
				}//AUTO
			});//AUTO
		}//AUTO
	});//AUTO
}//AUTO

/// <summary>
/// GetImages sends max_count as an integer to remote method 854, and failures are passed on as in
/// GetItems. The reply is a count followed by that many objects: a reply starting with 2 gives a
/// list of capacity 2, filled by two GetObject reads that each move tr past one image.
/// </summary>
void Tag.GetImages(int max_count, Base.ResultCallback<IList<Zalsabex.Broker.Api.Image>> cb_result) {//AUTO
	Post(clientcx => {//AUTO
		using (var rqs = new System.IO.MemoryStream()) {//AUTO
			RemotingUtils.WriteInteger(max_count, rqs);//AUTO
			_cx.CallMethod(_oid, 854, rqs.ToArray(), result => {//AUTO
				if (result.IsSuccess) {//AUTO
					var tr = 0;//AUTO
					var tx = result.Value;//AUTO
					var n = RemotingUtils.ReadInteger(tx, ref tr);//AUTO
					var ret = new List<Zalsabex.Broker.Api.Image>(n);//AUTO
					for (int i=0; i<n; i++) {//AUTO
						var x = (Zalsabex.Broker.Api.Image) _cx.GetObject(tx, ref tr);//AUTO
						ret.Add(x);//AUTO
					}//AUTO
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<Zalsabex.Broker.Api.Image>>(ret)));//AUTO
				} else {//AUTO
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<Zalsabex.Broker.Api.Image>>(result)));//AUTO
				}//AUTO
			});//AUTO
		}//AUTO
	});//AUTO
}//AUTO

/// <summary>
/// Every getter reads its backing field through Read instead of directly, returning the value from
/// the last Populate or the default left by Reset.
/// </summary>
int Zalsabex.Broker.Api.ExplicitTag.ItemCount { get { return Read(self => self._backing__Eldelin_Broker_Api_ExplicitTag_itemcount); } }//AUTO
Zalsabex.Broker.Api.Image Tag.Image { get { return Read(self => self._backing__Eldelin_Broker_Api_Tag_image); } }//AUTO
string Tag.Description { get { return Read(self => self._backing__Eldelin_Broker_Api_Tag_description); } }//AUTO
DataList<Zalsabex.Broker.Api.Image> Tag.SampleImages { get { return Read(self => self._backing__Eldelin_Broker_Api_Tag_sampleimages); } }//AUTO
string TagLite.FilterKey { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_filterkey); } }//AUTO
string TagLite.SortKey { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_sortkey); } }//AUTO
string TagLite.Name { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_name); } }//AUTO
Zalsabex.Broker.Api.Profile TagLite.Profile { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_profile); } }//AUTO
string TagLite.Type { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_type); } }//AUTO
string TagLite.Subtype { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_subtype); } }//AUTO
bool TagLite.IsReadOnly { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_isreadonly); } }//AUTO
bool TagLite.IsDeletable { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_isdeletable); } }//AUTO
bool TagLite.IsAvailable { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_isavailable); } }//AUTO
DateTime TagLite.CreatedTime { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_createdtime); } }//AUTO
DateTime TagLite.ModifiedTime { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_modifiedtime); } }//AUTO
DataList<TagLite> TagLite.Tags { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_tags); } }//AUTO
System.Sooid TagBase.TagId { get { return Read(self => self._backing__Eldelin_Broker_Api_TagBase_tagid); } }//AUTO
Zalsabex.Broker.Api.Broker TagBase.Broker { get { return Read(self => self._backing__Eldelin_Broker_Api_TagBase_broker); } }//AUTO
}//AUTO
