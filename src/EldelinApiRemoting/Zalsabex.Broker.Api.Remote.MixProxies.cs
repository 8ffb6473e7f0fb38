/*
 * Client-side proxies for three broker interfaces, each tied to one remoting context and object
 * id. Populate decodes a property byte stream into private backing fields, using a PropertyMapping
 * table to turn each wire field id into a local id. The interface getters return those fields
 * through the base class's Read. On any update after the first, Populate calls WriteBarrier and
 * Reset before decoding, and the mix proxy then raises its Changed event. The mix proxy's GetItems
 * makes a remote method call and delivers the decoded result on the caller's client context.
 */
using System;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Base;
using Zalsabex.Broker.Remoting;
using System.IO;

public class Eldelin_Broker_Api_MixItem_Proxy : SharedObject<Eldelin_Broker_Api_MixItem_Proxy, RemotingThread>, IReferenceTypeProxy, MixItem {
	readonly IRemotingContext _cx; readonly long _oid;
	internal Eldelin_Broker_Api_MixItem_Proxy(IRemotingContext cx, long oid) { _cx=cx; _oid=oid; }
	/// <summary>
	/// MemberwiseClone is a shallow copy, so the copy shares the same context, object id and
	/// referenced tracks list.
	/// </summary>
	protected override Eldelin_Broker_Api_MixItem_Proxy Copy() { var c=(Eldelin_Broker_Api_MixItem_Proxy)MemberwiseClone(); return c; }
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }
	DataList<TrackLite> _backing__Eldelin_Broker_Api_MixItem_tracks;
	internal void Reset() {
		this._backing__Eldelin_Broker_Api_MixItem_tracks= null;
	}
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		// For a non-initial update, every field is cleared before decoding, so a field left out of
		// the update ends up null rather than keeping its old value.
		if (!initial) { WriteBarrier(false); Reset(); }
		int fid;
		// Field ids are read as flex ints until a zero id ends the record, and props must have an
		// entry for every id that appears.
		while((fid=RemotingUtils.ReadFlexInt(r, ref pos))!=0) {
			PropertyMapping p=props[fid];
			switch(p.LocalId) {
case 1: 
this._backing__Eldelin_Broker_Api_MixItem_tracks= (DataList<TrackLite>) _cx.GetObject(r, ref pos); break;
// A field with no local slot still has its value consumed by Skip; without that, pos would point
// into the middle of a value and the next id read would be wrong.
default: p.Skip(r, ref pos); break;
			}
		}
		if (!initial) {
		}
	}
	/// <summary>
	/// No events are handled here, so any event id throws MissingEventException.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch(eid) {
		default: throw new MissingEventException("unknown event id: "+eid);
		}
	}
	DataList<TrackLite> MixItem.Tracks { get { return Read(self => self._backing__Eldelin_Broker_Api_MixItem_tracks); } }
}
public class Eldelin_Broker_Api_Mix_Proxy : SharedObject<Eldelin_Broker_Api_Mix_Proxy, RemotingThread>, IReferenceTypeProxy, Mix, MixBase {
	readonly IRemotingContext _cx; readonly long _oid;
	internal Eldelin_Broker_Api_Mix_Proxy(IRemotingContext cx, long oid) { _cx=cx; _oid=oid; }
	protected override Eldelin_Broker_Api_Mix_Proxy Copy() { var c=(Eldelin_Broker_Api_Mix_Proxy)MemberwiseClone(); return c; }
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }
	string _backing__Eldelin_Broker_Api_Mix_descriptiontype;
	PerformerMixDescription _backing__Eldelin_Broker_Api_Mix_performermixdescription;
	GenreMixDescription _backing__Eldelin_Broker_Api_Mix_genremixdescription;
	Sooid _backing__Eldelin_Broker_Api_MixBase_mixid;
	Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_MixBase_broker;
	internal void Reset() {
		this._backing__Eldelin_Broker_Api_Mix_descriptiontype= null;
		this._backing__Eldelin_Broker_Api_Mix_performermixdescription= null;
		this._backing__Eldelin_Broker_Api_Mix_genremixdescription= null;
		this._backing__Eldelin_Broker_Api_MixBase_mixid= default(Sooid);
		this._backing__Eldelin_Broker_Api_MixBase_broker= null;
	}
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		// Because Reset runs on updates, a record such as 4, a Sooid, then 0 leaves MixId set
		// while DescriptionType and both description objects become null.
		if (!initial) { WriteBarrier(false); Reset(); }
		int fid;
		while((fid=RemotingUtils.ReadFlexInt(r, ref pos))!=0) {
			PropertyMapping p=props[fid];
			switch(p.LocalId) {
case 1: 
this._backing__Eldelin_Broker_Api_Mix_descriptiontype= RemotingUtils.ReadString(r, ref pos); break;
case 2: 
this._backing__Eldelin_Broker_Api_Mix_performermixdescription= (PerformerMixDescription) _cx.GetObject(r, ref pos); break;
case 3: 
this._backing__Eldelin_Broker_Api_Mix_genremixdescription= (GenreMixDescription) _cx.GetObject(r, ref pos); break;
case 4: 
this._backing__Eldelin_Broker_Api_MixBase_mixid= RemotingUtils.ReadSooid(r, ref pos); break;
case 5: 
this._backing__Eldelin_Broker_Api_MixBase_broker= (Zalsabex.Broker.Api.Broker) _cx.GetObject(r, ref pos); break;
default: p.Skip(r, ref pos); break;
			}
		}
		if (!initial) {
			// Changed fires only for non-initial updates, and only after every field is decoded,
			// so handlers see the complete new state.
			FireEvent(Eldelin_Broker_Api_Mix_ChangedEvent, h => h(this));
		}
	}
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch(eid) {
		default: throw new MissingEventException("unknown event id: "+eid);
		}
	}
	/// <summary>
	/// The static Event serves as the key that the Changed add and remove accessors pass to
	/// AddHandler and RemoveHandler.
	/// </summary>
	static Event<Action<Zalsabex.Broker.Api.Mix>> Eldelin_Broker_Api_Mix_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Mix>>();
	event Action<Zalsabex.Broker.Api.Mix> Mix.Changed {
		add { AddHandler(Eldelin_Broker_Api_Mix_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_Mix_ChangedEvent, value); }
	}
	/// <summary>
	/// The caller's callback may be null; the remote call is still made and its result is dropped.
	/// </summary>
	void Mix.GetItems(ResultCallback<DataList<MixItem>> cb_result) {
		Post(delegate(ClientContext clientcx) {
			// Nothing is written to the stream, so method 793 is called with an empty argument
			// array.
			using (var m=new MemoryStream()) {
				_cx.CallMethod(_oid, 793, m.ToArray(), delegate(Result<byte[]> result) {
					if (result.IsSuccess) {
						// On success the reply holds a single object, decoded from offset zero
						// through the context.
						int r=0; var v=result.Value;
						var ret=(DataList<MixItem>)_cx.GetObject(v, ref r);
						// The callback runs by posting to clientcx, the client context passed in
						// by Post, not on the thread that received the reply.
						if (cb_result!=null) clientcx.Post(() => cb_result(new Result<DataList<MixItem>>(ret)));
					} else {
						// On failure a new Result is built from the failed result and passed to
						// the callback.
						if (cb_result!=null) clientcx.Post(() => cb_result(new Result<DataList<MixItem>>(result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// All getters go through Read, not direct field access, and return null or default until
	/// Populate has supplied the field.
	/// </summary>
	string Mix.DescriptionType { get { return Read(self => self._backing__Eldelin_Broker_Api_Mix_descriptiontype); } }
	PerformerMixDescription Mix.PerformerMixDescription { get { return Read(self => self._backing__Eldelin_Broker_Api_Mix_performermixdescription); } }
	GenreMixDescription Mix.GenreMixDescription { get { return Read(self => self._backing__Eldelin_Broker_Api_Mix_genremixdescription); } }
	Sooid MixBase.MixId { get { return Read(self => self._backing__Eldelin_Broker_Api_MixBase_mixid); } }
	Zalsabex.Broker.Api.Broker MixBase.Broker { get { return Read(self => self._backing__Eldelin_Broker_Api_MixBase_broker); } }
}
/// <summary>
/// Local ids here are 1 for MixId and 2 for Broker, unlike the mix proxy, where the same fields use
/// ids 4 and 5.
/// </summary>
public class Eldelin_Broker_Api_MixBase_Proxy : SharedObject<Eldelin_Broker_Api_MixBase_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.MixBase {
	readonly IRemotingContext _cx; readonly long _oid;
	internal Eldelin_Broker_Api_MixBase_Proxy(IRemotingContext cx, long oid) { _cx=cx; _oid=oid; }
	protected override Eldelin_Broker_Api_MixBase_Proxy Copy() { var c=(Eldelin_Broker_Api_MixBase_Proxy)MemberwiseClone(); return c; }
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }
	Sooid _backing__Eldelin_Broker_Api_MixBase_mixid;
	Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_MixBase_broker;
	internal void Reset() {
		this._backing__Eldelin_Broker_Api_MixBase_mixid= default(Sooid);
		this._backing__Eldelin_Broker_Api_MixBase_broker= null;
	}
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) { WriteBarrier(false); Reset(); }
		int fid;
		while((fid=RemotingUtils.ReadFlexInt(r, ref pos))!=0) {
			PropertyMapping p=props[fid];
			switch(p.LocalId) {
case 1: 
this._backing__Eldelin_Broker_Api_MixBase_mixid= RemotingUtils.ReadSooid(r, ref pos); break;
case 2: 
this._backing__Eldelin_Broker_Api_MixBase_broker= (Zalsabex.Broker.Api.Broker) _cx.GetObject(r, ref pos); break;
default: p.Skip(r, ref pos); break;
			}
		}
		if (!initial) {
		}
	}
	/// <summary>
	/// Any event id throws, since this proxy has no events.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch(eid) {
		default: throw new MissingEventException("unknown event id: "+eid);
		}
	}
	Sooid Zalsabex.Broker.Api.MixBase.MixId { get { return Read(self => self._backing__Eldelin_Broker_Api_MixBase_mixid); } }
	Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.MixBase.Broker { get { return Read(self => self._backing__Eldelin_Broker_Api_MixBase_broker); } }
}
