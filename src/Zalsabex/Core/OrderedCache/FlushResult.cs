/*
 * Holds the outcome of an audited flush: the resulting item array plus five counters, all set once
 * by the constructor and readonly afterward.
 */
namespace Zalsabex.Core.OrderedCache;

/// <summary>Result of FlushWithAudit on PressureValve&lt;T,C&gt;.</summary>
public struct FlushResult<T, C> where T : class, C
{
    public readonly T[] Items;
    /// <summary>
    /// Count is stored apart from Items, and nothing here ties it to Items.Length.
    /// </summary>
    public readonly int Count;
    public readonly int Kept;
    public readonly int Displaced;
    public readonly int Inserted;
    public readonly int Removed;

    public FlushResult(T[] items, int count, int kept, int displaced,
                       int inserted, int removed)
    {
        Items = items;
        Count = count;
        Kept = kept;
        Displaced = displaced;
        Inserted = inserted;
        Removed = removed;
    }
}
