using System.Collections.Generic;

namespace Base;

/// <summary>
/// Adding many items to a collection at once, and cutting a list into pieces of a given size.
/// </summary>
public static class CollectionExtensions
{
    public static void AddAll<T>(this ICollection<T> c, IEnumerable<T> items)
    {
        foreach (var x in items)
            c.Add(x);
    }

    public static void RemoveAll<T>(this ICollection<T> c, IEnumerable<T> items)
    {
        foreach (var x in items)
            c.Remove(x);
    }

    /// <summary>
    /// The items in a new queue, first item first.
    /// </summary>
    public static Queue<T> ToQueue<T>(this IEnumerable<T> items)
    {
        return new Queue<T>(items);
    }

    /// <summary>
    /// The items in order, in lists of size items; the last list holds what is left.
    /// </summary>
    public static IEnumerable<List<T>> Partition<T>(this IEnumerable<T> items, int size)
    {
        var part = new List<T>(size);
        foreach (var x in items) {
            part.Add(x);
            if (part.Count == size) {
                yield return part;
                part = new List<T>(size);
            }
        }
        if (part.Count > 0)
            yield return part;
    }

    /// <summary>
    /// The first item of each key, in order.
    /// </summary>
    public static IEnumerable<T> Distinct<T, K>(this IEnumerable<T> items, System.Func<T, K> key)
    {
        return System.Linq.Enumerable.DistinctBy(items, key);
    }

    public static HashSet<T> ToSet<T>(this IEnumerable<T> items)
    {
        return new HashSet<T>(items);
    }

    /// <summary>
    /// The items joined into one string with separator between them.
    /// </summary>
    public static string Join(this IEnumerable<string> items, string separator)
    {
        return string.Join(separator, items);
    }

    /// <summary>
    /// The values try_get finds, in order; items it finds nothing for are left out.
    /// </summary>
    public static IEnumerable<TOut> TryGetValues<TIn, TOut>(this IEnumerable<TIn> items, TryGetter<TIn, TOut> try_get)
    {
        foreach (var x in items)
            if (try_get(x, out var v))
                yield return v;
    }
}

public delegate bool TryGetter<TIn, TOut>(TIn key, out TOut value);
