using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace Base;

public static partial class Utils
{
    /// <summary>
    /// Invariant culture, so a number reads the same on every machine; a leading sign is allowed.
    /// </summary>
    public static int ParseInt(this string s)
    {
        return int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    public static long ParseLong(string s)
    {
        return long.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    public static double ParseDouble(this string s)
    {
        return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static bool TryParseInt(string s, out int d)
    {
        return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out d);
    }

    public static bool TryParseLong(string s, out long d)
    {
        return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out d);
    }

    /// <summary>
    /// Turns an IPv4-mapped IPv6 address into its IPv4 form; false for an address with no IPv4
    /// form, which is left as it was.
    /// </summary>
    public static bool EnsureIPv4Address(ref IPAddress addr)
    {
        if (addr.AddressFamily == AddressFamily.InterNetwork) return true;
        if (!addr.IsIPv4MappedToIPv6) return false;
        addr = addr.MapToIPv4();
        return true;
    }

    /// <summary>
    /// value rounded to the nearest multiple of step: Roundify(0.1, 3.96) is 4.0.
    /// </summary>
    public static double Roundify(double step, double value)
    {
        return Math.Round(value / step) * step;
    }

    public static long LeastCommonMultiple(long a, long b)
    {
        long x = a, y = b;
        while (y != 0) (x, y) = (y, x % y);
        return a / x * b;
    }
}
