/*
 * Returns the library's forms that have references and, when a text filter is given, whose filter
 * key contains the lowercased filter, sorted by sort key. Perform and Ordering share one static
 * comparer, and the constructor stores the library and criteria only; the profile id is not used.
 */
using System;
using System.Collections.Generic;
using Eldelin;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
    // "Focused" library queries present some narrowed view of the entire
    // collection.
    internal sealed class LibraryFormFocusQuery : IQueryCriteria<LibraryForm>
    {
        private readonly Library _library;
        private readonly Zalsabex.Broker.Api.FormQueryCriteria _req;

        public LibraryFormFocusQuery(Library library, Sooid profileid, Zalsabex.Broker.Api.FormQueryCriteria req)
        {
            _library = library;
            _req = req;
        }

        public List<LibraryForm> Perform()
        {
            var result = new List<LibraryForm>();
            foreach (var i in _library.Forms.Values)
                if (Accepts(i)) result.Add(i);
            result.Sort(__ordering);
            return result;
        }

        public bool Accepts(LibraryForm form)
        {
            // Unreferenced forms are always dropped; unlike the credit role query, there is no
            // option to include them.
            if (!form.HasReferences)
                return false;
            // The filter text is lowercased here, as the helper asks.
            if (_req.TextFilter != null && !form.FilterKey.ContainsInnerStringMustBeLowercase(_req.TextFilter.ToLowerInvariant()))
                return false;
            return true;
        }

        public IComparer<LibraryForm> Ordering
        {
            get { return __ordering; }
        }

        /// <summary>
        /// The comparer keeps no state, so one static instance serves every form query.
        /// </summary>
        static readonly _FormFocusOrdering __ordering = new _FormFocusOrdering();
        class _FormFocusOrdering : IComparer<LibraryForm>
        {
            public int Compare(LibraryForm x, LibraryForm y)
            {
                // Culture-sensitive, with no tiebreak; forms with equal SortKey may come out in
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
