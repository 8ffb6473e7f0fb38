/*
 * Builds a filtered, sorted list of the library's credit roles from a credit-role query criteria
 * object. The constructor loads the credit roles, compiles an optional key text filter and picks a
 * comparer once. Perform then walks every credit role, keeps those that Accepts passes, and sorts
 * them with that comparer. Accepts reads only state fixed at construction, so it can also be
 * called on single roles. The precedence comparer counts its performer credits in its constructor,
 * so library changes made after the query is built do not affect that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin;
using Base;
using System.Text.RegularExpressions;
using Zalsabex.Broker.Api;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
    // "Focused" library queries present some narrowed view of the entire
    // collection.
    internal sealed class LibraryCreditRoleFocusQuery : IQueryCriteria<LibraryCreditRole>
    {
        private readonly IComparer<LibraryCreditRole> _ordering;
        private readonly Library _library;
        private readonly Zalsabex.Broker.Api.CreditRoleQueryCriteria _criteria;
        /// <summary>
        /// Null when the criteria carries no text filter, which Accepts reads as no text check.
        /// </summary>
        private Regex _keytextfilter;

        public LibraryCreditRoleFocusQuery(Library library, Sooid profileid, Zalsabex.Broker.Api.CreditRoleQueryCriteria criteria)
        {
            _library = library;
            _criteria = criteria;

            // Runs before anything reads _library.CreditRoles, so that Perform has the roles to
            // enumerate.
            _library.EnsureLoadAllCreditRoles();

            if (!String.IsNullOrEmpty(_criteria.TextFilter))
                _keytextfilter = LibraryUtils.GenerateKeyTextFilter(criteria.TextFilter);

            // Unknown ordering values fall back to name order instead of failing.
            switch (_criteria.Ordering.Ordering)
            {
                case CreditRoleOrdering.Name:
                    _ordering = new _CreditRoleNameOrdering();
                    break;
                case CreditRoleOrdering.Precedence:
                    // With a null performer list the counter stays empty, so every role ties on it
                    // and order falls through to overall RefCount, then Name.
                    _ordering = new _CreditRolePrecedenceOrdering(_library, _criteria.Ordering.Performers);
                    break;
                default:
                    _ordering = new _CreditRoleNameOrdering();
                    break;
            }
        }

        public List<LibraryCreditRole> Perform()
        {
            // Don't protect against error 403 since consumer is ultimately broker
            // using thsi library criteria

            var result = new List<LibraryCreditRole>();
            // Enumerates the whole dictionary; the result order comes only from the sort below,
            // never from dictionary order.
            foreach (var i in _library.CreditRoles.Values)
                if (Accepts(i)) result.Add(i);
            // List.Sort is not stable, so roles the comparer calls equal may come out in any
            // order.
            result.Sort(_ordering);
            return result;
        }

        public bool Accepts(LibraryCreditRole creditrole)
        {
            // Roles without references are dropped unless the criteria asks for unreferenced ones.
            if (!_criteria.IncludeUnreferenced && !creditrole.HasReferences)
                return false;

            if (_keytextfilter != null)
            {
                // Only SortKey is tested against the text filter, never Name.
                if (!LibraryUtils.MatchKeyTextFilter(_keytextfilter, (creditrole.SortKey)))
                    return false;
            }

            return true;
        }

        public IComparer<LibraryCreditRole> Ordering
        {
            get { return _ordering; }
        }

        /// <summary>
        /// Orders by SortKey, then by Name for roles sharing a key; both calls use
        /// culture-sensitive String.Compare with the current culture.
        /// </summary>
        class _CreditRoleNameOrdering : IComparer<LibraryCreditRole>
        {
            public int Compare(LibraryCreditRole x, LibraryCreditRole y)
            {
                var res = String.Compare(x.SortKey, y.SortKey);
                if (res != 0)
                    return res;
                return String.Compare(x.Name, y.Name);
            }
        }

        class _CreditRolePrecedenceOrdering : IComparer<LibraryCreditRole>
        {
            /// <summary>
            /// Per-role count of credits held by the requested performers, filled once in the
            /// constructor and read only by Compare.
            /// </summary>
            private RefCounter<LibraryCreditRole> _perfrefcounts = new RefCounter<LibraryCreditRole>();


            public _CreditRolePrecedenceOrdering(Library library, IEnumerable<PerformerLite> performers = null)
            {
                if (performers != null)
                {
                    // The set holds resolved performers, so duplicate entries in the request
                    // collapse, and ids that don't resolve are skipped and add nothing.
                    var ids = new HashSet<LibraryPerformer>();
                    foreach (var p in performers)
                    {
                        var perf = library.GetPerformerById(p.PerformerId, false, false); // don't create
                        if (perf != null)
                        {
                            ids.Add(perf);
                        }
                    }

                    // albums
                    foreach (var album in library.Albums) // ignore removed but not freed albums (ref count = 0 in that case)
                    {
                        // Album credits and track credits both count: a role credited to a chosen
                        // performer on an album and on three of its tracks counts 4.
                        foreach (var credit in album.Credits)
                        {
                            if (ids.Contains(credit.Performer))
                            {
                                _perfrefcounts.Add(credit.Role);
                            }
                        }
                        // tracks
                        foreach (var track in album.Tracks) // ignore removed but not freed tracks (ref count = 0 in that case)
                        {
                            foreach (var credit in track.Credits)
                            {
                                if (ids.Contains(credit.Performer))
                                {
                                    _perfrefcounts.Add(credit.Role);
                                }
                            }
                        }
                    }
                }
            }

            public int Compare(LibraryCreditRole x, LibraryCreditRole y)
            {
                // Arguments are swapped so that higher counts sort first: with counts 5 for x and
                // 2 for y, 2.CompareTo(5) is negative and x comes before y.
                var result = _perfrefcounts.Get(y).CompareTo(_perfrefcounts.Get(x));
                if (result != 0)
                    return result;

                // Ties on the performer count fall back to the role's overall RefCount, again
                // highest first, then to Name.
                result = y.RefCount.CompareTo(x.RefCount);
                if (result != 0)
                    return result;

                return String.Compare(x.Name, y.Name);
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
