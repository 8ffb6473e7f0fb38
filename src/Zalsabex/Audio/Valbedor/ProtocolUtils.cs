/*
 * Helpers for a line-based text protocol and a binary framing. Parse overloads test an ordinal
 * prefix and split the rest of the line at commas; the fixed-count overloads throw
 * LineParseException when there are too few fields. Other helpers convert endpoints, booleans,
 * ack/nak words and doubles, with "inf", "-inf" and "nan" spelled out. Pack and Unpack write
 * integers most-significant byte first, but floats least-significant byte first.
 */
using System.Net;
using System.Text;
using System.Globalization;
using System.Net.NetworkInformation;

namespace Zalsabex.Audio.Valbedor;

public static class ProtocolUtils
{
	/////////////////////////////////////////////////
	//
	// Parsing functions
	//
	/////////////////////////////////////////////////

	public static double ParseDouble( string s ) {
		// Throws FormatException with no message whenever TryParseDouble fails.
		if (TryParseDouble(s, out double d))
			return d;
		else
			throw new FormatException();
	}
	public static bool TryParseDouble( string s, out double d ) {
		// Trimming first lets " inf " match. The keyword checks are case-sensitive, so "Inf" falls
		// through to double.TryParse.
		s = s.Trim();
		if (s == "-inf") {
			d = double.NegativeInfinity;
			return true;
		}
		if (s == "inf") {
			d = double.PositiveInfinity;
			return true;
		}
		if (s == "nan") {
			d = double.NaN;
			return true;
		}
		// Exponents are accepted as well, so a value such as "1E+20" also parses.
		return double.TryParse(s, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out d);
	}

	/// <summary>
	/// Writes the same keywords that TryParseDouble reads. The invariant culture makes 1.5 print as
	/// "1.5" in any locale.
	/// </summary>
	public static string DoubleToString( double d ) {
		if (d == double.NegativeInfinity) return "-inf";
		if (d == double.PositiveInfinity) return "inf";
		// NaN never compares equal to itself, so it needs IsNaN rather than ==.
		if (double.IsNaN(d)) return "nan";
		return d.ToString(CultureInfo.InvariantCulture);
	}


	// ------------------------
	//
	// Parse functions
	//
	// -------------------------

	private static readonly char[] _comma = [','];

	public static bool Parse( string prefix, string cmd )
	{
		// A prefix match is enough, so Parse("d", "done") is true. An empty prefix matches every
		// line.
		if (cmd.StartsWith(prefix, StringComparison.Ordinal))
			return true;
		else
			return false;
	}

	public static bool Parse( string prefix, out string param1, string cmd )
	{
		param1 = null;
		if (cmd.StartsWith(prefix, StringComparison.Ordinal)) {
			// Gives the remainder after the prefix: "ack42" with "ack" yields "42", and a bare
			// "ack" yields "".
			param1 = cmd[prefix.Length..];
			return true;
		} else
		{
			return false;
		}
	}


	public static bool Parse( string prefix, out string param1, out string param2, string cmd )
	{
		param1 = null;
		param2 = null;
		
		if (cmd.StartsWith(prefix, StringComparison.Ordinal)) {
			// A count of 2 splits only at the first comma, so "d3,4,5" yields "3" and "4,5". A
			// line with no comma gives one token and throws.
			string [] tokens = cmd[prefix.Length..].Split(_comma, 2);
			if (tokens.Length != 2)
				throw new LineParseException(prefix + ": expected 2 params but got " + tokens.Length);

			param1 = tokens[0];
			param2 = tokens[1];				
			return true;
		} else {
			return false;
		}
	}

	public static bool Parse(	string prefix, out string param1,
		out string param2, out string param3, string cmd )
	{
		param1 = null;
		param2 = null;
		param3 = null;

		if (cmd.StartsWith(prefix, StringComparison.Ordinal)) {
			// Further commas stay inside param3, so "1,2,3,4" yields "1", "2" and "3,4".
			var tokens = cmd[prefix.Length..].Split(_comma, 3);
			if (tokens.Length != 3)
				throw new LineParseException(prefix + ": expected 3 params but got " + tokens.Length);

			param1 = tokens[0];
			param2 = tokens[1];
			param3 = tokens[2];
			return true;
		} else {
			return false;
		}
	}

