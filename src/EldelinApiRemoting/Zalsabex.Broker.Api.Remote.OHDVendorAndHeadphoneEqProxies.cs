/*
 * Client-side proxies for two remote broker objects, each keeping a local copy of the remote
 * object's properties. Populate fills that copy from a byte stream, and the interface getters read
 * it back through the base class's Read. Calls on the HeadphoneEqItem proxy are serialized into a
 * MemoryStream and sent by method id and object id through the remoting context. Each reply is
 * posted back to the client context before the caller's callback runs. Neither proxy accepts any
 * incoming event id.
 */
using Base;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using System.Linq;

/// <summary>
/// Read-only proxy for OHDVendor: seven cached properties, with no remote methods and no events.
/// </summary>
public class Eldelin_Broker_Api_OHDVendor_Proxy : SharedObject<Eldelin_Broker_Api_OHDVendor_Proxy, RemotingThread>, IReferenceTypeProxy, OHDVendor {
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	internal Eldelin_Broker_Api_OHDVendor_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
	/// <summary>
	/// MemberwiseClone gives a shallow copy, so the clone shares _cx, _oid and the same referenced
	/// property objects as the original.
	/// </summary>
	protected override Eldelin_Broker_Api_OHDVendor_Proxy Copy() {
		Eldelin_Broker_Api_OHDVendor_Proxy cp = (Eldelin_Broker_Api_OHDVendor_Proxy) MemberwiseClone();
		return cp;
	}
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }
	string _backing__Eldelin_Broker_Api_OHDVendor_vendorid;
	string _backing__Eldelin_Broker_Api_OHDVendor_name;
	string _backing__Eldelin_Broker_Api_OHDVendor_officialname;
	string _backing__Eldelin_Broker_Api_OHDVendor_blurb;
	Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_OHDVendor_logo;
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDProduct> _backing__Eldelin_Broker_Api_OHDVendor_products;
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDPreset> _backing__Eldelin_Broker_Api_OHDVendor_allpresets;
	/// <summary>
	/// Clears all seven backing fields. On a non-initial update Populate calls this before reading
	/// the stream, so a property absent from that update reads as null afterwards instead of
	/// keeping its old value.
	/// </summary>
	internal void Reset() {
		_backing__Eldelin_Broker_Api_OHDVendor_vendorid = null;
		_backing__Eldelin_Broker_Api_OHDVendor_name = null;
		_backing__Eldelin_Broker_Api_OHDVendor_officialname = null;
		_backing__Eldelin_Broker_Api_OHDVendor_blurb = null;
		_backing__Eldelin_Broker_Api_OHDVendor_logo = null;
		_backing__Eldelin_Broker_Api_OHDVendor_products = null;
		_backing__Eldelin_Broker_Api_OHDVendor_allpresets = null;
	}
	/// <summary>
	/// The stream holds flex-int tags, each followed by that property's value, and a tag of 0 ends
	/// it. A tag indexes props, whose entry supplies the LocalId that picks the field, so wire
	/// numbering can differ from local numbering. For example, a tag of 3 whose mapping has LocalId
	/// 2 reads a string into the name field. On return, pos lies just past the terminating 0.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if(!initial) {
			WriteBarrier(false);
			Reset();
		}
		int t;
		// Because 0 ends the loop, props[0] is never looked up.
		while((t = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping p = props[t];
			switch(p.LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_OHDVendor_vendorid = RemotingUtils.ReadString(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_OHDVendor_name = RemotingUtils.ReadString(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_OHDVendor_officialname = RemotingUtils.ReadString(r, ref pos);
					break;
				case 4:
					_backing__Eldelin_Broker_Api_OHDVendor_blurb = RemotingUtils.ReadString(r, ref pos);
					break;
				case 5:
					// Strings are read inline, while object-valued properties go through
					// _cx.GetObject. The cast throws if the returned object is not of the field's
					// type.
					_backing__Eldelin_Broker_Api_OHDVendor_logo = (Zalsabex.Broker.Api.Image) _cx.GetObject(r, ref pos);
					break;
				case 6:
					_backing__Eldelin_Broker_Api_OHDVendor_products = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDProduct>) _cx.GetObject(r, ref pos);
					break;
				case 7:
					_backing__Eldelin_Broker_Api_OHDVendor_allpresets = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDPreset>) _cx.GetObject(r, ref pos);
					break;
				default:
					// An unrecognised LocalId still has its value consumed through the mapping's
					// Skip, which keeps pos aligned with the next tag.
					p.Skip(r, ref pos);
					break;
			}
		}
		// A non-initial update of an OHDVendor raises nothing here. HeadphoneEqItem's Populate
		// fires Changed at this point.
		if(!initial) {
		}
	}
	/// <summary>
	/// There are no cases, so every event id, known or not, throws MissingEventException.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		int t;
		switch(eid) {
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}
	/// <summary>
	/// Getters return the last populated values through Read. A field is null until Populate sets
	/// it, or after an update that omitted it.
	/// </summary>
	string OHDVendor.VendorId { get { return Read(t => t._backing__Eldelin_Broker_Api_OHDVendor_vendorid); } }
	string OHDVendor.Name { get { return Read(t => t._backing__Eldelin_Broker_Api_OHDVendor_name); } }
	string OHDVendor.OfficialName { get { return Read(t => t._backing__Eldelin_Broker_Api_OHDVendor_officialname); } }
	string OHDVendor.Blurb { get { return Read(t => t._backing__Eldelin_Broker_Api_OHDVendor_blurb); } }
	Zalsabex.Broker.Api.Image OHDVendor.Logo { get { return Read(t => t._backing__Eldelin_Broker_Api_OHDVendor_logo); } }
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDProduct> OHDVendor.Products { get { return Read(t => t._backing__Eldelin_Broker_Api_OHDVendor_products); } }
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDPreset> OHDVendor.AllPresets { get { return Read(t => t._backing__Eldelin_Broker_Api_OHDVendor_allpresets); } }
}

