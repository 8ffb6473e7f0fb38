/*
 * Keeps a set of distinct items in insertion order. A dictionary maps each item to its linked-list
 * node, so membership checks and removal take constant time, while the linked list holds the order
 * that enumeration, First and RemoveFirst follow. Every mutation updates both collections
 * together.
 */
#nullable enable
using System;

namespace System.Collections.Generic;

public class HashedLinkedList<T> : IEnumerable<T>
{
    public HashedLinkedList() => _lookup = new();
    /// <summary>
    /// The comparer decides which items count as duplicates for Add, Remove and FindOrAdd.
    /// </summary>
    public HashedLinkedList(IEqualityComparer<T>? comparer) => _lookup = new(comparer);
    Dictionary<T, LinkedListNode<T>> _lookup;
    LinkedList<T> _items = new();
    public T RemoveFirst()
    {
        if(_items.First is null)
            throw new IndexOutOfRangeException();
        var ret = _items.First.Value;
        _lookup.Remove(ret);
        _items.RemoveFirst();
        return ret;
    }
    public IEnumerator<T> GetEnumerator() => this._items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => ((System.Collections.IEnumerable)this._items).GetEnumerator();
    public int Count => _items.Count;
    public bool Remove(T item)
    {
        if(_lookup.TryGetValue(item, out var node)) {
            _lookup.Remove(item);
            _items.Remove(node);
            return true;
        }
        return false;
    }
    public bool Add(T item)
    {
        if(_lookup.ContainsKey(item))
            return false;
        var i = new LinkedListNode<T>(item);
        _lookup.Add(item, i);
        _items.AddLast(i);
        return true;
    }
    public T First {
        get {
            if(_items.First is null) throw new IndexOutOfRangeException();
#pragma warning disable CS8603 // Can't be null because we just checked
            return _items.First.Value;
#pragma warning restore CS8603
        }
    }
    /// <summary>
    /// On a hit, replaces item with the stored equal instance and returns true; otherwise appends
    /// item and returns false.
    /// </summary>
    public bool FindOrAdd(ref T item)
    {
        if(_lookup.TryGetValue(item, out var o)) {
            item = o.Value;
            return true;
        }
        Add(item);
        return false;
    }
}