	public static bool Parse(	string prefix, out string param1,
		out string param2, out string param3, out string param4, string cmd )
	{
		param1 = null;
		param2 = null;
		param3 = null;
		param4 = null;
		
		if (cmd.StartsWith(prefix, StringComparison.Ordinal)) {
			// With the count capped at 4, a fifth field stays joined to param4.
			string [] tokens = cmd[prefix.Length..].Split(_comma, 4);
			if (tokens.Length != 4)
				throw new LineParseException(prefix + ": expected 4 params but got " + tokens.Length);

			param1 = tokens[0];
			param2 = tokens[1];
			param3 = tokens[2];
			param4 = tokens[3];
			return true;
		} else
		{
			return false;
		}
	}

	public static bool Parse( string prefix, out string[] parameters, string cmd )
	{
		parameters = null;
		if (cmd.StartsWith(prefix, StringComparison.Ordinal)) {
			// Empty fields are dropped, so "P,a,,b" yields ["a","b"], and a bare prefix yields an
			// empty array rather than null.
			parameters = cmd[prefix.Length..].Split(_comma, StringSplitOptions.RemoveEmptyEntries);
			return true;
		} else
		{
			return false;
		}
	}

	public static bool ParseKeyValue( string param, out string key, out string value ) {
		key = value = null;
		// Splits at the first '='. "samplerate=48000" gives samplerate and 48000, and "a=b=c"
		// gives "a" and "b=c".
		var pos = param.IndexOf('=');
		if (pos < 0)
			return false;

		key = param[..pos];
		value = param[(pos + 1)..];
		return true;
	}
	
	// Takes a list of IPEndPoints and formats them into a string
	public static string EndpointListToString( IEnumerable<IPEndPoint> realeps )
	{
		// Joins the endpoints as address:port separated by commas. An empty sequence gives "".
		StringBuilder vals = new StringBuilder();
		bool first = true;
		foreach (var r in realeps) {
			if (first)
				first = false;
			else
				vals.Append(',');
			vals.Append(r.Address.ToString());
			vals.Append(':');
			vals.Append(r.Port);
		}
		return vals.ToString();
	}

	// formats an endpoint
	public static string EndpointToString( IPEndPoint ep ) =>
		ep.Address + ":" + ep.Port;
	
	// parses an endpoint
	public static IPEndPoint ParseEndpoint(string s)
	{
		// Requires exactly one colon and a parsable address and port. A port outside the
		// IPEndPoint range passes int.TryParse but then throws ArgumentOutOfRangeException from
		// the constructor.
		string[] tokens = s.Split(':');
		if (tokens.Length != 2)
			throw new LineParseException("invalid endpoint specification: " + s);
		if (!IPAddress.TryParse(tokens[0], out var addr))
			throw new LineParseException("invalid ip address: " + tokens[0]);
		if (!int.TryParse(tokens[1], out var port))
			throw new LineParseException("invalid port: " + tokens[1]);

		return new IPEndPoint(addr, port);
	}

	// Parses a linestring that is either an ack or a nak
	public static bool ParseAckNak(string res)
	{
		// Matches whole strings only, so "ack5" throws.
		switch (res) {
			case "ack":
				return true;
			case "nak":
				return false;
			default:
				throw new LineParseException("invalid ack/nak string: " + res);
		}
	}

	/// <summary>
	/// Zero and positive values get an explicit sign: 5 gives "+5", 0 gives "+0" and -3 gives "-3".
	/// </summary>
	public static string MakeRelativeString(int incval) => incval >= 0 ? "+" + incval : incval.ToString();

	public static IEnumerable<IPEndPoint> ParseEndpointList(string p)
	{
		// An empty string splits into one empty token, which makes ParseEndpoint throw.
		var tokens = p.Split(',');
		IPEndPoint []eps = new IPEndPoint[tokens.Length];
		for(int i=0; i<tokens.Length; i++)
			eps[i] = ParseEndpoint(tokens[i]);
		return eps;
	}

	/// <summary>
	/// Only "0" and "1" are accepted. "true" throws ArgumentException, not LineParseException.
	/// </summary>
	public static bool ParseBoolean(string tmp) => tmp switch {
			"0" => false,
			"1" => true,
			_ => throw new ArgumentException("invalid boolean:" + tmp),
		};

	/// <summary>
	/// DateTime ticks are 100 ns each, so dividing by 10000 gives milliseconds of local time since
	/// DateTime's epoch. A change to the local clock shifts the value.
	/// </summary>
	public static long TimeMilliseconds => DateTime.Now.Ticks / 10000;

