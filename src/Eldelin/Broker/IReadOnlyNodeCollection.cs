/*
 * Declares a read-only node collection keyed by Sooid, with indexed and try-get lookup. It raises
 * events for added or removed nodes and for changed total and available counts.
 */
using System.Collections.Generic;
using Zalsabex.Broker;

namespace Eldelin.Broker {
public delegate void NodeCollectionAddedDelegate<T>(T item);
public delegate void NodeCollectionRemovedDelegate<T>(T item);
public delegate void NodeCollectionCountsDelegate(int total, int available);

public interface IReadOnlyNodeCollection<T> : IEnumerable<T>
{
    T this[Sooid id] { get; }
    bool TryGetValue(Sooid id, out T val);
    int Count { get; }
    bool ContainsNodeWithId(Sooid s);

    event NodeCollectionCountsDelegate NodeCountsChanged;
    event NodeCollectionAddedDelegate<T> NodeAdded;
    event NodeCollectionAddedDelegate<T> NodeRemoved;
}

}
