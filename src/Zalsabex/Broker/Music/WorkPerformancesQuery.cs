/*
 * Selects and orders the performances of one work from a list the caller supplies. The constructor
 * turns the criteria into a SortEnv, a performance comparer adapted to details objects, a
 * hidden-inclusion flag and an optional compiled text filter. Perform then sorts the list and
 * keeps the entries that Accepts passes. No count estimate is offered.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Zalsabex.Concurrency;
using Zalsabex.Platform;
using Zalsabex;
using Zalsabex.Broker;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
    class WorkPerformancesQuery : IQueryCriteria<LibraryPerformanceDetails>
    {
        private readonly LibraryWorkDetails _work;

        private readonly List<LibraryPerformanceDetails> _performances;

        private readonly IComparer<LibraryPerformanceDetails> _ordering;

        private readonly bool _includehidden;

        private readonly SortEnv _sortenv;

        private readonly Regex _keytextfilter;

        /// <summary>
        /// The text filter is compiled only for a non-empty TextFilter, so a null or empty filter
        /// leaves _keytextfilter null and turns text matching off.
        /// </summary>
        public WorkPerformancesQuery(LibraryWorkDetails work, Sooid profileid, GetPerformancesMode mode, WorkPerformanceQueryCriteria criteria, List<LibraryPerformanceDetails> performances)
        {
            _work = work;
            _performances = performances;
            _includehidden = criteria.IncludeHidden;
            _sortenv = new SortEnv
            {
                Language = criteria.UiLanguage,
                OrderComposersByLastFirstName = criteria.Ordering.OrderComposersByLastFirstName,
                OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
                AlbumDatePreference = criteria.Ordering.AlbumDatePreference,
                ProfileId = profileid
            };
            // The adapter lets a comparer built for performances order LibraryPerformanceDetails
            // objects.
            _ordering = new LibraryPerformanceDetailsComparerAdapter(ComparerFactory.CreatePerformanceComparer(_sortenv, criteria.Ordering.Ordering, criteria.Ordering.Direction));
            if (!string.IsNullOrEmpty(criteria.TextFilter))
            {
                _keytextfilter = LibraryUtils.GenerateKeyTextFilter(criteria.TextFilter);
            }
        }

        /// <summary>
        /// Sorts the caller's list in place, so the caller sees the new order too, then filters it.
        /// The result is a new list in that sorted order.
        /// </summary>
        public List<LibraryPerformanceDetails> Perform()
        {
            _performances.Sort(_ordering);
            return (from x in _performances
                    where Accepts(x)
                    select x).ToList<LibraryPerformanceDetails>();
        }

        public bool Accepts(LibraryPerformanceDetails performance)
        {
            // Entries belonging to another work are dropped first, so the supplied list may mix
            // works.
            if (performance.LibraryPerformance.Work.WorkId != _work.WorkId)
            {
                return false;
            }
            // Hidden performances pass only when the criteria asked for them.
            if (!_includehidden && performance.LibraryPerformance.IsHidden)
            {
                return false;
            }
            // A performance passes the text filter if any one of six keys matches: album title,
            // album performed-by, location, ensembles, conductors and main performers, tried in
            // that order. Once matched is set, the remaining keys are not computed.
            if (_keytextfilter != null)
            {
                bool matched = false;
                ISortablePerformance libraryPerformance = performance.LibraryPerformance;
                if (!matched && LibraryUtils.MatchKeyTextFilter(_keytextfilter, libraryPerformance.Album.GetLocalizedSortKey(this._sortenv)))
                {
                    matched = true;
                }
                if (!matched && LibraryUtils.MatchKeyTextFilter(_keytextfilter, libraryPerformance.Album.GetPerformedBySortKey(this._sortenv)))
                {
                    matched = true;
                }
                if (!matched && LibraryUtils.MatchKeyTextFilter(_keytextfilter, libraryPerformance.GetLocationSortKey(this._sortenv)))
                {
                    matched = true;
                }
                if (!matched && LibraryUtils.MatchKeyTextFilter(_keytextfilter, libraryPerformance.GetEnsemblesSortKey(this._sortenv)))
                {
                    matched = true;
                }
                if (!matched && LibraryUtils.MatchKeyTextFilter(_keytextfilter, libraryPerformance.GetConductorsSortKey(this._sortenv)))
                {
                    matched = true;
                }
                if (!matched && LibraryUtils.MatchKeyTextFilter(_keytextfilter, libraryPerformance.GetMainPerformersSortKey(this._sortenv)))
                {
                    matched = true;
                }
                if (!matched)
                {
                    return false;
                }
            }
            return true;
        }

        public IComparer<LibraryPerformanceDetails> Ordering
        {
            get
            {
                return _ordering;
            }
        }

        /// <summary>
        /// null means no upper bound is known before Perform runs.
        /// </summary>
        public int? EstimatedMaximumCount
        {
            get
            {
                return null;
            }
        }

        public void NotifyEndUpdates()
        {
        }
    }
}