	// For packing / unpacking binary messages
	public static void Pack(uint val, byte[] buf, int off) {
		// Big-endian: 0x01020304 is written as 01 02 03 04 at off through off+3, so the buffer
		// needs four bytes from off.
		buf[off] =     (byte)(val >> 24);
		buf[off +  1] = (byte)(val >> 16);
		buf[off +  2] = (byte)(val >>  8);
		buf[off +  3] = (byte)val;
	}
	public static void Pack(int val, byte[] buf, int off) {
		// Same byte layout as the uint overload, so -1 is written as FF FF FF FF.
		buf[off] =     (byte)(val >> 24);
		buf[off +  1] = (byte)(val >> 16);
		buf[off +  2] = (byte)(val >>  8);
		buf[off +  3] = (byte)val;
	}
	public static void Pack(ulong val, byte[] buf, int off) {
		buf[off] =     (byte)(val >> 56);
		buf[off +  1] = (byte)(val >> 48);
		buf[off +  2] = (byte)(val >> 40);
		buf[off +  3] = (byte)(val >> 32);
		buf[off +  4] = (byte)(val >> 24);
		buf[off +  5] = (byte)(val >> 16);
		buf[off +  6] = (byte)(val >>  8);
		buf[off +  7] = (byte)val;
	}
	public static void Pack(long val, byte[] buf, int off) {
		// Casting to ulong gives the same eight bytes as the ulong overload, since each cast to
		// byte keeps only the low eight bits.
		buf[off] =     (byte)((ulong)val >> 56);
		buf[off +  1] = (byte)((ulong)val >> 48);
		buf[off +  2] = (byte)((ulong)val >> 40);
		buf[off +  3] = (byte)((ulong)val >> 32);
		buf[off +  4] = (byte)((ulong)val >> 24);
		buf[off +  5] = (byte)((ulong)val >> 16);
		buf[off +  6] = (byte)((ulong)val >>  8);
		buf[off +  7] = (byte)val;
	}

	public static void Unpack(out uint val, byte[] buf, int off) {
		// Reverses Pack(uint): 01 02 03 04 becomes 0x01020304.
		val =  (uint)buf[off]     <<24 |
			   (uint)buf[off + 1] << 16 |
			   (uint)buf[off + 2] <<  8 |
			   (uint)buf[off + 3];
	}

	public static void Unpack(out ulong val, byte[] buf, int off) {
		val = 
			(ulong)buf[off]     << 56 |
			(ulong)buf[off + 1] << 48 |
			(ulong)buf[off + 2] << 40 |
			(ulong)buf[off + 3] << 32 |
			(ulong)buf[off + 4] << 24 |
			(ulong)buf[off + 5] << 16 |
			(ulong)buf[off + 6] <<  8 |
			(ulong)buf[off + 7];
	}

	public static void Unpack(out int val, byte[] buf, int off) {
		// A first byte of 0x80 or more shifts into the sign bit, so FF FF FF FF comes back as -1
		// and round-trips Pack(int).
		val = buf[off]     << 24 |
			  buf[off + 1] << 16 |
			  buf[off + 2] <<  8 |
			  buf[off + 3];
	}

	public static void Unpack(out long val, byte[] buf, int off) {
		// Each byte is widened to long before shifting, so the top byte reaches bits 56 to 63
		// without being lost to int overflow.
		val =
			(long)buf[off] << 56 |
			(long)buf[off + 1] <<  48 |
			(long)buf[off + 2] <<  40 |
			(long)buf[off + 3] <<  32 |
			(long)buf[off + 4] <<  24 |
			(long)buf[off + 5] <<  16 |
			(long)buf[off + 6] << 8 |
			(long)buf[off + 7];
	}

	// For packing / unpacking single-precision floating point values.
	public static unsafe void Unpack(out float val, byte[] buf, int off) {	
		// Least-significant byte first, the reverse of the integer helpers: bytes 00 00 80 3F form
		// 0x3F800000, whose bits read as 1.0f.
		var tmp = buf[off] | ((uint)buf[off+1]) << 8 | ((uint)buf[off + 2]) << 16 | ((uint)buf[off + 3]) << 24;
		val = *(float *)&tmp;
	}
	public static unsafe void Pack(float val, byte[] buf, int off) {
		// Copies the float's raw bits and writes them low byte first, so 1.0f gives 00 00 80 3F,
		// matching Unpack(float).
		var tmp = *(uint *)&val;
		buf[off]   = (byte)tmp;
		buf[off+1] = (byte)(tmp>>8);
		buf[off+2] = (byte)(tmp>>16);
		buf[off+3] = (byte)(tmp>>24);
	}
}
