namespace Zalsabex;

/// <summary>
/// A span of years held as a start year and a length: EndYear is StartYear + Length, so 1990 to
/// 1999 is (1990, 9). Binary form: StartYear in the upper 16 bits, Length in the lower 16.
/// </summary>
public class YearRange
{
    public YearRange(int startyear, int length)
    {
        StartYear = startyear;
        Length = length;
    }

    public int StartYear { get; }
    public int Length { get; }
    public int EndYear => StartYear + Length;

    public int ToBinary() => (StartYear << 16) | (ushort) Length;

    public static YearRange FromBinary(int v) => new YearRange(v >> 16, (ushort) v);

    public YearRangeValue ToYearRangeValue() => new YearRangeValue(StartYear, Length);

    public override string ToString() => Length == 0 ? StartYear.ToString() : StartYear + "-" + EndYear;
}

/// <summary>
/// The value form of YearRange; Empty (the default) holds no range.
/// </summary>
public readonly struct YearRangeValue
{
    public static readonly YearRangeValue Empty = default;

    public YearRangeValue(int startyear, int length)
    {
        StartYear = startyear;
        Length = length;
    }

    /// <summary>
    /// The range from start to end. The length wraps for the widest ranges (int.MinValue to
    /// int.MaxValue), and EndYear wraps back to end.
    /// </summary>
    public static YearRangeValue FromStartEnd(int start, int end) => new YearRangeValue(start, end - start);

    public int StartYear { get; }
    public int Length { get; }
    public int EndYear => StartYear + Length;

    public bool HasValue => StartYear != 0 || Length != 0;
    public bool Exists => HasValue;

    /// <summary>
    /// Null for Empty.
    /// </summary>
    public YearRange ToYearRange() => HasValue ? new YearRange(StartYear, Length) : null;
}
