using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Zalsabex.Moo
{
	public delegate void MooMessageDelegate( MooMessage msg );
	public delegate void MooRequestDelegate( MooRequestContext cx, MooMessage msg );
	public delegate void MooDisconnectedDelegate( MooDisconnectReason reason );

	/// <summary>
	/// One message of the protocol: a verb (REQUEST, CONTINUE, COMPLETE), a name, a request id that
	/// pairs replies with their request, headers and a body.
	/// </summary>
	public sealed class MooMessage
	{
		public	string Verb { get; set; }
		public	string Name { get; set; }

		public	string RequestId
		{
			get => Header( "Request-Id" );
			set => Headers[ "Request-Id" ] = value;
		}

		public	string ContentType
		{
			get => Header( "Content-Type" );
			set => Headers[ "Content-Type" ] = value;
		}

		public	Dictionary<string, string> Headers { get; } = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );

		public	MooContent Content { get; } = new MooContent();

		private	string Header( string name ) => Headers.TryGetValue( name, out var v ) ? v : null;
	}

	/// <summary>
	/// The body of a message, held as bytes.
	/// </summary>
	public sealed class MooContent
	{
		private	byte[] _data = Array.Empty<byte>();
		private	int _offset;
		private	int _length;

		public	int Length => _length;

		public	void Set( string s )
		{
			var b = Encoding.UTF8.GetBytes( s );
			Set( b, 0, b.Length, true );
		}

		public	void Set( byte[] data, bool take ) => Set( data, 0, data.Length, take );

		/// <summary>
		/// With take the array is kept as given; otherwise the range is copied, so the caller may
		/// reuse its buffer.
		/// </summary>
		public	void Set( byte[] data, int offset, int length, bool take )
		{
			if ( take )
			{
				_data = data;
				_offset = offset;
			}
			else
			{
				_data = new byte[ length ];
				Buffer.BlockCopy( data, offset, _data, 0, length );
				_offset = 0;
			}
			_length = length;
		}

		public	string AsString() => Encoding.UTF8.GetString( _data, _offset, _length );

		/// <summary>
		/// The body decoded with the given encoding; null means UTF-8.
		/// </summary>
		public	string AsString( Encoding encoding ) => ( encoding ?? Encoding.UTF8 ).GetString( _data, _offset, _length );

		/// <summary>
		/// A copy of the body in a ByteBuffer of its own, so the buffer outlives the message.
		/// </summary>
		public	Base.ByteBuffer AsByteBuffer() => Base.ByteBuffer.Get( Span.ToArray() );

		internal	ReadOnlySpan<byte> Span => new ReadOnlySpan<byte>( _data, _offset, _length );
	}

	public interface MooRequestContext
	{
		event MooDisconnectedDelegate Disconnected;

		void Continue( MooMessage msg );
		void Complete( MooMessage msg );
	}

	public interface MooTransport : IDisposable
	{
		DateTime LastActive { get; }

		Task SendMessageAsync( MooMessage msg );

		/// <summary>
		/// Null when the peer has closed the connection.
		/// </summary>
		Task<MooMessage> ReceiveMessageAsync();
	}

	public sealed class MooDisconnectReason
	{
		public	bool IsCleanShutdown { get; set; }
		public	Exception Exception { get; set; }
	}

	public sealed class MooProtocolViolationException : Exception
	{
		public	MooProtocolViolationException( string message ) : base( message )
		{
		}
	}
}
