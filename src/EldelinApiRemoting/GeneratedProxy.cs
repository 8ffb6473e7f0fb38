using System;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_FileBrowser_Proxy :
	SharedObject<Eldelin_Broker_Api_FileBrowser_Proxy, RemotingThread>,
	IReferenceTypeProxy, FileBrowser
{
	readonly IRemotingContext _cx;
	readonly long _oid;
	/// <summary>
	/// Cached value of the CIFSWatcher property, filled by Populate and cleared by Reset.
	/// </summary>
	Zalsabex.Broker.Api.CIFSWatcher _backing__Eldelin_Broker_Api_FileBrowser_cifswatcher;
	internal Eldelin_Broker_Api_FileBrowser_Proxy(IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_FileBrowser_Proxy Copy() {
		// MemberwiseClone copies fields shallowly, so the copy shares _cx and the cached
		// referenced objects with the source.
		Eldelin_Broker_Api_FileBrowser_Proxy copy = (Eldelin_Broker_Api_FileBrowser_Proxy)this.MemberwiseClone();
		return(copy);
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get {
			return _cx;
		}
	}
	
	long IReferenceTypeProxy.ObjectId {
		get {
			return _oid;
		}
	}
	
	/// <summary>
	/// Clears the cache, so a later Populate that omits the property leaves it null rather than
	/// holding the old value.
	/// </summary>
	internal void Reset() {
		_backing__Eldelin_Broker_Api_FileBrowser_cifswatcher = null;
	}
	
	/// <summary>
	/// Reads flex-encoded ids from r starting at pos, each followed by its value, and stops at an
	/// id of 0; pos ends just past everything read. Each id indexes props, and that mapping's
	/// LocalId picks the field to set. When initial is false, WriteBarrier(false) and Reset run
	/// before any field is written.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}
		int flexId;
		// A zero id ends the list, so props[0] is never looked up; an id at or beyond props.Length
		// throws IndexOutOfRangeException.
		while ((flexId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping mprop = props[flexId];
			switch (mprop.LocalId) {
			case 1: _backing__Eldelin_Broker_Api_FileBrowser_cifswatcher = (Zalsabex.Broker.Api.CIFSWatcher)_cx.GetObject (r, ref pos); break;
			// Entries this proxy does not store are skipped by their mapping, which keeps pos
			// aligned with the next id.
			default: mprop.Skip(r, ref pos); break;
			}
		}
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch (eid) {
		// No event ids are handled for this type, so every call throws.
		default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

	#region FileBrowser

	void FileBrowser.GetDrives(GetDrivesOptions options, Base.ResultCallback<Zalsabex.Broker.Api.Drives> cb_result) {
		// The request is sent from inside the posted work item. The reply handler decodes Drives
		// from the start of the reply and reposts the outcome to clientcx. A failure is passed on
		// as a failed Result, and a null cb_result drops the outcome.
		Post((ClientContext clientcx) => {
			using (var mem = new System.IO.MemoryStream()) {
				_cx.PutObject(options, mem, false);
				_cx.CallMethod(_oid, 1110, mem.ToArray(), new ResultCallback<byte[]>((Base.Result<byte[]> result) => {
					if (result.IsSuccess) {
						int pos = 0;
						byte[] r = result.Value;
						Zalsabex.Broker.Api.Drives ret = (Zalsabex.Broker.Api.Drives)_cx.GetObject (r, ref pos);
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Drives> (ret)));
					} else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Drives>(result)));
					}
				}));
			}
		});
	}
	
	void FileBrowser.AddShareDrive(CIFSConfig config, Base.ResultCallback<Zalsabex.Broker.Api.Drive> cb_result) {
		Post((ClientContext clientcx) => {
			using (var mem = new System.IO.MemoryStream()) {
				_cx.PutObject(config, mem, false);
				// Same flow as GetDrives, with a Drive decoded from the reply.
				_cx.CallMethod(_oid, 1111, mem.ToArray(), new ResultCallback<byte[]>((Base.Result<byte[]> result) => {
					if (result.IsSuccess) {
						int pos = 0;
						byte[] r = result.Value;
						Zalsabex.Broker.Api.Drive ret = (Zalsabex.Broker.Api.Drive)_cx.GetObject (r, ref pos);
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Drive> (ret)));
					} else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Drive>(result)));
					}
				}));
			}
		});
	}
	
	void FileBrowser.RemoveShareDrive(Drive share) {
		Post((ClientContext clientcx) => {
			using (var mem = new System.IO.MemoryStream()) {
				_cx.PutObject(share, mem, false);
				// No callback is given, so the caller receives neither a result nor an error for
				// this call.
				_cx.CallMethod(_oid, 1112, mem.ToArray());
			}
		});
	}
	
	public Zalsabex.Broker.Api.CIFSWatcher CIFSWatcher {
		get {
			return Read(self => self._backing__Eldelin_Broker_Api_FileBrowser_cifswatcher);
		}
	}
	#endregion
}

