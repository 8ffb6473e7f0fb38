using System.Globalization;

namespace Base;

public static partial class Utils
{
    /// <summary>
    /// Invariant culture, as ParseLong; a leading sign is allowed.
    /// </summary>
    public static bool TryParseLong(string s, out long d)
    {
        return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out d);
    }
}
