/*
 * Declares the contracts of a live query. It decides from elapsed milliseconds whether to update,
 * can rebuild, and brackets batches of node updates with begin and end notices. Criteria perform
 * the search, test single nodes, and supply an ordering and an optional count estimate. Optional
 * interfaces find positions by number or by alphabet and expose resort statistics.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Eldelin.Broker.Music;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker;

namespace Eldelin.Broker {

public interface IQuery
{
    bool ShouldUpdate(long elapsedms);
    void Rebuild();

    void NotifyBeginUpdate(object inode);
    void NotifyEndUpdates();

    event Action<IQuery> Canceled;
}

public interface IQueryCriteria<CONCRETEDATATYPE>
{
    List<CONCRETEDATATYPE> Perform();

    bool Accepts(CONCRETEDATATYPE node);

    IComparer<CONCRETEDATATYPE> Ordering { get; }
    int? EstimatedMaximumCount { get; }

    void NotifyEndUpdates();
}

public interface IQueryNumericIndexOf<T>
{
    int? NumericIndexOf(IEnumerable<T> nodes, int value);
}

public interface IQueryAlphaIndexOf<T>
{
    int? AlphaIndexOf(IEnumerable<T> nodes, AlphaIndexOfMode mode, string value);
    int? AlphaNavIndexOf(IEnumerable<T> nodes, IList<IList<char>> prefix);
    IList<HistogramItem<char>> AlphaNavNextChars(IEnumerable<T> albums,
                                                 IList<IList<char>> prefix);
}

public interface IQueryResortStats
{
    int PendingResortCount { get; }
    bool LastUpdateRebuilt { get; }
}

}
