using System;
using System.Globalization;

namespace Zalsabex;

/// <summary>
/// A calendar date whose parts may be unknown (0, or null where a part is passed as int?).
/// Text form: "2001-03-07", "2001-03" or "2001"; binary form: the int yyyymmdd with 0 for unknown
/// parts.
/// </summary>
public class NullDate : IEquatable<NullDate>, IComparable<NullDate>
{
    int? _year, _month, _day;

    public NullDate() { }

    public NullDate(int? year, int? month, int? day)
    {
        _year = year == 0 ? null : year;
        _month = month == 0 ? null : month;
        _day = day == 0 ? null : day;
    }

    public NullDate(DateTime dt) : this(dt.Year, dt.Month, dt.Day) { }

    /// <summary>The year, 0 when unknown.</summary>
    public int Year { get => _year ?? 0; set => _year = value == 0 ? null : value; }
    /// <summary>The month (1-12), 0 when unknown.</summary>
    public int Month { get => _month ?? 0; set => _month = value == 0 ? null : value; }
    /// <summary>The day of the month, 0 when unknown.</summary>
    public int Day { get => _day ?? 0; set => _day = value == 0 ? null : value; }

    public static NullDate Now => new NullDate(DateTime.Now);

    public bool IsEmpty => _year == null && _month == null && _day == null;

    public bool AnyEmpty => _year == null || _month == null || _day == null;

    /// <summary>
    /// The known parts are in range, and when all three are known they name a real day.
    /// </summary>
    public bool IsValid => NullDateParts.IsValid(_year, _month, _day);

    public int ToBinary() => (_year ?? 0) * 10000 + (_month ?? 0) * 100 + (_day ?? 0);

    public static NullDate FromBinary(int v) => new NullDate(v / 10000, v / 100 % 100, v % 100);

    public NullDateValue ToNullDateValue() => new NullDateValue(_year ?? 0, _month ?? 0, _day ?? 0);

    /// <summary>
    /// Unknown parts become 1; parts that name no real day throw ArgumentOutOfRangeException.
    /// </summary>
    public DateTime ToDateTime() => new DateTime(_year ?? 1, _month ?? 1, _day ?? 1);

    /// <summary>
    /// The date the given number of days later (earlier when negative); empty parts count as 1,
    /// as in ToDateTime.
    /// </summary>
    public NullDate AddDays(int days) => new NullDate(ToDateTime().AddDays(days));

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
        var month = _month is int m and >= 1 and <= 12
            ? CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(m)
            : null;
        if (month == null)
            return _year?.ToString(CultureInfo.InvariantCulture) ?? "";
        if (_day == null)
            return _year == null ? month : month + " " + _year.Value.ToString(CultureInfo.InvariantCulture);
        return month + " " + _day.Value.ToString(CultureInfo.InvariantCulture)
               + (_year == null ? "" : ", " + _year.Value.ToString(CultureInfo.InvariantCulture));
    }

    public override string ToString() => NullDateParts.Format(_year, _month, _day);

    /// <summary>
    /// Reads what ToString writes: "yyyy", "yyyy-mm" or "yyyy-mm-dd". Throws FormatException on
    /// anything else.
    /// </summary>
    public static NullDate Parse(string s)
    {
        var p = NullDateParts.Parse(s, 3);
        return new NullDate(p[0], p[1], p[2]);
    }

    public bool Equals(NullDate other) => other is not null && _year == other._year && _month == other._month && _day == other._day;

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
