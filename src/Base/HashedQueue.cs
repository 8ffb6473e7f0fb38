using System.Collections.Generic;

namespace Base;

/// <summary>
/// A first-in first-out queue that holds each item once: enqueueing an item already waiting
/// leaves the queue as it is, so work asked for twice before it runs runs once. Not thread-safe.
/// </summary>
public class HashedQueue<T>
{
    readonly LinkedList<T> _order = new LinkedList<T>();
    readonly HashSet<T> _items = new HashSet<T>();

    public int Count => _order.Count;

    public void Enqueue(T item)
    {
        if (_items.Add(item))
            _order.AddLast(item);
    }

    public T Dequeue()
    {
        var item = _order.First.Value;
        _order.RemoveFirst();
        _items.Remove(item);
        return item;
    }

    public void Clear()
    {
        _order.Clear();
        _items.Clear();
    }
}
