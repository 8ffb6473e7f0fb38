using System;
using System.Collections.Generic;

namespace Base;

/// <summary>
/// ToDictionary for sources that may repeat a key: a repeated key replaces the earlier entry
/// instead of throwing, so the last item with a key is the one kept.
/// </summary>
public static class DictionaryExtensions
{
    public static Dictionary<TKey, TSource> ToDictionaryDupsOk<TSource, TKey>(this IEnumerable<TSource> items, Func<TSource, TKey> key)
    {
        return items.ToDictionaryDupsOk(key, x => x);
    }

    public static Dictionary<TKey, TValue> ToDictionaryDupsOk<TSource, TKey, TValue>(this IEnumerable<TSource> items, Func<TSource, TKey> key, Func<TSource, TValue> value)
    {
        var d = new Dictionary<TKey, TValue>();
        foreach (var x in items)
            d[key(x)] = value(x);
        return d;
    }
}
