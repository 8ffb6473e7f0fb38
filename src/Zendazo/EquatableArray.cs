/*
 * Wraps an array in a struct with value equality, so two instances holding equal elements in the
 * same order compare and hash equal. Add, SetItem and RemoveAt copy into a fresh array and return
 * a new instance, leaving the original unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zendazo;

public readonly struct EquatableArray<T> : IEquatable<EquatableArray<T>>, IEnumerable<T>, IEnumerable, IStateCollection
{
    private readonly T[] _items;

    /// <summary>
    /// Keeps the given array itself without copying, so later writes to that array show through;
    /// null becomes empty. The IEnumerable overload copies instead.
    /// </summary>
    public EquatableArray(T[] items) => _items = items ?? Array.Empty<T>();

    public EquatableArray(IEnumerable<T> items) =>
        _items = items == null ? Array.Empty<T>() : new List<T>(items).ToArray();

    public int Count => _items.Length;

    public T this[int i] => _items[i];

    public EquatableArray<T> Add(T item)
    {
        var next = new T[_items.Length + 1];
        Array.Copy(_items, next, _items.Length);
        next[_items.Length] = item;
        return new EquatableArray<T>(next);
    }

    public EquatableArray<T> SetItem(int i, T item)
    {
        var next = (T[])_items.Clone();
        next[i] = item;
        return new EquatableArray<T>(next);
    }

    /// <summary>
    /// i must be within 0..Count-1. Elements after i shift down one place, so removing index 1 from
    /// [a,b,c] gives [a,c].
    /// </summary>
    public EquatableArray<T> RemoveAt(int i)
    {
        var next = new T[_items.Length - 1];
        Array.Copy(_items, 0, next, 0, i);
        Array.Copy(_items, i + 1, next, i, _items.Length - i - 1);
        return new EquatableArray<T>(next);
    }

    public int FindIndex(Predicate<T> match) => Array.FindIndex(_items, match);

    public T[] ToArray() => (T[])_items.Clone();

    /// <summary>
    /// The identity is the backing array itself, so equal-valued instances over different arrays
    /// have different identities.
    /// </summary>
    object IStateCollection.Identity => _items;

    IEnumerable IStateCollection.Items => _items;

    public static readonly EquatableArray<T> Empty = new EquatableArray<T>(Array.Empty<T>());

    public bool Equals(EquatableArray<T> other)
    {
        // Two instances sharing the same backing array are equal without any element comparison.
        if (_items == other._items)
            return true;
        if (_items.Length != other._items.Length)
            return false;
        var cmp = EqualityComparer<T>.Default;
        for (int i = 0; i < _items.Length; i++)
        {
            if (!cmp.Equals(_items[i], other._items[i]))
                return false;
        }
        return true;
    }

    public override bool Equals(object o) => o is EquatableArray<T> other && Equals(other);

    public override int GetHashCode()
    {
        unchecked
        {
            // An order-sensitive fold that stays consistent with Equals, with null elements adding
            // 0. An empty array hashes to 17; elements hashing to 1 then 2 give (17*31+1)*31+2 =
            // 16370.
            int h = 17;
            var cmp = EqualityComparer<T>.Default;
            foreach (var item in _items)
                h = h * 31 + (item is null ? 0 : cmp.GetHashCode(item));
            return h;
        }
    }

    public System.Collections.Generic.IEnumerator<T> GetEnumerator()
    {
        return ((System.Collections.Generic.IEnumerable<T>)_items).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return _items.GetEnumerator();
    }
}
