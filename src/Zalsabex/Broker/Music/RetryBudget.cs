using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// The bounded-retry bookkeeping a refresh run needs for items that fail in a
    /// way that is probably temporary but that retrying forever would make
    /// unrecoverable. The limit belongs to the run, so the budget carries its own.
    /// </summary>
    internal sealed class RetryBudget<T>
    {
        /// <summary>The number of attempts an item gets before it is given up on.</summary>
        public RetryBudget(int maxattempts)
        {
            if (maxattempts < 1)
                throw new ArgumentOutOfRangeException(
                    "maxattempts", maxattempts, "an item must be allowed at least one attempt");

            this._maxattempts = maxattempts;
        }

        /// <summary>The number of keys with an attempt on record.</summary>
        public int Count { get { return _spent.Count; } }

        /// <summary>
        /// Spend one of the item's attempts. Returns false when that was the last one:
        /// the budget is empty again, so a later forced scan tries afresh.
        /// </summary>
        public bool TryConsume(T item)
        {
            _spent.TryGetValue(item, out var spent);
            // Worked example: with maxattempts 3, the first two calls return true with 1 and 2
            // recorded, and the third returns false and forgets the item. With maxattempts 1 the
            // first call already returns false.
            if (spent + 1 >= _maxattempts)
            {
                // Dropping the entry, rather than keeping it at the limit, gives the item a full
                // budget the next time it appears.
                _spent.Remove(item);
                return false;
            }

            _spent[item] = spent + 1;
            return true;
        }

        /// <summary>Forget one item's attempts: it completed, so it is no longer retrying.</summary>
        public void Forget(T item)
        {
            _spent.Remove(item);
        }

        /// <summary>
        /// Forget every attempt on record.
        /// </summary>
        public void Clear()
        {
            _spent.Clear();
        }

        private readonly int _maxattempts;
        private readonly Dictionary<T, int> _spent = new Dictionary<T, int>();
    }
}
