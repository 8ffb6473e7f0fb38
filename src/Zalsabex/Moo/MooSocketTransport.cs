/*
 * Carries Moo messages over a connected socket, one message at a time in each direction. A send
 * formats the whole message into memory with MooMessageFormatter and writes it in one call. A
 * receive pulls bytes through a 4096-byte buffer, collects the header up to the blank line, reads
 * Content-Length more bytes and hands the collected bytes to MooMessageParser. Bytes read past the
 * end of one message stay in the buffer for the next receive. Both directions refresh LastActive.
 * Dispose cancels pending reads and writes and closes the stream, which owns the socket.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Moo
{
	/// <summary>
	/// Moo messages over a stream socket: each message is its header block, ended by an empty line,
	/// followed by as many body bytes as its Content-Length header states.
	/// </summary>
	public class MooSocketTransport : MooTransport, IDisposable
	{
		public MooSocketTransport( Socket sock )
		{
			_sock = sock;
			_stream = new NetworkStream( sock, true );
		}

		public async Task SendMessageAsync( MooMessage msg )
		{
			if ( _isclosed )
				throw new InvalidOperationException( "closed" );

			var mem = new MemoryStream();
			_formatter.FormatMessage( msg, mem );
			// Formatting into memory first means an over-size message throws before any byte
			// reaches the socket. GetBuffer may be longer than the data, so Length bounds the
			// write.
			await _stream.WriteAsync( mem.GetBuffer(), 0, (int) mem.Length, _cts.Token );
			Touch();
		}

		/// <summary>
		/// Null when the peer closed the socket between messages.
		/// </summary>
		public async Task<MooMessage> ReceiveMessageAsync()
		{
			if ( _isclosed )
				throw new InvalidOperationException( "closed" );

			var msgbytes = new MemoryStream();
			int headerEnd = -1;
			while ( headerEnd < 0 )
			{
				// FillAsync is only called once the buffer is empty, which is what lets it
				// overwrite the buffer from index 0.
				if ( _buffered == 0 && !await FillAsync() )
				{
					if ( msgbytes.Length == 0 )
						return null;
					throw new EndOfStreamException( "connection closed inside a message" );
				}
				int i = Array.IndexOf( _buf, (byte) '\n', 0, _buffered );
				// Takes everything up to and including the first '\n', or everything buffered when
				// there is none, so the empty-line check runs once per completed line.
				int take = i < 0 ? _buffered : i + 1;
				msgbytes.Write( _buf, 0, take );
				Consume( take );
				if ( i >= 0 && EndsWithEmptyLine( msgbytes ) )
					headerEnd = (int) msgbytes.Length;
				// Only the header is capped here; the body's size is checked when TryParse
				// compares the whole message with MaxMessageSize and fails, which ends in the
				// parse exception below.
				if ( msgbytes.Length > _parser.MaxMessageSize )
					throw new InvalidOperationException( "message header too large" );
			}

			long remaining = ContentLength( msgbytes.GetBuffer(), headerEnd );
			while ( remaining > 0 )
			{
				if ( _buffered == 0 && !await FillAsync() )
					throw new EndOfStreamException( "connection closed inside a message" );
				int take = (int) Math.Min( remaining, _buffered );
				msgbytes.Write( _buf, 0, take );
				Consume( take );
				remaining -= take;
			}

			Touch();
			if ( _parser.TryParse( msgbytes.GetBuffer(), 0, (int) msgbytes.Length, out var msg ) )
				return msg;
			throw new InvalidOperationException( "failed to parse msg" );
		}

		public DateTime LastActive
		{
			get
			{
				lock ( _lock )
					return _last_active;
			}
		}

		public int MaxMessageSize
		{
			get { return _parser.MaxMessageSize; }
			set { _parser.MaxMessageSize = _formatter.MaxMessageSize = value; }
		}

		public void Dispose()
		{
			_isclosed = true;
			_cts.Cancel();
			_stream.Dispose();
		}

		private async Task<bool> FillAsync()
		{
			int n = await _stream.ReadAsync( _buf, 0, _buf.Length, _cts.Token );
			_buffered = n;
			return n > 0;
		}

		private void Consume( int n )
		{
			// Shifts the unread tail to the front: with 10 bytes buffered and n = 4, bytes 4..9
			// move to 0..5 and 6 bytes remain buffered.
			Buffer.BlockCopy( _buf, n, _buf, 0, _buffered - n );
			_buffered -= n;
		}

		private void Touch()
		{
			lock ( _lock )
				_last_active = DateTime.UtcNow;
		}

		private static bool EndsWithEmptyLine( MemoryStream ms )
		{
			var b = ms.GetBuffer();
			int n = (int) ms.Length;
			return n >= 2 && b[ n - 1 ] == '\n' && b[ n - 2 ] == '\n';
		}

		private static long ContentLength( byte[] header, int count )
		{
			foreach ( var line in Encoding.UTF8.GetString( header, 0, count ).Split( '\n' ) )
			{
				int colon = line.IndexOf( ':' );
				if ( colon > 0 && string.Equals( line.Substring( 0, colon ).Trim(), "Content-Length", StringComparison.OrdinalIgnoreCase ) )
					return long.Parse( line.Substring( colon + 1 ).Trim() );
			}
			return 0;
		}

		private readonly Socket _sock;
		private readonly NetworkStream _stream;
		private readonly byte[] _buf = new byte[ 4096 ];
		private int _buffered;
		private bool _isclosed;
		private readonly object _lock = new object();
		private DateTime _last_active = DateTime.UtcNow;
		private readonly MooMessageParser _parser = new MooMessageParser();
		private readonly MooMessageFormatter _formatter = new MooMessageFormatter();
		private readonly CancellationTokenSource _cts = new CancellationTokenSource();
	}
}
