using System;
using System.Globalization;

namespace Zalsabex;

/// <summary>
/// A calendar date whose parts may be unknown (null). A 0 given for a part also means unknown.
/// Text form: "2001-03-07", "2001-03" or "2001"; binary form: the int yyyymmdd with 0 for unknown
/// parts.
/// </summary>
public class NullDate : IEquatable<NullDate>, IComparable<NullDate>
{
    int? _year, _month, _day;

    public NullDate() { }

    public NullDate(int? year, int? month, int? day)
    {
        Year = year;
        Month = month;
        Day = day;
    }

    public NullDate(DateTime dt) : this(dt.Year, dt.Month, dt.Day) { }

    public int? Year { get => _year; set => _year = value == 0 ? null : value; }
    public int? Month { get => _month; set => _month = value == 0 ? null : value; }
    public int? Day { get => _day; set => _day = value == 0 ? null : value; }

    public static NullDate Now => new NullDate(DateTime.Now);

    public bool IsEmpty => Year == null && Month == null && Day == null;

    public bool AnyEmpty => Year == null || Month == null || Day == null;

    /// <summary>
    /// The known parts are in range, and when all three are known they name a real day.
    /// </summary>
    public bool IsValid => NullDateParts.IsValid(Year, Month, Day);

    public int ToBinary() => (Year ?? 0) * 10000 + (Month ?? 0) * 100 + (Day ?? 0);

    public static NullDate FromBinary(int v) => new NullDate(v / 10000, v / 100 % 100, v % 100);

    public NullDateValue ToNullDateValue() => new NullDateValue(Year ?? 0, Month ?? 0, Day ?? 0);

    /// <summary>
    /// Unknown parts become 1; parts that name no real day throw ArgumentOutOfRangeException.
    /// </summary>
    public DateTime ToDateTime() => new DateTime(Year ?? 1, Month ?? 1, Day ?? 1);

    /// <summary>
    /// As ToDateTime, for a date whose year is known and whose parts are valid; false otherwise,
    /// leaving dt as it was.
    /// </summary>
    public bool TryGetDateTime(ref DateTime dt)
    {
        if (Year == null || !IsValid)
            return false;
        dt = ToDateTime();
        return true;
    }

    public string ToYYYYMMDDString() => ToBinary().ToString("D8", CultureInfo.InvariantCulture);

    /// <summary>
    /// "Mar 7, 2001", "Mar 2001" or "2001", with the current culture's short month names.
    /// </summary>
    public string ToWordShortMonthString()
    {
        var month = Month is int m and >= 1 and <= 12
            ? CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(m)
            : null;
        if (month == null)
            return Year?.ToString(CultureInfo.InvariantCulture) ?? "";
        if (Day == null)
            return Year == null ? month : month + " " + Year.Value.ToString(CultureInfo.InvariantCulture);
        return month + " " + Day.Value.ToString(CultureInfo.InvariantCulture)
               + (Year == null ? "" : ", " + Year.Value.ToString(CultureInfo.InvariantCulture));
    }

    public override string ToString() => NullDateParts.Format(Year, Month, Day);

    /// <summary>
    /// Reads what ToString writes: "yyyy", "yyyy-mm" or "yyyy-mm-dd". Throws FormatException on
    /// anything else.
    /// </summary>
    public static NullDate Parse(string s)
    {
        var p = NullDateParts.Parse(s, 3);
        return new NullDate(p[0], p[1], p[2]);
    }

    public bool Equals(NullDate other) => other is not null && Year == other.Year && Month == other.Month && Day == other.Day;

    public override bool Equals(object obj) => Equals(obj as NullDate);

    public override int GetHashCode() => ToBinary();

    /// <summary>
    /// Orders by the yyyymmdd number, so an unknown part sorts before any known value in that
    /// position; null sorts first.
    /// </summary>
    public int CompareTo(NullDate other) => other is null ? 1 : ToBinary().CompareTo(other.ToBinary());

    public static bool operator ==(NullDate a, NullDate b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(NullDate a, NullDate b) => !(a == b);

    // As with nullable values, a comparison with null is false.
    public static bool operator <(NullDate a, NullDate b) => a is not null && b is not null && a.CompareTo(b) < 0;
    public static bool operator >(NullDate a, NullDate b) => a is not null && b is not null && a.CompareTo(b) > 0;
    public static bool operator <=(NullDate a, NullDate b) => a is not null && b is not null && a.CompareTo(b) <= 0;
    public static bool operator >=(NullDate a, NullDate b) => a is not null && b is not null && a.CompareTo(b) >= 0;
}

static class NullDateParts
{
    internal static bool IsValid(int? year, int? month, int? day)
    {
        if (year is < 1 or > 9999) return false;
        if (month is < 1 or > 12) return false;
        if (day == null) return true;
        var max = year != null && month != null ? DateTime.DaysInMonth(year.Value, month.Value) : 31;
        return day >= 1 && day <= max;
    }

    internal static string Format(int? year, int? month, int? day)
    {
        var s = (year ?? 0).ToString("D4", CultureInfo.InvariantCulture);
        if (month == null && day == null) return s;
        s += "-" + (month ?? 0).ToString("D2", CultureInfo.InvariantCulture);
        if (day == null) return s;
        return s + "-" + day.Value.ToString("D2", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Splits "2001-03-07 14:05:09" into up to max numbers (year, month, day, hour, minute,
    /// second); the missing ones are null.
    /// </summary>
    internal static int?[] Parse(string s, int max)
    {
        if (s == null) throw new ArgumentNullException(nameof(s));
        var parts = s.Trim().Split(new[] { '-', ' ', 'T', ':' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts.Length > max)
            throw new FormatException("not a date: " + s);
        var ret = new int?[max];
        for (int i = 0; i < parts.Length; i++)
            ret[i] = int.Parse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture);
        return ret;
    }
}
