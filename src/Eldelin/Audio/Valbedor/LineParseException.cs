/*
 * Signals a badly formatted line from the peer; the request and unsolicited handlers catch it and
 * log a parse warning.
 */
using System;


namespace Eldelin.Audio.Valbedor
{
	// Valbedor command parser uses this exception to indicate a mis-format from the remote side.
	public class LineParseException : FormatException
	{
		public LineParseException(string s) : base(s){ }
		public LineParseException(string s, Exception inner) : base(s, inner){}
	}
}
