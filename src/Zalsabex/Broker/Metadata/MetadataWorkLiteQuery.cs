/*
 * Builds a one-shot query result over works: those passing the optional text filter, sorted by a
 * comparer chosen from the criteria's ordering. The first constructor keeps only the works that
 * are MetadataWorkLite and hands them to the second. The second sets up the sort environment, the
 * comparer and the filter regex, then materializes and sorts the list. Perform returns that list,
 * and the adapter lets a comparer over ISortableWork sort MetadataWorkLite items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using System.Text.RegularExpressions;
using Library = Zalsabex.Broker.Music.Library;

namespace Zalsabex.Broker.Metadata
{
    internal sealed class MetadataWorkLiteQuery : Eldelin.Broker.IQueryCriteria<MetadataWorkLite>
    {
        public MetadataWorkLiteQuery(Sooid profileid, IEnumerable<WorkLite> works, GetWorksMode mode, PerformerWorkQueryCriteria criteria, Library library)
            : this(profileid, works.Select(x => x as MetadataWorkLite).Where(x => x != null), mode, criteria, library)
        {
        }

        public MetadataWorkLiteQuery(Sooid profileid, IEnumerable<MetadataWorkLite> works, GetWorksMode mode, PerformerWorkQueryCriteria criteria, Library library)
        {
            // The Where is deferred: Accepts runs only at ToList below, after _env and
            // _keytextfilter are assigned. Materializing earlier would filter with a null regex
            // and accept every work.
            works = works.Where(x => Accepts(x));

            WorkQueryOrdering ordering = criteria.Ordering;
            _env = new SortEnv
            {
                Language = criteria.UiLanguage,
                OrderComposersByLastFirstName = ordering.OrderComposersByLastFirstName,
                OrderByLastFirstName = ordering.OrderByLastFirstName,
                ProfileId = profileid,
                LanguagePreferences = criteria.LanguagePreferences,
                Library = library
            };

            // GetComparer reads _env, so this must follow the SortEnv assignment.
            _comparer = GetComparer(ordering.Ordering, ordering.Direction, ordering.NumberingSystemName);

            // A null or empty text filter leaves _keytextfilter null, and Accepts then passes
            // every work.
            if (!string.IsNullOrEmpty(criteria.TextFilter))
            {
                _keytextfilter = MetadataUtils.GenerateKeyTextFilter(criteria.TextFilter);
            }

            _works = works.ToList();

            _works.Sort(_comparer);
        }

        public System.Collections.Generic.IComparer<MetadataWorkLite> GetComparer(WorkOrdering ordering, OrderingDirection direction, string system)
        {
            return new MetadataWorkLiteComparerAdapter(ComparerFactory.CreateWorkComparer(_env, ordering, direction, system));
        }

        public List<MetadataWorkLite> Perform()
        {
            // Returns the stored list itself, already sorted, so callers that modify it change
            // this query's result.
            return _works;
        }

        public bool Accepts(MetadataWorkLite work)
        {
            if (_keytextfilter != null && !MetadataUtils.MatchKeyTextFilter(_keytextfilter, work, _env))
            {
                return false;
            }

            return true;
        }

        public System.Collections.Generic.IComparer<MetadataWorkLite> Ordering
        {
            get { return _comparer; }
        }

        public int? EstimatedMaximumCount
        {
            // null: no size estimate is offered.
            get { return null; }
        }

        public void NotifyEndUpdates()
        {
        }

        private readonly List<MetadataWorkLite> _works;
        private readonly System.Collections.Generic.IComparer<MetadataWorkLite> _comparer;

        private readonly SortEnv _env;
        private readonly Regex _keytextfilter;
    }

    internal class MetadataWorkLiteComparerAdapter : IComparer<MetadataWorkLite>
    {
        public MetadataWorkLiteComparerAdapter(IComparer<ISortableWork> comp)
        {
            _comp = comp;
        }

        public int Compare(MetadataWorkLite x, MetadataWorkLite y)
        {
            // Each MetadataWorkLite is passed as ISortableWork, so the wrapped comparer sees only
            // that interface.
            return _comp.Compare(x, y);
        }

        /// <summary>
        /// Two adapters are equal when their wrapped comparers are equal, and GetHashCode hashes
        /// the wrapped comparer to stay consistent with this.
        /// </summary>
        public override bool Equals(object o)
        {
            MetadataWorkLiteComparerAdapter oc = o as MetadataWorkLiteComparerAdapter;
            if (oc == null) return false;
            return oc._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }

        private readonly IComparer<ISortableWork> _comp;
    }
}
