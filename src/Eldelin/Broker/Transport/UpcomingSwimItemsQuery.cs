/*
 * Lists a swim's upcoming transport items, accepting only items owned by that swim whose index is
 * not -1, and orders them by index and then by item id. Perform copies the items into a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Broker.Transport
{
  internal class UpcomingSwimItemsQuery : IQueryCriteria<TransportItem>
  {
    public UpcomingSwimItemsQuery(Swim swim) { _swim = swim; }

    public List<TransportItem> Perform()
    {
      return _swim.UpcomingItems.ToList();
    }

    public bool Accepts(TransportItem item)
    {
      return item.Index != -1 && item.Owner == _swim;
    }

    public IComparer<TransportItem> Ordering { get { return _ordering; } }
    public int? EstimatedMaximumCount { get { return null; } }
    public void NotifyEndUpdates() { }

    private readonly Swim _swim;

    private static _Ordering _ordering = new _Ordering();
    private class _Ordering : IComparer<TransportItem>
    {
      public int Compare(TransportItem x, TransportItem y)
      {
        int ret = x.Index.CompareTo(y.Index);
        if (ret == 0)
        {
          // Items that share an index, such as two at index 3, are then ordered by ItemId.
          ret = x.ItemId.CompareTo(y.ItemId);
        }
        return ret;
      }
    }
  }
}
