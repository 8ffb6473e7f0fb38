/*
 * Client-side proxy for a remote element that holds a selection flag and a WorkLite data object,
 * identified by its remoting context and object id. The remoting layer fills the two cached fields
 * from a byte buffer through Populate, and the interface properties return them through Read.
 * Every Populate call after the first clears the old values and then raises Changed. No remote
 * events are handled.
 */
using System;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___Proxy:SharedObject<Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___Proxy,RemotingThread>,IReferenceTypeProxy,Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite> {
	readonly IRemotingContext _cx;
	readonly long _oid;
	bool _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___isselected;Zalsabex.Broker.Api.WorkLite _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___data;
	/// <summary>
	/// Static, so there is one event key for this proxy type; the Changed accessors add and remove
	/// handlers through it.
	/// </summary>
	static Event<Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>> Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___ChangedEvent= new Event<Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>>();

	internal Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___Proxy(IRemotingContext cx, Int64 oid) {
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone is shallow, so the copy shares the context, id and the same WorkLite
	/// reference.
	/// </summary>
	protected override Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___Proxy Copy() {
		var h = (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___Proxy)MemberwiseClone();
		return h;
	}

	IRemotingContext IReferenceTypeProxy.Context {get {return _cx;}}

	Int64 IReferenceTypeProxy.ObjectId {get {return _oid;}}

	internal void Reset() {
		_backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___isselected=false;_backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___data=null;
	}

	/// <summary>
	/// For updates, Reset runs first, so any property the buffer leaves out ends as false or null.
	/// Example: codes 3 then 0, with props[3].LocalId of 2, read one object into data and stop.
	/// </summary>
	internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref Int32 pos) {
		if (!initial) {
			WriteBarrier();
			Reset();
		}

		int code;
		// A zero code ends the record list, so props[0] is never looked up here.
		while ((code=RemotingUtils.ReadFlexInt(r,ref pos))!=0) {
			var p=props[code];
			switch (p.LocalId) {
			case 1:
				_backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___isselected=RemotingUtils.ReadBoolean(r,ref pos);break;case 2:
				_backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___data=(Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r,ref pos);break;
			default:
				// Skipping moves pos past values with no local field, keeping later records
				// aligned.
				p.Skip(r,ref pos);
				break;
			}
		}
		
		// Fires only after the whole update, so handlers see every new value.
		if (!initial) {FireEvent(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___ChangedEvent,h =>h(this));}
	}

	/// <summary>
	/// No event ids are defined, so every id throws.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(Int32 eid,byte[] r,ref Int32 pos) {
		switch (eid) {
		default:
			throw new MissingEventException("unknown event id: "+eid);
		}
	}

	event Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>> Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>.Changed {
		add {AddHandler(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___ChangedEvent,value);}
		remove {RemoveHandler(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___ChangedEvent,value);}
	}


	bool Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>.IsSelected {
		get {return Read(self=>self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___isselected);}
	}

	Zalsabex.Broker.Api.WorkLite Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>.Data {
		get {return Read(self=>self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_WorkLite___data);}
	}
}
