using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
  /// <summary>
  /// A result buffer that hands over its current batch in one step: TakeAll
  /// returns the items appended so far and starts a fresh list. Callers
  /// serialize access.
  /// </summary>
  internal sealed class PendingResults<T>
  {
    // Items appended since the last TakeAll.
    internal int Count => _items.Count;

    internal void Add( T item ) => _items.Add( item );

    /// <summary>The items appended since the last take.</summary>
    internal List<T> TakeAll()
    {
      // The old list is handed over whole; later Adds go to the new list and never touch the taken
      // one.
      var taken = _items;
      _items = new List<T>();
      return taken;
    }

    private List<T> _items = new();
  }
}
