using System;
using System.Globalization;

namespace Zalsabex;

/// <summary>
/// A span of years: StartYear and a Length, EndYear being StartYear + Length (1990 to 1999 is
/// (1990, 9)). Binary form: StartYear * 10000 + Length, so 0 stands for no range.
/// </summary>
public class YearRange : IEquatable<YearRange>
{
    public YearRange(int startYear, int length)
    {
        StartYear = startYear;
        Length = length;
    }

    public int StartYear { get; }
    public int Length { get; }
    public int EndYear => StartYear + Length;

    public int ToBinary() => StartYear * 10000 + Length;

    public static YearRange FromBinary(int v) => new YearRange(v / 10000, v % 10000);

    public YearRangeValue ToYearRangeValue() => new YearRangeValue(StartYear, Length);

    public override string ToString() => Length == 0
        ? StartYear.ToString(CultureInfo.InvariantCulture)
        : StartYear.ToString(CultureInfo.InvariantCulture) + "-" + EndYear.ToString(CultureInfo.InvariantCulture);

    public bool Equals(YearRange other) => other is not null && StartYear == other.StartYear && Length == other.Length;
    public override bool Equals(object obj) => Equals(obj as YearRange);
    public override int GetHashCode() => ToBinary();
}

/// <summary>
/// The value form of YearRange: Empty (the default) holds no range. The bounds are kept as given,
/// so FromStartEnd takes open bounds such as int.MinValue and int.MaxValue.
/// </summary>
public readonly struct YearRangeValue : IEquatable<YearRangeValue>
{
    readonly bool _exists;
    readonly int _start, _end;

    public YearRangeValue(int startYear, int length)
    {
        _exists = true;
        _start = startYear;
        _end = startYear + length;
    }

    YearRangeValue(int startYear, int endYear, bool exists)
    {
        _exists = exists;
        _start = startYear;
        _end = endYear;
    }

    public static readonly YearRangeValue Empty = default;

    public static YearRangeValue FromStartEnd(int startYear, int endYear) => new YearRangeValue(startYear, endYear, true);

    public bool Exists => _exists;
    public bool HasValue => _exists;
    public int StartYear => _start;
    public int EndYear => _end;
    public int Length => _end - _start;

    public YearRange ToYearRange() => _exists ? new YearRange(_start, _end - _start) : null;

    public override string ToString() => _exists ? ToYearRange().ToString() : "";

    public bool Equals(YearRangeValue other) => _exists == other._exists && (!_exists || (_start == other._start && _end == other._end));
    public override bool Equals(object obj) => obj is YearRangeValue v && Equals(v);
    public override int GetHashCode() => _exists ? HashCode.Combine(_start, _end) : 0;
}
