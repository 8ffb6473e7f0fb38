/*
 * Runs a request/response protocol over a MooTransport. A reader loop dispatches incoming REQUEST,
 * CONTINUE and COMPLETE messages, and a writer loop sends queued messages one at a time. Outgoing
 * requests get increasing numeric ids, and their callbacks are kept until a COMPLETE arrives.
 * Incoming requests get a RequestContext that replies through the same queue. One lock guards the
 * shared state, and callbacks and events go to the SynchronizationContext captured at
 * construction, or run inline without one.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Moo
{
	public sealed class MooConnection : IDisposable
	{
		public	event MooRequestDelegate RequestReceived;
		public	event MooDisconnectedDelegate Disconnected;

		public	MooConnection( MooTransport transport )
		{
			// A null context means callbacks and events run inline on whatever thread raises them.
			_cx = SynchronizationContext.Current;
			_transport = transport;
		}

		public	DateTime LastActive => _transport.LastActive;

		public	void Start()
		{
			if ( _isinitialized )
				throw new InvalidOperationException();

			_isinitialized = true;

			// Both loops are async void, so Start returns at their first await; Send throws until
			// Start has set the initialized flag.
			_Reader();
			_Writer();
		}

		public	void Dispose()
		{
			lock ( _lock )
			{
				if ( _isdisposed )
					return;

				_isdisposed = true;
				// Listeners hear of a clean shutdown before the transport is disposed; a second
				// Dispose returns early.
				OnDisconnected( new MooDisconnectReason { IsCleanShutdown = true } );
				_transport.Dispose();
			}
		}

		private	class RequestContext : MooRequestContext
		{
			public	event MooDisconnectedDelegate Disconnected;

			public	RequestContext( MooConnection conn, string requestid )
			{
				_conn = conn;
				_requestid = requestid;
			}

			public	void Continue( MooMessage msg )
			{
				msg.Verb		= "CONTINUE";
				msg.RequestId	= _requestid;
				_conn.Send( msg );
			}

			/// <summary>
			/// Removing the context after the final reply stops it from being told about a later
			/// disconnect.
			/// </summary>
			public	void Complete( MooMessage msg )
			{
				msg.Verb		= "COMPLETE";
				msg.RequestId	= _requestid;
				_conn.Send( msg );

				lock ( _conn._lock )
				{
					_conn._cxs.Remove( this );
				}
			}

			internal	void OnDisconnected( MooDisconnectReason reason )
			{
				_conn.Post(() => Disconnected?.Invoke( reason ));
			}

			private	readonly MooConnection	_conn;
			private	readonly string			_requestid;
		}

		private void Post( Action a )
		{
			if ( null == _cx )
				a();
			else
				_cx.Post(_=>a(),null);
		}

		private	readonly MooTransport			_transport;
		private	readonly SynchronizationContext _cx;

		private async void _Reader()
		{
			try
			{
				for ( ; ; )
				{
					var m = await _transport.ReceiveMessageAsync();

					// The transport returns null after a close frame, which counts as a clean
					// shutdown.
					if ( null == m )
					{
						OnDisconnected( new MooDisconnectReason() { IsCleanShutdown = true } );
						break;
					}

					switch ( m.Verb )
					{
					case "REQUEST":
						{
							var cx = new RequestContext( this, m.RequestId );
							lock ( _lock )
							{
								_cxs.Add( cx );
							}
							OnRequestReceived( cx, m );
							break;
						}

					case "CONTINUE": HandleResponse( m, false ); break;
					case "COMPLETE": HandleResponse( m, true );  break;

					// The exception ends the loop and is reported through the catch below as a
					// disconnect.
					default: throw new MooProtocolViolationException( "invalid verb: '" + m.Verb + "'" );
					}
				}
			}
			catch ( Exception e )
			{
				OnDisconnected( new MooDisconnectReason { Exception = e });
			}
		}

		/// <summary>
		/// COMPLETE removes the callback, while CONTINUE keeps it, so one callback can receive
		/// several partial responses before the final one.
		/// </summary>
		private void HandleResponse( MooMessage m, bool rem )
		{
			MooMessageDelegate cb;

			lock ( _lock )
			{
				if ( _outstanding.TryGetValue( m.RequestId, out cb ) )
				{
					if ( rem )
						_outstanding.Remove( m.RequestId );
				}
				else
				{
					// Thrown on the reader's path, this ends the connection.
					throw new MooProtocolViolationException( string.Format( "received response for non-outstanding request id '{0}'", m.RequestId  ));
				}
			}

			Post(() => cb( m ));
		}

		public	void Request( MooMessage request, MooMessageDelegate cb_response )
		{
			long ridgen;
			string rid;

			lock ( _lock )
			{
				// Ids start at "1" and rise by one per request for the life of the connection.
				ridgen = ++_ridgen;
				rid = ridgen.ToString();

				request.Verb		= "REQUEST";
				request.RequestId	= rid;

				// After a disconnect the callback gets null at once, and Send then drops the
				// message without queueing it.
				if ( _isdisconnected && !_isdisposed )
					Post(() => cb_response( null ));
				else
					_outstanding[ rid ] = cb_response;
			}

			Send( request );
		}

		private	void OnRequestReceived( MooRequestContext cx, MooMessage req )
		{
			Post(() => RequestReceived?.Invoke( cx, req ));
		}

		private	void OnDisconnected( MooDisconnectReason reason )
		{
			lock ( _lock )
			{
				// Only the first disconnect, whether clean or from an exception, notifies anyone.
				if ( _isdisconnected )
					return;
				else
					_isdisconnected = true;

				foreach ( var i in _cxs )
					i.OnDisconnected( reason );

				foreach ( var i in _outstanding.Values )
					Post(() => i( null ));

				_outstanding.Clear();

				Post(() => Disconnected?.Invoke( reason ));
			}
		}

		private	bool _isinitialized;
		private	bool _isdisconnected;
		private	bool _isdisposed;
		private	long _ridgen;

		private	readonly object							_lock = new object();
		private	readonly	Dictionary<string, MooMessageDelegate>		_outstanding = new Dictionary<string, MooMessageDelegate>();
		private	readonly HashSet<RequestContext>		_cxs = new HashSet<RequestContext>();

		private	void Send( MooMessage msg )
		{
			lock ( _lock )
			{
				if ( !_isinitialized )
					throw new InvalidOperationException( "attempted to send when not initialized" );

				if ( _isdisposed )
					throw new ObjectDisposedException( "MooConnection" );

				if ( _isdisconnected )
					return;

				_write_q.Enqueue( msg );

				// A waiting writer parks on this source, so completing it wakes the writer to take
				// the new message.
				if ( null != _write_tcs )
				{
					var tcs = _write_tcs;
					_write_tcs = null;
					tcs.SetResult(true);
				}
			}
		}

		private async void _Writer()
		{
			try
			{
				for ( ; ; )
				{
					MooMessage msg = null;
					TaskCompletionSource<bool> tcs = null;

					lock ( _lock )
					{
						// The loop stops as soon as the connection is disposed or disconnected,
						// leaving any queued messages unsent.
						if ( _isdisposed || _isdisconnected )
							break;

						// With an empty queue the writer creates a fresh completion source for the
						// next Send to complete.
						if ( 0 == _write_q.Count )
							tcs = _write_tcs = new TaskCompletionSource<bool>();
						else
							msg = _write_q.Dequeue();
					}

					if ( null != msg )
						await _transport.SendMessageAsync( msg );
					else
						await tcs.Task;
				}
			}
			catch ( Exception e )
			{
				OnDisconnected( new MooDisconnectReason { Exception = e });
			}
		}

		private	readonly	Queue<MooMessage> _write_q = new Queue<MooMessage>();
		private				TaskCompletionSource<bool> _write_tcs;
	}
}
