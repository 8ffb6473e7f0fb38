/*
 * Counts how many times each item is added and enumerates the tallies as HistogramItem values,
 * flagging items that are in the priority set given at construction. Ensure makes an item appear
 * with a count of zero before any Add; for example, Add("a") twice and Ensure("b") enumerate as
 * a:2 and b:0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Base;

namespace Zalsabex.Broker
{
    public class HistogramHelper<TItem> : IEnumerable<HistogramItem<TItem>>
    {
        private readonly Dictionary<TItem, int> _counts = new Dictionary<TItem, int>();
        private readonly HashSet<TItem> _priorityitems = new HashSet<TItem>();

        public HistogramHelper(IEnumerable<TItem> priorityitems=null)
        {
            if (priorityitems != null)
                _priorityitems.AddAll(priorityitems);
        }

        public void Add(TItem i)
        {
            int val;
            if (_counts.TryGetValue(i, out val))
                _counts[i] = val + 1;
            else
                _counts[i] = 1;
        }

        /// <summary>
        /// Make sure an item exists as a legal option in histogram, even if it is not yet populated.
        /// </summary>
        /// <param name="i">Argument to histogram</param>
        public void Ensure(TItem i)
        {
            // Leaves an existing count untouched, so calling Ensure after Add does not reset it.
            if (!_counts.ContainsKey(i))
                _counts[i] = 0;
        }
 
        /// <summary>
        /// Items come out in the inner dictionary's order, not sorted by count.
        /// </summary>
        public IEnumerator<HistogramItem<TItem>> GetEnumerator()
        {
            foreach (var kvp in _counts)
                yield return new HistogramItem<TItem>(kvp.Key, kvp.Value)
                             {
                                 IsPriority = _priorityitems.Contains(kvp.Key)
                             };
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var kvp in _counts)
                yield return new HistogramItem<TItem>(kvp.Key, kvp.Value)
                             {
                                 IsPriority = _priorityitems.Contains(kvp.Key)
                             };
        }

        public int GetCount(TItem item)
        {
            int c;
            // TryGetValue leaves c at 0 for an unknown item, so missing items and
            // ensured-but-unpopulated items both report 0.
            _counts.TryGetValue(item, out c);
            return c;
        }
    }
}
