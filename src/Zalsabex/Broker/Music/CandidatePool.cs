using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Zalsabex.Broker.Music;

/// <summary>
/// a list container that supports in O(1) delete of a random element.
/// </summary>
internal class CandidatePool<T>
{
    private readonly List<T> _items;

    /// <summary>
    /// creates a candidate pool with an initial capacity.
    /// </summary>
    public CandidatePool(int size)
    {
        _items = new List<T>(size);
    }

    /// <summary>
    /// Exposes the live backing list: changes made through it affect the pool directly.
    /// </summary>
    public List<T> Items
    {
        get { return _items; }
    }

    /// <summary>
    /// clear all contents
    /// </summary>
    public void Clear()
    {
        _items.Clear();
    }
    /// <summary>
    /// Add an item to the collection.
    /// </summary>
    public void Add(T item)
    {
        _items.Add(item);
    }

    /// <summary>
    /// remove an item from the collection.
    /// </summary>
    public void Remove(T item)
    {
        int rm = _items.IndexOf(item);
         
        if (rm >= 0)
        {
            _items.RemoveAt(rm);
        }
    }

    /// <summary>
    /// Remove the element at idx.
    /// </summary>
    /// <exception cref="IndexOutOfRangeException"></exception>
    public void RemoveAt(int index)
    {
        if (index < 0 || index >= _items.Count)
        {
            throw new IndexOutOfRangeException();
        }
        else if (_items.Count == 1)
        {
            _items.Clear();
            return;
        }

        // Swap-with-last removal. For example, removing index 1 from [a,b,c] gives [a,c].
        _items[index] = _items[_items.Count-1];
        _items.RemoveAt(_items.Count-1);
    }

    /// <summary>
    /// Try to pick an item at random the collection starting at a random spot.
    /// </summary>
    /// <returns>true iff an item was picked</returns>
    public bool TryPick([MaybeNullWhen(false)] out T item)
    {
        return TryPick(out item, out int idx);
    }

    /// <summary>
    /// Try to pick an item at random the collection starting at a random spot. Use
    /// this version to pick an item without the intention of removing it immediately.
    /// </summary>
    /// <returns>true iff an item was picked</returns>
    public bool TryPick([MaybeNullWhen(false)] out T item, out int idx)
    {
        item = default(T);
        if (_items.Count == 0)
        {
            idx = 0;
            return false;
        }

        // The returned idx may be passed to RemoveAt only while the pool has not changed since the
        // pick.
        idx = Eldelin.Utils.Random.Next(_items.Count);

        item = _items[idx];
        return true;
    }

    /// <summary>
    /// Number of items in the collection,
    /// </summary>
    public int Count
    {
        get { return _items.Count; }
    }
}
