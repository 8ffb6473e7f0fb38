/*
 * Client-side proxies for three remote broker objects: a client-data store, a load status and a
 * network status. Each proxy keeps its remoting context and object id, fills private backing
 * fields from a byte buffer in Populate, and serves them through the base class's Read. After any
 * update other than the first fill, it raises its Changed event. The client-data proxy also sends
 * Put and Delete to the remote object as numbered method calls with string-encoded arguments, and
 * no proxy accepts a remote event id.
 */
using System;
using System.IO;
using System.Linq;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using LoadStatus = Zalsabex.Broker.Api.LoadStatus;
using ClientData = Zalsabex.Broker.Api.ClientData;


/// <summary>
/// Mirrors a remote object with one property, a string-to-string dictionary, and forwards two
/// mutating methods to it by method id.
/// </summary>
public class Eldelin_Broker_Api_ClientData_Proxy : SharedObject<Eldelin_Broker_Api_ClientData_Proxy, RemotingThread>,
	IReferenceTypeProxy, ClientData {

	private readonly IRemotingContext _cx;
	private readonly long _oid;
	/// <summary>
	/// Stays null until Populate meets local id 1, and returns to null on each Reset.
	/// </summary>
	private DataDictionary<string,string> _backing__Eldelin_Broker_Api_ClientData_data;

	internal Eldelin_Broker_Api_ClientData_Proxy(IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone is a shallow copy, so the copy shares the same dictionary reference, context
	/// and object id as the original.
	/// </summary>
	protected override Eldelin_Broker_Api_ClientData_Proxy Copy() {
		Eldelin_Broker_Api_ClientData_Proxy r = (Eldelin_Broker_Api_ClientData_Proxy) MemberwiseClone();
		return r;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	/// <summary>
	/// Clearing before a non-initial Populate means a property missing from the update ends up null
	/// instead of keeping its old value.
	/// </summary>
	internal void Reset() {
		_backing__Eldelin_Broker_Api_ClientData_data = null;
	}

	/// <summary>
	/// props is indexed by the property id read from the buffer and maps it to this type's local
	/// id; initial is true for the first fill, which skips the reset and raises no event.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			// Runs before any backing field is cleared or overwritten during an update.
			WriteBarrier(false);
			Reset();
		}

		int pid;
		// The buffer holds a property id as a flex int followed by that property's value, repeated
		// until an id of 0. For example, id 1, then a dictionary object, then 0 sets the
		// dictionary and leaves the loop.
		while((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {

			// pid is used directly as an array index, so every nonzero id in the buffer must fall
			// within props.
			PropertyMapping p = props[pid];

			switch(p.LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_ClientData_data = (DataDictionary<string,string>) _cx.GetObject(r, ref pos);
					break;

				default:
					// Skip moves pos past a value this proxy does not store, so the next property
					// id is read from the right offset.
					p.Skip(r, ref pos);
					break;
				}
			}
		// The event fires only after the whole buffer is applied, so handlers see every property
		// of this update at once.
		if (!initial) {
			FireEvent<Action<ClientData>>(Eldelin_Broker_Api_ClientData_ChangedEvent, h => h((ClientData) this));
		}

	}

	/// <summary>
	/// No event ids are handled here, so any incoming event throws MissingEventException.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch(eid) {
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}

	event Action<ClientData> ClientData.Changed {
		// Handlers are registered with the base class under the static event key declared at the
		// end of the class.
		add { AddHandler(Eldelin_Broker_Api_ClientData_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_ClientData_ChangedEvent, value); }
	}

	/// <summary>
	/// The write is handed to Post as a callback. Inside it, key and then value are serialized in
	/// that order and sent as method id 1 to the remote object named by _oid.
	/// </summary>
	void ClientData.Put(string key, string value) {
		Eldelin_Broker_Api_ClientData_Proxy.Post((ClientContext clientcx) => {
			using(MemoryStream os = new MemoryStream()) {
				RemotingUtils.WriteString(key, os);
				RemotingUtils.WriteString(value, os);
				_cx.CallMethod(_oid, 1, os.ToArray());
			}
			
		});
	}

	/// <summary>
	/// Same pattern as Put, but only the key is serialized, and it is sent as method id 2.
	/// </summary>
	void ClientData.Delete(string key) {
		Eldelin_Broker_Api_ClientData_Proxy.Post((ClientContext clientcx) => {
			using(MemoryStream os = new MemoryStream()) {
				RemotingUtils.WriteString(key, os);
				_cx.CallMethod(_oid, 2, os.ToArray());
			}
			
		});
	}

	DataDictionary<string,string> ClientData.Data {
		// Reads the backing field through the base class's Read with a selector over the instance
		// rather than returning the field directly.
		get { return Read<DataDictionary<string,string>>(self => self._backing__Eldelin_Broker_Api_ClientData_data); }
	}

	private static Event<Action<ClientData>> Eldelin_Broker_Api_ClientData_ChangedEvent = new Event<Action<ClientData>>();

}
/// <summary>
/// Mirrors a remote load status with twelve properties, mapped to local ids 1 through 12 in
/// Populate: ten booleans, one enum and one object reference.
/// </summary>
public class Eldelin_Broker_Api_LoadStatus_Proxy : SharedObject<Eldelin_Broker_Api_LoadStatus_Proxy, RemotingThread>,
	IReferenceTypeProxy, LoadStatus {

	private readonly IRemotingContext _cx;
	private readonly long _oid;
	private bool _backing__Eldelin_Broker_Api_LoadStatus_isstartup;
	private bool _backing__Eldelin_Broker_Api_LoadStatus_istransportloading;
	private bool _backing__Eldelin_Broker_Api_LoadStatus_islibraryloading;
	private bool _backing__Eldelin_Broker_Api_LoadStatus_islibrarycleaningdatabase;
	private bool _backing__Eldelin_Broker_Api_LoadStatus_islibraryupgradingdatabase;
	private bool _backing__Eldelin_Broker_Api_LoadStatus_islibraryloadfailed;
	private bool _backing__Eldelin_Broker_Api_LoadStatus_islibraryloadincompatible;
	private bool _backing__Eldelin_Broker_Api_LoadStatus_isbackupinprogress;
	private bool _backing__Eldelin_Broker_Api_LoadStatus_isdatabasecorrupt;
	/// <summary>
	/// Sent as an integer and cast to the enum in Populate under local id 10.
	/// </summary>
	private LibraryLoadIncompatibleReason _backing__Eldelin_Broker_Api_LoadStatus_libraryloadincompatiblereason;
	private bool _backing__Eldelin_Broker_Api_LoadStatus_isdatabasestorageunavailable;
	/// <summary>
	/// A remoted object reference resolved through the context under local id 12, and the only
	/// field Reset sets to null rather than false or the enum default.
	/// </summary>
	private SqliteMigrationOffer _backing__Eldelin_Broker_Api_LoadStatus_sqlitemigrationoffer;

	internal Eldelin_Broker_Api_LoadStatus_Proxy(IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_LoadStatus_Proxy Copy() {
		Eldelin_Broker_Api_LoadStatus_Proxy r = (Eldelin_Broker_Api_LoadStatus_Proxy) MemberwiseClone();
		return r;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	/// <summary>
	/// Returns every field to its default so that a non-initial Populate leaves properties absent
	/// from the buffer at false, the enum default or null.
	/// </summary>
	internal void Reset() {
		_backing__Eldelin_Broker_Api_LoadStatus_isstartup = default(bool);
		_backing__Eldelin_Broker_Api_LoadStatus_istransportloading = default(bool);
		_backing__Eldelin_Broker_Api_LoadStatus_islibraryloading = default(bool);
		_backing__Eldelin_Broker_Api_LoadStatus_islibrarycleaningdatabase = default(bool);
		_backing__Eldelin_Broker_Api_LoadStatus_islibraryupgradingdatabase = default(bool);
		_backing__Eldelin_Broker_Api_LoadStatus_islibraryloadfailed = default(bool);
		_backing__Eldelin_Broker_Api_LoadStatus_islibraryloadincompatible = default(bool);
		_backing__Eldelin_Broker_Api_LoadStatus_isbackupinprogress = default(bool);
		_backing__Eldelin_Broker_Api_LoadStatus_isdatabasecorrupt = default(bool);
		_backing__Eldelin_Broker_Api_LoadStatus_libraryloadincompatiblereason = default(LibraryLoadIncompatibleReason);
		_backing__Eldelin_Broker_Api_LoadStatus_isdatabasestorageunavailable = default(bool);
		_backing__Eldelin_Broker_Api_LoadStatus_sqlitemigrationoffer = null;
	}

	/// <summary>
	/// Uses the same id-prefixed, zero-terminated format as the client-data proxy, with one case
	/// per local id.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}

		int pid;
		while((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {

			PropertyMapping p = props[pid];

			switch(p.LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_LoadStatus_isstartup = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_LoadStatus_istransportloading = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_LoadStatus_islibraryloading = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 4:
					_backing__Eldelin_Broker_Api_LoadStatus_islibrarycleaningdatabase = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 5:
					_backing__Eldelin_Broker_Api_LoadStatus_islibraryupgradingdatabase = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 6:
					_backing__Eldelin_Broker_Api_LoadStatus_islibraryloadfailed = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 7:
					_backing__Eldelin_Broker_Api_LoadStatus_islibraryloadincompatible = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 8:
					_backing__Eldelin_Broker_Api_LoadStatus_isbackupinprogress = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 9:
					_backing__Eldelin_Broker_Api_LoadStatus_isdatabasecorrupt = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 10:
					// The integer is cast without a range check, so a value outside the enum's
					// named members is stored as is.
					_backing__Eldelin_Broker_Api_LoadStatus_libraryloadincompatiblereason = (LibraryLoadIncompatibleReason)RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 11:
					_backing__Eldelin_Broker_Api_LoadStatus_isdatabasestorageunavailable = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 12:
					// GetObject reads the reference from the buffer and advances pos; the result
					// is cast to SqliteMigrationOffer.
					_backing__Eldelin_Broker_Api_LoadStatus_sqlitemigrationoffer = (SqliteMigrationOffer)_cx.GetObject(r, ref pos);
					break;

				default:
					p.Skip(r, ref pos);
					break;
				}
			}
		if (!initial) {
			FireEvent<Action<LoadStatus>>(Eldelin_Broker_Api_LoadStatus_ChangedEvent, h => h((LoadStatus) this));
		}

	}

	/// <summary>
	/// This type declares no remote events, so every id throws.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch(eid) {
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}

	event Action<LoadStatus> LoadStatus.Changed {
		add { AddHandler(Eldelin_Broker_Api_LoadStatus_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_LoadStatus_ChangedEvent, value); }
	}

	/// <summary>
	/// Each getter below reads one backing field through Read, the same way as the client-data Data
	/// property.
	/// </summary>
	bool LoadStatus.IsStartup {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_LoadStatus_isstartup); }
	}

	bool LoadStatus.IsTransportLoading {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_LoadStatus_istransportloading); }
	}

	bool LoadStatus.IsLibraryLoading {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_LoadStatus_islibraryloading); }
	}

	bool LoadStatus.IsLibraryCleaningDatabase {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_LoadStatus_islibrarycleaningdatabase); }
	}

	bool LoadStatus.IsLibraryUpgradingDatabase {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_LoadStatus_islibraryupgradingdatabase); }
	}

	bool LoadStatus.IsLibraryLoadFailed {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_LoadStatus_islibraryloadfailed); }
	}

	bool LoadStatus.IsLibraryLoadIncompatible {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_LoadStatus_islibraryloadincompatible); }
	}

	bool LoadStatus.IsBackupInProgress {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_LoadStatus_isbackupinprogress); }
	}

	bool LoadStatus.IsDatabaseCorrupt {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_LoadStatus_isdatabasecorrupt); }
	}

	LibraryLoadIncompatibleReason LoadStatus.LibraryLoadIncompatibleReason {
		get { return Read<LibraryLoadIncompatibleReason>(self => self._backing__Eldelin_Broker_Api_LoadStatus_libraryloadincompatiblereason); }
	}

	bool LoadStatus.IsDatabaseStorageUnavailable {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_LoadStatus_isdatabasestorageunavailable); }
	}

	SqliteMigrationOffer LoadStatus.SqliteMigrationOffer {
		get { return Read<SqliteMigrationOffer>(self => self._backing__Eldelin_Broker_Api_LoadStatus_sqlitemigrationoffer); }
	}

	/// <summary>
	/// Shared by all LoadStatus proxies as the key for Changed handlers and for FireEvent in
	/// Populate.
	/// </summary>
	private static Event<Action<LoadStatus>> Eldelin_Broker_Api_LoadStatus_ChangedEvent = new Event<Action<LoadStatus>>();

}
/// <summary>
/// Mirrors a remote network status holding a single boolean under local id 1.
/// </summary>
public class Eldelin_Broker_Api_NetworkStatus_Proxy : SharedObject<Eldelin_Broker_Api_NetworkStatus_Proxy, RemotingThread>,
	IReferenceTypeProxy, NetworkStatus {

	private readonly IRemotingContext _cx;
	private readonly long _oid;
	private bool _backing__Eldelin_Broker_Api_NetworkStatus_isinternetconnected;

	internal Eldelin_Broker_Api_NetworkStatus_Proxy(IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}

	protected override Eldelin_Broker_Api_NetworkStatus_Proxy Copy() {
		Eldelin_Broker_Api_NetworkStatus_Proxy r = (Eldelin_Broker_Api_NetworkStatus_Proxy) MemberwiseClone();
		return r;
	}

	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	internal void Reset() {
		_backing__Eldelin_Broker_Api_NetworkStatus_isinternetconnected = default(bool);
	}

	/// <summary>
	/// Same decoding loop as the other proxies. An update without id 1 resets the flag to false,
	/// because Reset runs first.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}

		int pid;
		while((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {

			PropertyMapping p = props[pid];

			switch(p.LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_NetworkStatus_isinternetconnected = RemotingUtils.ReadBoolean(r, ref pos);
					break;

				default:
					p.Skip(r, ref pos);
					break;
				}
			}
		if (!initial) {
			FireEvent<Action<NetworkStatus>>(Eldelin_Broker_Api_NetworkStatus_ChangedEvent, h => h((NetworkStatus) this));
		}

	}

	/// <summary>
	/// Always throws, since no event ids are defined for this type.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch(eid) {
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}

	event Action<NetworkStatus> NetworkStatus.Changed {
		add { AddHandler(Eldelin_Broker_Api_NetworkStatus_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_NetworkStatus_ChangedEvent, value); }
	}

	/// <summary>
	/// Returns false until a Populate call has supplied local id 1.
	/// </summary>
	bool NetworkStatus.IsInternetConnected {
		get { return Read<bool>(self => self._backing__Eldelin_Broker_Api_NetworkStatus_isinternetconnected); }
	}

	/// <summary>
	/// Static key used for both handler registration and FireEvent in this class.
	/// </summary>
	private static Event<Action<NetworkStatus>> Eldelin_Broker_Api_NetworkStatus_ChangedEvent = new Event<Action<NetworkStatus>>();

}
