/*
 * Runs the server side of the connection setup on a newly accepted socket: it checks the peer's
 * broker id, then either starts a fresh session or resumes an existing one, and reports the
 * outcome to the Server. The constructor starts Go at once, and Go reads a 6-byte header, the
 * handshake payload, a second header and any resume data, replying at each step, with all steps
 * sharing one 5-second cancellation token. On success the Server is told through
 * InitConnectionV2_NewConnection or InitConnectionV2_ResumeConnection, and any exception ends in
 * InitConnectionV2_NotifyFailed. ConsumeSocket and a successful resume both clear _socket, so
 * Dispose only closes a socket this object still holds.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Eldelin.Broker.Remoting;

using Logger = Base.Logger;

namespace Eldelin.Broker.Distributed
{
	public class InitConnectionV2 : IDisposable
	{
		/// <summary>
		/// Prefixed with the remote and local endpoints so every line from this exchange can be
		/// traced to one socket.
		/// </summary>
		private readonly Logger Log;

		private readonly State _state;
		private readonly Server _server;

		/// <summary>
		/// Owned here until ConsumeSocket or a successful resume sets it to null; Dispose closes it
		/// only while it is still set.
		/// </summary>
		private Socket _socket;
		/// <summary>
		/// Assigned only when a fresh session is created (ReqInit or a failed resume), and returned
		/// by ConsumeSocket.
		/// </summary>
		private Guid _sessionid;

		public IPEndPoint RemoteEndPoint { get; private set; }

		public InitConnectionV2( State state, Socket socket, Server server )
		{
			// The constructor must run on the state's MiscThread, the same thread Dispose checks
			// for.
			state.MiscThread.Check();

			Log = server.Log.WithPrefix( $"initconn {socket.RemoteEndPoint}=>{socket.LocalEndPoint}" );
			RemoteEndPoint = (IPEndPoint)socket.RemoteEndPoint;
			_state = state;
			_socket = socket;
			_server = server;

			Log.WriteTrace("Connected");
			// Go is async void, so the constructor returns at Go's first await, and Go must catch
			// its own exceptions.
			Go();
		}

		private async void Go()
		{
			try
			{
				// REQ_HANDSHAKE
				var req_handshake = new byte[ 6 ];

				// One token covers the whole exchange, so every receive, send and simulated delay
				// together must finish within 5 seconds.
				var cts = new CancellationTokenSource();
				cts.CancelAfter( TimeSpan.FromSeconds( 5.0 ) );
				var ct = cts.Token;

				// A random id is kept unless a v2 handshake supplies the peer's pending request
				// id.
				var penddingrequest = Guid.NewGuid();

				Log.WriteDebug("waiting for REQ_HANDSHAKE");
				{
					// A short read is not retried: any ReceiveAsync returning fewer bytes than
					// requested aborts the connection.
					int actual_handshake = await _socket.ReceiveAsync( req_handshake, 0, req_handshake.Length ).Cancelify( ct );
					if( actual_handshake != req_handshake.Length )
						throw new Exception( "incomplete receive" );
				}

				// ValidateHeader turns the 6-byte header into a message type, and only the two
				// handshake versions are accepted here.
				var header_type = InitProtocolV2.ValidateHeader( req_handshake );
				switch( header_type )
				{
					case InitProtocolV2.InitMessageType.ReqHandshake_v1:
					{
						// The v1 payload is only the 16-byte broker id.
						var req_handshake_data = new byte[ 16 ];
						int actual_handshake_data = await _socket.ReceiveAsync( req_handshake_data, 0, req_handshake_data.Length ).Cancelify( ct );
						if( actual_handshake_data != req_handshake_data.Length )
							throw new Exception( "incomplete receive" );

						var brokerid = new Guid( req_handshake_data );

						await RemotingTestHelper.SimulateUnresponsivenessIfNeededAsync().Cancelify( ct );

						// The peer must name this broker's configured UniqueId, or the connection
						// is refused.
						if( brokerid == _state.Config.UniqueId )
						{
							Log.WriteDebug("got good handshake");

							var resp_handshake_ok = InitProtocolV2.Pack( InitProtocolV2.InitMessageType.RespHandshakeOk );
							var resp_handshake_ok_amount = await _socket.SendAsync( resp_handshake_ok, 0, resp_handshake_ok.Length ).Cancelify(ct);
							if( resp_handshake_ok_amount != resp_handshake_ok.Length )
								throw new Exception( "incomplete send" );
						}
						else
						{
							Log.WriteDebug("got bad handshake");

							// The bad-handshake reply is sent before throwing, so the peer learns
							// why it is dropped.
							var resp_handshake_bad = InitProtocolV2.Pack( InitProtocolV2.InitMessageType.RespHandshakeBad );
							var resp_handshake_bad_amount = await _socket.SendAsync( resp_handshake_bad, 0, resp_handshake_bad.Length ).Cancelify( ct );
							if( resp_handshake_bad_amount != resp_handshake_bad.Length )
								throw new Exception( "incomplete send" );

							throw new Exception( $"got unexpected broker id in REQ_HANDSHAKE: {brokerid}" );
						}
					}
					break;
					case InitProtocolV2.InitMessageType.ReqHandshake_v2:
					{
						// The v2 payload is 32 bytes: the broker id in bytes 0–15, then the
						// pending request id in bytes 16–31.
						var req_handshake_data = new byte[ 32 ];
						int actual_handshake_data = await _socket.ReceiveAsync( req_handshake_data, 0, req_handshake_data.Length ).Cancelify( ct );
						if( actual_handshake_data != req_handshake_data.Length )
							throw new Exception( "incomplete receive" );

						var temp = new byte[ 16 ];
						Buffer.BlockCopy( req_handshake_data, 0, temp, 0, 16 );

						var brokerid = new Guid( temp );

						// The same buffer is refilled with the second half only after brokerid has
						// been built from the first half.
						Buffer.BlockCopy( req_handshake_data, 16, temp, 0, 16 );

						penddingrequest = new Guid( temp );

						await RemotingTestHelper.SimulateUnresponsivenessIfNeededAsync().Cancelify( ct );

						if( brokerid == _state.Config.UniqueId )
						{
							Log.WriteDebug("got good handshake2");

							var resp_handshake_ok = InitProtocolV2.Pack( InitProtocolV2.InitMessageType.RespHandshakeOk );
							var resp_handshake_ok_amount = await _socket.SendAsync( resp_handshake_ok, 0, resp_handshake_ok.Length ).Cancelify( ct );
							if( resp_handshake_ok_amount != resp_handshake_ok.Length )
								throw new Exception( "incomplete send" );
						}
						else
						{
							Log.WriteDebug("got bad handshake2");

							var resp_handshake_bad = InitProtocolV2.Pack( InitProtocolV2.InitMessageType.RespHandshakeBad );
							var resp_handshake_bad_amount = await _socket.SendAsync( resp_handshake_bad, 0, resp_handshake_bad.Length ).Cancelify( ct );
							if( resp_handshake_bad_amount != resp_handshake_bad.Length )
								throw new Exception( "incomplete send" );

							throw new Exception( $"got unexpected broker id in REQ_HANDSHAKE: {brokerid}" );
						}
					}
					break;
					default:
					{
						throw new InvalidOperationException($"got {header_type}, but expectd REQ_HANDSHAKE");
					}
				}

				// REQ_INIT REQ_RESUME
				Log.WriteDebug("waiting for REQ_INIT / REQ_RESUME");
				{
					// The 6-byte header buffer is reused to read the second header.
					int actual_request = await _socket.ReceiveAsync( req_handshake, 0, req_handshake.Length ).Cancelify( ct );
					if( actual_request != req_handshake.Length )
						throw new Exception( "incomplete receive" );
				}

				await RemotingTestHelper.SimulateUnresponsivenessIfNeededAsync().Cancelify( ct );

				var request_type = InitProtocolV2.ValidateHeader( req_handshake );
				switch( request_type )
				{
					case InitProtocolV2.InitMessageType.ReqInit:
					{
						Log.WriteDebug("got REQ_INIT");

						Log.WriteTrace("Initialized Fresh Session");
						// A new session id is stored in _sessionid and sent in RespInit, so
						// ConsumeSocket later returns the same id the client received.
						var resppacket = InitProtocolV2.Pack( InitProtocolV2.InitMessageType.RespInit, _sessionid = Guid.NewGuid() );
						int respsize = await _socket.SendAsync( resppacket, 0, resppacket.Length ).Cancelify( ct );
						if( respsize != resppacket.Length )
							throw new Exception( "incomplete send" );

						// The Server is notified only after RespInit has been fully sent.
						_server.InitConnectionV2_NewConnection( this, penddingrequest );
					}
					break;
					case InitProtocolV2.InitMessageType.ReqResume:
					{
						{
							// The resume payload is a 16-byte session id followed by two 8-byte
							// fixed longs, 16 + 8 + 8 = 32 bytes.
							var resp = new byte[ 32 ];
							int actual = await _socket.ReceiveAsync( resp, 0, resp.Length ).Cancelify( ct );
							if( actual != resp.Length )
								throw new Exception( "incomplete receive" );

							var offset = 0;
							var sessionid = RemotingUtils.ReadGuid( resp, ref offset );
							var servertoresumefrom = RemotingUtils.ReadFixedLong( resp, ref offset );
							var clientcanresumefrom = RemotingUtils.ReadFixedLong( resp, ref offset );

							ServerConnectionV2 resumed;
							if( _server.InitConnectionV2_TryResume( sessionid, servertoresumefrom, clientcanresumefrom, out resumed ) )
							{
								Log.WriteDebug($"got REQ_RESUME sessionid={sessionid}, server_to_resume_from={servertoresumefrom}, client_can_resume_from={clientcanresumefrom} => resumed");
								Log.WriteTrace("Resumed Session");
								// Tells the client the next sequence number the server expects;
								// for example, LastReceivedSeq 41 replies 42.
								var resppacket = InitProtocolV2.Pack( InitProtocolV2.InitMessageType.RespResume, resumed.LastReceivedSeq + 1 );
								int respsize = await _socket.SendAsync( resppacket, 0, resppacket.Length ).Cancelify( ct );
								if( respsize != resppacket.Length )
									throw new Exception( "incomplete send" );

								_server.InitConnectionV2_ResumeConnection( this, resumed, servertoresumefrom, penddingrequest );

								// ok, since we've successfully resumed, let's just clear the _socket here
								// so we can't dispose it out from under our new connection.
								_socket = null;
							}
							else
							{
								Log.WriteDebug($"got REQ_RESUME sessionid={sessionid}, server_to_resume_from={servertoresumefrom}, client_can_resume_from={clientcanresumefrom} => inited");

								Log.WriteTrace("Initialized Session because we couldn't resume");
								// If the session cannot be resumed, the connection falls back to a
								// fresh session with a new id, sent in RespResumeFailed.
								var resppacket = InitProtocolV2.Pack( InitProtocolV2.InitMessageType.RespResumeFailed, _sessionid = Guid.NewGuid() );
								int respsize = await _socket.SendAsync( resppacket, 0, resppacket.Length ).Cancelify( ct );
								if( respsize != resppacket.Length )
									throw new Exception( "incomplete send" );

								_server.InitConnectionV2_NewConnection( this, penddingrequest );
							}
						}
					}
					break;
					default:
						throw new Exception( $"got unexpected request: {request_type}. Aborting" );
				}
			}
			catch( Exception ex )
			{
				// Timeouts, short reads, bad ids and unexpected headers all end here; the socket
				// is not closed in this path.
				Log.WriteWarning($"failed: {ex}");
				_server.InitConnectionV2_NotifyFailed( this );
			}
		}

		/// <summary>
		/// Hands the socket and session id to the caller and clears the field so Dispose cannot
		/// close it; a second call returns a null socket.
		/// </summary>
		public (Guid, Socket) ConsumeSocket()
		{
			Log.WriteDebug("consumed socket");
			var fd = _socket;
			_socket = null;
			return ( _sessionid, fd );
		}

		public void Dispose()
		{
			Log.WriteDebug("disposing");
			_state.MiscThread.Check();
			_socket?.Dispose();
		}
	}
}
