/*
 * Lets an item report whether it still has references; SortedCacheMerge drops cache items
 * reporting false.
 */
namespace Zalsabex.Core.OrderedCache;

public interface IRefCounted
{
    bool HasReferences { get; }
}
