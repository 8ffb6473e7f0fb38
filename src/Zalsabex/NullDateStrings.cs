namespace Zalsabex;

/// <summary>
/// Dates as the metadata service writes them: "yyyyMMdd" with 00 for an unknown month or day, or
/// the "yyyy-mm-dd" forms NullDate.Parse reads. Null or empty text is no date.
/// </summary>
public static class NullDateStrings
{
    public static NullDate ToNullDate(this string s)
    {
        if (string.IsNullOrEmpty(s))
            return null;
        if (s.Length == 8 && int.TryParse(s, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var v))
            return NullDate.FromBinary(v);
        return NullDate.Parse(s);
    }

    public static NullDateValue ToNullDateValue(this string s)
    {
        var d = s.ToNullDate();
        return d is null ? NullDateValue.Empty : d.ToNullDateValue();
    }

    /// <summary>
    /// The calendar day of the time in the "yyyyMMdd" form, as NullDate writes it.
    /// </summary>
    public static string ToYYYYMMDDString(this System.DateTime dt) => new NullDate(dt).ToYYYYMMDDString();
}
