using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker
{
    /// <summary>
    /// How a query brings its sorted element list up to date after a batch of notifications.
    /// </summary>
    internal enum QueryMaintenanceStrategy
    {
        /// <summary>Merge the changed items into the kept order (QuerySortedMerge.Reconcile).</summary>
        Walk,
        /// <summary>Filter the criteria's sorted base down to the members.</summary>
        BaseScan,
        /// <summary>Enumerate the query again.</summary>
        Rebuild,
    }

    /// <summary>
    /// Picks the cheapest strategy from the query's measured costs (nanoseconds per unit). A cost
    /// not measured yet (NaN) picks Walk so that it gets measured; so does an exploration run,
    /// once explore_threshold non-incremental flushes have passed.
    /// </summary>
    internal static class QueryRebuildDecision
    {
        internal static QueryMaintenanceStrategy Choose(int nbase, int k, int members,
                                                        double inc_ns_per_unit, double scan_ns_per_base, double reb_ns_per_base,
                                                        int consecutive_non_incremental, int explore_threshold, bool has_sorted_base)
        {
            if (nbase <= 0 || double.IsNaN(inc_ns_per_unit))
                return QueryMaintenanceStrategy.Walk;
            if (consecutive_non_incremental >= explore_threshold)
                return QueryMaintenanceStrategy.Walk;

            double walk = (double)(k + members) * inc_ns_per_unit;
            double scan = has_sorted_base && !double.IsNaN(scan_ns_per_base) ? nbase * scan_ns_per_base : double.PositiveInfinity;
            double rebuild = !double.IsNaN(reb_ns_per_base) ? nbase * reb_ns_per_base : double.PositiveInfinity;

            if (scan < walk && scan <= rebuild)
                return QueryMaintenanceStrategy.BaseScan;
            if (rebuild < walk)
                return QueryMaintenanceStrategy.Rebuild;
            return QueryMaintenanceStrategy.Walk;
        }
    }

    internal static class QueryBaseScan
    {
        /// <summary>
        /// The members in the order of the sorted base.
        /// </summary>
        internal static List<T> Filter<T>(IEnumerable<T> sortedbase, HashSet<T> members)
        {
            var result = new List<T>(members.Count);
            foreach (T item in sortedbase)
            {
                if (members.Contains(item))
                    result.Add(item);
            }
            return result;
        }
    }

    /// <summary>
    /// Keeps a query's element list sorted across incremental updates: removed items are dropped,
    /// added items and members whose sort key changed are taken out and merged back in at their
    /// place, and the rest keep their relative order. Where the order the rest keep is found to be
    /// broken (a sort key changed without being flagged, or the sort is not position stable) the
    /// whole list is sorted again.
    /// </summary>
    internal sealed class QuerySortedMerge<T>
    {
        internal struct ReconcileStats
        {
            /// <summary>The new element list, or null when the list did not change.</summary>
            public List<T> Elements;
            /// <summary>Out-of-order neighbours among the kept items.</summary>
            public int Inversions;
            /// <summary>Of those, the ones where neither item had been flagged as moved.</summary>
            public int UnflaggedInversions;
        }

        readonly IComparer<T> _ordering;
        readonly Func<T, bool> _sortkeychanged;
        readonly bool _positionstable;
        readonly int _fullsortthreshold;
        readonly IEqualityComparer<T> _eq;

        internal QuerySortedMerge(IComparer<T> ordering, Func<T, bool> sortkeychanged, bool positionstable, int fullsortthreshold, IEqualityComparer<T> eq)
        {
            _ordering = ordering ?? Comparer<T>.Default;
            _sortkeychanged = sortkeychanged;
            _positionstable = positionstable;
            _fullsortthreshold = fullsortthreshold;
            _eq = eq ?? EqualityComparer<T>.Default;
        }

        /// <summary>
        /// Moves the notified members whose sort key changed into force, and tells whether the list
        /// needs a reconcile: when membership changed or some member has to move.
        /// </summary>
        internal bool ShouldReconcile(bool membershipchanged, List<T> unchanged, List<T> force)
        {
            foreach (T item in unchanged)
            {
                if (_sortkeychanged(item))
                    force.Add(item);
            }
            return membershipchanged || force.Count > 0;
        }

        internal ReconcileStats Reconcile(List<T> elements, List<T> added, HashSet<T> removed, List<T> force)
        {
            var stats = new ReconcileStats();
            var moved = new HashSet<T>(force, _eq);
            var kept = new List<T>(elements.Count);
            foreach (T item in elements)
            {
                if (removed.Contains(item) || moved.Contains(item))
                    continue;
                kept.Add(item);
            }

            for (int i = 1; i < kept.Count; i++)
            {
                if (_ordering.Compare(kept[i - 1], kept[i]) > 0)
                {
                    stats.Inversions++;
                    stats.UnflaggedInversions++;
                }
            }

            var inserts = new List<T>(added.Count + force.Count);
            inserts.AddRange(added);
            inserts.AddRange(force);

            if (inserts.Count == 0 && kept.Count == elements.Count && stats.Inversions == 0)
                return stats;

            List<T> result;
            if (stats.Inversions > 0 || !_positionstable || inserts.Count > _fullsortthreshold)
            {
                kept.AddRange(inserts);
                result = kept.OrderBy(x => x, _ordering).ToList();
            }
            else
            {
                // Stable merge: an insert goes after the kept items that compare equal to it.
                var sortedinserts = inserts.OrderBy(x => x, _ordering).ToList();
                result = new List<T>(kept.Count + sortedinserts.Count);
                int a = 0, b = 0;
                while (a < kept.Count && b < sortedinserts.Count)
                {
                    if (_ordering.Compare(sortedinserts[b], kept[a]) < 0)
                        result.Add(sortedinserts[b++]);
                    else
                        result.Add(kept[a++]);
                }
                while (a < kept.Count) result.Add(kept[a++]);
                while (b < sortedinserts.Count) result.Add(sortedinserts[b++]);
            }

            stats.Elements = result;
            return stats;
        }
    }
}
