namespace Zalsabex;

/// <summary>
/// A span between two dates whose parts may be unknown; scripts see Start as "head" and End as
/// "tail".
/// </summary>
public class NullDateRange
{
    public NullDateRange(NullDate start, NullDate end)
    {
        Start = start;
        End = end;
    }

    public NullDate Start { get; }
    public NullDate End { get; }
}
