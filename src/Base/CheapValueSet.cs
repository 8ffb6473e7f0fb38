using System;
using System.Collections;
using System.Collections.Generic;

namespace Base;

/// <summary>
/// A set for a handful of values: they are kept in one array and looked up by a linear scan, so
/// an empty or small set costs little memory. Each value is held at most once; the comparer
/// decides which values are the same. The default value is the empty set, as the library's
/// records read their sets before their first load. Not safe for use from several threads.
/// </summary>
public struct CheapValueSet<T> : IEnumerable<T>
{
    static readonly T[] _empty = Array.Empty<T>();

    readonly IEqualityComparer<T> _comparer;
    T[] _items = _empty;
    int _count;

    public CheapValueSet(IEqualityComparer<T> comparer = null)
    {
        _comparer = comparer ?? EqualityComparer<T>.Default;
    }

    public CheapValueSet(IEnumerable<T> values, IEqualityComparer<T> comparer = null) : this(comparer)
    {
        if (values != null)
            foreach (var value in values)
                Add(value);
    }

    public int Count => _count;

    /// <summary>
    /// Returns false, leaving the set as it was, when the value is already in it.
    /// </summary>
    public bool Add(T value)
    {
        if (IndexOf(value) >= 0)
            return false;
        if (_count == (_items?.Length ?? 0))
            Array.Resize(ref _items, _count == 0 ? 2 : _count * 2);
        _items[_count++] = value;
        return true;
    }

    public bool Remove(T value)
    {
        int i = IndexOf(value);
        if (i < 0)
            return false;
        _count--;
        _items[i] = _items[_count];
        _items[_count] = default;
        return true;
    }

    int IndexOf(T value)
    {
        for (int i = 0; i < _count; i++)
            if ((_comparer ?? EqualityComparer<T>.Default).Equals(_items[i], value))
                return i;
        return -1;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < _count; i++)
            yield return _items[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
