using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Query criteria that can update their results incrementally: SortKeyChanged tells whether an
    /// item's sort key changed, SortedBase enumerates every candidate in the query's order.
    /// </summary>
    public interface IFilteredOrderedQueryCriteria<T>
    {
        Func<T, bool> SortKeyChanged { get; }
        bool SortIsPositionStable { get; }
        IEnumerable<T> SortedBase { get; }
    }
}
