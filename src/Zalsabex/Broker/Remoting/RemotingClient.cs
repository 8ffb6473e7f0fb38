/*
 * Runs the client end of a socket remoting protocol and keeps local proxy objects in step with the
 * peer. Incoming commands are queued as actions and run together on the client context when a
 * flush command arrives. Proxies are tracked by object id, and their serialized state (remote type
 * id followed by property bytes) is cached in a session store so a proxy can be rebuilt later.
 * Outgoing work is posted to the context and sent with numeric request codes: service lookups,
 * method calls and encoded messages. Type and method definitions go out once, before their first
 * use. Two periodic timers ping the peer and report proxies that have been collected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Base;
using IMessage=global::Messaging.IMessage;
using Zalsabex.Logging;
using Zalsabex.BitsManagement;
using Zalsabex;
using Zalsabex.Concurrency;
using Eldelin.Msg.Common;
using Zalsabex;
using Action = System.Action;
using ITimer = System.Threading.ITimer;

namespace Zalsabex.Broker.Remoting
{
	using Messaging = global::Messaging; // https://stackoverflow.com/questions/273153/c-sharp-type-disambiguation
	public class RemotingClient : RemotingBaseProtocol, IDisposable, Messaging.IMessageClient, IRemotingContext
	{
		/// <summary>
		/// Context that protocol work and callbacks are posted to; most table and session access
		/// happens inside actions posted here.
		/// </summary>
		private readonly RemotingClientContext _cx;
		private readonly IClientSessionStore _sessionstore;
		/// <summary>
		/// Session is looked up under a fresh Guid for each client instance and holds serialized
		/// object state keyed by object id.
		/// </summary>
		private IClientSession _session;
		private ITimer _compactTableTimer;
		private ITimer _keepAliveTimer;

		private readonly Logger Log                  = new Logger("remoting/remotebrokerv1", "remotingdebug", Bits.Gate(new string[] { "zalsabex.broker.remoting_debug" }), null, null, false);

		/// <summary>
		/// Holds strong references to objects touched while a batch is applied, so they stay
		/// reachable until _Flush clears the list.
		/// </summary>
		private readonly List<object>                     _refs                      = new List<object>();

		/// <summary>
		/// HashSet.Add returns false for an id already present, so each type definition is sent at
		/// most once per connection.
		/// </summary>
		private readonly HashSet<int>                     _typeids_sent_to_remote    = new HashSet<int>();

		/// <summary>
		/// Method ids already announced to the peer, handled the same way as the type ids above.
		/// </summary>
		private readonly HashSet<int>                     _methodids_sent_to_remote  = new HashSet<int>();

		private readonly TypeMappingHelper                _helper                    = new TypeMappingHelper();

		/// <summary>
		/// Maps object id to its proxy descriptor; entries whose reference target has become null
		/// are removed by _CompactTable.
		/// </summary>
		private readonly Dictionary<long,ObjectProxyDescriptor> _objs                = new Dictionary<long,ObjectProxyDescriptor>();

		/// <summary>
		/// Actions queued by OnRequestReceived and by method-call responses; they only run when a
		/// flush command (cmd 6) arrives.
		/// </summary>
		private readonly List<Action>                     _pending                   = new List<Action>();

		/// <summary>
		/// Time since the last read; OnReadSomething restarts it and _KeepAlive checks it.
		/// </summary>
		private readonly Stopwatch                        _readsw                    = Stopwatch.StartNew();

		public RemotingClient(
			RemotingClientContext     cx,
			IClientSessionStore       sessionstore,
			Socket                    socket)
			:
			base(                     socket)
		{
			_cx                           = cx;
			_sessionstore                 = sessionstore;

			_session                      = _sessionstore.GetSession(Guid.NewGuid());

			Initialize();
		}

		protected override void Initialize()
		{
			base.Initialize();

			// Timers are created inside the posted action so CallingThread.Current is the context
			// thread; the disposed check under the lock covers a Dispose that runs before this
			// action does.
			_cx.Post(() =>
			{
				lock(_lock)
				{
					if(_isdisposed)
					{
						return;
					}

					// Compaction runs every 30 seconds and keep-alive every 5 seconds.
					_compactTableTimer          = CallingThread.Current.AddPeriodicTimer(30000, _CompactTable);

					_keepAliveTimer             = CallingThread.Current.AddPeriodicTimer(5000, _KeepAlive);
				}
			});
		}

		protected override void OnReadSomething()
		{
			_readsw.Restart();
		}

		/// <summary>
		/// Returns true once disposed and false while the connection is live.
		/// </summary>
		bool _KeepAlive()
		{
			if(_isdisposed)
			{
				return true;
			}

			// request code 1 is hard-coded 'ping'
			Ping(RemotingUtils.EmptyBytes, _ =>
			{
				// no action required
			});

			// Pings go out every 5 seconds and any read restarts the stopwatch, so this trips
			// after roughly two ping intervals with no data. For example, after a last read at 0
			// ms, the checks at about 5 s and 10 s pass, and the one near 15 s fails.
			if(_readsw.ElapsedMilliseconds > 10000)
			{
				Log.WriteWarning("connection received no data for {0}ms. Assuming dead.", _readsw.ElapsedMilliseconds);
				OnConnectionFailed();
				Dispose();
			}

			return false;
		}

		/// <summary>
		/// Finds ids whose proxy target is gone, drops them from _objs and tells the peer with
		/// request 4.
		/// </summary>
		bool _CompactTable()
		{
			if(_isdisposed)
			{
				return true;
			}

			List<long> remove = new List<long>();
			// The dictionary is enumerated through a snapshot because removing entries while
			// enumerating a Dictionary throws.
			foreach(var pair in _objs.ToArray())
			{
				long ouid = pair.Key;
				if(pair.Value.ObjectReference.Target==null)
				{
					_objs.Remove(ouid);
					remove.Add(ouid);
				}
			}

			// Nothing is sent when no entry was dropped. For dead ids 7 and 9 the body is flex int
			// 2, then flex long 7, then flex long 9.
			if(remove.Count > 0)
			{
				using(MemoryStream ms = new MemoryStream())
				{
					RemotingUtils.WriteFlexInt(remove.Count, ms);
					foreach(var id in remove)
					{
						RemotingUtils.WriteFlexLong(id, ms);
					}
					SendRequest(4, ms.ToArray(), null);
				}
			}

			return false;
		}

		/// <summary>
		/// Cmd 1 is answered at once, and cmds 2–5, 7 and 8 are queued. Cmd 6 hands the queued
		/// actions to the context and clears the queue. Any exception here, including decoding
		/// errors inside handlers, is reported as a protocol violation.
		/// </summary>
		protected override void OnRequestReceived(int cmd, int? rid, byte[] body)
		{
			try
			{
				switch(cmd)
				{
					case 1:
						// A ping is answered by echoing its body, and only when it carries a
						// request id.
						if(rid!=null) SendResponse((int)rid, body, true);
						break;
					case 2:
						_pending.Add(() => OnEvent(body));
						break;
					case 3:
						_pending.Add(() => OnPushObj(body));
						break;
					case 4:
						_pending.Add(() => OnPushStub(body));
						break;
					case 5:
						_pending.Add(() => OnUpdateObj(body));
						break;
					case 7:
						_pending.Add(() => OnDefineType(body));
						break;
					case 8:
						_pending.Add(() => OnDefineEvent(body));
						break;
					case 6:
						// The queue is copied before it is cleared, because the posted flush runs
						// later and would otherwise see an empty list or commands from the next
						// batch.
						Action[] actions = _pending.ToArray();
						_cx.Post(() =>
						{
							try
							{
								_Flush(rid, actions);
							}
							catch(Exception ex)
							{
								OnProtocolViolation(ex);
							}
						});
						_pending.Clear();
						break;
					default:
						Log.WriteWarning("unrecognized client cmd {0}", cmd);
						break;
				}
			}
			catch(Exception ex)
			{
				OnProtocolViolation(ex);
			}
		}

		/// <summary>
		/// Sends request 1 and delivers the response body on the client context.
		/// </summary>
		public void Ping(byte[] body,ResultCallback<byte[]> cb_result)
		{
			SendRequest(1,
				body,
				(m,isf) =>
				{
					_cx.Post(() => cb_result(m));
				});
		}

		/// <summary>
		/// The body holds the object id, the remote event id, and then event arguments that the
		/// proxy reads from pos. Loading from the session is suppressed, so an event never rebuilds
		/// a proxy that is no longer live. Unknown event ids are logged and the event is dropped.
		/// </summary>
		private void OnEvent(byte[] body)
		{
			int pos = 0;
			long oid = RemotingUtils.ReadFlexLong(body,ref pos);
			int remoteeventid = RemotingUtils.ReadFlexInt(body,ref pos);
			IReferenceTypeProxy o = _GetObject(oid,true) as IReferenceTypeProxy;
			int eventid;
			try
			{
				eventid = _helper.GetLocalEventId(remoteeventid);
			}
			catch (MissingEventException)
			{
				Log.WriteWarning("missing event: '"+_helper.GetRemoteEventName(remoteeventid)+"'");
				return;
			}
			if(o!=null)
			{
				o.NotifyEvent(eventid,body,ref pos);
			}
		}


		/// <summary>
		/// Id 0 yields null, and a live table entry is returned directly. Otherwise, unless
		/// suppressload is set, the proxy is rebuilt from session state: a flex type id, then
		/// property bytes. Returns null when neither source has the object.
		/// </summary>
		private object _GetObject(long oid,bool suppressload=false)
		{
			if(oid==0)
			{
				return null;
			}

			object obj=null;
			ObjectProxyDescriptor descriptor;
			if(_objs.TryGetValue(oid, out descriptor))
			{
				obj = descriptor.ObjectReference.Target;
				if(obj!=null)
				{
					return obj;
				}
			}

			byte[] state;
			if(!suppressload && _session.TryGetObject(oid, out state))
			{
				int pos = 0;
				int typeid = RemotingUtils.ReadFlexInt(state,ref pos);

				TypeDescriptor tdesc = _helper.GetTypeByRemoteTypeId(typeid);
				if(tdesc==null)
				{
					throw new InvalidOperationException("can't deserialize type from session. this shouldn't happen");
				}

				obj = tdesc.TypeAdapter.Create(oid);
				// The entry is in _objs before Populate runs, so any lookup of the same id made
				// during population finds this instance.
				_objs[oid] = new ObjectProxyDescriptor(tdesc,obj);

				tdesc.TypeAdapter.Populate(GetPropertyMapping(tdesc),obj,true,state,ref pos);
				_AddRef(obj);
			}

			return obj;
		}

		/*
		 * update object. this operation is valid only on an object already deserialized from the session
		 */
		private void OnUpdateObj(byte[] body)
		{

			// The new state is cached in the session even when no live proxy exists. Loading is
			// suppressed, so only an already live proxy is updated in place.
			int pos = 0;
			long oid = RemotingUtils.ReadFlexLong(body,ref pos);
			int remotetypeid = RemotingUtils.ReadFlexInt(body,ref pos);

			TypeDescriptor tdesc = _helper.GetTypeByRemoteTypeId(remotetypeid);

			if(tdesc==null)
			{
				Log.WriteDebug("ignoring CLIENTCMD_PUSHSTUB for object of unknown type {0}",_helper.GetUnknownTypeName(remotetypeid));
				return;
			}

			// incoming data is always newer than other data... but this is nonunique (no synchronized versions)
			// so ... reserialize and dirty the session cache
			int pos0 = pos;
			// Everything after the type id is saved. For a 20-byte body whose id and type id take
			// 3 bytes, 17 bytes follow the flex type id in the session.
			_SaveObject(oid,remotetypeid,body,pos0,(body.Length-pos0));

			object obj =_GetObject(oid,true);
			if(obj!=null)
			{
				tdesc.TypeAdapter.Populate(GetPropertyMapping(tdesc),obj,false,body,ref pos);
			}
		}

		/*
		 * push object. this can occur only in response to a request (the request is the container for the object)
		 */
		private void OnPushObj(byte[] body)
		{
			// Unlike OnUpdateObj, this may load the proxy from the session, and it creates one
			// when neither the table nor the session has it.
			int pos = 0;

			long oid = RemotingUtils.ReadFlexLong(body,ref pos);
			int remotetypeid = RemotingUtils.ReadFlexInt(body,ref pos);

			// we will have already seen the type definition by now. just decoding.
			TypeDescriptor tdesc = _helper.GetTypeByRemoteTypeId(remotetypeid);

			if(tdesc==null)
			{
				Log.WriteDebug("ignoring CLIENTCMD_PUSHSTUB for object of unknown type {0}",_helper.GetUnknownTypeName(remotetypeid));
				return;
			}

			object obj = _GetObject(oid); // do NOT suppress load in this case

			if(obj==null)
			{
				obj = tdesc.TypeAdapter.Create(oid);
				if(obj==null)
				{
					throw new InvalidOperationException();
				}
				_objs[oid] = new ObjectProxyDescriptor(tdesc,obj);
			}

			int pos0 = pos;

			tdesc.TypeAdapter.Populate(GetPropertyMapping(tdesc),obj,true,body,ref pos);

			int pos1 = pos;

			// Only the bytes Populate consumed (pos0 to pos1) are cached, so any trailing data in
			// the body is not stored as object state.
			_SaveObject(oid,remotetypeid,body,pos0,(pos1-pos0));

			_AddRef(obj);
		}

		/// <summary>
		/// Writes the same layout _GetObject reads back: flex type id, then the raw state bytes.
		/// </summary>
		private void _SaveObject(long oid,int tid,byte[] body, int off, int len)
		{
			using(MemoryStream ms = new MemoryStream())
			{
				RemotingUtils.WriteFlexInt(tid, ms);
				ms.Write(body,off,len);

				_session.PutObject(oid,ms.ToArray());
			}
		}

		/*
		 * notes: we use stub push when the server wants an object that the client may not already know about.
		 * this may be an object from another session.
		 */
		private void OnPushStub(byte[] body)
		{
			// Makes sure a proxy exists for the id without applying any state. A new stub is
			// created only when neither the table nor the session yields the object.
			int pos = 0;

			long oid = RemotingUtils.ReadFlexLong(body,ref pos);
			int remotetypeid = RemotingUtils.ReadFlexInt(body,ref pos);

			// we will have already seen the type definition by now. just decoding.
			TypeDescriptor tdesc = _helper.GetTypeByRemoteTypeId(remotetypeid);

			if(tdesc==null)
			{
				Log.WriteDebug("ignoring CLIENTCMD_PUSHSTUB for object of unknown type {0}",_helper.GetUnknownTypeName(remotetypeid));
				return;
			}

			object obj = _GetObject(oid,false);

			if(obj==null)
			{
				obj = tdesc.TypeAdapter.Create(oid);
				_objs[oid] = new ObjectProxyDescriptor(tdesc,obj);
			}

			_AddRef(obj);
		}


		/// <summary>
		/// Id 0 means null, and id 1 means an inline value object (type id, byte length, state).
		/// Any other id refers to a tracked object and throws RemotingException if it cannot be
		/// found.
		/// </summary>
		object IRemotingContext.GetObject(byte[] state, ref int pos)
		{
			long id = RemotingUtils.ReadFlexLong(state,ref pos);
			if(id==0)
			{
				return null;
			}
			else if(id==1)
			{
				int remotetypeid = RemotingUtils.ReadFlexInt(state,ref pos);
				int length = RemotingUtils.ReadFlexInt(state,ref pos);
				TypeDescriptor tdesc = _helper.GetTypeByRemoteTypeId(remotetypeid);
				if(tdesc==null)
				{
					Log.WriteDebug("ignoring value object of unknown type {0}", _helper.GetUnknownTypeName(remotetypeid));
					// Skipping length bytes keeps the read position aligned for whatever follows
					// the unknown value.
					pos += length;	// jump ahead
					return null;
				}
				// Value objects are created with id 1 and are not put into _objs, so they are not
				// tracked or compacted.
				object obj = tdesc.TypeAdapter.Create(1);
				tdesc.TypeAdapter.Populate(GetPropertyMapping(tdesc),obj,true,state,ref pos);
				return obj;
			}
			else
			{
				object obj = _GetObject(id,false);
				if(obj==null)
				{
					throw new RemotingException("object id not found: "+id);
				}
				return obj;
			}
		}

		/// <summary>
		/// Mirrors GetObject. Null is written as 0, and a reference proxy is written as its id.
		/// Anything else, including proxies with id 1, is written inline as 1, type id and
		/// length-prefixed serialized state.
		/// </summary>
		void IRemotingContext.PutObject(object o, Stream stream, bool inline)
		{
			IReferenceTypeProxy referenceobject = o as IReferenceTypeProxy;

			if(o==null)
			{
				// alternately a null checking class can be introduced somewhere, to obviate the need anywhere for nulls
				RemotingUtils.WriteFlexLong(0, stream);
			}
			// included synthetic references. we won't use the specified name 
			else if(referenceobject!=null && referenceobject.ObjectId!=1)
			{
				// The casts to object force a reference comparison, so only proxies bound to this
				// client are written by id.
				if((object)referenceobject.Context!=(object)this)
				{
					throw new InvalidOperationException("attempted to marshal out-of-context reference object of type "+referenceobject.GetType().FullName);
				}
				RemotingUtils.WriteFlexLong(referenceobject.ObjectId, stream);
			}
			else
			{
				TypeDescriptor tdesc = _GetTypeDescriptor(o);
				RemotingUtils.WriteFlexLong(1, stream);
				_WriteTypeId(tdesc,stream);
				int pos = RemotingUtils.BeginLengthPrefix(stream);
				tdesc.TypeAdapter.Serialize(o,stream);
				RemotingUtils.EndLengthPrefix(stream, pos);
			}
		}

		/// <summary>
		/// Looks up by runtime type and throws RemotingException when that type was never
		/// registered.
		/// </summary>
		TypeDescriptor _GetTypeDescriptor(object o)
		{
			Type t = o.GetType();

			TypeDescriptor tdesc;
			if (_helper.TryGetType(t, out tdesc))
			{
				return tdesc;
			}
			throw new RemotingException("Binding not found for "+t.FullName);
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

		/// <summary>
		/// On first use, request 5 carries the definition: id, name, property count, then each
		/// property name and type. It is sent before the caller's stream, which only gets the id.
		/// </summary>
		void _WriteTypeId(TypeDescriptor tdesc, Stream stream)
		{
			if(_typeids_sent_to_remote.Add(tdesc.Id))
			{
				using(MemoryStream ms = new MemoryStream())
				{
					RemotingUtils.WriteFlexInt(tdesc.Id, ms);
					RemotingUtils.WriteString(tdesc.Name,ms);
					RemotingUtils.WriteFlexInt(tdesc.Properties.Length, ms);
					foreach(PropertyDescriptor pdef in tdesc.Properties)
					{
						RemotingUtils.WriteString(pdef.Name,ms);
						RemotingUtils.WriteInteger((int)pdef.Type,ms);
					}
					SendRequest(5,ms.ToArray(),null);
				}
			}
			RemotingUtils.WriteFlexInt(tdesc.Id, stream);
		}

		/// <summary>
		/// On first use, request 6 announces the method id and its name, before the id is written
		/// into the caller's stream.
		/// </summary>
		void _WriteMethodId(int methodid, Stream stream)
		{
			if(_methodids_sent_to_remote.Add(methodid))
			{
				using(MemoryStream ms = new MemoryStream())
				{
					RemotingUtils.WriteFlexInt(methodid, ms);
					RemotingUtils.WriteString(_helper.GetMethodName(methodid), ms);
					SendRequest(6, ms.ToArray(), null);
				}
			}
			RemotingUtils.WriteFlexInt(methodid, stream);
		}

		void IRemotingContext.NotifyEvent(object o, int eid, byte[] args)
		{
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


		object _AddRef(object o)
		{
			_refs.Add(o);
			return o;
		}

		/// <summary>
		/// Runs queued actions in arrival order, then drops the batch references and acknowledges
		/// the flush with an empty response. A disposed client sends no acknowledgement.
		/// </summary>
		void _Flush(int? rid, Action[] actions)
		{
			if(_isdisposed)
			{
				return;
			}
			foreach(Action action in actions)
			{
				action();
			}

			// i think we're only keeping references around so they don't gc. no need to evaluate.
			_refs.Clear();

			if(rid!=null)
			{
				SendResponse((int)rid,RemotingUtils.EmptyBytes,true);
			}
		}

		/// <summary>
		/// Callbacks run directly on the receiving side; each callback here posts to _cx itself
		/// when it needs the context.
		/// </summary>
		protected override void OnResponseReceived(ResponseCallback callback, byte[] body, bool isfinal)
		{
			callback(body, isfinal);
		}

		/// <summary>
		/// Request 2 carries the service Guid. On success the response's object id is resolved
		/// through _GetObject, which may rebuild the proxy from the session. The result or failing
		/// status is posted to the context passed into the outer action, and a disposed client
		/// reports NetworkError.
		/// </summary>
		public void GetService(Guid serviceid,ResultCallback<object> cb_result)
		{
			_cx.Post(clientcx =>
			{
				using(MemoryStream ms = new MemoryStream())
				{
					RemotingUtils.WriteGuid(serviceid, ms);
					SendRequest(
						2,
						ms.ToArray(),
						(responsebytes,isfinal) =>
						{
							// we need to deserialize the message on the user context; there is no wait for response
							_cx.Post(() =>
							{
								if(_isdisposed)
								{
									clientcx.Post(() => cb_result(Status.NetworkError));
									return;
								}
								int pos = 0;
								Status status = (Status)RemotingUtils.ReadString(responsebytes,ref pos);

								if(status==Status.Success)
								{
									long oid = RemotingUtils.ReadFlexLong(responsebytes,ref pos);
									object obj = _GetObject(oid);
									clientcx.Post(() => cb_result(obj));
								}
								else
								{
									Log.WriteDebug("GetService failing");
									clientcx.Post(() => cb_result(status));
								}
							});
						});
				}
			});
		}

		/// <summary>
		/// Fire-and-forget call: request 3 with the object id, the method id (announced first if
		/// new) and the raw argument bytes, with no response handler.
		/// </summary>
		public void CallMethod(long objectid,int methodid,byte[] args)
		{
			_cx.Post(() =>
			{
				using(MemoryStream ms = new MemoryStream())
				{
					RemotingUtils.WriteFlexLong(objectid, ms);
					_WriteMethodId(methodid,ms);
					ms.Write(args,0,args.Length);
					SendRequest(3,ms.ToArray(),null);
				}
			});
		}

		/// <summary>
		/// Same request layout as the one-way call. The result callback is queued into _pending
		/// rather than run directly, so it fires only when the next flush command is applied, after
		/// the other actions queued before it.
		/// </summary>
		public void CallMethod(long objectid, int methodid, byte[] args, ResultCallback<byte[]> cb_result)
		{
			_cx.Post(clientcx =>
			{
				if(_isdisposed)
				{
					_cx.Post(() => clientcx.Post(() => cb_result(Status.NetworkError)));
					return;
				}
				using(MemoryStream ms = new MemoryStream())
				{
					RemotingUtils.WriteFlexLong(objectid, ms);
					_WriteMethodId(methodid,ms);
					ms.Write(args,0,args.Length);
					SendRequest(
						3,
						ms.ToArray(),
						(responsebytes,isfinal) =>
						{
							if(_isdisposed)
							{
								_cx.Post(() => clientcx.Post(() => cb_result(Status.NetworkError)));
								return;
							}
							int pos0 = 0;
							Status status = (Status)RemotingUtils.ReadString(responsebytes,ref pos0);
							if(status==Status.Success)
							{
								// The status prefix is stripped. For a 10-byte response whose
								// status took 2 bytes, the callback gets the remaining 8 bytes.
								byte[] realbytes = new byte[responsebytes.Length-pos0];
								Buffer.BlockCopy(responsebytes,pos0,realbytes,0,realbytes.Length);
								_pending.Add(() => clientcx.Post(() => cb_result(realbytes)));
							}
							else
							{
								_pending.Add(() => clientcx.Post(() => cb_result(status)));
							}
						});
				}
			});
		}

		/// <summary>
		/// The response is cast with as, so a response of another message type reaches cb as null.
		/// </summary>
		public void SendRequest<T>(global::Messaging.IMessage m,Action<T> cb)
			where T : class,IMessage
		{
			SendRequest(m,(mp,isf) =>
			{
				cb(mp as T);
			});
		}



		/// <summary>
		/// The message is encoded on the calling thread and sent as request 7 without a response
		/// handler.
		/// </summary>
		public void SendRequest(global::Messaging.IMessage m)
		{
			Log.WriteTrace("SENT REQUEST "+m);
			byte[] encoded = Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(m);
			_cx.Post(() => SendRequest(7,encoded,null));
		}

		/// <summary>
		/// The caller's thread is captured so cb runs there. The failed flag is shared by all
		/// responses to this request, so after the first empty or undecodable response, later ones
		/// are ignored.
		/// </summary>
		public void SendRequest(global::Messaging.IMessage m,Messaging.MessageResponseCallback cb)
		{
			CallingThread cx = CallingThread.Current;
			byte[] encoded = Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(m);

			Log.WriteTrace("SENT REQUEST "+m);
			_cx.Post(() =>
			{
				bool failed = false;

				SendRequest(7,encoded,(responsebytes,isfinal) =>
				{
					_cx.Post(() =>
					{
						if(failed)
						{
							return;
						}

					try
					{
						// An empty or null response is reported as not connected rather than
						// decoded.
						if(responsebytes==null || responsebytes.Length==0)
						{
							failed=true;
							cx.Post(() => cb(new NotConnectedErrorResponse(),isfinal));
						}
						else
						{
							var response = Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(responsebytes);
							if(isfinal)
							{
								Log.WriteTrace("GOT FINAL    "+response);
							}
							else
							{
								Log.WriteTrace("GOT NONFINAL "+response);
							}
							cx.Post(() => cb(response,isfinal));
						}
					}
					catch(Exception ex)
					{
						failed=true;
						Log.WriteWarning("error decoding response: "+ex);
						cx.Post(() => cb(new InvalidResponseErrorResponse(),isfinal));
					}
					});
				});
			});
		}

		/// <summary>
		/// Both timers are cancelled and the session is disposed before the base class tears down
		/// the connection.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			CallingThread.CancelTimer(_compactTableTimer);
			CallingThread.CancelTimer(_keepAliveTimer);

			_session.Dispose();

			base.Dispose(disposing);
		}
	}
}
