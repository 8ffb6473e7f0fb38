/*
 * Returns the library's periods that have references and, when a text filter is given, whose sort
 * key contains the lowercased filter, sorted by sort key through one shared static comparer. The
 * constructor only stores its inputs, so every check runs in Accepts during Perform; the profile
 * id is not used.
 */
using System;
using System.Collections.Generic;
using Eldelin;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
    // "Focused" library queries present some narrowed view of the entire
    // collection.
    internal sealed class LibraryPeriodFocusQuery : IQueryCriteria<LibraryPeriod>
    {
        private readonly Library _library;
        private readonly Zalsabex.Broker.Api.PeriodQueryCriteria _req;

        public LibraryPeriodFocusQuery(Library library, Sooid profileid, Zalsabex.Broker.Api.PeriodQueryCriteria req)
        {
            _library = library;
            _req = req;
        }

        public List<LibraryPeriod> Perform()
        {
            var result = new List<LibraryPeriod>();
            foreach (var i in _library.Periods.Values)
                if (Accepts(i)) result.Add(i);
            result.Sort(__ordering);
            return result;
        }

        public bool Accepts(LibraryPeriod period)
        {
            // Unreferenced periods are always dropped; a null filter skips the text test, and the
            // filter is matched against SortKey rather than a separate filter key.
            if (!period.HasReferences)
                return false;
            // The filter is lowercased here, as the helper asks, before it is matched against the
            // sort key.
            if (_req.TextFilter != null && !period.SortKey.ContainsInnerStringMustBeLowercase(_req.TextFilter.ToLowerInvariant()))
                return false;
            return true;
        }

        public IComparer<LibraryPeriod> Ordering
        {
            get { return __ordering; }
        }

        /// <summary>
        /// The comparer keeps no state, so one static instance is shared by all period queries.
        /// </summary>
        static readonly _PeriodFocusOrdering __ordering = new _PeriodFocusOrdering();
        class _PeriodFocusOrdering : IComparer<LibraryPeriod>
        {
            public int Compare(LibraryPeriod x, LibraryPeriod y)
            {
                // Culture-sensitive with no tiebreak; periods with equal sort keys may come out in
                // any order because List.Sort is unstable.
                return String.Compare(x.SortKey, y.SortKey);
            }
        }

        public int? EstimatedMaximumCount
        {
            get { return null; }
        }

        public void NotifyEndUpdates()
        {
        }
    }
}
