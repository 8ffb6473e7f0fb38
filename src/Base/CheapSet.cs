using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Base;

/// <summary>
/// A small set kept in one array of exactly its size, in the order items were added; the default
/// value is the empty set and holds no array at all. Every change builds a new array, so a reader
/// that enumerates while another thread changes the set sees the old or the new contents, never a
/// mix. Items compare with their own Equals (reference equality for most classes).
/// </summary>
public struct CheapSet<T> : IEnumerable<T> where T : class
{
    static readonly T[] None = System.Array.Empty<T>();

    T[] _items;

    public CheapSet(IEnumerable<T> items)
    {
        _items = null;
        Replace(items);
    }

    readonly T[] Items => _items ?? None;

    public readonly int Count => Items.Length;

    public readonly bool IsEmpty => Items.Length == 0;

    public readonly bool HasAtLeastOne => Items.Length != 0;

    /// <summary>
    /// The first item; throws on an empty set.
    /// </summary>
    public readonly T First => IsEmpty ? throw new System.InvalidOperationException("CheapSet is empty") : Items[0];

    public readonly bool Contains(T item) => System.Array.IndexOf(Items, item) >= 0;

    /// <summary>
    /// True when any item of other is in this set.
    /// </summary>
    public readonly bool Intersects(T[] other)
    {
        foreach (var x in other)
            if (Contains(x))
                return true;
        return false;
    }

    public bool Add(T item)
    {
        if (Contains(item))
            return false;
        var n = new T[Items.Length + 1];
        Items.CopyTo(n, 0);
        n[^1] = item;
        _items = n;
        return true;
    }

    public bool Remove(T item)
    {
        var i = System.Array.IndexOf(Items, item);
        if (i < 0)
            return false;
        var n = new T[Items.Length - 1];
        System.Array.Copy(Items, 0, n, 0, i);
        System.Array.Copy(Items, i + 1, n, i, n.Length - i);
        _items = n.Length == 0 ? null : n;
        return true;
    }

    public void Clear()
    {
        _items = null;
    }

    /// <summary>
    /// The set then holds the distinct items of items, in their order.
    /// </summary>
    public void Replace(IEnumerable<T> items)
    {
        var n = items.Distinct().ToArray();
        _items = n.Length == 0 ? null : n;
    }

    /// <summary>
    /// Sorts the items with their default comparer.
    /// </summary>
    public void Sort()
    {
        if (IsEmpty)
            return;
        var n = (T[]) Items.Clone();
        System.Array.Sort(n);
        _items = n;
    }

    /// <summary>
    /// A set with its own array: changing either set leaves the other as it is.
    /// </summary>
    public readonly CheapSet<T> Copy() => new CheapSet<T> { _items = _items == null ? null : (T[]) _items.Clone() };

    /// <summary>
    /// Same as Copy: the set's array is duplicated, the items themselves are shared.
    /// </summary>
    public readonly CheapSet<T> DeepCopy() => Copy();

    public readonly IEnumerator<T> GetEnumerator() => ((IEnumerable<T>) Items).GetEnumerator();

    readonly IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