public class Eldelin_Broker_Api_OauthTransactionFinisher_Proxy :
	SharedObject<Eldelin_Broker_Api_OauthTransactionFinisher_Proxy, RemotingThread>,
	IReferenceTypeProxy, OauthTransactionFinisher
{
	readonly IRemotingContext _cx;
	readonly long _oid;
	string _backing__Eldelin_Broker_Api_OauthTransactionFinisher_loginurl;
	string _backing__Eldelin_Broker_Api_OauthTransactionFinisher_createurl;
	internal Eldelin_Broker_Api_OauthTransactionFinisher_Proxy(IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_OauthTransactionFinisher_Proxy Copy() {
		Eldelin_Broker_Api_OauthTransactionFinisher_Proxy copy = (Eldelin_Broker_Api_OauthTransactionFinisher_Proxy)this.MemberwiseClone();
		return(copy);
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get {
			return _cx;
		}
	}
	
	long IReferenceTypeProxy.ObjectId {
		get {
			return _oid;
		}
	}
	
	internal void Reset() {
		_backing__Eldelin_Broker_Api_OauthTransactionFinisher_loginurl = null;
		_backing__Eldelin_Broker_Api_OauthTransactionFinisher_createurl = null;
	}
	
	/// <summary>
	/// Same stream layout as the FileBrowser Populate; local ids 1 and 2 fill the two URL strings.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}
		int flexId;
		while ((flexId = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping mprop = props[flexId];
			switch (mprop.LocalId) {
			case 1: _backing__Eldelin_Broker_Api_OauthTransactionFinisher_loginurl = RemotingUtils.ReadString(r, ref pos); break;
			case 2: _backing__Eldelin_Broker_Api_OauthTransactionFinisher_createurl = RemotingUtils.ReadString(r, ref pos); break;
			default: mprop.Skip(r, ref pos); break;
			}
		}
	}

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch (eid) {
		// Event 193 carries one string, which is read from r and passed, together with this proxy,
		// to the Done handlers.
		case 193: {
				string arg1 = RemotingUtils.ReadString(r, ref pos);
				FireEvent(Eldelin_Broker_Api_OauthTransactionFinisher_DoneEvent, (h) => {
					h((OauthTransactionFinisher)this, arg1);
				});
			} break;
		default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

	#region OauthTransactionFinisher
	
	/// <summary>
	/// Static, so one event key is shared by all proxies of this type; handlers are added and
	/// removed through the instance's AddHandler and RemoveHandler.
	/// </summary>
	private static Eldelin.Concurrency.Event<Action<OauthTransactionFinisher, string>> Eldelin_Broker_Api_OauthTransactionFinisher_DoneEvent =
		new Eldelin.Concurrency.Event<Action<OauthTransactionFinisher, string>>();
	event Action<OauthTransactionFinisher, string> OauthTransactionFinisher.Done {
		add { AddHandler(Eldelin_Broker_Api_OauthTransactionFinisher_DoneEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_OauthTransactionFinisher_DoneEvent, value); }
	}
	
	string OauthTransactionFinisher.LoginUrl {
		get {
			return Read(self => self._backing__Eldelin_Broker_Api_OauthTransactionFinisher_loginurl);
		}
	}

	string OauthTransactionFinisher.CreateUrl {
		get {
			return Read(self => self._backing__Eldelin_Broker_Api_OauthTransactionFinisher_createurl);
		}
	}
	#endregion
}
