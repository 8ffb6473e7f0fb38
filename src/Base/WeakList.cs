using System;
using System.Collections;
using System.Collections.Generic;

namespace Base;

/// <summary>
/// A list that holds its items weakly: an item the rest of the program no longer holds can be
/// collected, and then drops out of enumeration. Compact forgets the dead entries. Safe to use
/// from several threads; enumeration walks a snapshot of the live items.
/// </summary>
public class WeakList<T> : IEnumerable<T> where T : class
{
    readonly List<WeakReference<T>> _items = new List<WeakReference<T>>();

    public void Add(T item)
    {
        lock (_items)
            _items.Add(new WeakReference<T>(item));
    }

    /// <summary>
    /// Removes the first entry that holds the item; false when none does.
    /// </summary>
    public bool Remove(T item)
    {
        lock (_items)
        {
            int i = _items.FindIndex(w => w.TryGetTarget(out var t) && EqualityComparer<T>.Default.Equals(t, item));
            if (i < 0)
                return false;
            _items.RemoveAt(i);
            return true;
        }
    }

    public void Clear()
    {
        lock (_items)
            _items.Clear();
    }

    /// <summary>
    /// Drops the entries whose item has been collected.
    /// </summary>
    public void Compact()
    {
        lock (_items)
            _items.RemoveAll(w => !w.TryGetTarget(out _));
    }

    /// <summary>
    /// Number of items not yet collected.
    /// </summary>
    public int LiveCount => Snapshot().Count;

    List<T> Snapshot()
    {
        var ret = new List<T>();
        lock (_items)
        {
            foreach (var w in _items)
                if (w.TryGetTarget(out var t))
                    ret.Add(t);
        }
        return ret;
    }

    public IEnumerator<T> GetEnumerator() => Snapshot().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