/// <summary>
/// Proxy for HeadphoneEqItem: seven cached properties, a Changed event raised after each
/// non-initial update, and four remote methods with ids 432 to 435.
/// </summary>
public class Eldelin_Broker_Api_HeadphoneEqItem_Proxy : SharedObject<Eldelin_Broker_Api_HeadphoneEqItem_Proxy, RemotingThread>, IReferenceTypeProxy, HeadphoneEqItem {
	private readonly IRemotingContext _cx;
	private readonly long _oid;
	internal Eldelin_Broker_Api_HeadphoneEqItem_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
	protected override Eldelin_Broker_Api_HeadphoneEqItem_Proxy Copy() {
		Eldelin_Broker_Api_HeadphoneEqItem_Proxy cp = (Eldelin_Broker_Api_HeadphoneEqItem_Proxy) MemberwiseClone();
		return cp;
	}
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDVendor> _backing__Eldelin_Broker_Api_HeadphoneEqItem_vendors;
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDProduct> _backing__Eldelin_Broker_Api_HeadphoneEqItem_products;
	Zalsabex.Broker.Api.OHDPreset _backing__Eldelin_Broker_Api_HeadphoneEqItem_selectedpreset;
	Zalsabex.Broker.Api.OHDPreset _backing__Eldelin_Broker_Api_HeadphoneEqItem_updatedpreset;
	string _backing__Eldelin_Broker_Api_HeadphoneEqItem_baseurl;
	string _backing__Eldelin_Broker_Api_HeadphoneEqItem_customurl;
	string _backing__Eldelin_Broker_Api_HeadphoneEqItem_loadstatus;
	internal void Reset() {
		_backing__Eldelin_Broker_Api_HeadphoneEqItem_vendors = null;
		_backing__Eldelin_Broker_Api_HeadphoneEqItem_products = null;
		_backing__Eldelin_Broker_Api_HeadphoneEqItem_selectedpreset = null;
		_backing__Eldelin_Broker_Api_HeadphoneEqItem_updatedpreset = null;
		_backing__Eldelin_Broker_Api_HeadphoneEqItem_baseurl = null;
		_backing__Eldelin_Broker_Api_HeadphoneEqItem_customurl = null;
		_backing__Eldelin_Broker_Api_HeadphoneEqItem_loadstatus = null;
	}
	/// <summary>
	/// Follows the same tag-and-value format and Reset rule as the OHDVendor proxy's Populate, with
	/// its own LocalId-to-field mapping.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if(!initial) {
			WriteBarrier(false);
			Reset();
		}
		int t;
		while((t = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping p = props[t];
			switch(p.LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_HeadphoneEqItem_vendors = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDVendor>) _cx.GetObject(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_HeadphoneEqItem_products = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDProduct>) _cx.GetObject(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_HeadphoneEqItem_selectedpreset = (Zalsabex.Broker.Api.OHDPreset) _cx.GetObject(r, ref pos);
					break;
				case 4:
					_backing__Eldelin_Broker_Api_HeadphoneEqItem_updatedpreset = (Zalsabex.Broker.Api.OHDPreset) _cx.GetObject(r, ref pos);
					break;
				case 5:
					_backing__Eldelin_Broker_Api_HeadphoneEqItem_baseurl = RemotingUtils.ReadString(r, ref pos);
					break;
				case 6:
					_backing__Eldelin_Broker_Api_HeadphoneEqItem_customurl = RemotingUtils.ReadString(r, ref pos);
					break;
				case 7:
					_backing__Eldelin_Broker_Api_HeadphoneEqItem_loadstatus = RemotingUtils.ReadString(r, ref pos);
					break;
				default:
					p.Skip(r, ref pos);
					break;
			}
		}
		if(!initial) {
			// Changed receives this proxy once per non-initial update, after all properties from
			// the stream have been applied. The initial populate fires nothing.
			FireEvent(_Eldelin_Broker_Api_HeadphoneEqItem_ChangedEvent, h => h(this));
		}
	}
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		int t;
		switch(eid) {
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}
	/// <summary>
	/// The Event object is static, so a single instance is the key passed to AddHandler and
	/// RemoveHandler for every proxy of this type.
	/// </summary>
	private static Event<Action<HeadphoneEqItem>> _Eldelin_Broker_Api_HeadphoneEqItem_ChangedEvent = new Event<Action<HeadphoneEqItem>>();
	event Action<HeadphoneEqItem> HeadphoneEqItem.Changed {
		add { AddHandler(_Eldelin_Broker_Api_HeadphoneEqItem_ChangedEvent, value); }
		remove { RemoveHandler(_Eldelin_Broker_Api_HeadphoneEqItem_ChangedEvent, value); }
	}
	/// <summary>
	/// Post defers the work and hands in clientcx. Inside, preset is serialized with PutObject and
	/// sent as method 432 for _oid. The reply's byte result is wrapped in a Result and posted to
	/// clientcx, so cb_result runs on the client context. With a null cb_result the call is still
	/// sent, but the reply is dropped.
	/// </summary>
	void HeadphoneEqItem.SetPreset(Zalsabex.Broker.Api.OHDPreset preset, ResultCallback cb_result) {
		Post(clientcx => {
			using(MemoryStream ms = new MemoryStream()) {
				_cx.PutObject(preset, ms, false);
				_cx.CallMethod(
					_oid, 432, ms.ToArray(),
					(Result<byte[]> result) => {
						if(cb_result != null)
						clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// name is written as a single string argument and sent as method 433, with the same reply
	/// handling as SetPreset.
	/// </summary>
	void HeadphoneEqItem.ExportToParametricEQ(string name, ResultCallback cb_result) {
		Post(clientcx => {
			using(MemoryStream ms = new MemoryStream()) {
				RemotingUtils.WriteString(name, ms);
				_cx.CallMethod(
					_oid, 433, ms.ToArray(),
					(Result<byte[]> result) => {
						if(cb_result != null)
						clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// Takes no arguments, so an empty buffer is sent as method 434.
	/// </summary>
	void HeadphoneEqItem.Load(ResultCallback cb_result) {
		Post(clientcx => {
			using(MemoryStream ms = new MemoryStream()) {
				_cx.CallMethod(
					_oid, 434, ms.ToArray(),
					(Result<byte[]> result) => {
						if(cb_result != null)
						clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// value is sent as method 435. The local CustomUrl field is not assigned here, so the property
	/// changes only when a later Populate brings a new value.
	/// </summary>
	void HeadphoneEqItem.SetCustomUrl(string value, ResultCallback cb_result) {
		Post(clientcx => {
			using(MemoryStream ms = new MemoryStream()) {
				RemotingUtils.WriteString(value, ms);
				_cx.CallMethod(
					_oid, 435, ms.ToArray(),
					(Result<byte[]> result) => {
						if(cb_result != null)
						clientcx.Post(() => cb_result(new Result(result)));
					});
			}
		});
	}
	/// <summary>
	/// Like the vendor proxy, each getter returns the last value Populate stored, or null if the
	/// latest non-initial update omitted that property.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDVendor> HeadphoneEqItem.Vendors { get { return Read(t => t._backing__Eldelin_Broker_Api_HeadphoneEqItem_vendors); } }
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDProduct> HeadphoneEqItem.Products { get { return Read(t => t._backing__Eldelin_Broker_Api_HeadphoneEqItem_products); } }
	Zalsabex.Broker.Api.OHDPreset HeadphoneEqItem.SelectedPreset { get { return Read(t => t._backing__Eldelin_Broker_Api_HeadphoneEqItem_selectedpreset); } }
	Zalsabex.Broker.Api.OHDPreset HeadphoneEqItem.UpdatedPreset { get { return Read(t => t._backing__Eldelin_Broker_Api_HeadphoneEqItem_updatedpreset); } }
	string HeadphoneEqItem.BaseUrl { get { return Read(t => t._backing__Eldelin_Broker_Api_HeadphoneEqItem_baseurl); } }
	string HeadphoneEqItem.CustomUrl { get { return Read(t => t._backing__Eldelin_Broker_Api_HeadphoneEqItem_customurl); } }
	string HeadphoneEqItem.LoadStatus { get { return Read(t => t._backing__Eldelin_Broker_Api_HeadphoneEqItem_loadstatus); } }
}
