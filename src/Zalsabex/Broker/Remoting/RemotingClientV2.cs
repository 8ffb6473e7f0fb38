/*
 * Keeps a client connection that holds local proxies for objects owned by the remote end. The
 * remote end sends commands (events, object pushes, stubs, type and event definitions), which are
 * queued in order and run as one batch on the client context when a FLUSH or RESUME arrives.
 * Objects received are kept in memory by id and their serialized state is saved to a
 * per-connection client session, so that lookups can rebuild them later. Outgoing method calls,
 * service lookups and messages are written with type and method ids, each sent along with its
 * definition the first time it is used. Periodic timers release collected proxies, time out stale
 * requests and send keep-alive pings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Base;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Eldelin.Msg.Common;
using Messaging;

namespace Zalsabex.Broker.Remoting
{
	/// <summary>
	/// Implements both the message-client API and the marshalling context that proxies use to read
	/// and write object references on this connection.
	/// </summary>
	public class RemotingClientV2 : RemotingBaseProtocolV2, global::Messaging.IMessageClient, IRemotingContext
	{
		/// <summary>
		/// Built once and shared, so a response can be recognised as a sweep timeout by array
		/// identity rather than by its contents.
		/// </summary>
		static readonly byte[] _timeout_response_body = RemotingClientV2.BuildTimeoutResponseBody();

		private readonly RemotingClientContext _cx;

		/// <summary>
		/// Holds strong references to every object created or loaded during the current batch;
		/// _Flush clears the list once the batch has run.
		/// </summary>
		private readonly List<object> _refs = new List<object>();

		/// <summary>
		/// Type and method ids whose definitions were already sent; a second use of the same id
		/// writes only the id.
		/// </summary>
		private readonly HashSet<int> _typeids_sent_to_remote = new HashSet<int>();

		private readonly HashSet<int> _methodids_sent_to_remote = new HashSet<int>();

		private readonly TypeMappingHelper _helper = new TypeMappingHelper();

		private readonly Action<long, string> _latency_cb;

		/// <summary>
		/// Proxy table by object id; an entry's target can become null, and _CompactTable then
		/// drops that entry.
		/// </summary>
		private readonly Dictionary<long, ObjectProxyDescriptor> _objs = new Dictionary<long, ObjectProxyDescriptor>();

		readonly IClientSessionStore _sessionstore;

		IClientSession _session;

		// stream handling
		private readonly List<Action> _pending = new List<Action>();

		// resume stuff
		bool _resuming;
		/// <summary>
		/// While _resuming is set, FLUSH commands only increment _skippedflushes, so commands queue
		/// up until RESUME runs them all at once.
		/// </summary>
		int _skippedflushes;
		private Timer _compactTableTimer;
		private Timer _sweepExpiredRequestsTimer;
		private Timer _keepAliveTimer;
		/// <summary>
		/// Restarted on every read; _KeepAlive treats more than 3000 ms since the last read as a
		/// timeout.
		/// </summary>
		readonly Stopwatch _readsw = Stopwatch.StartNew();

		private readonly Logger Log = new Logger("remoting/remotingclientv2", "remotingdebug", Bits.Gate(new[] { "zalsabex.broker.remoting_debug" }));

		public RemotingClientV2(RemotingClientContext cx, IClientSessionStore sessionstore, Socket socket, Action<long, string> latency_cb) : base(socket)
		{
			_cx = cx;
			_sessionstore = sessionstore;
			// A fresh Guid makes each connection open its own session.
			_session = _sessionstore.GetSession(Guid.NewGuid());
			_latency_cb = latency_cb;
		}

		public void Start()
		{
			Initialize();
		}

		protected override void Initialize()
		{
			base.Initialize();

			// The timers are created on the client context under the lock and are skipped if the
			// connection was disposed before the posted action runs.
			_cx.Post(() => {
				lock (_lock) {
					if (_isdisposed) return;

					_compactTableTimer = CallingThread.Current.AddPeriodicTimer(30_000, _CompactTable);
					_sweepExpiredRequestsTimer = CallingThread.Current.AddPeriodicTimer(30_000, _SweepExpiredRequests);
					_keepAliveTimer = CallingThread.Current.AddPeriodicTimer(1_000, _KeepAlive);
				}
			});
		}

		//this is used to build a timeout body
		internal static byte[] BuildTimeoutResponseBody() {
			// Holds only the NetworkTimeout status string, with no payload after it.
			using (var mem = new MemoryStream()) {
				RemotingUtils.WriteString(Status.NetworkTimeout, mem);
				return mem.ToArray();
			}
		}

		internal static bool IsReapedTerminal(byte[] responsebytes) {
			// Reference comparison: only the shared array that the sweep hands out matches, never
			// an equal array decoded from the wire.
			return responsebytes == _timeout_response_body;
		}


		private bool _SweepExpiredRequests() {
			// Returns true only once disposed and false on every other path, including when
			// sweeping is disabled.
			if (_isdisposed) return true;

			var dl = GetSweepDeadline();
			if (!dl.HasValue)
				return false;

			SweepExpiredRequests(dl.Value, _timeout_response_body);
			return false;
		}

		internal static TimeSpan? GetSweepDeadline() {
			// Defaults to 300 seconds; zero or a negative setting gives null, and the sweep is
			// then skipped.
			var secs = Bits.Get("zalsabex.broker.remoting.call_timeout_secs").GetInt(300);
			if (secs > 0) {
				return TimeSpan.FromSeconds(secs);
			} else {
				return null;
			}
		}

		protected override void OnBeginResume()
		{
			Log.WriteDebug("OnBeginResume");
			_resuming = true;
		}

		protected override void OnReadSomething()
		{
			base.OnReadSomething();
			_readsw.Restart();
		}

		private bool _KeepAlive()
		{
			if (_isdisposed) return true;

			// The ping's reply is ignored; any incoming data restarts _readsw, which is all the
			// check below needs.
			Ping(new byte[0], _ => { });

			if (_readsw.ElapsedMilliseconds > 3000)
				OnTimeout();

			return false;
		}

		private bool _CompactTable()
		{
			if (_isdisposed) return true;

			var removedids = new List<long>();

			// Iterates over a copy because entries are removed from _objs inside the loop.
			foreach (var e in _objs.ToArray()) {
				var oid = e.Key;
				if (e.Value.ObjectReference.Target == null) {
					_objs.Remove(oid);
					removedids.Add(oid);
				}
			}

			if (removedids.Count > 0) {
				using (var mem = new MemoryStream()) {
					// Release body is the count followed by each id, e.g. ids 5 and 9 give count
					// 2, then 5, then 9.
					RemotingUtils.WriteFlexInt(removedids.Count, mem);
					foreach (var oid in removedids)
						RemotingUtils.WriteFlexLong(oid, mem);
					SendRequest((int)ServerCmd.OBJECTRELEASE, mem.ToArray());
				}
			}

			return false;
		}

		protected override void OnRequestReceived(int cmd, int? rid, byte[] body)
		{
			// Takes a snapshot of _pending before clearing it, so the posted batch is not changed
			// by commands queued afterwards; rid is the FLUSH or RESUME request that _Flush
			// answers.
			Action flush = () => {
				if (_resuming) {
					_skippedflushes++;
					return;
				}
				var actions = _pending.ToArray();
				_cx.Post(() => {
					try {
						_Flush(rid, actions);
					}
					catch (Exception ex) {
						OnProtocolViolation(ex);
					}
				});
				_pending.Clear();
			};

			try {
				switch ((ClientCmd)cmd) {
					case ClientCmd.PING:
						// Echoes the ping body back only when the sender expects a response.
						if (rid != null)
							SendResponse(rid.Value, body, true);
						break;
					case ClientCmd.EVENT:
						// Object and definition commands are queued rather than run, so they take
						// effect together and in arrival order at the next flush.
						_pending.Add(() => OnEvent(body));
						break;
					case ClientCmd.PUSHSTUB:
						_pending.Add(() => OnPushObj(body));
						break;
					case ClientCmd.POOLSTUB:
						_pending.Add(() => OnPushStub(body));
						break;
					case ClientCmd.POOLOBJECT:
						_pending.Add(() => OnUpdateObj(body));
						break;
					case ClientCmd.DEFINETYPE:
						_pending.Add(() => OnDefineType(body));
						break;
					case ClientCmd.DEFINEEVENT:
						_pending.Add(() => OnDefineEvent(body));
						break;
					case ClientCmd.FLUSH:
						flush();
						break;
					case ClientCmd.RESUME:
						// Clears the flag before calling flush, otherwise this flush would also be
						// counted as skipped.
						_resuming = false;
						Log.WriteDebug("flushing after resume (skipped " + _skippedflushes + " flushes)");
						_skippedflushes = 0;
						flush();
						break;
					default:
						Log.WriteWarning("[remotingclient] unrecognized client cmd {0}", cmd);
						break;
				}
			}
			catch (Exception e) {
				OnProtocolViolation(e);
			}
		}

		public void Ping(byte[] body, ResultCallback<byte[]> cb_result)
		{
			SendRequest((int)ServerCmd.PING, body, (m, isf) => _cx.Post(() => cb_result(m)));
		}

		private void OnEvent(byte[] body)
		{
			var pos = 0;
			var oid = RemotingUtils.ReadFlexLong(body, ref pos);
			int remoteeid = RemotingUtils.ReadFlexInt(body, ref pos);
			// suppressload keeps events from loading an object out of the session; an event for an
			// object not in memory is dropped.
			var o = _GetObject(oid, true) as IReferenceTypeProxy;

			int localeid;
			try {
				localeid = _helper.GetLocalEventId(remoteeid);
			}
			catch (MissingEventException) {
				Log.WriteWarning("missing event: '" + _helper.GetRemoteEventName(remoteeid) + "'");
				return;
				// sometimes due to async the server state gets ahead of the client
			}


			if (o != null)
				o.NotifyEvent(localeid, body, ref pos);
		}

		private object _GetObject(long oid, bool suppressload = false)
		{
			// Id 0 is the null reference.
			if (oid == 0) return null;

			object ret = null;

			// Try memory first
			ObjectProxyDescriptor desc;
			if (_objs.TryGetValue(oid, out desc)) {
				ret = desc.ObjectReference.Target;
				if (ret != null) return ret;
			}

			// Try client session second, and shunt into memory
			byte[] state;
			// Session state is a type id followed by property bytes, as written by _SaveObject.
			if (!suppressload && _session.TryGetObject(oid, out state)) {
				var pos = 0;
				int typeid = RemotingUtils.ReadFlexInt(state, ref pos);

				var tdesc = _helper.GetTypeByRemoteTypeId(typeid);
				if (tdesc == null) throw new InvalidOperationException("can't deserialize type from session. this shouldn't happen");

				ret = tdesc.TypeAdapter.Create(oid);
				// The object is registered before Populate, so a lookup of the same id during
				// population finds it in _objs.
				_objs[oid] = new ObjectProxyDescriptor(tdesc, ret);

				tdesc.TypeAdapter.Populate(GetPropertyMapping(tdesc), ret, true, state, ref pos);
				_AddRef(ret);
			}

			return ret;
		}

		private void OnUpdateObj(byte[] body)
		{
			var pos = 0;
			var oid = RemotingUtils.ReadFlexLong(body, ref pos);
			int tid = RemotingUtils.ReadFlexInt(body, ref pos);

			var tdesc = _helper.GetTypeByRemoteTypeId(tid);
			if (tdesc == null) {
				Log.WriteDebug("ignoring CLIENTCMD_PUSHSTUB for object of unknown type {0}", _helper.GetUnknownTypeName(tid));
				return;
			}

			// Saves everything after the two ids, so the session always holds the latest full
			// update even when the object is not in memory.
			_SaveObject(oid, tid, body, pos, body.Length - pos);

			// Only objects already in memory are updated; others are rebuilt from the saved state
			// the next time they are looked up.
			var o = _GetObject(oid, true);
			if (o != null) {
				tdesc.TypeAdapter.Populate(GetPropertyMapping(tdesc), o, false, body, ref pos);
			}
		}

		private void OnPushObj(byte[] body)
		{
			var pos = 0;
			var oid = RemotingUtils.ReadFlexLong(body, ref pos);
			int tid = RemotingUtils.ReadFlexInt(body, ref pos);

			var tdesc = _helper.GetTypeByRemoteTypeId(tid);
			if (tdesc == null) {
				Log.WriteDebug("ignoring CLIENTCMD_PUSHSTUB for object of unknown type {0}", _helper.GetUnknownTypeName(tid));
				return;
			}

			// Without suppressload, an object saved earlier in the session is rebuilt from that
			// state before the new state is applied.
			var o = _GetObject(oid);
			if (o == null) {
				o = tdesc.TypeAdapter.Create(oid);
				if (o == null) throw new InvalidOperationException();
				_objs[oid] = new ObjectProxyDescriptor(tdesc, o);
			}

			var oldpos = pos;
			tdesc.TypeAdapter.Populate(GetPropertyMapping(tdesc), o, true, body, ref pos);
			// Bytes that Populate consumed, e.g. ids taking 3 bytes and 20 bytes of state give
			// oldpos 3 and len 20, so only bytes 3 through 22 are saved.
			var len = pos - oldpos;

			// store the original transaction data in local storage
			_SaveObject(oid, tid, body, oldpos, len);

			_AddRef(o);
		}

		void _SaveObject(long oid, int tid, byte[] body, int off, int len) {
			using (var mem = new MemoryStream()) {
				RemotingUtils.WriteFlexInt(tid, mem);
				mem.Write(body, off, len);
				_session.PutObject(oid, mem.ToArray());
			}
		}

		private void OnPushStub(byte[] body)
		{
			var pos = 0;
			var oid = RemotingUtils.ReadFlexLong(body, ref pos);
			int tid = RemotingUtils.ReadFlexInt(body, ref pos);

			var tdesc = _helper.GetTypeByRemoteTypeId(tid);
			if (tdesc == null) {
				Log.WriteDebug("ignoring CLIENTCMD_PUSHSTUB for object of unknown type {0}", _helper.GetUnknownTypeName(tid));
				return;
			}

			// A stub creates an empty proxy and saves nothing to the session.
			var o = _GetObject(oid);
			if (o == null) {
				o = tdesc.TypeAdapter.Create(oid);
				_objs[oid] = new ObjectProxyDescriptor(tdesc, o);
			}

			_AddRef(o);
		}

		//
		// IRemotingContext
		//

		object IRemotingContext.GetObject(byte[] state, ref int pos)
		{
			// Id 0 is null, id 1 marks an inline value object, and any other id must resolve to a
			// known proxy.
			var objId = RemotingUtils.ReadFlexLong(state, ref pos);
			switch (objId) {
				case 0:
					return null;
				case 1: {
						var typeid = RemotingUtils.ReadFlexInt(state, ref pos);
						var numbytes = RemotingUtils.ReadFlexInt(state, ref pos);
						var tdesc = _helper.GetTypeByRemoteTypeId(typeid);
						if (tdesc == null) {
							Log.WriteDebug("ignoring value object of unknown type {0}", _helper.GetUnknownTypeName(typeid));
							// The byte length lets a value of an unknown type be skipped so
							// reading continues at the next field.
							pos += numbytes;
							return null;
						}
						// XXX: don't use tdesc.Create()
						var obj = tdesc.TypeAdapter.Create(1);
						tdesc.TypeAdapter.Populate(GetPropertyMapping(tdesc), obj,
						                           true, state, ref pos);
						return obj;
					}
				default: {
						var o = _GetObject(objId);
						if (o == null) throw new RemotingException("object id not found: " + objId.ToString());
						return o;
					}
			}
		}

		void IRemotingContext.PutObject(object o, Stream stream, bool inline)
		{
			// Writes the same encoding that GetObject reads: 0, a proxy's id, or 1 with type id
			// and length-prefixed contents.
			var proxy = o as IReferenceTypeProxy;
			if (o == null) {
				RemotingUtils.WriteFlexLong(0, stream);
				return;
			}
			// A proxy whose id is 1 is a value object and is serialized inline like a plain
			// object.
			if (proxy != null && proxy.ObjectId != 1) {
				// if it's a stub originating from the same connection,
				// write out its id
				if (proxy.Context != this)
					throw new InvalidOperationException(
						"attempted to marshal out-of-context reference object of type " + proxy.GetType().FullName);
				RemotingUtils.WriteFlexLong(proxy.ObjectId, stream);
				return;
			}
			TypeDescriptor tdesc = _GetTypeDescriptor(o);

			RemotingUtils.WriteFlexLong(1, stream);

			_WriteTypeId(tdesc, stream);

			var lenoff = RemotingUtils.BeginLengthPrefix(stream);
			tdesc.TypeAdapter.Serialize(o, stream);
			RemotingUtils.EndLengthPrefix(stream, lenoff);
		}

		TypeDescriptor _GetTypeDescriptor(object o)
		{
			var type = o.GetType();
			TypeDescriptor tdesc;
			if (_helper.TryGetType(type, out tdesc)) {
				return tdesc;
			}
			throw new RemotingException("Binding not found for " + type.FullName);
		}

		void IRemotingContext.RegisterType(TypeDescriptor tdesc)
		{
			_helper.RegisterType(tdesc);
		}

		private void OnDefineType(byte[] body)
		{
			_helper.DefineType(body);
		}

		private void OnDefineEvent(byte[] body)
		{
			_helper.DefineEvent(body);
		}

		public PropertyMapping[] GetPropertyMapping(TypeDescriptor tdesc)
		{
			return _helper.GetPropertyMapping(tdesc);
		}

		private void _WriteTypeId(TypeDescriptor tdesc, Stream stream)
		{
			// XXX MULTITHREAD
			if (_typeids_sent_to_remote.Add(tdesc.Id)) {
				// The definition is sent before the caller writes its own request, so the remote
				// end learns the type before any request that uses its id.
				using (var mem = new MemoryStream()) {
					RemotingUtils.WriteFlexInt(tdesc.Id, mem);
					RemotingUtils.WriteString(tdesc.Name, mem);
					RemotingUtils.WriteFlexInt(tdesc.Properties.Length, mem);
					foreach (var prop in tdesc.Properties) {
						RemotingUtils.WriteString(prop.Name, mem);
						RemotingUtils.WriteInteger((int)prop.Type, mem);
					}
					SendRequest((int)ServerCmd.DEFINETYPE, mem.ToArray());
				}
			}
			RemotingUtils.WriteFlexInt(tdesc.Id, stream);
		}

		private void _WriteMethodId(int methodid, Stream stream)
		{
			// XXX MULTITHREAD
			if (_methodids_sent_to_remote.Add(methodid)) {
				// Sends the method's id and name once, ahead of the first call that uses it.
				using (var mem = new MemoryStream()) {
					RemotingUtils.WriteFlexInt(methodid, mem);
					RemotingUtils.WriteString(_helper.GetMethodName(methodid), mem);
					SendRequest((int)ServerCmd.DEFINEMETHOD, mem.ToArray());
				}
			}
			RemotingUtils.WriteFlexInt(methodid, stream);
		}

		void IRemotingContext.NotifyEvent(object o, int eid, byte[] args)
		{
			// This context does not support raising events, state changes or dispatch; each of
			// these three members throws on every call.
			throw new InvalidOperationException();
		}

		void IRemotingContext.NotifyStateChange(object o)
		{
			throw new InvalidOperationException();
		}

		void IRemotingContext.DispatchEvent(Action dispatch)
		{
			throw new InvalidOperationException();
		}

		//
		// Private methods
		//

		private object _AddRef(object o)
		{
			_refs.Add(o);
			return o;
		}

		private void _Flush(int? rid, Action[] actions)
		{
			if (_isdisposed) return;

			// Actions run before _refs is cleared, so objects created in this batch stay
			// referenced while it runs.
			foreach (var action in actions)
				action();

			_refs.Clear();

			if (rid != null)
				SendResponse(rid.Value, RemotingUtils.EmptyBytes, true);
		}

		protected override void OnResponseReceived(ResponseCallback callback, byte[] body, bool isfinal)
		{
			callback(body, isfinal);
		}

		public void GetService(Guid serviceid, ResultCallback<object> cb_result)
		{
			// clientcx is the caller's context; results are posted back to it, never run on the
			// connection context.
			_cx.Post(clientcx => {
				using (var mem = new MemoryStream()) {
					RemotingUtils.WriteGuid(serviceid, mem);
					SendRequest((int)ServerCmd.SERVICEBROKER, mem.ToArray(), (responsebytes, isfinal) => {
						_cx.Post(() => {
							try {
								if (_isdisposed) {
									clientcx.Post(() => cb_result(Status.NetworkError));
									return;
								}

								var pos = 0;
								var status = (Status)RemotingUtils.ReadString(responsebytes, ref pos);
								if (status == Status.Success) {
									long oid = RemotingUtils.ReadFlexLong(responsebytes, ref pos);
									// The returned id may be resolved from memory or loaded out of
									// the session.
									var obj = _GetObject(oid);
									clientcx.Post(() => cb_result(obj));
								} else {
									Log.WriteDebug("GetService failing");
									clientcx.Post(() => cb_result(status));
								}
							}
							catch (Exception e) {
								OnProtocolViolation(e);
							}
						});
					}, true);
				}
			});
		}

		public void CallMethod(long objectid, int methodid, byte[] args)
		{
			_cx.Post(() => {
				using (var mem = new MemoryStream()) {
					// Fire-and-forget form: no callback is registered, so any reply is not
					// delivered anywhere.
					RemotingUtils.WriteFlexLong(objectid, mem);
					_WriteMethodId(methodid, mem);
					mem.Write(args, 0, args.Length);
					SendRequest((int)ServerCmd.CALLMETHOD, mem.ToArray());
				}
			});
		}

		public void CallMethod(long objectid, int methodid, byte[] args, ResultCallback<byte[]> cb_result)
		{
			// Started when the caller asks for the call, so the reported latency includes time
			// spent waiting on the connection context.
			var sw = Stopwatch.StartNew();
			_cx.Post(clientcx => {
				if (_isdisposed) {
					_cx.Post(() => clientcx.Post(() => cb_result(Status.NetworkError)));
					return;
				}

				using (var mem = new MemoryStream()) {
					RemotingUtils.WriteFlexLong(objectid, mem);
					_WriteMethodId(methodid, mem);
					mem.Write(args, 0, args.Length);
					SendRequest((int)ServerCmd.CALLMETHOD, mem.ToArray(), (responsebytes, isfinal) => {
						if (_isdisposed) {
							_cx.Post(() => clientcx.Post(() => cb_result(Status.NetworkError)));
							return;
						}

						var pos = 0;
						var status = (Status)RemotingUtils.ReadString(responsebytes, ref pos);
						sw.Stop();

						// A sweep timeout is delivered at once, since no FLUSH will follow it.
						if (RemotingClientV2.IsReapedTerminal(responsebytes)) {
							_cx.Post(() => {
								clientcx.Post(() => cb_result(status));
							});
							return;
						}

						if (status == Status.Success) {
							// Strips the status prefix so the caller receives only the result
							// bytes.
							var realbytes = new byte[responsebytes.Length - pos];
							Buffer.BlockCopy(responsebytes, pos, realbytes, 0, realbytes.Length);
							// Real results wait in _pending, so the caller sees them only at the
							// next flush, after the object updates that arrived before them.
							_pending.Add(() => {
								clientcx.Post(() => cb_result(realbytes));
							});
						} else {
							_pending.Add(() => {
								clientcx.Post(() => cb_result(status));
							});
						}

						if (_latency_cb != null)
							CallingThread.Current.DoThreadPoolWork(_ => _latency_cb(sw.ElapsedMilliseconds, _helper.GetMethodName(methodid)));
					}, true);
				}
			});
		}

		public void SendRequest<T>(IMessage m, Action<T> cb) where T : class,IMessage
		{
			// The response is cast with as, so a response of another type arrives as null.
			SendRequest(m, (mp, isf) => cb(mp as T));
		}

		public void SendRequest(IMessage m)
		{
			// send the request, dont expect any kind of response. fire and forget.
			Log.WriteTrace("SENT REQUEST " + m.ToString());
			var encoded = global::Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(m);
			_cx.Post(() => {
				SendRequest((int)ServerCmd.MESSAGE, encoded);
			});
		}

		public void SendRequest(IMessage m, global::Messaging.MessageResponseCallback cb)
		{
			// Captured on the caller's thread so every callback is posted back to it.
			var cx = CallingThread.Current;
			var encoded = global::Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(m);
			Log.WriteTrace("SENT REQUEST " + m.ToString());
			_cx.Post(() => {
				bool failed = false;
				SendRequest((int)ServerCmd.MESSAGE, encoded, (responsebytes, isfinal) => {
					_cx.Post(() => {
						// After one failure is reported, later responses to the same request are
						// ignored.
						if (failed) return;
						try {
							if (responsebytes == null || responsebytes.Length == 0) {
								failed = true;
								// A null or empty body is reported as a not-connected error.
								cx.Post(() => cb(new NotConnectedErrorResponse(), isfinal));
							} else {
								var response = global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(responsebytes);
								if (isfinal)
									Log.WriteTrace("GOT FINAL    " + response.ToString());
								else
									Log.WriteTrace("GOT NONFINAL " + response.ToString());
								cx.Post(() => cb(response, isfinal));
							}
						}
						catch (Exception e) {
							failed = true;
							Log.WriteWarning("error decoding response: " + e);
							cx.Post(() => cb(new InvalidResponseErrorResponse(), isfinal));
						}
					});
				});
			});
		}

		//
		// IDisposable
		//

		protected override void Dispose(bool disposing)
		{
			// Timers are cancelled before the session is disposed so that none of them run against
			// a disposed session.
			CallingThread.CancelTimer(_compactTableTimer);
			CallingThread.CancelTimer(_sweepExpiredRequestsTimer);
			CallingThread.CancelTimer(_keepAliveTimer);

			_session.Dispose();

			base.Dispose(disposing);
		}
	}
}
