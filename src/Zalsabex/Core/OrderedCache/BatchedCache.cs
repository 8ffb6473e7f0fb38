using System.Buffers;

namespace Zalsabex.Core.OrderedCache;

/// <summary>
/// Borrowed-array implementation for OrderedCache.
/// Holds the current items in a pooled array and collects new items for the next flush.
///
/// Flush:
/// 1. Skip when there are no new items and no dirty item has changed, until the debounce threshold is reached
/// 2. Hand the new items to the processor, which builds the next pooled array
/// 3. Return the old array to the pool and install the new one
/// </summary>
public class BatchedCache<T, C> : IEnumerable<T>
    where T : class, C, IRefCounted
{
    // Pooled array and its logical count
    private T[] _items;
    private int _count;

    // Configuration
    private readonly MutationAwareComparer<C> _comparer;
    private readonly Func<BatchedCache<T, C>, List<T>, FlushResult<T, C>> _processor;
    private readonly int _debounceThreshold;
    private readonly Action<string>? _log;

    // New items for next flush
    private List<T>? _newItems;

    // State
    private bool _flushing;
    private int _skipsSinceReconcile;

    // Enumeration tracking — bumped at the end of every Flush so lenses
    // holding IEnumerator<T> over a transient cache can detect mutation.
    private int _version;

    /// <summary>
    /// Creates a BatchedCache with the given comparer and processor.
    /// </summary>
    /// <param name="comparer">Comparer for ordering</param>
    /// <param name="processor">Processor that handles flush logic (filter, reorder, dedup, rebuild)</param>
    /// <param name="debounceThreshold">Consecutive no-change flushes to skip before forcing a reconcile (default 100)</param>
    /// <param name="log">Optional logging callback</param>
    public BatchedCache(
        MutationAwareComparer<C> comparer,
        Func<BatchedCache<T, C>, List<T>, FlushResult<T, C>> processor,
        int debounceThreshold = 100,
        Action<string>? log = null)
    {
        _comparer = comparer;
        _processor = processor;
        _debounceThreshold = debounceThreshold;
        _log = log;
        _items = Array.Empty<T>();
        _count = 0;
    }

    public MutationAwareComparer<C> Comparer => _comparer;

    /// <summary>
    /// Number of valid entries in the current items array.
    /// </summary>
    internal int Count => _count;

    /// <summary>
    /// Read-only span over the current items.
    /// </summary>
    internal ReadOnlySpan<T> Entries => _items.AsSpan(0, _count);

    /// <summary>
    /// The raw pooled backing array. Length is capacity, not logical count —
    /// only <see cref="Count"/> leading entries are valid. Internal so processor
    /// code in the same assembly can use array-relative indexing back into
    /// <c>Entries</c>; the array isn't stable across <see cref="Flush"/> (the
    /// next flush returns it to the pool and may hand back a different
    /// instance).
    /// </summary>
    internal T[] ItemsArray => _items;

    /// <summary>
    /// Add a new item to be compared against next flush.
    /// </summary>
    public void AddNewItem(T item)
    {
        // Adds are refused while the processor runs, since it has been handed the pending list
        // itself.
        if (_flushing)
        {
            throw new InvalidOperationException("Cannot add during flush.");
        }

        // The list is created lazily and set back to null after each flush, so an idle cache holds
        // no pending list.
        _newItems ??= new List<T>();
        _newItems.Add(item);
    }

    /// <summary>
    /// Add new items to be compared against next flush.
    /// </summary>
    public void AddNewItems(IEnumerable<T> items)
    {
        if (_flushing)
        {
            throw new InvalidOperationException("Cannot add during flush.");
        }

        _newItems ??= new List<T>();
        // Items added before a throw from the sequence stay pending.
        foreach (var item in items)
        {
            _newItems.Add(item);
        }
    }

    /// <summary>
    /// Flush the cache:
    /// 1. If there are no new items and none of the dirty items has changed,
    ///    skip until the debounce threshold is reached.
    /// 2. Otherwise, invoke processor with (this, _newItems) — processor owns
    ///    the merge / reorder / dedupe / rebuild logic and returns a FlushResult
    ///    with the new pooled array.
    /// 3. Return old items array to pool, install the fresh array, bump version.
    /// </summary>
    public (int Kept, int Displaced, int Inserted, int Removed) Flush(IEnumerable<T>? dirty = null)
    {
        if (_flushing)
        {
            throw new InvalidOperationException("Flush already in progress.");
        }

        // With no new items, only a change in a dirty item warrants a full
        // flush. Otherwise skip, counting consecutive skips so a reconcile is
        // forced once `_debounceThreshold` of them have accumulated.
        if (_newItems is not { Count: > 0 })
        {
            var changed = false;
            if (dirty != null)
            {
                // Stops at the first changed item, so HasChanged is not called on the rest of the
                // dirty sequence.
                foreach (var item in dirty)
                {
                    if (_comparer.HasChanged(item))
                    {
                        changed = true;
                        break;
                    }
                }
            }

            if (!changed)
            {
                _skipsSinceReconcile++;
                // With a threshold of 100, calls 1 to 99 with nothing new or changed return early
                // and the 100th runs a full flush. A threshold of zero or less forces every such
                // call through.
                if (_skipsSinceReconcile < _debounceThreshold)
                {
                    // Skipped flush reports every current entry as kept and nothing displaced,
                    // inserted or removed, and leaves the pending list and the array untouched.
                    return (_count, 0, 0, 0);
                }

                // Force a reconcile — fall through to the full flush.
                _log?.Invoke($"[OrderedCache] debounce reconcile for {_comparer} after {_skipsSinceReconcile} skips");
            }
        }

        _flushing = true;

        try
        {
            // The processor reads the current array through Entries or ItemsArray, so the old
            // array must stay installed until it returns. If it throws, the old array, count,
            // pending items and skip count are all kept.
            var result = _processor(this, _newItems ?? new List<T>());
            // The old array is cleared on return so the pool holds no references to cached items.
            // The initial empty array has length zero and is never returned.
            ReturnItems();
            _items = result.Items;
            _count = result.Count;
            _version++;

            // Pending items are dropped only after a successful flush, so items added before a
            // failed flush are offered again next time.
            _newItems = null;
            // Any full flush, forced or not, restarts the debounce count.
            _skipsSinceReconcile = 0;

            return (result.Kept, result.Displaced, result.Inserted, result.Removed);
        }
        finally
        {
            // Always cleared, so a throwing processor does not leave the cache refusing later adds
            // and flushes.
            _flushing = false;
        }
    }

    private void ReturnItems()
    {
        if (_items.Length > 0)
        {
            ArrayPool<T>.Shared.Return(_items, clearArray: true);
        }
    }

    /// <summary>
    /// Enumerate items that have references.
    /// </summary>
    public Enumerator GetEnumerator()
    {
        return new Enumerator(this);
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public struct Enumerator : IEnumerator<T>
    {
        private readonly BatchedCache<T, C> _cache;
        private readonly int _version;
        private int _index;

        internal Enumerator(BatchedCache<T, C> cache)
        {
            _cache = cache;
            // Captures the version so any flush after this point makes the next MoveNext throw.
            _version = cache._version;
            _index = -1;
        }

        /// <summary>
        /// Reads through the cache's current array, so Current is only meaningful after MoveNext
        /// returned true.
        /// </summary>
        public T Current => _cache._items[_index];
        object System.Collections.IEnumerator.Current => Current;

        public bool MoveNext()
        {
            if (_version != _cache._version)
            {
                throw new InvalidOperationException("Collection was modified during enumeration.");
            }

            // Only the first _count slots are read, since the pooled array may be longer than the
            // logical count.
            while (++_index < _cache._count)
            {
                var item = _cache._items[_index];
                // Null slots and items without references are passed over, so enumeration can
                // yield fewer items than Count.
                if (item?.HasReferences == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reset rewinds but keeps the captured version, so it does not clear a pending
        /// modification error.
        /// </summary>
        public void Reset()
        {
            _index = -1;
        }

        public void Dispose()
        {
        }
    }
}
