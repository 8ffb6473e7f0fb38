using System;
using System.Buffers;
using System.Collections.Generic;

namespace Zalsabex.Core.OrderedCache;

/// <summary>
/// Encapsulates the algorithm for reconciling new items into a sorted cache array.
/// The merged result is written into an array rented from <see cref="ArrayPool{T}.Shared"/>;
/// slots of the cache's own array are cleared as their items are moved out.
/// External locking is managed by the caller.
/// </summary>
public static class SortedCacheMerge
{
    #region Merge Algorithm

    /// <summary>
    /// Reconciles new items into the sorted cache array:
    ///
    ///   Phase 1 (Linear pass) — O(n): detect removals, validate sort order.
    ///      Removed items are zeroed immediately.
    ///      Items that break sort order are moved into pending (zeroed).
    ///
    ///   Phase 2 (Sort + Dedup pending) — O(n + k log k): sort pending items, remove duplicates and items already cached.
    ///
    ///   Phase 3 (Merge) — O(n + k): single two-pointer merge into a newly rented array.
    ///      Zeroed (removed/promoted) slots are skipped.
    ///
    /// Preconditions:
    ///   • External synchronization ensures no concurrent writers on list.
    ///   • pendingItems contains items in ANY order. Duplicates allowed.
    ///   • <paramref name="isPositionStable"/> indicates whether item positions won't change while in the cache.
    ///     When true, Phase 1's per-item sort validation is skipped.
    /// </summary>
    public static FlushResult<T, C> Reconcile<T, C>(
        BatchedCache<T, C> list,
        List<T> pendingItems,
        bool isPositionStable)
        where T : class, C, IRefCounted
    {
        // The cache is read through its comparer, backing array and count; callers must hold the
        // lock so none of these change during the pass.
        MutationAwareComparer<C> comparer = list.Comparer;
        T[] items = list.ItemsArray;
        int originalSize = list.Count;

        // With an empty cache there is nothing to validate or merge, so the pending items alone
        // form the result.
        if (originalSize == 0)
        {
            // Empty cache: the result is the sorted, de-duplicated pending items.
            T[] sortedOnly = ArrayPool<T>.Shared.Rent(pendingItems.Count);
            for (int i = 0; i < pendingItems.Count; i++)
            {
                sortedOnly[i] = pendingItems[i];
            }

            C[] sortedOnlyView = sortedOnly;
            // Sorting through the C-typed view uses the comparer declared over C rather than over
            // T.
            Array.Sort<C>(sortedOnlyView, 0, pendingItems.Count, (IComparer<C>)comparer);

            int uniqueOnly = 0;
            var seenOnly = new HashSet<T>(ReferenceEqualityComparer.Instance);
            for (int i = 0; i < pendingItems.Count; i++)
            {
                // Each reference is kept only the first time it appears, wherever the sort places
                // its copies.
                if (seenOnly.Add(sortedOnly[i]))
                    sortedOnly[uniqueOnly++] = sortedOnly[i];
            }

            // Clearing slots past the unique count leaves no stale references in the rented array.
            for (int i = uniqueOnly; i < pendingItems.Count; i++)
            {
                sortedOnly[i] = default!;
            }

            return new FlushResult<T, C>(sortedOnly, uniqueOnly, 0, 0, uniqueOnly, 0);
        }

        int pendingCount = pendingItems.Count;

        // Phase 1: Linear pass — detect removals, validate sort, move violations into pending.
        // After this pass, the cache array contains only live items in valid sort order.
        int removalCount = 0;
        int promotedOutOfOrder = 0;
        int prevLiveIdx = -1;

        for (int i = 0; i < originalSize; i++)
        {
            // Null slots are skipped, so prevLiveIdx only ever points at a live item.
            if (items[i] == null) continue;

            if (!items[i].HasReferences)
            {
                removalCount++;
                items[i] = default!;
                continue;
            }

            // When positions are stable, no comparisons are made and every live item is kept in
            // place.
            if (isPositionStable || prevLiveIdx < 0)
            {
                prevLiveIdx = i;
                continue;
            }

            int order;
            try
            {
                // The comparison is always against the nearest earlier live item, never against
                // the slot just before.
                order = comparer.Compare(items[prevLiveIdx], items[i]);
            }
            catch (Exception)
            {
                // An item that cannot be compared is re-inserted through pending.
                pendingItems.Add(items[i]);
                items[i] = default!;
                promotedOutOfOrder++;
                continue;
            }

            if (order > 0)
            {
                // Both items of the out-of-order pair are re-inserted through pending.
                pendingItems.Add(items[prevLiveIdx]);
                pendingItems.Add(items[i]);
                items[prevLiveIdx] = default!;
                items[i] = default!;

                promotedOutOfOrder += 2;

                // After both items are taken out, the scan walks back to the last live item so
                // that later items are checked against it; -1 means none is left.
                int j = prevLiveIdx - 1;
                prevLiveIdx = -1;
                for (; j >= 0; j--)
                {
                    if (items[j] != null)
                    {
                        prevLiveIdx = j;
                        break;
                    }
                }
            }
            else
            {
                prevLiveIdx = i;
            }
        }

        // Example: 10 slots, 2 released and 2 moved out of order leave 6 survivors, assuming no
        // slot started null.
        int afterRemoval = originalSize - removalCount - promotedOutOfOrder;

        // Pending can only be empty here if Phase 1 moved nothing into it.
        if (pendingItems.Count == 0)
        {
            // Nothing to insert: compact the surviving items.
            T[] survivors = ArrayPool<T>.Shared.Rent(afterRemoval);
            int survivorCount = 0;
            for (int i = 0; i < originalSize; i++)
            {
                if (items[i] != null)
                {
                    survivors[survivorCount++] = items[i];
                    items[i] = default!;
                }
            }

            return new FlushResult<T, C>(survivors, afterRemoval, afterRemoval, 0, 0, removalCount);
        }

        T[] sortedPending = ArrayPool<T>.Shared.Rent(pendingItems.Count);
        try
        {
            // Phase 2: Sort pending items, remove duplicates and items already cached.
            pendingItems.CopyTo(sortedPending, 0);
            C[] sortedPendingView = sortedPending;
            Array.Sort<C>(sortedPendingView, 0, pendingItems.Count, (IComparer<C>)comparer);

            int uniqueCount = 0;
            var seen = new HashSet<T>(ReferenceEqualityComparer.Instance);
            for (int i = 0; i < originalSize; i++)
            {
                if (items[i] != null) seen.Add(items[i]);
            }

            for (int i = 0; i < pendingItems.Count; i++)
            {
                // Each reference is kept only once, and not at all if it is still in the cache.
                if (seen.Add(sortedPending[i]))
                    sortedPending[uniqueCount++] = sortedPending[i];
            }

            // Phase 3: Merge existing items (valid sort order) with pending items.
            T[] merged = ArrayPool<T>.Shared.Rent(afterRemoval + uniqueCount);
            int wPtr = 0;
            int eStart = 0;

            for (int i = 0; i < originalSize; i++)
            {
                var existing = items[i];
                if (existing == null) continue;

                // Insert pending items before this existing item (they sort lower)
                while (eStart < uniqueCount)
                {
                    // The reference check comes before the comparison, so an item already in the
                    // cache is never written twice.
                    if (ReferenceEquals(sortedPending[eStart], existing))
                    {
                        // Already present in the cache: drop the pending copy.
                        sortedPending[eStart++] = default!;
                    }
                    else if (comparer.Compare(sortedPending[eStart], existing) < 0)
                    {
                        merged[wPtr++] = sortedPending[eStart];
                        sortedPending[eStart++] = default!;
                    }
                    else
                    {
                        break;
                    }
                }

                merged[wPtr++] = existing;
                items[i] = default!;
            }

            // Insert remaining pending items (they sort after all existing items)
            while (eStart < uniqueCount)
            {
                merged[wPtr++] = sortedPending[eStart];
                sortedPending[eStart++] = default!;
            }

            // wPtr equals afterRemoval + uniqueCount, since pending copies of items already in
            // the cache were dropped in Phase 2.
            return new FlushResult<T, C>(merged, wPtr, afterRemoval, promotedOutOfOrder, pendingCount, removalCount);
        }
        finally
        {
            // The pending array is returned cleared so that the pool holds no item references.
            ArrayPool<T>.Shared.Return(sortedPending, true);
        }
    }

    #endregion
}
