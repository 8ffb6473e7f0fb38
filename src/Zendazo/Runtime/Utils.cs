/*
 * Parses numbers with the invariant culture and NumberStyles.Number, so "1,234.5" gives 1234.5 on
 * any machine while exponent forms such as "1e3" are rejected; the Try forms return false instead
 * of throwing.
 */
using System.Globalization;

namespace Zendazo.Runtime
{
	public static class Utils
	{
		public static double ParseDouble(string s)
		{ return double.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture); }

		public static int ParseInt(string s)
		{ return int.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture); }

		public static bool TryParseDouble(string s, out double d)
		{ return double.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d); }

		public static bool TryParseInt(string s, out int d)
		{ return int.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d); }

	}
}
