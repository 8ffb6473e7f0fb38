using System;
using System.Globalization;

namespace Zalsabex;

/// <summary>
/// A calendar date whose parts may be unknown, held as plain integers: 0 in Year, Month or Day
/// means that part is unknown, and Empty (all 0) holds no date. Ordering packs the date as
/// yyyymmdd, so a 0 part sorts before any known value in that position.
/// </summary>
public readonly struct NullDateValue : IEquatable<NullDateValue>, IComparable<NullDateValue>, IComparable
{
    public static readonly NullDateValue Empty = default;

    public NullDateValue(int year, int month, int day)
    {
        Year = year;
        Month = month;
        Day = day;
    }

    public NullDateValue(DateTime dt) : this(dt.Year, dt.Month, dt.Day) { }

    public int Year { get; }
    public int Month { get; }
    public int Day { get; }

    public bool HasValue => Year != 0 || Month != 0 || Day != 0;

    public bool Exists => HasValue;

    public int ToInt32() => Year * 10000 + Month * 100 + Day;

    public static NullDateValue FromInt32(int v) => new NullDateValue(v / 10000, v / 100 % 100, v % 100);

    public ulong ToBinary() => (ulong) (uint) ToInt32();

    public static ulong ToBinary(NullDateValue d) => d.ToBinary();

    public static NullDateValue FromBinary(ulong v) => FromInt32((int) v);

    /// <summary>
    /// Null for Empty; otherwise a NullDate whose unknown parts are null.
    /// </summary>
    public NullDate ToNullDate() => HasValue ? new NullDate(Year, Month, Day) : null;

    /// <summary>
    /// Unknown month or day become 1, so a year alone gives 1 January of that year.
    /// </summary>
    public DateTime ToDateTime() => new DateTime(Year == 0 ? 1 : Year, Month == 0 ? 1 : Month, Day == 0 ? 1 : Day);

    public string ToYYYYMMDDString() => ToInt32().ToString("D8", CultureInfo.InvariantCulture);

    public override string ToString() => HasValue ? ToNullDate().ToString() : "";

    public int CompareTo(NullDateValue other) => ToInt32().CompareTo(other.ToInt32());

    int IComparable.CompareTo(object obj) => obj is NullDateValue d ? CompareTo(d) : 1;

    public bool Equals(NullDateValue other) => Year == other.Year && Month == other.Month && Day == other.Day;

    public override bool Equals(object obj) => obj is NullDateValue d && Equals(d);

    public override int GetHashCode() => ToInt32();

    public static bool operator ==(NullDateValue a, NullDateValue b) => a.Equals(b);
    public static bool operator !=(NullDateValue a, NullDateValue b) => !a.Equals(b);
    public static bool operator <(NullDateValue a, NullDateValue b) => a.CompareTo(b) < 0;
    public static bool operator >(NullDateValue a, NullDateValue b) => a.CompareTo(b) > 0;
    public static bool operator <=(NullDateValue a, NullDateValue b) => a.CompareTo(b) <= 0;
    public static bool operator >=(NullDateValue a, NullDateValue b) => a.CompareTo(b) >= 0;
}
