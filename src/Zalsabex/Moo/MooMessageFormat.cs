/*
 * Converts Moo messages to and from one byte layout. MooMessageFormatter writes a first line, the
 * header lines, an optional Content-Length line, a blank line and then the body. MooMessageParser
 * reads exactly that layout back out of a byte range. The parser only accepts a range that holds
 * one complete message whose body length equals Content-Length, so a caller has to frame messages
 * before parsing. Each class has its own MaxMessageSize: the formatter throws when the encoded
 * size is over it, and the parser returns false. Lines end with a bare '\n', and all text is
 * UTF-8.
 */
using System;
using System.IO;
using System.Text;

namespace Zalsabex.Moo
{
	/// <summary>
	/// Reads the wire form that MooMessageFormatter writes: a first line "MOO/1 VERB name", one
	/// "Key: value" line per header, Content-Length when there is a body, an empty line, then the
	/// body.
	/// </summary>
	public sealed class MooMessageParser
	{
		public	int MaxMessageSize { get; set; } = int.MaxValue;

		/// <summary>
		/// False when the bytes do not hold one whole, well-formed message within MaxMessageSize.
		/// </summary>
		public	bool TryParse( byte[] buf, int offset, int count, out MooMessage msg )
		{
			msg = null;
			if ( count > MaxMessageSize )
				return false;

			int end = offset + count;
			int pos = offset;
			string first = ReadLine( buf, ref pos, end );
			if ( first == null )
				return false;

			// Splitting into at most three parts lets the name keep its spaces: "MOO/1 GET a b"
			// gives Verb "GET" and Name "a b".
			var parts = first.Split( ' ', 3 );
			if ( parts.Length != 3 || parts[ 0 ] != "MOO/1" )
				return false;

			var m = new MooMessage { Verb = parts[ 1 ], Name = parts[ 2 ] };
			int length = 0;
			for ( ; ; )
			{
				string line = ReadLine( buf, ref pos, end );
				if ( line == null )
					return false;
				if ( line.Length == 0 )
					break;

				int colon = line.IndexOf( ':' );
				if ( colon <= 0 )
					return false;
				string key = line.Substring( 0, colon ).Trim();
				string value = line.Substring( colon + 1 ).Trim();
				if ( string.Equals( key, "Content-Length", StringComparison.OrdinalIgnoreCase ) )
				{
					if ( !int.TryParse( value, out length ) || length < 0 )
						return false;
				}
				else
				{
					m.Headers[ key ] = value;
				}
			}

			// The body must fill the rest of the range exactly. With Content-Length 5 and 7 bytes
			// after the blank line the parse fails, and it also fails with only 3 bytes.
			if ( end - pos != length )
				return false;
			if ( length > 0 )
				m.Content.Set( buf, pos, length, false );
			msg = m;
			return true;
		}

		private	static string ReadLine( byte[] buf, ref int pos, int end )
		{
			int i = Array.IndexOf( buf, (byte) '\n', pos, end - pos );
			if ( i < 0 )
				return null;
			string line = Encoding.UTF8.GetString( buf, pos, i - pos );
			pos = i + 1;
			return line;
		}
	}

	public sealed class MooMessageFormatter
	{
		public	int MaxMessageSize { get; set; } = int.MaxValue;

		public	void FormatMessage( MooMessage msg, Stream output )
		{
			var head = new StringBuilder();
			head.Append( "MOO/1 " ).Append( msg.Verb ).Append( ' ' ).Append( msg.Name ).Append( '\n' );
			foreach ( var h in msg.Headers )
			{
				if ( h.Value != null )
					head.Append( h.Key ).Append( ": " ).Append( h.Value ).Append( '\n' );
			}
			if ( msg.Content.Length > 0 )
				head.Append( "Content-Length: " ).Append( msg.Content.Length ).Append( '\n' );
			head.Append( '\n' );

			byte[] h_bytes = Encoding.UTF8.GetBytes( head.ToString() );
			if ( (long) h_bytes.Length + msg.Content.Length > MaxMessageSize )
				throw new InvalidOperationException( "message larger than " + MaxMessageSize + " bytes" );

			output.Write( h_bytes, 0, h_bytes.Length );
			output.Write( msg.Content.Span );
		}
	}
}
