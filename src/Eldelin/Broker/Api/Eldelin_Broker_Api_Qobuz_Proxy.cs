/*
 * Client-side proxy for one remote object, identified by a remoting context and an object id. It
 * keeps a local copy of five remote properties. Populate fills that copy from a byte stream of
 * numbered property records, and the explicit Qobuz getters read it through the shared-object base
 * class. Each update after the first clears the copy, refills it and raises Changed. Every remote
 * operation Posts a closure that writes the arguments into a MemoryStream, sends them with
 * CallMethod under a fixed method id (1033 to 1065 in declaration order) plus this object's id,
 * decodes the reply, and queues the caller's callback through the context the closure received.
 */
using System;
using Base;
using System.CodeDom.Compiler;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

#pragma warning disable 1591

namespace Eldelin.Broker.Api {
/// <summary>
/// Implements Qobuz and IReferenceTypeProxy explicitly, so every member here is reachable only
/// through an interface reference. The SharedObject base, parameterised with this class and
/// RemotingThread, supplies Read, Post, WriteBarrier, FireEvent, AddHandler and RemoveHandler,
/// which the members below rely on.
/// </summary>
public class Eldelin_Broker_Api_Qobuz_Proxy: SharedObject<Eldelin_Broker_Api_Qobuz_Proxy,Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Qobuz {
	/// <summary>
	/// Remoting context used for every outgoing CallMethod and for resolving object references
	/// found in property streams and replies; assigned once in the constructor.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	/// <summary>
	/// Id of the remote object, passed as the first argument of every CallMethod so the call is
	/// addressed to this object and not to another proxy's.
	/// </summary>
	private readonly long _oid;
	// Remote property: loginstatus
	private LoginStatus _backing__Eldelin_Broker_Api_Qobuz_loginstatus;
	// Remote property: username
	private string _backing__Eldelin_Broker_Api_Qobuz_username;
	// Remote property: supportsdesiredstreamformat
	private bool _backing__Eldelin_Broker_Api_Qobuz_supportsdesiredstreamformat;
	// Remote property: availabledesiredstreamformat
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.QobuzStreamFormat> _backing__Eldelin_Broker_Api_Qobuz_availabledesiredstreamformat;
	// Remote property: desiredstreamformat
	private QobuzStreamFormat _backing__Eldelin_Broker_Api_Qobuz_desiredstreamformat;
	/// <summary>
	/// Only code in this assembly can construct the proxy. Until Populate runs, the five cached
	/// properties hold their type defaults: zero-valued enums, a null string, a null list and
	/// false.
	/// </summary>
	internal Eldelin_Broker_Api_Qobuz_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
		_cx = cx;
		_oid = oid;
	}
	/// <summary>
	/// MemberwiseClone gives the clone the same _cx, _oid and DataList reference and copies the
	/// value fields. Nothing in this class calls the override; it is there for the base class.
	/// </summary>
	protected override Eldelin_Broker_Api_Qobuz_Proxy Copy() {
		// The cast is needed because MemberwiseClone returns object.
		Eldelin_Broker_Api_Qobuz_Proxy h = (Eldelin_Broker_Api_Qobuz_Proxy)(MemberwiseClone());
		return h;
	}
	/// <summary>
	/// The context and id are exposed through IReferenceTypeProxy only, keeping them off the Qobuz
	/// surface that callers use.
	/// </summary>
	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
		get {
			return _cx;
		}
	}
	/// <summary>
	/// Returns the same id the remote calls below use, so remoting code and this proxy always agree
	/// on the target.
	/// </summary>
	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
		get {
			return _oid;
		}
	}
	// Remote property: LoginStatus
	LoginStatus Zalsabex.Broker.Api.Qobuz.LoginStatus {
		// Read hands the selector an instance chosen by the base class, so the lambda reads
		// through self rather than capturing this. All five getters follow this pattern and none
		// issues a CallMethod; they only return what Populate last stored.
		get {
			return Read(self => self._backing__Eldelin_Broker_Api_Qobuz_loginstatus);
		}
	}
	// Remote property: Username
	string Zalsabex.Broker.Api.Qobuz.Username {
		get {
			// Null until a Populate record for the username arrives, and null again after any
			// non-initial update that leaves it out, because Reset runs first.
			return Read(self => self._backing__Eldelin_Broker_Api_Qobuz_username);
		}
	}
	// Remote property: SupportsDesiredStreamFormat
	bool Zalsabex.Broker.Api.Qobuz.SupportsDesiredStreamFormat {
		get {
			// False both before the first fill and after any update that omits this property.
			return Read(self => self._backing__Eldelin_Broker_Api_Qobuz_supportsdesiredstreamformat);
		}
	}
	// Remote property: AvailableDesiredStreamFormat
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.QobuzStreamFormat> Zalsabex.Broker.Api.Qobuz.AvailableDesiredStreamFormat {
		get {
			// Holds the object reference that Populate resolved through _cx.GetObject. Nothing is
			// decoded at read time.
			return Read(self => self._backing__Eldelin_Broker_Api_Qobuz_availabledesiredstreamformat);
		}
	}
	// Remote property: DesiredStreamFormat
	QobuzStreamFormat Zalsabex.Broker.Api.Qobuz.DesiredStreamFormat {
		get {
			// Holds the raw integer from the stream cast to QobuzStreamFormat, the same encoding
			// SetDesiredStreamFormat writes.
			return Read(self => self._backing__Eldelin_Broker_Api_Qobuz_desiredstreamformat);
		}
	}
	/// <summary>
	/// Restores every cached property to its type default. Populate calls it before applying a
	/// non-initial update so that properties missing from that update do not keep stale values.
	/// </summary>
	internal void Reset() {
		// LoginStatus
		_backing__Eldelin_Broker_Api_Qobuz_loginstatus = default(LoginStatus);
		// Username
		_backing__Eldelin_Broker_Api_Qobuz_username = default(string);
		// SupportsDesiredStreamFormat
		_backing__Eldelin_Broker_Api_Qobuz_supportsdesiredstreamformat = default(bool);
		// AvailableDesiredStreamFormat
		_backing__Eldelin_Broker_Api_Qobuz_availabledesiredstreamformat = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.QobuzStreamFormat>);
		// DesiredStreamFormat
		_backing__Eldelin_Broker_Api_Qobuz_desiredstreamformat = default(QobuzStreamFormat);
	}
	/// <summary>
	/// Decodes a property stream from r starting at pos and leaves pos just past the terminating
	/// zero key, so a caller can keep reading r afterwards. Each record is a nonzero flex-int key
	/// that indexes props, followed by a value whose encoding depends on that mapping's LocalId.
	/// When initial is true the cache is filled without a reset and no event fires.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			// For updates the barrier runs first, then Reset clears all five fields. An update
			// therefore replaces the whole cache and must carry every property whose value should
			// survive.
			WriteBarrier(false);
			Reset();
		}
		// k is declared outside the loop so the while condition can assign it and test it against
		// zero in one step.
		int k;
		// Key 0 ends the record list. A section that is just 0 applies nothing, leaving the fields
		// as Reset or the constructor left them; on a non-initial call that still raises Changed.
		while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			// k indexes props directly, so props needs an entry at every key the stream can send,
			// while the switch selects on LocalId rather than on k. Example: if props[7].LocalId
			// is 3, key 7 is followed by a boolean that lands in the SupportsDesiredStreamFormat
			// field.
			PropertyMapping p = (PropertyMapping)props[k]; switch (p.LocalId) {
			case 1:
				// LoginStatus
				_backing__Eldelin_Broker_Api_Qobuz_loginstatus = (LoginStatus)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 2:
				// Username
				_backing__Eldelin_Broker_Api_Qobuz_username = RemotingUtils.ReadString(r, ref pos);
				break;
			case 3:
				// SupportsDesiredStreamFormat
				_backing__Eldelin_Broker_Api_Qobuz_supportsdesiredstreamformat = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 4:
				// AvailableDesiredStreamFormat
				_backing__Eldelin_Broker_Api_Qobuz_availabledesiredstreamformat = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.QobuzStreamFormat>)_cx.GetObject(r, ref pos);
				break;
			case 5:
				// DesiredStreamFormat
				_backing__Eldelin_Broker_Api_Qobuz_desiredstreamformat = (QobuzStreamFormat)RemotingUtils.ReadInteger(r, ref pos);
				break;
			// Records for properties this switch does not map are consumed by their own mapping's
			// Skip. This keeps pos aligned on the next key; otherwise every later key would be
			// read from the middle of a value.
			default:
				p.Skip(r, ref pos);
				break;
			}
		}
		// Changed fires only after every record is applied, so handlers see the complete new
		// state. The first fill raises nothing.
		if (!initial) {
			// Each handler receives this proxy as its argument, so one handler can serve several
			// proxies and tell them apart.
			FireEvent(Eldelin_Broker_Api_Qobuz_ChangedEvent, h => h(this));
		}
	}
	/// <summary>
	/// Static, so there is one Event object for the whole class. It is passed to AddHandler,
	/// RemoveHandler and FireEvent, which are called on the instance concerned.
	/// </summary>
	private static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.Qobuz>> Eldelin_Broker_Api_Qobuz_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.Qobuz>>();
	/// <summary>
	/// The switch has only a default branch, so every event notification for this object throws
	/// MissingEventException carrying the id. Changed, the event this class implements, is raised
	/// by Populate instead.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch (eid) {
		default:
			throw new MissingEventException("unknown event id: " + eid);
		}
	}
	/// <summary>
	/// Subscriptions go through the base handler bookkeeping; the event has no delegate field of
	/// its own.
	/// </summary>
	event Action<Zalsabex.Broker.Api.Qobuz> Zalsabex.Broker.Api.Qobuz.Changed {
		add {
			AddHandler(Eldelin_Broker_Api_Qobuz_ChangedEvent, value);
		}
		remove {
			RemoveHandler(Eldelin_Broker_Api_Qobuz_ChangedEvent, value);
		}
	}
	// RetryLogin
	void Zalsabex.Broker.Api.Qobuz.RetryLogin(ResultCallback cb_result) {
		// The whole call body runs inside Post. clientcx is the context handed to the closure, and
		// the callback is queued through clientcx.Post rather than invoked directly from the
		// CallMethod completion.
		Post(clientcx => {
		// mem.ToArray returns a new array, so the payload passed to CallMethod stays valid after
		// the using block disposes the stream.
		using (MemoryStream mem = new MemoryStream()) {
			// Method 1033 takes no arguments, so the payload is the empty array from an unwritten
			// stream.
			_cx.CallMethod(_oid, 1033, mem.ToArray(), result => {
				// The raw outcome is wrapped in a non-generic Result, since there is no return
				// value. When cb_result is null the call still goes out but its outcome is
				// dropped.
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});
		}
		});
	}
	// SetDisabled
	void Zalsabex.Broker.Api.Qobuz.SetDisabled(bool disabled, ResultCallback cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// The flag is the only argument of method 1034, written before the stream is turned
			// into the payload.
			RemotingUtils.WriteBoolean(disabled, mem);
			_cx.CallMethod(_oid, 1034, mem.ToArray(), result => {
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});
		}
		});
	}
	// Login
	void Zalsabex.Broker.Api.Qobuz.Login(string username, string password, ResultCallback cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// The payload for method 1035 is the two strings back to back, username first; the
			// order must stay username, password.
			RemotingUtils.WriteString(username, mem);
			RemotingUtils.WriteString(password, mem);
			// Success or failure reaches the caller only through cb_result, wrapped like
			// RetryLogin's.
			_cx.CallMethod(_oid, 1035, mem.ToArray(), result => {
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});
		}
		});
	}
	// ClearLogin
	void Zalsabex.Broker.Api.Qobuz.ClearLogin() {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// ClearLogin, SyncLibrary and SyncPlaylists use the CallMethod overload without a
			// completion callback, so the caller learns of neither success nor failure.
			_cx.CallMethod(_oid, 1036, mem.ToArray());
		}
		});
	}
	// SyncLibrary
	void Zalsabex.Broker.Api.Qobuz.SyncLibrary() {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// Method 1037, with no payload and no reply handling.
			_cx.CallMethod(_oid, 1037, mem.ToArray());
		}
		});
	}
	// SyncPlaylists
	void Zalsabex.Broker.Api.Qobuz.SyncPlaylists() {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// Method 1038, the same fire-and-forget shape as SyncLibrary.
			_cx.CallMethod(_oid, 1038, mem.ToArray());
		}
		});
	}
	// SetDesiredStreamFormat
	void Zalsabex.Broker.Api.Qobuz.SetDesiredStreamFormat(Zalsabex.Broker.Api.QobuzStreamFormat target, ResultCallback cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// The enum is written as its int value, the same encoding Populate reads back into
			// DesiredStreamFormat. The cached property changes only when a later property update
			// arrives, not when this call returns.
			RemotingUtils.WriteInteger((int)target, mem);
			_cx.CallMethod(_oid, 1039, mem.ToArray(), result => {
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});
		}
		});
	}
	// GetPerformer
	void Zalsabex.Broker.Api.Qobuz.GetPerformer(long performerid, Base.ResultCallback<Zalsabex.Broker.Api.Performer> cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// Method 1040 takes the performer id as a long.
			RemotingUtils.WriteLong(performerid, mem);
			_cx.CallMethod(_oid, 1040, mem.ToArray(), result => {
				// On success the reply bytes hold exactly one object reference, decoded from
				// offset 0. On failure the failed result is rewrapped into the typed Result, and
				// result.Value is never touched.
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.Performer ret;
					// ret is resolved before cb_result is null-checked, so the reference is
					// decoded even when no callback was given.
					ret = (Zalsabex.Broker.Api.Performer)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Performer>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Performer>(result)));
				}
			});
		}
		});
	}
	// GetAlbum
	void Zalsabex.Broker.Api.Qobuz.GetAlbum(long albumid, Base.ResultCallback<Zalsabex.Broker.Api.Album> cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// Same request and reply shape as GetPerformer, with method 1041 and an Album
			// reference as the result.
			RemotingUtils.WriteLong(albumid, mem);
			_cx.CallMethod(_oid, 1041, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.Album ret;
					ret = (Zalsabex.Broker.Api.Album)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Album>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Album>(result)));
				}
			});
		}
		});
	}
	// GetWork
	void Zalsabex.Broker.Api.Qobuz.GetWork(long workid, Base.ResultCallback<Zalsabex.Broker.Api.Work> cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// Same shape again, with method 1042 and a Work reference.
			RemotingUtils.WriteLong(workid, mem);
			_cx.CallMethod(_oid, 1042, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.Work ret;
					ret = (Zalsabex.Broker.Api.Work)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Work>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Work>(result)));
				}
			});
		}
		});
	}
	// GetGenres
	void Zalsabex.Broker.Api.Qobuz.GetGenres(string parentGenreId, Base.ResultCallback<IList<Zalsabex.Broker.Api.QobuzGenre>> cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// The parent genre id is the only argument and is written unchanged, whatever the
			// string holds.
			RemotingUtils.WriteString(parentGenreId, mem);
			_cx.CallMethod(_oid, 1043, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					System.Collections.Generic.IList<Zalsabex.Broker.Api.QobuzGenre> ret;
					// The reply starts with an integer that is read only to advance pos, then the
					// element count. GetPerformerMainAlbumLites and GetPlaylistTrackLites read
					// this same two-integer header before their lists, and so does GetWorkLites
					// below.
					RemotingUtils.ReadInteger(arr, ref pos);
					int retc = RemotingUtils.ReadInteger(arr, ref pos);
					// retc sizes the list up front. With retc 0 the list is empty and GetObject is
					// never called. Example: a header of any integer then 3, followed by three
					// references, yields a three-element list in wire order.
					ret = new System.Collections.Generic.List<Zalsabex.Broker.Api.QobuzGenre>(retc);
					for (int retd = 0; retd < retc; retd++) {
						Zalsabex.Broker.Api.QobuzGenre reta;
						// Each element is a separate object reference resolved by _cx, read in
						// sequence so pos walks through the reply.
						reta = (Zalsabex.Broker.Api.QobuzGenre)_cx.GetObject(arr, ref pos);
						ret.Add(reta);
					}
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.QobuzGenre>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.QobuzGenre>>(result)));
				}
			});
		}
		});
	}
	// GetWorkLites
	void Zalsabex.Broker.Api.Qobuz.GetWorkLites(IEnumerable<long> workids, Base.ResultCallback<IList<Zalsabex.Broker.Api.WorkLite>> cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// The id list is bracketed by BeginLengthPrefix and EndLengthPrefix. The marker
			// returned by the first must reach the second, so the two calls stay paired around
			// everything written for the list.
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			// Count() and the foreach each enumerate workids, so the sequence must yield the same
			// items both times for the written count to match the longs that follow. Example: ids
			// 5 and 9 write a count of 2, then 5 and 9, all inside the prefixed section.
			RemotingUtils.WriteInteger(workids.Count(), mem);
			foreach (var workidsdata in workids) {
				RemotingUtils.WriteLong(workidsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1044, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkLite> ret;
					// Reply header read the same way as in GetGenres: a skipped integer, then the
					// element count.
					RemotingUtils.ReadInteger(arr, ref pos);
					int retc = RemotingUtils.ReadInteger(arr, ref pos);
					ret = new System.Collections.Generic.List<Zalsabex.Broker.Api.WorkLite>(retc);
					for (int retd = 0; retd < retc; retd++) {
						Zalsabex.Broker.Api.WorkLite reta;
						reta = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(arr, ref pos);
						ret.Add(reta);
					}
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.WorkLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.WorkLite>>(result)));
				}
			});
		}
		});
	}
	// GetNewAlbums
	void Zalsabex.Broker.Api.Qobuz.GetNewAlbums(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// Paging arguments come first and sit outside the prefixed section: offset, then
			// count, then the genre list. Example: offset 20, count 10 and genres a and b are
			// written as 20, 10, then a prefixed section holding 2, a, b.
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			// filter_genre_ids is dereferenced inside the posted closure, so a null list fails
			// there rather than at the call. An empty list writes only a zero count.
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1045, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite> ret;
					// The page comes back as a single PartialList object reference rather than the
					// counted list that GetGenres decodes.
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
				}
			});
		}
		});
	}
	// GetStillTrendingAlbums
	void Zalsabex.Broker.Api.Qobuz.GetStillTrendingAlbums(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
		// Same wire layout as GetNewAlbums; only the method id, 1046, differs.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1046, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
				}
			});
		}
		});
	}
	// GetPressAwardsAlbums
	void Zalsabex.Broker.Api.Qobuz.GetPressAwardsAlbums(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
		// Same layout again, with method 1047.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1047, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
				}
			});
		}
		});
	}
	// GetTopAlbums
	void Zalsabex.Broker.Api.Qobuz.GetTopAlbums(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
		// Same layout, with method 1048 and an AlbumLite page as the reply.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1048, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
				}
			});
		}
		});
	}
	// GetAllEditorPickPlaylists
	void Zalsabex.Broker.Api.Qobuz.GetAllEditorPickPlaylists(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result) {
		// Same request layout as the album listings, but the reply for method 1049 is a
		// PartialList of Playlist references.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1049, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
				}
			});
		}
		});
	}
	// GetNewPlaylists
	void Zalsabex.Broker.Api.Qobuz.GetNewPlaylists(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result) {
		// Playlist page, with method 1050 and the same offset, count and prefixed genre list.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1050, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
				}
			});
		}
		});
	}
	// GetFocusPlaylists
	void Zalsabex.Broker.Api.Qobuz.GetFocusPlaylists(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result) {
		// Playlist page, with method 1051.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1051, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
				}
			});
		}
		});
	}
	// GetListeningWithPlaylists
	void Zalsabex.Broker.Api.Qobuz.GetListeningWithPlaylists(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result) {
		// Playlist page, with method 1052.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1052, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
				}
			});
		}
		});
	}
	// GetLabelStoriesPlaylists
	void Zalsabex.Broker.Api.Qobuz.GetLabelStoriesPlaylists(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result) {
		// Playlist page, with method 1053.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1053, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
				}
			});
		}
		});
	}
	// GetMoodPlaylists
	void Zalsabex.Broker.Api.Qobuz.GetMoodPlaylists(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result) {
		// Playlist page, with method 1054.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1054, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
				}
			});
		}
		});
	}
	// GetArtistPlaylists
	void Zalsabex.Broker.Api.Qobuz.GetArtistPlaylists(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result) {
		// Playlist page, with method 1055.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1055, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
				}
			});
		}
		});
	}
	// GetEventPlaylists
	void Zalsabex.Broker.Api.Qobuz.GetEventPlaylists(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result) {
		// Playlist page, with method 1056.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1056, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
				}
			});
		}
		});
	}
	// GetHiFiAudioPartnerPlaylists
	void Zalsabex.Broker.Api.Qobuz.GetHiFiAudioPartnerPlaylists(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result) {
		// Playlist page, with method 1057.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1057, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
				}
			});
		}
		});
	}
	// GetQobuzissimesAlbums
	void Zalsabex.Broker.Api.Qobuz.GetQobuzissimesAlbums(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
		// Back to an AlbumLite page, with method 1058 and the same request layout as GetNewAlbums.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1058, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
				}
			});
		}
		});
	}
	// GetIdealDiscographyAlbums
	void Zalsabex.Broker.Api.Qobuz.GetIdealDiscographyAlbums(int offset, int count, IList<string> filter_genre_ids, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
		// AlbumLite page, with method 1059.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			int mem_markerId = RemotingUtils.BeginLengthPrefix(mem);
			RemotingUtils.WriteInteger(filter_genre_ids.Count, mem);
			foreach (var filter_genre_idsdata in filter_genre_ids) {
				RemotingUtils.WriteString(filter_genre_idsdata, mem);
			}
			RemotingUtils.EndLengthPrefix(mem, mem_markerId);
			_cx.CallMethod(_oid, 1059, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
				}
			});
		}
		});
	}
	// GetMyPlaylists
	void Zalsabex.Broker.Api.Qobuz.GetMyPlaylists(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result) {
		// There is no genre filter, so the payload for method 1060 is just offset and count, with
		// no length-prefixed section.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			_cx.CallMethod(_oid, 1060, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result)));
				}
			});
		}
		});
	}
	// GetFavoriteArtists
	void Zalsabex.Broker.Api.Qobuz.GetFavoriteArtists(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>> cb_result) {
		// Offset and count only, with method 1061 and a page of PerformerLite references.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			_cx.CallMethod(_oid, 1061, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.PerformerLite>>(result)));
				}
			});
		}
		});
	}
	// GetFavoriteAlbums
	void Zalsabex.Broker.Api.Qobuz.GetFavoriteAlbums(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
		// Offset and count only, with method 1062 and a page of AlbumLite references.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			_cx.CallMethod(_oid, 1062, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
				}
			});
		}
		});
	}
	// GetFavoriteTracks
	void Zalsabex.Broker.Api.Qobuz.GetFavoriteTracks(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> cb_result) {
		// Offset and count only, with method 1063 and a page of TrackLite references.
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			RemotingUtils.WriteInteger(offset, mem);
			RemotingUtils.WriteInteger(count, mem);
			_cx.CallMethod(_oid, 1063, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite> ret;
					ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(arr, ref pos);
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>(result)));
				}
			});
		}
		});
	}
	// GetPerformerMainAlbumLites
	void Zalsabex.Broker.Api.Qobuz.GetPerformerMainAlbumLites(long performerid, Base.ResultCallback<IList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// The performer id is the only argument of method 1064. The reply is a counted list
			// decoded like GetGenres rather than a PartialList page, so there is no offset or
			// count to pass.
			RemotingUtils.WriteLong(performerid, mem);
			_cx.CallMethod(_oid, 1064, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					IList<Zalsabex.Broker.Api.AlbumLite> ret;
					RemotingUtils.ReadInteger(arr, ref pos);
					int retc = RemotingUtils.ReadInteger(arr, ref pos);
					ret = new System.Collections.Generic.List<Zalsabex.Broker.Api.AlbumLite>(retc);
					for (int retd = 0; retd < retc; retd++) {
						Zalsabex.Broker.Api.AlbumLite reta;
						reta = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(arr, ref pos);
						ret.Add(reta);
					}
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.AlbumLite>>(result)));
				}
			});
		}
		});
	}
	// GetPlaylistTrackLites: the whole playlist in one list, read like GetPerformerMainAlbumLites.
	void Zalsabex.Broker.Api.Qobuz.GetPlaylistTrackLites(Sooid playlistid, Base.ResultCallback<IList<Zalsabex.Broker.Api.TrackLite>> cb_result) {
		Post(clientcx => {
		using (MemoryStream mem = new MemoryStream()) {
			// The playlist id is written with WriteSooid, the only argument in this class that
			// uses that writer; method 1065.
			RemotingUtils.WriteSooid(playlistid, mem);
			_cx.CallMethod(_oid, 1065, mem.ToArray(), result => {
				if (result.IsSuccess) {
					int pos = 0;
					byte[] arr = result.Value;
					IList<Zalsabex.Broker.Api.TrackLite> ret;
					RemotingUtils.ReadInteger(arr, ref pos);
					int retc = RemotingUtils.ReadInteger(arr, ref pos);
					ret = new System.Collections.Generic.List<Zalsabex.Broker.Api.TrackLite>(retc);
					for (int retd = 0; retd < retc; retd++) {
						// Each reference is cast and added in one step; a null reference becomes a
						// null entry in the list.
						ret.Add((Zalsabex.Broker.Api.TrackLite)_cx.GetObject(arr, ref pos));
					}
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(ret)));
				}
				else {
					if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(result)));
				}
			});
		}
		});
	}
}
}
