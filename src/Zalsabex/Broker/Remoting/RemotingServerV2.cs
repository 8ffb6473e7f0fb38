/*
 * Runs the server side of a remoting connection. Commands arrive on the reader thread and are
 * mostly posted onto one dedicated connection thread, where calls on exported objects are
 * dispatched and answered by request id. An object sent to the remote goes either inline by value
 * or by object id; an exported object waits in an awaiting-flush-ack table until the response to a
 * later flush request moves it into the held table. An outstanding-call table lets each request id
 * be claimed for its final answer at most once, whether by the handler, a GC of the target object,
 * an error path or the disconnect sweep. Work posted before Start finishes is queued and replayed
 * on the connection thread, and disposal reclaims held objects and cancels pending calls there.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;

using Base;
using Messaging;
using Eldelin;
using Zalsabex.Concurrency;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Zalsabex;

namespace Zalsabex.Broker.Remoting {
	public abstract class RemotingServerV2 : RemotingBaseProtocolV2, IRemotingContext
	{
		/// <summary>
		/// Dedicated thread with its own synchronization context; the object tables, type caches
		/// and outstanding-call table are meant to be touched only from it.
		/// </summary>
		readonly SynchronizationContextThread		_cx;
		static readonly Logger					Log = new Logger("remoting/remotingserverv2", "remotingdebug", Bits.Gate(new[] { "zalsabex.broker.remoting_debug" }), null, null, false);

		/// <summary>
		/// Guards _isstarted and _startactions together, so a Post either lands in the queue before
		/// Start drains it or goes straight to the thread afterwards.
		/// </summary>
		readonly object							_startlock				= new object();
		readonly object							_requestcontextlock		= new object();
		/// <summary>
		/// Guarded by _requestcontextlock; a request context removes itself from here when it sends
		/// its final response.
		/// </summary>
		readonly List<RequestContext>			_requestcontexts		= new List<RequestContext>();

		/// <summary>
		/// Objects whose flush the remote has acknowledged; _NotifyTransmitted moves entries here
		/// from the awaiting table.
		/// </summary>
		readonly Dictionary<long, RemoteObjectDescriptor> _remote_objs				= new Dictionary<long,RemoteObjectDescriptor>();
		/// <summary>
		/// Objects sent, or re-sent with new state, whose flush is not yet acknowledged; lookups
		/// check this table before the held one, so the newest descriptor and hash win.
		/// </summary>
		readonly Dictionary<long, RemoteObjectDescriptor> _remote_objs_awaiting_flush_ack	= new Dictionary<long,RemoteObjectDescriptor>();
		/// <summary>
		/// Oids written since the last Flush; Flush snapshots and clears it, and the flush ack
		/// moves exactly those oids.
		/// </summary>
		readonly List<long>							_object_ids_awaiting_flush		= new List<long>();
		
		readonly OutstandingCalls					_outstanding_calls;
		/// <summary>
		/// Both sample bits are read on every use with a default of 0, so a value of zero or less
		/// turns the sampling off.
		/// </summary>
		readonly Bit								_bit_pending_calls_sample	= Bits.Get("zalsabex.broker.remoting.pending_calls_sample_interval");
		readonly Bit								_bit_occupancy_sample		= Bits.Get("zalsabex.broker.remoting.occupancy_sample_interval");
		/// <summary>
		/// Counters for the two samplers; a log line is written when the counter hits a multiple of
		/// the interval.
		/// </summary>
		int											_call_register_count;
		int											_occupancy_sample_count;

		/// <summary>
		/// Maps a concrete CLR type to the descriptor _GetTypeDescriptor resolved for it, including
		/// ones found through an interface.
		/// </summary>
		readonly Dictionary<Type, TypeDescriptor>				_type_cache				= new Dictionary<Type,TypeDescriptor>();
		/// <summary>
		/// Type ids already defined to the remote; the first use of an id sends its definition, and
		/// later uses write only the id.
		/// </summary>
		readonly HashSet<int>									_typeids_sent_to_remote	= new HashSet<int>();
		readonly HashSet<int>									_eventids_sent_to_remote= new HashSet<int>();
		readonly TypeMappingHelper								_helper					= new TypeMappingHelper();
		/// <summary>
		/// Stack of objects being serialized right now; each push is popped in a finally, and
		/// _PutObject checks it to break cycles.
		/// </summary>
		readonly List<object>									_reentrant_serialize_objs= new List<object>();
																
		/// <summary>
		/// Set by every send that creates or changes remote state; Flush checks and clears it.
		/// </summary>
		bool										_flushpending;
		readonly Action<long, string>				_latency_cb;

		readonly List<Action>						_startactions			= new List<Action> ();
		bool										_isstarted				= false;
		/// <summary>
		/// Zero until Start's posted init action runs; it is read from other threads by
		/// _WarnIfOffThread and DispatchEvent.
		/// </summary>
		volatile int								_threadid;

		/// <summary>
		/// Only the first five off-thread hits log a stack trace.
		/// </summary>
		const int                                 c_max_offthread_stacks  = 5;
		int                                       _offthread_count;

		const int                                 c_occupancy_scan_limit  = 5000;

		public RemotingServerV2(Socket socket, Action<long, string> latency_cb = null) : base(socket)
		{
			_cx = new SynchronizationContextThread( "RemotingServerV2" );
			_latency_cb = latency_cb;

			// The call table reports through _WarnIfOffThread whenever its methods run off the
			// connection thread.
			_outstanding_calls = new OutstandingCalls(where => _WarnIfOffThread(where, null));
		}

		/// <summary>
		/// Runs the action on the connection thread and waits for it; unlike Post, it does not go
		/// through the start queue.
		/// </summary>
		public void Send(Action a)
		{
			_cx.Send(a);
		}

		/// <summary>
		/// Until Start's init action sets _isstarted, actions are kept in _startactions and later
		/// replayed in the order they arrived.
		/// </summary>
		public void Post(Action a)
		{
			lock(_startlock)
			{
				if (_isstarted)
					_cx.Post(a);
				else
					_startactions.Add(a);
			}
		}

		public void Start()
		{
			// OnSyncInit runs synchronously on the new thread before any posted work, including
			// the init action below.
			_cx.Start();

			_cx.Send(OnSyncInit);

			_cx.Post(
				() =>
				{
					try
					{
						// The hooks are called by hand here because they are subscribed only in
						// the finally below, after this action has already been entered.
						OnBeforeEntry();
						OnEntry();			// won't fire from Post, must have signed up to cx events before Post
						OnInit();
					}
					finally
					{
						// Subscribing in finally wires the hooks even when OnInit throws; from
						// then on every entry and exit of the context fires them, and OnAfterExit
						// flushes.
						_cx.BeforeEntry += OnBeforeEntry;
						_cx.AfterExit += OnAfterExit;
						_cx.Entry += OnEntry;
						_cx.Exit += OnExit;

						// The id is recorded only here, where the code is known to be on the
						// connection thread; before this point _WarnIfOffThread stays silent.
						_threadid = Environment.CurrentManagedThreadId;

						List<Action> actions;
						// Setting the flag and snapshotting the queue under one lock means no Post
						// can slip in between and be lost.
						lock ( _startlock ) 
						{
							_isstarted = true;

							actions = _startactions.ToList();
							_startactions.Clear();
						}

						// Replayed outside the lock on the connection thread; anything posted
						// after the flag flip sits in the context queue, so it runs after these.
						foreach(Action a in  actions)
						{
							a();
						}
					}
				}
			);
		}

		void _CheckThread()
		{
			if( _threadid != Environment.CurrentManagedThreadId )
			{
				throw new InvalidOperationException("bad remoting threading");
			}
		}

		/// <summary>
		/// Callable from any thread, so the count uses Interlocked. For example, hits 1 to 5 log a
		/// stack trace, the 5th also logs the suppression notice, and after that only hits 1000,
		/// 2000 and so on log a count.
		/// </summary>
		void _WarnIfOffThread(string where, object o)
		{
			if (_threadid == 0) return;
			if (_threadid == Environment.CurrentManagedThreadId) return;

			int count = Interlocked.Increment(ref _offthread_count);
			if (count <= c_max_offthread_stacks)
			{
				Log.WriteError("{0} called off the connection thread (expected {1}, got {2}) for {3}:\n{4}", where, _threadid,
				               Environment.CurrentManagedThreadId, o == null ? "null" : o.GetType().FullName, Environment.StackTrace);
				if (count == c_max_offthread_stacks)
				        Log.WriteError("off-thread warning limit reached, suppressing stack traces (will log a count every 1000 hits)");
			}
			else if (count % 1000 == 0)
			{
				Log.WriteError("{0} off-thread calls so far (latest: {1} for {2})", count, where, o == null ? "null" : o.GetType().FullName);
			}
		}


		/// <summary>
		/// Runs on the reader thread. Commands 1 and 7 are handled inline; the others are posted
		/// onto the connection thread, where they run in the order they arrived.
		/// </summary>
		protected override void OnRequestReceived(int cmd, int? rid, byte[] body)
		{
			// response handler is a special case I guess....
			//
			if(cmd == 1)
			{
				// Command 1 replies with its own request body under the same rid.
				if( rid != null )
				{
					SendResponse( (int) rid, body, true );		// ok to do from reader thread
					FlushDeferredWrites();						// for ThreadedConnection, since read delivers data synchronously
				}

				// Sampling is posted because it reads tables that belong to the connection thread.
				if (_bit_occupancy_sample.GetInt(0) > 0) Post(_MaybeSampleOccupancy);
			}
			else if(cmd == 2)				// GETSERVICE
			{
				if(rid != null)
				{
                    // rid was checked above, so the cast inside the posted lambda cannot fail.
                    Post(() => OnGetService( (int) rid, body ));
				}
				else
				{
					Log.WriteWarning("got getsvc without rid. this doesn't make sense");
				}
			}
			else if(cmd == 3)				// CALL
			{
				Post(
					()=>
					{
						OnCall(rid, body);
					}
				);
			}
			else if(cmd == 4)				// GCOBJECT
			{
				Post(
					()=>
					{
						OnGcObjs(rid, body);
					}
				);
			}
			else if(cmd == 5)				// DEFINETYPE
			{
				Post(
					()=>
					{
						OnDefineType(body);
					}
				);
			}
			else if(cmd == 6)				// DEFINEMETH
			{
				Post(
					()=>
					{
						OnDefineMethod(body);
					}
				);
			}
            else if (cmd == 7)               // message
            {
                try
                {
                    // Messages are decoded and dispatched right here on the reader thread. Because
                    // the try also wraps OnDispatchMessage, an exception from the handler is
                    // logged with the same deserialize warning and gets no response.
                    RequestContext sc = new RequestContext( this, rid );
                    IMessage m = PELRAVIAMessageHelper.DecodeBinaryMessage( body );

                    OnDispatchMessage(sc, m );
                }
                catch ( Exception ee )
                {
                    Log.WriteWarning( "failed to deserialize message: {0}", ee);
                }
            }
			else
			{
				Log.WriteWarning("unrecognized server cmd {0}", cmd);
			}
		}

		/// <summary>
		/// Implementations answer through the IRequestContext, which encodes each reply and allows
		/// only one final response.
		/// </summary>
		protected abstract void OnDispatchMessage(IRequestContext cx, IMessage r);

		protected void OnDefineType(byte[] r)
		{
			_helper.DefineType(r);
		}

		public PropertyMapping[] GetPropertyMapping(TypeDescriptor tdesc)
		{
			return _helper.GetPropertyMapping(tdesc);
		}

		protected void OnDefineMethod(byte[] r)
		{
			_helper.DefineMethod(r);
		}

		/// <summary>
		/// These counters are only touched on the connection thread, so they are plain ints.
		/// </summary>
		int _stale_oid_count;
		int _dispatch_throw_count;
		const int c_max_oncall_logs      = 5;
		const int c_oncall_log_interval  = 1000;

		/// <summary>
		/// Body layout: flex-int object id, flex-int remote method id, then the arguments, which
		/// the adapter reads from pos. Each failure path answers the rid with a status-only final
		/// response; a null rid is a one-way call and never gets any reply.
		/// </summary>
		void OnCall(int? rid, byte[] r)
		{
			// Times the call from its start on the connection thread until its response is
			// written; the latency callback reports the result.
			Stopwatch sw = Stopwatch.StartNew();
			int pos = 0;
			int remote_objid;
			int local_methodid;
			int remote_methodid;

			remote_objid = RemotingUtils.ReadFlexInt(r, ref pos);
			remote_methodid = RemotingUtils.ReadFlexInt(r, ref pos);

			RemoteObjectDescriptor desc;
			try
			{
				// Throws RemotingException for an oid in neither table; a hit stamps the entry's
				// LastTouch.
				desc = _GetRemoteObject(remote_objid);
				local_methodid = _helper.GetLocalMethodId(remote_methodid);
			}
			catch(MissingMethodException ee)
			{
				Log.WriteWarning("missing method: '" + _helper.GetRemoteMethodName(remote_methodid) + "'" );
				if( rid != null )
				{
					// The rid is not registered yet, so this only removes an entry that may
					// already be there under it before the status goes out.
					_outstanding_calls.TryClaim((int)rid);
					_SendStatusFinal((int)rid, Status.MissingMethod);
				}
				// return, ignore, but dont crash, could be a sync issue with callbacks
				return;
			}
			catch(RemotingException ee)
			{
				// object id not in either object table -- e.g. a GCOBJECT for it landed ahead of a queued CALL.
				// answer the rid Canceled; log the first few occurrences, then every 1000th.
				_stale_oid_count++;
				// Occurrences 1 to 5 are logged, then every 1000th.
				if (_stale_oid_count <= c_max_oncall_logs || _stale_oid_count % c_oncall_log_interval == 0)
				        Log.WriteWarning("call for object {0} that is no longer held: {1} (occurrence {2})", remote_objid, ee.Message, _stale_oid_count);

				if( rid != null )
				{
					_outstanding_calls.TryClaim((int)rid);
					_SendStatusFinal((int)rid, Status.Canceled);
				}
				return;
			}

			// register before Call dispatches, so a GCOBJECT racing this call still finds and claims the rid.
			// a rid that is already registered means the rid counter desynced: answer this request
			// UnexpectedError and move on.
			bool registered = rid != null && _outstanding_calls.Register((int)rid, remote_objid);
			// One-way calls (rid null) are never registered, so their callback below returns
			// without sending anything.
			if (rid != null && !registered)
			{
				// TryClaim removes the earlier registration under this rid, so the call already in
				// flight will find its rid claimed and send nothing of its own.
				_outstanding_calls.TryClaim((int)rid);
				_SendStatusFinal((int)rid, Status.UnexpectedError);
				return;
			}
			if (registered)
				_MaybeSamplePendingCalls();

			try
			{
				// The adapter may call the callback synchronously or later. Whichever claims the
				// rid first answers it: this callback, a GCOBJECT cancel, or the disconnect sweep.
				desc.TypeDescriptor.TypeAdapter.Call(
					desc.Object, local_methodid, r, ref pos,
					new ResultCallback<byte[]>(
						delegate( Result<byte[]> result )
						{
                            // A failed claim means the rid was already answered, for example
                            // Canceled by a GC, so the result is dropped.
                            if( rid == null || !_outstanding_calls.TryClaim( (int) rid ) )
                                return;

                            try
                            {
                                using (MemoryStream s = new MemoryStream())
                                {
                                    // Response layout: the status string, then on success the raw
                                    // result bytes with no length prefix.
                                    RemotingUtils.WriteString((string)result.Status, s);
                                    if (result.IsSuccess)
                                        s.Write(result.Value, 0, result.Value.Length);

                                    // Marks the transport dirty so the next Flush, usually from
                                    // OnAfterExit, sends its ack round.
                                    _flushpending = true;
                                    sw.Stop();
                                    SendResponse((int)rid, s.ToArray(), true);
                                }
                            }
                            catch (Exception ee)
                            {
                                Log.WriteException("remoting response send", ee);
                                // The rid was claimed above, so the status-only error is written
                                // directly rather than through another claim.
                                _SendStatusFinal((int)rid, Status.UnexpectedError);
                                return;
                            }

                            // The latency callback runs on a pool thread, not the connection
                            // thread; the method name is looked up there as well.
                            if (_latency_cb != null)
                                CallingThread.Current.DoThreadPoolWork(_ => _latency_cb(sw.ElapsedMilliseconds, _helper.GetMethodName(local_methodid)));
						}
					)
				);
			}
			catch(MissingMethodException ee)
			{
				// This catch covers a MissingMethodException thrown by the adapter's Call itself.
				Log.WriteWarning("missing method for object {0}: '{1}'",	remote_objid, _helper.GetRemoteMethodName(remote_methodid) );
				// answer only if we can still claim the rid -- if it's already been answered, don't write a
				// second response for it.
				if (rid != null && _outstanding_calls.TryClaim((int)rid))
					_SendStatusFinal((int)rid, Status.MissingMethod);
			}
			catch(Exception ee)
			{
				// thrown before dispatch returned: claim the rid here and answer UnexpectedError, unless it
				// has already been answered.
				_dispatch_throw_count++;
				// The first five throws log full exceptions; after that only every 1000th logs a
				// count.
				if (_dispatch_throw_count <= c_max_oncall_logs)
				{
					Log.WriteException("remoting call dispatch", ee);
					if (_dispatch_throw_count == c_max_oncall_logs)
					        Log.WriteError("remoting call dispatch: exception limit reached, suppressing stack traces (will log a count every {0} hits)", c_oncall_log_interval);
				}
				else if (_dispatch_throw_count % c_oncall_log_interval == 0)
				{
					Log.WriteError("remoting call dispatch threw {0} times so far (latest for object {1}: {2}: {3})", _dispatch_throw_count, remote_objid,
					               ee.GetType().FullName, ee.Message);
				}
				// The claim fails when the callback already ran synchronously before the throw and
				// sent the result.
				if (rid != null && _outstanding_calls.TryClaim((int)rid))
					_SendStatusFinal((int)rid, Status.UnexpectedError);
			}
		}

		/// <summary>Write a status-only final response for a call, and mark the transport dirty. Caller is
		/// responsible for claiming the rid from _outstanding_calls before calling this.</summary>
		void _SendStatusFinal(int rid, Status status)
		{
			// The body holds only the status string.
			using (MemoryStream s = new MemoryStream())
			{
				RemotingUtils.WriteString((string)status, s);
				_flushpending = true;
				SendResponse(rid, s.ToArray(), true);
			}
		}

		/// <summary>Answer every pending call made against <paramref name="oid"/> with
		/// <see cref="Status.Canceled"/>. Claims each rid from _outstanding_calls so a later
		/// handler-returned response is suppressed.</summary>
		void _CancelOutstandingCallsFor(long oid)
		{
			// When nothing is pending, this skips the scan that would otherwise run for every GC'd
			// oid.
			if (_outstanding_calls.Count == 0) return;
			// ClaimForObject removes the rids before returning them, so a handler that finishes
			// later finds nothing to claim.
			foreach (int rid in _outstanding_calls.ClaimForObject(oid))
				_SendStatusFinal(rid, Status.Canceled);
		}

		/// <summary>Disconnect sweep: answer every still-pending call with Canceled and drain the outstanding-
		/// call table.</summary>
		void _CancelAllOutstandingCalls()
		{
			foreach (int rid in _outstanding_calls.ClaimAll())
				_SendStatusFinal(rid, Status.Canceled);
		}

		/// <summary>Optional INFO sample of the outstanding-call table size, once every N registered calls
		/// (N from the pending-calls sample bit; off when zero or less).</summary>
		void _MaybeSamplePendingCalls()
		{
			// With an interval of 100, a line is logged on the 100th, 200th, and so on registered
			// call.
			int interval = _bit_pending_calls_sample.GetInt(0);
			if (interval <= 0) return;
			if (++_call_register_count % interval != 0) return;
			Log.WriteInfo("pending SERVERCMD_CALLs: {0} in flight (high-water {1})",
			               _outstanding_calls.Count, _outstanding_calls.HighWaterMark);
		}

		/// <summary>Optional INFO sample of the two remoting object tables, once every N events
		/// (N from the occupancy sample bit; off when zero or less).</summary>
		void _MaybeSampleOccupancy()
		{
			int interval = _bit_occupancy_sample.GetInt(0);
			if (interval <= 0) return;
			if (++_occupancy_sample_count % interval != 0) return;
			_LogOccupancy("held", _remote_objs);
			_LogOccupancy("awaiting-flush", _remote_objs_awaiting_flush_ack);
			_LogOccupancyOverlap();
		}

		/// <summary>Log the number of distinct oids across both tables. The overlap is only counted while the
		/// smaller table stays within the scan limit.</summary>
		void _LogOccupancyOverlap()
		{
			// The naive total counts an oid that sits in both tables twice. For example, 10 held,
			// 3 awaiting and 2 shared give 13 - 2 = 11 distinct.
			int naive_total = _remote_objs.Count + _remote_objs_awaiting_flush_ack.Count;
			int overlap;
			if (!TryCountOverlap(_remote_objs, _remote_objs_awaiting_flush_ack, c_occupancy_scan_limit, out overlap))
		        Log.WriteInfo("occupancy[distinct]: <= {0} entries (overlap not computed, {1} entries over {2})", naive_total, Math.Min(_remote_objs.Count, _remote_objs_awaiting_flush_ack.Count), c_occupancy_scan_limit);
			else
		        Log.WriteInfo("occupancy[distinct]: {0} entries ({1} oid(s) in both tables)", naive_total - overlap, overlap);
		}

		/// <summary>Overlap count: iterate the smaller table, Dictionary.ContainsKey the bigger. Returns false
		/// without counting when the smaller table is larger than scan_limit.</summary>
		internal static bool TryCountOverlap(Dictionary<long, RemoteObjectDescriptor> a, Dictionary<long, RemoteObjectDescriptor> b, int scan_limit, out int overlap)
		{
			Dictionary<long, RemoteObjectDescriptor> smaller, bigger;
			// On equal counts a is treated as the smaller table.
			if (a.Count <= b.Count) { smaller = a; bigger = b; }
			else { smaller = b; bigger = a; }

			overlap = 0;
			// overlap stays 0 when this returns false.
			if (smaller.Count > scan_limit) return false;

			foreach (long oid in smaller.Keys)
				if (bigger.ContainsKey(oid))
					overlap++;

			return true;
		}

		/// <summary>Summarize one table: size, age of its coldest entry, and the top 10 type names. Past
		/// scan_limit entries the type tally only counts every Nth entry and scales the counts up.</summary>
		internal static OccupancySummary SummarizeOccupancy(Dictionary<long, RemoteObjectDescriptor> table, long now, int scan_limit)
		{
			// Integer division sets the sampling step. For example, 12000 entries with a limit of
			// 5000 give a stride of 2, so every second entry is tallied and each count is doubled;
			// 5000 or fewer give a stride of 1.
			int stride = table.Count > scan_limit ? table.Count / scan_limit : 1;

			long oldest = long.MaxValue;
			Dictionary<string, int> mix = new Dictionary<string, int>();
			int i = 0;
			foreach (RemoteObjectDescriptor d in table.Values)
			{
				// The oldest touch is taken over every entry, not only the sampled ones.
				if (d.LastTouch < oldest) oldest = d.LastTouch;
				if (i++ % stride != 0) continue;
				string name = d.TypeDescriptor == null ? "<null>" : d.TypeDescriptor.Name;
				int c; mix.TryGetValue(name, out c);
				mix[name] = c + 1;
			}

			// The top 10 names by sampled count are multiplied back by the stride to estimate the
			// real counts.
			string mix_str = string.Join(", ", mix.OrderByDescending(kv => kv.Value).Take(10)
			        .Select(kv => $"{kv.Key}={kv.Value * stride}"));

			// LastTouch holds Stopwatch ticks, so dividing by Frequency gives seconds; an empty
			// table gives 0 instead of an age measured from long.MaxValue.
			double age = table.Count == 0 ? 0.0 : (now - oldest) / (double)Stopwatch.Frequency;
			return new OccupancySummary(table.Count, age, stride, mix_str);
		}

		/// <summary>
		/// Values for one occupancy log line; Stride above 1 marks the type counts as estimates.
		/// </summary>
		internal readonly struct OccupancySummary {
			public readonly int    Count;
			public readonly double OldestAgeSeconds;
			public readonly int    Stride;
			public readonly string TypeMix;

			public OccupancySummary(int count, double oldest_age_seconds, int stride, string type_mix)
			{
				Count = count;
				OldestAgeSeconds = oldest_age_seconds;
				Stride = stride;
				TypeMix = type_mix;
			}
		}

		void _LogOccupancy(string label, Dictionary<long, RemoteObjectDescriptor> table)
		{
			if (table.Count == 0)      { Log.WriteInfo("occupancy[{0}]: empty", label); return; }

			OccupancySummary summary = SummarizeOccupancy(table, Stopwatch.GetTimestamp(), c_occupancy_scan_limit);

			Log.WriteInfo("occupancy[{0}]: {1} entries, oldest touch {2:F1}s ago, types{3}: {4}", label, summary.Count, summary.OldestAgeSeconds, summary.Stride > 1 ? $" (~1 in {summary.Stride})" : "", summary.TypeMix);
		}

		/// <summary>
		/// Body layout: a flex-int count followed by that many flex-long oids. An oid this side
		/// does not hold is skipped, but calls against it are still cancelled.
		/// </summary>
		void OnGcObjs(int? rid, byte[] r)
		{
			int pos = 0;

			int n = RemotingUtils.ReadFlexInt(r, ref pos);

			for(int i = 0 ; i < n ; i++)
			{
				long remote_objid = RemotingUtils.ReadFlexLong(r, ref pos);

				// unbind and forget the object if this connection holds it, then answer any pending
				// calls against it with Canceled.
				RemoteObjectDescriptor desc;
				if( _TryGetRemoteObjectDescriptor( remote_objid, out desc ) )
				{
					// The object is unbound before it is dropped from the tables; a failed unbind
					// is only logged.
					_UnbindHeld(desc.Object, desc.TypeDescriptor);

					// An oid can sit in both tables at once, held and also re-sent with new state,
					// so it is removed from each.
					_remote_objs.Remove( remote_objid );
					_remote_objs_awaiting_flush_ack.Remove( remote_objid );
				}

				// This also cancels calls registered for an oid this connection no longer holds.
				_CancelOutstandingCallsFor(remote_objid);
			}

			if( rid != null )
			{
				// The empty acknowledgement is sent once, after every oid in the batch has been
				// processed.
				SendResponse( (int) rid, RemotingUtils.EmptyBytes, true );
			}
		}

		/// <summary>
		/// The request body is a GUID. The reply is a status string and an object reference, with 0
		/// on failure, which GetObject reads back as null.
		/// </summary>
		void OnGetService(int rid, byte[] body)
		{
			int pos = 0;

			Guid guid = RemotingUtils.ReadGuid(body, ref pos);

			OnGetService( guid, result =>
			{
				using (MemoryStream s = new MemoryStream())
				{
					RemotingUtils.WriteString((string)result.Status, s);
					if ( result.IsSuccess )
					        _PutObject(result.Value, s);
					else
					        RemotingUtils.WriteFlexLong(0, s);

					// Flush runs before the reply is sent, so the flush request is issued ahead of
					// the response that refers to the exported object.
					Flush();

					SendResponse(rid, s.ToArray(), true); // don't bother using PELRAVIA for response
				}
			});
		}

		protected abstract void OnGetService(Guid guid, ResultCallback<object> cb_result);

		/// <summary>
		/// Resolution order: the per-type cache, a binding for the concrete type, then a unique
		/// leaf-most bound interface. A failed lookup is not cached and throws again on every
		/// attempt.
		/// </summary>
		TypeDescriptor _GetTypeDescriptor(object o)
		{
			Type type = o.GetType();
			TypeDescriptor td;

			if( _type_cache.TryGetValue( type, out td ) )
			        return td;

			if( _helper.TryGetType( type, out td ) )
			{
				_type_cache[type] = td;
				return td;
			}

			// Keeps only those implemented interfaces for which the helper has a descriptor.
			var candidates = type.GetInterfaces().TryGetValues<Type, TypeDescriptor>( _helper.TryGetType );

			// of the bound interfaces, keep the ones no other candidate's interfaces extend (the leaf of the
			// interface chain); exactly one must remain.
			var baseifaces = candidates.SelectMany( x => x.Type.GetInterfaces() ).ToSet();
			var leafmost = candidates.Where( x => !baseifaces.Contains( x.Type ) ).ToList();
			if( leafmost.Count == 0 )
				throw new RemotingException( string.Format("Binding not found for {0}", type.FullName) );

			if( leafmost.Count > 1 )
				throw new RemotingException( string.Format("Ambiguous binding for {0}", type.FullName) );

            return _type_cache[type] = leafmost[0];
		}

		void IRemotingContext.RegisterType(TypeDescriptor tdesc)
		{
			_helper.RegisterType(tdesc);
		}

		void IRemotingContext.PutObject(object o, Stream stream, bool inline)
		{
            _PutObject(o, stream, inline);
		}

        /// <summary>
        /// == on object compares references, so an object with an overridden Equals still matches
        /// only itself.
        /// </summary>
        bool _Contains(List<object> os, object o)
        {
            foreach (object i in os)
            {
                if (i == o)
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Writes one of three forms to the stream: 0 for null; 1, a type id and a length-prefixed
		/// value for inline data; otherwise the object's id, with any definition sent out of band
		/// as its own request.
		/// </summary>
		void _PutObject(object o, Stream stream, bool inline = false)
		{
            _WarnIfOffThread("_PutObject", o);

			if (o == null)
			{
				RemotingUtils.WriteFlexLong(0, stream);
				return;
			}

			TypeDescriptor tdesc = _GetTypeDescriptor(o);
			// Because 1 is the inline marker, an object whose id is 1 can only be written by
			// value.
			long oid = ObjectId.Get(o);

			// write objid of 1 with a serialized value of...   (value move)
			// 
			if (inline || oid == 1 || tdesc.RemotingStrategy == RemotingStrategy.Value)
			{
				RemotingUtils.WriteFlexLong(1, stream);
				_WriteTypeId(tdesc, stream);

				// Pushing the object first means a nested _PutObject on the same object takes the
				// recursion breaker and does not recurse.
				_reentrant_serialize_objs.Add(o);
				try
				{
					int lp = RemotingUtils.BeginLengthPrefix(stream);
					tdesc.TypeAdapter.Serialize(o, stream);
					RemotingUtils.EndLengthPrefix(stream, lp);
				}
				finally
				{
					_reentrant_serialize_objs.RemoveAt(_reentrant_serialize_objs.Count - 1);
				}
			}

			// recursion breaker
			//
			else if (_Contains(_reentrant_serialize_objs, o))
			{
				using (MemoryStream newStream = new MemoryStream())
				{
					RemotingUtils.WriteFlexLong(oid, newStream);
					_WriteTypeId(tdesc, newStream);

					SendRequestThatNeedsFlush(4, newStream.ToArray());
				}

				RemotingUtils.WriteFlexLong(oid, stream);
			}

			else
			{
				RemoteObjectDescriptor desc;
				// If the remote does not know the object yet, it is bound, serialized into its own
				// command 3 request and tracked as awaiting a flush ack.
				if (!_TryGetRemoteObjectDescriptor(oid, out desc))
				{
					tdesc.TypeAdapter.Bind(o);

					// write objid of oid and a out of band value...
					byte[] bytes;
					long hash;
					using (MemoryStream s = new MemoryStream())
					{
					_reentrant_serialize_objs.Add(o);
					try { tdesc.TypeAdapter.Serialize(o, s); }
					finally { _reentrant_serialize_objs.RemoveAt(_reentrant_serialize_objs.Count - 1); }

					bytes = s.ToArray();
					// The hash is stored so NotifyStateChange can skip a resend when the
					// serialized state has not changed.
					hash = RemotingUtils.Hash(bytes);
                    }

					using (MemoryStream newStream = new MemoryStream())
					{
						RemotingUtils.WriteFlexLong(oid, newStream);
						_WriteTypeId(tdesc, newStream);
						newStream.Write(bytes, 0, bytes.Length);

						// Recording the oid here makes the next Flush's ack move the object into
						// the held table.
						_object_ids_awaiting_flush.Add(oid);

						// note: we'll hang on to this object later when we decide the client has it
						_remote_objs_awaiting_flush_ack[oid] = new RemoteObjectDescriptor(hash, o, tdesc);

						SendRequestThatNeedsFlush(3, newStream.ToArray());
					}

					_MaybeSampleOccupancy();
					// The caller's stream gets only the id; the value went ahead in the separate
					// request.
					RemotingUtils.WriteFlexLong(oid, stream);
				}
				else
				{
					// The remote already has this object in one of the tables, so only the id is
					// written and the state is not resent; NotifyStateChange carries updates.
					RemotingUtils.WriteFlexLong(oid, stream);
				}
			}
		}

		/// <summary>
		/// OnCall and GetObject rely on this throwing RemotingException for an unknown oid.
		/// </summary>
		RemoteObjectDescriptor _GetRemoteObject(long oid)
		{
			RemoteObjectDescriptor desc;
			if (!_TryGetRemoteObjectDescriptor(oid, out desc))
			{
                throw new RemotingException($"failed to look up object id {oid}");
			}

			return desc;
		}

		void _WriteTypeId(TypeDescriptor tdesc, Stream stream)
		{
            // HashSet.Add is true only the first time, and that is when a command 7 definition is
            // sent: the id, the name, the property count, then each property's name and integer
            // type.
            if (_typeids_sent_to_remote.Add(tdesc.Id))
            {
                using (MemoryStream ss = new MemoryStream())
                {
                    RemotingUtils.WriteFlexInt(tdesc.Id, ss);
                    RemotingUtils.WriteString(tdesc.Name, ss);
                    RemotingUtils.WriteFlexInt(tdesc.Properties.Length, ss);
                    foreach (var pdesc in tdesc.Properties)
                    {
                        RemotingUtils.WriteString(pdesc.Name, ss);
                        RemotingUtils.WriteInteger((int)pdesc.Type, ss);
                    }
                    SendRequestThatNeedsFlush(7, ss.ToArray());
                }
            }

			RemotingUtils.WriteFlexInt(tdesc.Id, stream);
		}

		void _WriteEventId(int eid, Stream stream)
		{
            // Events work the same way: the first use sends a command 8 with the id and event
            // name.
            if (_eventids_sent_to_remote.Add(eid))
            {
                using (MemoryStream ss = new MemoryStream())
                {
                    RemotingUtils.WriteFlexInt(eid, ss);
                    RemotingUtils.WriteString(_helper.GetEventName(eid), ss);
                    SendRequestThatNeedsFlush(8, ss.ToArray());
                }
            }

			RemotingUtils.WriteFlexInt(eid, stream);
		}

		protected override void OnEndResume()
		{
			Log.WriteDebug("OnEndResume");

			// Sends command 9 with an empty body and no response callback.
			SendRequest(9, new byte[0], null, false);
		}

		/// <summary>
		/// Reads the forms the remote writes: 0 is null, 1 is an inline value with the remote type
		/// id and byte size, and any other value is the id of an object this side has exported.
		/// </summary>
		object IRemotingContext.GetObject(byte[] state, ref int pos)
		{
			long oid = RemotingUtils.ReadFlexLong(state, ref pos);

			if (oid == 0)
			{
				return null;
			}
			else if (oid == 1)
			{
				int remote_type = RemotingUtils.ReadFlexInt(state, ref pos);
				// The size is used only to skip the payload of an unknown type; for a known type,
				// Populate advances pos itself.
				int sizeOfVal = RemotingUtils.ReadFlexInt(state, ref pos);

				TypeDescriptor tdesc = _helper.GetTypeByRemoteTypeId(remote_type);
				if (tdesc == null)
				{
					pos += sizeOfVal; // bypass serialized data for this unknown typeid
					Log.WriteWarning("ignoring value object of unknown type {0}", _helper.GetUnknownTypeName( remote_type ) );
					return null;
				}

				object ret = tdesc.TypeAdapter.Create(1);
				tdesc.TypeAdapter.Populate(this.GetPropertyMapping(tdesc), ret, true, state, ref pos);
				return ret;
			}
			else
			{
				// A reference to an oid in neither table throws RemotingException.
				RemoteObjectDescriptor desc = _GetRemoteObject(oid);
				return desc.Object;
			}
		}

		void IRemotingContext.NotifyEvent(object o, int eid, byte[] args)
		{
            // Command 2 carries the oid, the event id (defined first if it is new) and the raw
            // args; the oid is not checked against the tables.
            long oid = ObjectId.Get(o);

			using (MemoryStream s = new MemoryStream())
			{
				RemotingUtils.WriteFlexLong(oid, s);
				_WriteEventId(eid, s);
				s.Write(args, 0, args.Length);

				SendRequestThatNeedsFlush(2, s.ToArray());
			}
		}

        /// <summary>
        /// Created on first use and reused, so each cross-thread dispatch passes the action as post
        /// state and does not build a new closure.
        /// </summary>
        SendOrPostCallback _dispatcheventcontained_cb;

        void IRemotingContext.DispatchEvent(Action dispatch)
        {
            // already on the connection thread: run straight through.
            if (_threadid != 0 && _threadid == Environment.CurrentManagedThreadId)
            {
                _DispatchEventContained(dispatch);
                return;
            }

            // before Start has run, queue it with the other start actions.
            lock ( _startlock )
            {
                // Posting to _cx directly, with dispatch as the state argument, is equivalent to
                // Post after start; before start the action joins the start queue.
                if ( _isstarted )
                    _cx.Post(_dispatcheventcontained_cb ?? (_dispatcheventcontained_cb = o => _DispatchEventContained((Action) o)), dispatch);
                else
                    _startactions.Add ( () => _DispatchEventContained ( dispatch ) );
            }
        }

        // an event dispatch that throws leaves this connection's serializer state unreliable:
        // log it and break the connection.
        void _DispatchEventContained(Action dispatch )
        {
            try
            {
                dispatch();
            }
            catch ( Exception e )
            {
                Log.WriteException( "adapter event serialization failed; breaking this connection instead of leaving its serializer state desynced", e );
                // SetSocket(null, null) detaches the transport before Dispose posts its own
                // teardown onto this thread.
                SetSocket(null, null);
                Dispose();
            }
        }

		/// <summary>
		///  you must call this after you change a field within an IRemoting object exactly once
		/// </summary>
		public void NotifyStateChange( object o )
		{
            // Re-serializes the object and sends command 5 only when the hash differs from the
            // last recorded one. Objects the remote does not know are ignored.
            _WarnIfOffThread("NotifyStateChange", o);

			long oid = ObjectId.Get(o);

			RemoteObjectDescriptor desc;
			if(!_TryGetRemoteObjectDescriptor(oid, out desc))
			{
				// if the remote doesnt know about this object, we don't care
				return;
			}

			TypeDescriptor tdesc = _GetTypeDescriptor(o);

			long hash;
			byte[] body;
			using (MemoryStream s = new MemoryStream())
			{
				_reentrant_serialize_objs.Add(o);
				try { tdesc.TypeAdapter.Serialize(o, s); }
				finally { _reentrant_serialize_objs.RemoveAt(_reentrant_serialize_objs.Count - 1); }
                body = s.ToArray();
                hash = RemotingUtils.Hash(body);
			}

            // An equal hash means the remote already has this state, so nothing is sent and the
            // tables stay as they are.
            if (desc.Hash == hash)
                return;

            using (MemoryStream s = new MemoryStream())
            {
                // write objid of sizeInBytes and bytes of previously serialized value...
                RemotingUtils.WriteFlexLong(oid, s);
                _WriteTypeId(tdesc, s);
                s.Write(body, 0, body.Length);

                // An oid can appear more than once in the flush list; _NotifyTransmitted finds
                // nothing in the awaiting table on a later pass and skips it.
                _object_ids_awaiting_flush.Add(oid);

                // note: we'll hang on to this object later when we decide the client has it
                _remote_objs_awaiting_flush_ack[oid] = new RemoteObjectDescriptor(hash, o, tdesc);

                SendRequestThatNeedsFlush(5, s.ToArray());
			}

			_MaybeSampleOccupancy();
		}

        /// <summary>
        /// Every request that creates or changes remote state goes through here, so the next Flush
        /// sends an ack round.
        /// </summary>
        void SendRequestThatNeedsFlush(int cmd, byte[] body, ResponseCallback callback = null)
		{
			_flushpending = true;

			SendRequest(cmd, body, callback, false);
		}

		bool _TryGetRemoteObjectDescriptor(long oid, out RemoteObjectDescriptor desc)
		{
			// Both tables are searched with the current timestamp, so any successful lookup counts
			// as a touch.
			return TryResolve(_remote_objs_awaiting_flush_ack, _remote_objs, oid, Stopwatch.GetTimestamp(), out desc);
		}

		// look up an object the remote knows about: entries awaiting a flush ack first, then held ones.
		// a hit stamps the entry's last touch.
		internal static bool TryResolve(Dictionary<long,RemoteObjectDescriptor> awaiting_flush_ack, Dictionary<long,RemoteObjectDescriptor> held, long oid, long now, out RemoteObjectDescriptor desc)
		{
			// GetValueRefOrNullRef returns a reference into the dictionary's storage, so the
			// LastTouch write updates the stored struct; a TryGetValue copy would not. Neither
			// dictionary may change while these refs are held.
			ref RemoteObjectDescriptor pending = ref CollectionsMarshal.GetValueRefOrNullRef(awaiting_flush_ack, oid);
			if (!Unsafe.IsNullRef(ref pending)) { pending.LastTouch = now; desc = pending; return true; }
			ref RemoteObjectDescriptor old = ref CollectionsMarshal.GetValueRefOrNullRef(held, oid);
			if (!Unsafe.IsNullRef(ref old)) { old.LastTouch = now; desc = old; return true; }
			desc = default(RemoteObjectDescriptor);
			return false;
		}

		/// <summary>
		/// Does nothing unless a send set _flushpending; otherwise it sends command 6, whose
		/// response triggers the move of the snapshotted oids into the held table.
		/// </summary>
		public void Flush()
		{
			if(_flushpending)
			{
				_flushpending = false;

				// Oids added after this point wait for the next Flush.
				long[] arr = _object_ids_awaiting_flush.ToArray();
				_object_ids_awaiting_flush.Clear();

				SendRequest(6, RemotingUtils.EmptyBytes, delegate(byte[] r, bool isf)
				{
					// callback is issued on thread pool, go back to controlplane
					Post(() => _NotifyTransmitted(arr));
				},
				false
				);
			}
		}

		/// <summary>
		/// An oid no longer in the awaiting table, for example one removed by a GC, is skipped. An
		/// existing held entry is overwritten with the newer descriptor and hash.
		/// </summary>
		void _NotifyTransmitted(long[] oids)
		{
			foreach(long oid in oids)
			{
				RemoteObjectDescriptor value;
				if( _remote_objs_awaiting_flush_ack.TryGetValue( oid, out value ) )
				{
				    _remote_objs[oid] = value;
					_remote_objs_awaiting_flush_ack.Remove(oid);
				}
			}
		}

		protected virtual void OnSyncInit()
		{
		}

		protected virtual void OnInit()
		{
		}

		protected virtual void OnEntry()
		{
		}

		protected virtual void OnExit()
		{
		}

		protected virtual void OnBeforeEntry()
		{
		}

		/// <summary>
		/// Runs after each exit from the connection context, flushing pending object state and then
		/// deferred transport writes; an override that skips base does neither.
		/// </summary>
		protected virtual void OnAfterExit()
		{
			Flush();
			FlushDeferredWrites();
		}

		protected virtual void OnShutdown()
		{
		}

		/// <summary>
		/// Always true for this server; OnAfterExit and the command 1 path call FlushDeferredWrites
		/// themselves.
		/// </summary>
		public override bool DeferWrites
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// This side never issues calls to the remote; both CallMethod overloads throw.
		/// </summary>
		void IRemotingContext.CallMethod(long objectid, int methodid, byte[] args)
		{
			throw new InvalidOperationException();
		}

		void IRemotingContext.CallMethod(long objectid, int methodid, byte[] args, ResultCallback<byte[]> cb_result)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Response callbacks, such as the flush ack, are moved onto the connection thread; before
		/// Start they wait in the start queue.
		/// </summary>
		protected override void OnResponseReceived(ResponseCallback callback, byte[] body, bool isfinal)
		{
			Post(()=>
			{
				callback(body, isfinal);
			});
		}

		/// <summary>
		/// The teardown is posted onto the connection thread, while base.Dispose runs at once on
		/// the caller's thread, possibly before the teardown.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Log.WriteDebug("DISPOSE REMOTING SERVER V2");

			Post(()=>
			{
				Log.WriteDebug("DISPOSE REMOTING SERVER V2 IN THREAD");

				try
				{
					// With disposing false the sweep is skipped, but the hooks are still removed
					// and the thread stopped.
					if (disposing)
					{
						_DiscardHeldObjects();
					}
				}
				finally
				{
					_cx.Entry -= OnEntry;
					_cx.Exit -= OnExit;

					OnShutdown();

					_cx.BeforeEntry -= OnBeforeEntry;
					_cx.AfterExit -= OnAfterExit;
					_cx.Stop();
				}
			});

			base.Dispose(disposing);
		}

        /// <summary>Owner identity passed to per-connection releases of held objects on disconnect; null by
        /// default.</summary>
        protected virtual object OwnerToken => null;

		/// <summary>
		/// Does nothing for a null object or a descriptor without a Type; an unbind failure is
		/// logged and not thrown, so a sweep carries on.
		/// </summary>
		static void _UnbindHeld(object o, TypeDescriptor td)
		{
            if (o == null || td?.Type == null) return;

			try { td.TypeAdapter.Unbind(o); }
			catch ( Exception e ) { Log.WriteWarning("failed unbinding held {0} on disconnect: {1}", td.Type.Name, e); }
		}

		/// <summary>
		/// hand a held remote object back on disconnect so it releases the backing resources: a
		/// connection-scoped object releases everything for the owner, an IDisposable is disposed, an object
		/// with a parameterless Discard has it called, anything else only gets unbound
		/// </summary>
		public static bool ReclaimHeldObject(object o, TypeDescriptor td, object ownerToken)
		{
			// Returns true only when a release actually ran (per-owner release, Dispose or
			// Discard); an object that is only unbound, or whose release throws, returns false.
			Type type = td?.Type;
			if (o == null || type == null) return false;
			_UnbindHeld(o, td);

			// per-connection refcount scope: release everything the owner holds
			if (o is IConnectionScopedShared scoped)
			{
				if (ownerToken == null) { Log.WriteWarning("held {0} on a connection with no OwnerToken -- cannot reclaim per-connection (leak)", type.Name); return false; }

				Log.WriteDebug("dispatching per-connection release of held {0} on disconnect", type.Name);
				scoped.ReleaseAllForOwner(ownerToken);
				return true;
			}

			try
			{
				if (typeof(IDisposable).IsAssignableFrom(type))
				{
					Log.WriteDebug("reclaiming held {0} (Dispose) on disconnect", type.Name);
					((IDisposable)o).Dispose();
					return true;
				}

				// Looks for a public parameterless Discard on the type, then on its interfaces.
				MethodInfo discard = type.GetMethod("Discard", Type.EmptyTypes)
				                  ?? type.GetInterfaces().Select(i => i.GetMethod("Discard", Type.EmptyTypes)).FirstOrDefault(m => m != null);
				if (discard != null)
				{
					Log.WriteDebug("reclaiming held {0} (Discard) on disconnect", type.Name);
					discard.Invoke(o, null);
					return true;
				}
			}
			catch (Exception e)
			{
				// Invoke wraps the exception from Discard in a TargetInvocationException;
				// unwrapping it logs the method's own exception.
				Exception ie = (e as TargetInvocationException)?.InnerException ?? e;
				Log.WriteWarning("failed reclaiming held {0} on disconnect: {1}", type.Name, ie);
			}

			return false;
		}

		// disconnect sweep: reclaim every object in both tables once, clear the tables, then cancel all
		// pending calls.
		void _DiscardHeldObjects()
		{
			// swept keeps an oid found in both tables from being reclaimed twice; held entries are
			// visited first. Both loops iterate ToArray snapshots of the tables.
			HashSet<long> swept = new HashSet<long>();
			int did_nothing = 0;

			foreach (KeyValuePair<long,RemoteObjectDescriptor> kv in _remote_objs.ToArray())
			{
				if (!swept.Add(kv.Key)) continue;
				// did_nothing goes up for each reclaim that returns true, and that is the count
				// the summary logs.
				if (ReclaimHeldObject(kv.Value.Object, kv.Value.TypeDescriptor, OwnerToken)) did_nothing++;
			}
			foreach (KeyValuePair<long,RemoteObjectDescriptor> kv in _remote_objs_awaiting_flush_ack.ToArray())
			{
				if (!swept.Add(kv.Key)) continue;
				if (ReclaimHeldObject(kv.Value.Object, kv.Value.TypeDescriptor, OwnerToken)) did_nothing++;
			}

			_remote_objs.Clear();
			_remote_objs_awaiting_flush_ack.Clear();

			if (did_nothing > 0)
				Log.WriteInfo("reclaimed {0} held object(s) on disconnect", did_nothing);

			// Pending calls are cancelled after the tables are cleared, each one answered
			// Canceled.
			_CancelAllOutstandingCalls();
		}

		/// <summary>
		/// A mutable struct stored by value in the dictionaries, so a change to LastTouch must go
		/// through a ref as in TryResolve.
		/// </summary>
		internal struct RemoteObjectDescriptor
		{
			public long				Hash;
			public object			Object;
			public TypeDescriptor	TypeDescriptor;
			public long				LastTouch;

			public RemoteObjectDescriptor(long hash, object o, TypeDescriptor td)
			{
				Hash = hash;
				Object = o;
				TypeDescriptor = td;
				LastTouch = Stopwatch.GetTimestamp();
			}
		}

		/// <summary>Pending calls by rid, with the oid each call targets. Each rid is claimed at most once.</summary>
		public sealed class OutstandingCalls
		{
			const int							c_max_collision_logs		= 5;
			const int							c_collision_log_interval	= 1000;
			int									_collision_count;
			readonly Action<string>				_assert_on_cx;
			readonly Dictionary<int, long>		_rid_to_oid					= new Dictionary<int, long>();
			static readonly IReadOnlyList<int>	_none						= Array.Empty<int>();

			public OutstandingCalls(Action<string> assert_on_cx = null)
			{
				_assert_on_cx = assert_on_cx;
			}

			public int Count => _rid_to_oid.Count;

			public int HighWaterMark { get; private set; }

			/// <summary>
			/// Returns false and keeps the first mapping when the rid is already registered.
			/// </summary>
			public bool Register(int rid, long oid)
			{
				_assert_on_cx?.Invoke("OutstandingCalls.Register");

				long existing;
				if (_rid_to_oid.TryGetValue(rid, out existing))
				{
					_collision_count++;
					// Collisions 1 to 5 are logged, then every 1000th.
					if (_collision_count <= c_max_collision_logs || _collision_count % c_collision_log_interval == 0)
					        Log.WriteError("remoting: rid {0} re-registered (oid {1}) while a call against oid {2} is still in flight -- protocol invariant violated (occurrence {3})", rid, oid, existing, _collision_count);
					return false;
				}

				_rid_to_oid[rid] = oid;
				if (_rid_to_oid.Count > HighWaterMark)
					HighWaterMark = _rid_to_oid.Count;
				return true;
			}

			/// <summary>
			/// Dictionary.Remove is true for only one caller per registration, which makes the
			/// first claimer the only one that answers.
			/// </summary>
			public bool TryClaim(int rid)
			{
				_assert_on_cx?.Invoke("OutstandingCalls.TryClaim");
				return _rid_to_oid.Remove(rid);
			}

			public IReadOnlyList<int> ClaimForObject(long oid)
			{
				_assert_on_cx?.Invoke("OutstandingCalls.ClaimForObject");

				List<int> rids = null;
				// The matching rids are collected first and removed afterwards, because a
				// Dictionary cannot be changed while it is being enumerated.
				foreach (KeyValuePair<int, long> kv in _rid_to_oid)
				{
					if (kv.Value == oid)
					{
						if (rids == null) rids = new List<int>();
						rids.Add(kv.Key);
					}
				}

				// The shared empty list avoids an allocation for each GC'd oid that has no pending
				// calls.
				if (rids == null)
					return _none;

				foreach (int rid in rids)
					_rid_to_oid.Remove(rid);
				return rids;
			}

			public IReadOnlyList<int> ClaimAll()
			{
				_assert_on_cx?.Invoke("OutstandingCalls.ClaimAll");

				if (_rid_to_oid.Count == 0)
					return _none;

				// The keys are copied before Clear so the caller still gets them.
				List<int> rids = new List<int>(_rid_to_oid.Keys);
				_rid_to_oid.Clear();
				return rids;
			}
		}

		/// <summary>
		/// One per command 7 message: the handler may send nonfinal responses and one final
		/// response, each encoded and written under the server's request-context lock.
		/// </summary>
		class RequestContext : IRequestContext
		{
			readonly RemotingServerV2	_server;
			readonly int?				_rid;
			bool						_sentfinal;

			internal RequestContext(RemotingServerV2 server, int? rid)
			{
				_server = server;
				_rid = rid;
			}

			public void SendResponse(IMessage m, bool isfinal)
			{
				if (isfinal)
					Log.WriteTrace("SENT FINAL    " + m.ToString());
				else
					Log.WriteTrace("SENT NONFINAL " + m.ToString());

				lock (_server._requestcontextlock)
				{
					if (isfinal)
					{
						// A second final response throws and writes nothing.
						if (_sentfinal)
							throw new InvalidOperationException("already sent final request on this cx");
						_sentfinal = true;
						_server._requestcontexts.Remove(this);
					}

					// With a null rid, nothing is written, but the final bookkeeping above still
					// happens.
					if (_rid != null)
						_server.SendResponse((int)_rid, PELRAVIAMessageHelper.EncodeBinaryMessage(m), isfinal);
				}
			}

			public void SendResponse(IMessage m)
			{
				SendResponse(m, true);
			}

			internal void Kill()
			{
				// Copying the event to a local means a handler removed after the null check is
				// still invoked safely.
				RequestContextDiedDelegate died = Died;
				if (died != null)
					died(this);
			}

			public event RequestContextDiedDelegate Died;
		}
	}
}
