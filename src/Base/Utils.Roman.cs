namespace Base;

public static partial class Utils
{
    /// <summary>
    /// Reads a Roman numeral in either case: "IV" is 4, "xii" is 12. Null for an empty string or
    /// one with any other letter, so a word such as "live" gives no number.
    /// </summary>
    public static int? RomanToNumber(string s)
    {
        if (string.IsNullOrEmpty(s)) return null;
        int total = 0, largest = 0;
        // From the right: a numeral smaller than the largest seen so far is subtracted (the I of IV).
        for (int i = s.Length - 1; i >= 0; i--)
        {
            int v = char.ToUpperInvariant(s[i]) switch { 'I' => 1, 'V' => 5, 'X' => 10, 'L' => 50, 'C' => 100, 'D' => 500, 'M' => 1000, _ => 0 };
            if (v == 0) return null;
            if (v < largest) total -= v;
            else { total += v; largest = v; }
        }
        return total;
    }
}

public static class StringExtensions
{
    public static bool ContainsIgnoreCase(this string s, string value)
    {
        return s.Contains(value, System.StringComparison.OrdinalIgnoreCase);
    }
}
