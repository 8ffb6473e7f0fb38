/*
 * Client-side proxies for two remote broker objects, each addressed by a remoting context and an
 * object id. Each interface method runs on the proxy's own thread through Post. There it writes
 * its arguments into a memory stream and calls CallMethod with a fixed method number. Any reply is
 * decoded and handed to the caller's callback, which is posted back on the client context.
 * Populate applies property streams pushed from the remote side, and NotifyEvent turns remote
 * event ids into local events.
 */
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using System.Linq;
using ClientContext = Eldelin.Concurrency.ClientContext;
/// <summary>
/// Proxy for the import interface. It maps no properties and no events, so Populate skips every
/// value and NotifyEvent throws for any id.
/// </summary>
public class Eldelin_Broker_Api_RemoteImport_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_RemoteImport_Proxy,RemotingThread>,IReferenceTypeProxy, Zalsabex.Broker.Api.RemoteImport {
	readonly IRemotingContext _cx;
	readonly long _oid;
	internal Eldelin_Broker_Api_RemoteImport_Proxy(IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}
	/// <summary>
	/// The clone is a shallow copy, so it points at the same remoting context and object id.
	/// </summary>
	protected override Eldelin_Broker_Api_RemoteImport_Proxy Copy() {
		var r = (Eldelin_Broker_Api_RemoteImport_Proxy) MemberwiseClone();
		return r;
	}
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; }}
	long IReferenceTypeProxy.ObjectId { get { return _oid; }}
	internal void Reset() {
	}
	/// <summary>
	/// The stream is a series of flex-int keys, each followed by a value, and a key of 0 ends it.
	/// Each key indexes props, and that mapping's LocalId picks the field. On a later update,
	/// WriteBarrier and Reset run before any reading. Values this proxy does not handle still go
	/// through pm.Skip, so pos stays aligned with the next key.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			WriteBarrier();
			Reset();
		}
		int key;
		while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var pm = props[key];
			switch(pm.LocalId) {
			default: pm.Skip(r, ref pos); break;
			}
		}
	}
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch(eid) {
		default: throw new MissingEventException("unknown event id: "+eid.ToString());
		}
	}
	/// <summary>
	/// Sends the location guid as method 17. On success it reads one Guid from the reply, starting
	/// at offset 0. On failure it passes the failed result along. If cb_result is null, the outcome
	/// is dropped.
	/// </summary>
	void Zalsabex.Broker.Api.RemoteImport.Begin(Guid location_id, Base.ResultCallback<Guid> cb_result) {
		Post(clientcx => {
			using (var ms = new MemoryStream()) {
				RemotingUtils.WriteGuid(location_id, ms);
				_cx.CallMethod(_oid, 17, ms.ToArray(), result => {
					if (result.IsSuccess) {
						int pos = 0; var r = result.Value;
						var ret = RemotingUtils.ReadGuid(r, ref pos);
						// The callback goes through clientcx.Post, so it runs on the caller's
						// context rather than inside the remoting completion.
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Guid>(ret)));
					} else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Guid>(result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// AddFile and Cancel use the CallMethod overload without a result handler, so nothing is
	/// reported back to the caller.
	/// </summary>
	void Zalsabex.Broker.Api.RemoteImport.AddFile(Guid transaction_id, byte[] serialized_storage_mediafile) {
		Post(clientcx => {
		using (var ms = new MemoryStream()) {
			RemotingUtils.WriteGuid(transaction_id, ms);
			// Arguments are written as the guid first and then the byte array.
			RemotingUtils.WriteByteArray(serialized_storage_mediafile, ms);
			_cx.CallMethod(_oid, 18, ms.ToArray());
		}});
	}
	void Zalsabex.Broker.Api.RemoteImport.Commit(Guid transaction_id, Base.ResultCallback cb_result) {
		Post(clientcx => {
		using (var ms = new MemoryStream()) {
			RemotingUtils.WriteGuid(transaction_id, ms);
			_cx.CallMethod(_oid, 19, ms.ToArray(), result => {
				// Commit returns no value, so success and failure both reach the callback as a
				// plain Base.Result built from the reply.
				if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
			});
		}});
	}
	void Zalsabex.Broker.Api.RemoteImport.Cancel(Guid transaction_id) {
		Post(clientcx => {
		using (var ms = new MemoryStream()) {
			RemotingUtils.WriteGuid(transaction_id, ms);
			_cx.CallMethod(_oid, 20, ms.ToArray());
		}});
	}
}
/// <summary>
/// Proxy for the settings interface. It caches one property, the settings JSON, as pushed by the
/// remote side.
/// </summary>
public class Eldelin_Broker_Api_ZalsabexApiSettings_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ZalsabexApiSettings_Proxy,RemotingThread>,IReferenceTypeProxy, Zalsabex.Broker.Api.ZalsabexApiSettings {
	readonly IRemotingContext _cx;
	readonly long _oid;
	string _backing__Eldelin_Broker_Api_ZalsabexApiSettings_settingsjson;
	internal Eldelin_Broker_Api_ZalsabexApiSettings_Proxy(IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}
	protected override Eldelin_Broker_Api_ZalsabexApiSettings_Proxy Copy() {
		var r = (Eldelin_Broker_Api_ZalsabexApiSettings_Proxy) MemberwiseClone();
		return r;
	}
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; }}
	long IReferenceTypeProxy.ObjectId { get { return _oid; }}
	internal void Reset() {
		// Clears the cached JSON so that an update which omits the property leaves it null.
		_backing__Eldelin_Broker_Api_ZalsabexApiSettings_settingsjson = null;
	}
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			WriteBarrier();
			Reset();
		}
		int key;
		while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var pm = props[key];
			switch(pm.LocalId) {
			// LocalId 1 carries the settings JSON string.
			case 1: {
				_backing__Eldelin_Broker_Api_ZalsabexApiSettings_settingsjson = RemotingUtils.ReadString(r, ref pos);
				break;
			}
			default: pm.Skip(r, ref pos); break;
			}
		}
		// Changed fires only for updates, not for the first population, and only after the whole
		// stream has been read.
		if (!initial) {
			FireEvent(Eldelin_Broker_Api_ZalsabexApiSettings_ChangedEvent, h => h(this));
		}
	}
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch(eid) {
		// Remote event 9 raises Invalidated with this proxy as its argument.
		case 9: {
			FireEvent(Eldelin_Broker_Api_ZalsabexApiSettings_InvalidatedEvent, h => h(this));
			break;
		}
		default: throw new MissingEventException("unknown event id: "+eid.ToString());
		}
	}
	event Action<Zalsabex.Broker.Api.ZalsabexApiSettings> Zalsabex.Broker.Api.ZalsabexApiSettings.Changed {
		add { AddHandler(Eldelin_Broker_Api_ZalsabexApiSettings_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_ZalsabexApiSettings_ChangedEvent, value); }
	}
	event Action<Zalsabex.Broker.Api.ZalsabexApiSettings> Zalsabex.Broker.Api.ZalsabexApiSettings.Invalidated {
		add { AddHandler(Eldelin_Broker_Api_ZalsabexApiSettings_InvalidatedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_ZalsabexApiSettings_InvalidatedEvent, value); }
	}
	void Zalsabex.Broker.Api.ZalsabexApiSettings.SaveSettings(string settings_json, bool is_dry_run, Base.ResultCallback<Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult> cb_result) {
		Post(clientcx => {
			using (var ms = new MemoryStream()) {
				RemotingUtils.WriteString(settings_json, ms);
				RemotingUtils.WriteBoolean(is_dry_run, ms);
				_cx.CallMethod(_oid, 14, ms.ToArray(), result => {
					if (result.IsSuccess) {
						int pos = 0; var r = result.Value;
						// The reply holds an object reference, which _cx.GetObject resolves and
						// which is then cast to the save result type.
						var ret = (Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult)_cx.GetObject(r, ref pos);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult>(ret)));
					} else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult>(result)));
					}
				});
			}
		});
	}
	void Zalsabex.Broker.Api.ZalsabexApiSettings.ButtonPress(string buttonid, string settings_json, Base.ResultCallback<Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult> cb_result) {
		Post(clientcx => {
			using (var ms = new MemoryStream()) {
				RemotingUtils.WriteString(buttonid, ms);
				RemotingUtils.WriteString(settings_json, ms);
				_cx.CallMethod(_oid, 15, ms.ToArray(), result => {
					if (result.IsSuccess) {
						int pos = 0; var r = result.Value;
						var ret = (Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)_cx.GetObject(r, ref pos);
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult>(ret)));
					} else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult>(result)));
					}
				});
			}
		});
	}
	/// <summary>
	/// Method 16 is sent with an empty argument buffer.
	/// </summary>
	void Zalsabex.Broker.Api.ZalsabexApiSettings.Destroy() {
		Post(clientcx => {
		using (var ms = new MemoryStream()) {
			_cx.CallMethod(_oid, 16, ms.ToArray());
		}});
	}
	/// <summary>
	/// Returns the cached value through Read and makes no remote call.
	/// </summary>
	string Zalsabex.Broker.Api.ZalsabexApiSettings.SettingsJson { get { return Read(self => self._backing__Eldelin_Broker_Api_ZalsabexApiSettings_settingsjson); }}
	/// <summary>
	/// Static Event instances are the keys for AddHandler, RemoveHandler and FireEvent, and all
	/// instances share one key per event.
	/// </summary>
	static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.ZalsabexApiSettings>> Eldelin_Broker_Api_ZalsabexApiSettings_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.ZalsabexApiSettings>>();
	static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.ZalsabexApiSettings>> Eldelin_Broker_Api_ZalsabexApiSettings_InvalidatedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.ZalsabexApiSettings>>();
}
