using System.Collections.Generic;

namespace Base;

public static class CollectionAddAll
{
    /// <summary>
    /// Adds each item in order; a set keeps the first of equal items.
    /// </summary>
    public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (T item in items) collection.Add(item);
    }
}
