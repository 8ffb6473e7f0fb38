using System.Collections.Generic;

namespace Base;

public static partial class Utils
{
    /// <summary>
    /// Every combination of at most max of the items, the empty one first, each in the items'
    /// order: for max 2 and [a, b, c], [], [a], [a, b], [a, c], [b], [b, c], [c].
    /// </summary>
    public static IEnumerable<T[]> Combinations<T>(int max, T[] items)
    {
        var picked = new List<T>();
        return Pick(0);

        IEnumerable<T[]> Pick(int from)
        {
            yield return picked.ToArray();
            if (picked.Count == max)
                yield break;
            for (int i = from; i < items.Length; i++)
            {
                picked.Add(items[i]);
                foreach (var c in Pick(i + 1))
                    yield return c;
                picked.RemoveAt(picked.Count - 1);
            }
        }
    }
}
