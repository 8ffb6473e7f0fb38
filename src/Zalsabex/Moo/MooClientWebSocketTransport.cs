/*
 * Carries MooMessages over a ClientWebSocket, one binary WebSocket message per Moo message.
 * Sending formats the message into a memory buffer and sends it as a single final frame. Receiving
 * gathers frames into a stream until the end of the message and then parses it. Both directions
 * record a last-activity time under a lock so another thread can read LastActive. A close frame
 * marks the transport closed and yields null, and Dispose cancels pending socket calls through the
 * shared token source.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Moo
{
	public class MooClientWebSocketTransport : MooTransport, IDisposable
	{
		public MooClientWebSocketTransport( ClientWebSocket sock )
		{
			_sock = sock;
		}

		public async Task SendMessageAsync( MooMessage msg )
		{
			if ( _isclosed )
				throw new InvalidOperationException( "closed" );

			var mem = new MemoryStream();
			_formatter.FormatMessage( msg, mem );
			// GetBuffer returns the stream's backing array, which can be longer than the data, so
			// the segment is bounded by the stream length.
			var sseg = new ArraySegment<byte>( mem.GetBuffer(), 0, (int) mem.Length );
			await _sock.SendAsync( sseg, WebSocketMessageType.Binary, true, _cts.Token );
			lock ( _lock )
				_last_active = DateTime.UtcNow;
		}

		public async Task<MooMessage> ReceiveMessageAsync()
		{
			if ( _isclosed )
				throw new InvalidOperationException( "closed" );

			var ms = new MemoryStream();
			// One 1024-byte buffer is reused for every frame read; for example, a 2500-byte
			// message arrives through reads of 1024, 1024 and 452 bytes.
			var seg = new ArraySegment<byte>( new byte[ 1024 ]);

			WebSocketReceiveResult res;

			do
			{
				res = await _sock.ReceiveAsync( seg, _cts.Token );
				lock ( _lock )
					_last_active = DateTime.UtcNow;
				if ( res.CloseStatus.HasValue )
				{
					_isclosed = true;
					return null;
				}
				ms.Write( seg.Array, seg.Offset, res.Count );
			}
			while ( !res.EndOfMessage );

			MooMessage msg;

			// The stream is only written to, so its position equals its length.
			if ( _parser.TryParse( ms.ToArray(), 0, (int) ms.Position, out msg ) )
				return msg;
			else
				throw new InvalidOperationException( "failed to parse msg" );
		}

		public	DateTime LastActive
		{
			get
			{
				lock ( _lock )
					return _last_active;
			}
		}

		public	void Dispose()
		{
			_isclosed = true;
			_cts.Cancel();
			_sock.Dispose();
		}

		public	int MaxMessageSize
		{
			get { return _parser.MaxMessageSize; }
			// Parser and formatter always get the same limit, so the getter reads only the
			// parser's value.
			set { _parser.MaxMessageSize = _formatter.MaxMessageSize = value; }
		}

		private	readonly	ClientWebSocket			_sock;
		private				bool					_isclosed;

		private	readonly object							_lock = new object();
		private				DateTime				_last_active = DateTime.UtcNow;
		private	readonly MooMessageParser	_parser = new MooMessageParser();
		private	readonly MooMessageFormatter _formatter = new MooMessageFormatter();
		private	readonly CancellationTokenSource _cts = new CancellationTokenSource();
	}
}
