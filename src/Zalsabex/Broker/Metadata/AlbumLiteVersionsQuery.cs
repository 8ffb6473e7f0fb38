/*
 * Groups albums from several queries into AlbumLiteVersions entries, treating albums that share a
 * source album id as versions of one entry, and serves those entries as query criteria sorted by a
 * configured album comparer. AlbumLiteVersionsQuery gathers and groups afresh on each Perform call
 * and stamps every result with itself as Owner, so Accepts recognises only its latest output.
 * PassThroughAlbumLiteVersionsQuery wraps each album of one backing query in its own single-album
 * entry without grouping. Both rank entries through AlbumLiteVersionsComparerAdapter, which
 * compares the first album of each entry with an ISortableAlbum comparer.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using System.Collections.Generic;
using System.Linq;
using Library = Zalsabex.Broker.Music.Library;
using AlbumLiteVersions = Eldelin.Broker.AlbumLiteVersions;

namespace Zalsabex.Broker.Metadata
{
    sealed class AlbumLiteVersionsQuery : Eldelin.Broker.IQueryCriteria<AlbumLiteVersions>
    {
        #region Fields

        /// <summary>
        /// Built once in the constructor from criteria.Ordering and also returned by Ordering, so
        /// the sort in Perform and consumers of Ordering use the same comparer.
        /// </summary>
        private readonly IComparer<AlbumLiteVersions> _comparer;
        /// <summary>
        /// Result of the last Perform, kept so the next call can clear the Owner of the entries it
        /// replaces.
        /// </summary>
        private List<AlbumLiteVersions> _list = new List<AlbumLiteVersions>();
        /// <summary>
        /// Copied to a list in the constructor; each query is enumerated again on every Perform.
        /// </summary>
        private readonly List<Query<AlbumLite>> _queries;
        private readonly PerformerAlbumQueryCriteria _criteria;
        private readonly SortEnv _env;
        #endregion

        public AlbumLiteVersionsQuery(Sooid profileid, IEnumerable<Query<AlbumLite>> queries, PerformerAlbumQueryCriteria criteria, Library library)
        {
            _queries = queries.ToList();
            // _env must be assigned before GetComparer runs, because GetComparer reads it.
            _env = new SortEnv
            {
                Language = criteria.UiLanguage,
                OrderComposersByLastFirstName = criteria.Ordering.OrderComposersByLastFirstName,
                OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
                ProfileId = profileid,
                LanguagePreferences = criteria.LanguagePreferences,
                Library = library
            };
            _comparer = GetComparer(criteria.Ordering);
            _criteria = criteria;
        }

        #region public

        public IComparer<AlbumLiteVersions> GetComparer(AlbumQueryOrdering ordering)
        {
            // The factory comparer works on single ISortableAlbum values; the adapter lifts it to
            // whole version entries.
            return new AlbumLiteVersionsComparerAdapter(ComparerFactory.CreateAlbumComparer(_env, ordering.Ordering, ordering.Direction));
        }

        public List<AlbumLiteVersions> Perform()
        {
            // Detaching the previous results makes Accepts return false for them, so entries from
            // an earlier run no longer count as part of this query.
            foreach (var a in _list)
                a.Owner = null;

            // d maps every source album id seen so far to the group holding it; l keeps the groups
            // in the order they were created.
            var d = new Dictionary<long, List<AlbumLite>>();
            var l = new List<List<AlbumLite>>();
            foreach (var a in _queries.SelectMany(x => x))
            {
                // With hidden albums included, a duplicate or hidden album becomes a group of its
                // own and its ids are not put into d, so no later album can join it. Without
                // IncludeHidden such albums are grouped like any other.
                if (_criteria.IncludeHidden)
                {
                    if (a.IsDuplicate || a.IsHidden)
                    {
                        l.Add(new List<AlbumLite> { a });
                        continue;
                    }
                }

                var added = false;
                // The album joins the group of the first of its source ids already in d, and all
                // of its ids are then pointed at that group. Example: A with ids {1,2} starts
                // group G; B with {2,3} finds 2, joins G, and d[3] now maps to G too; C with {4}
                // finds nothing and starts a new group.
                foreach (var id in a.GetSourceIds())
                {
                    if (d.TryGetValue(id, out var x))
                    {
                        x.Add(a);
                        foreach (var i in a.GetSourceIds())
                            d[i] = x;
                        added = true;
                        break;
                    }
                }

                if (!added)
                {
                    var aa = new List<AlbumLite> { a };
                    foreach (var i in a.GetSourceIds())
                        d[i] = aa;
                    l.Add(aa);
                }
            }

            // Each group is ordered by AlbumLiteQualityComparer before it is wrapped, so the
            // AlbumLiteVersions receives its albums in that order.
            foreach (var x in l)
                x.Sort(AlbumLiteQualityComparer.Instance);
            _list = l.Select(x => new AlbumLiteVersions(x)).ToList();
            // Entries are ranked by the configured comparer, which reads only the first album of
            // each entry.
            _list.Sort(_comparer);

            // Ownership is stamped only after the list is complete, tying exactly these entries to
            // this query for Accepts.
            foreach (var a in _list)
                a.Owner = this;

            return _list;
        }

        public bool Accepts(AlbumLiteVersions vs)
        {
            // Reference comparison: only entries from the most recent Perform of this instance
            // pass.
            return vs.Owner == this;
        }

        public IComparer<AlbumLiteVersions> Ordering
        {
            get { return _comparer; }
        }

        public int? EstimatedMaximumCount
        {
            get { return null; }
        }

        public void NotifyEndUpdates()
        {
        }

        #endregion
    }

    sealed class PassThroughAlbumLiteVersionsQuery : Eldelin.Broker.IQueryCriteria<AlbumLiteVersions>
    {
        #region Fields

        private readonly IComparer<AlbumLiteVersions> _comparer;
        private List<AlbumLiteVersions> _list = new List<AlbumLiteVersions>();
        /// <summary>
        /// Enumerated afresh on each Perform.
        /// </summary>
        private Query<AlbumLite> _backing;
        private readonly PerformerAlbumQueryCriteria _criteria;
        #endregion

        public PassThroughAlbumLiteVersionsQuery(Sooid profileid, Query<AlbumLite> backing, PerformerAlbumQueryCriteria criteria)
        {
            _backing = backing;
            _comparer = GetComparer(criteria.UiLanguage, profileid, criteria.Ordering);
            _criteria = criteria;
        }

        #region public

        public static IComparer<AlbumLiteVersions> GetComparer(string language, Sooid profileid, AlbumQueryOrdering ordering)
        {
            // Static, so the sort environment is built here from the language, the profile and the
            // two last-first name flags taken from ordering.
            return new AlbumLiteVersionsComparerAdapter(ComparerFactory.CreateAlbumComparer(new SortEnv { Language = language, OrderByLastFirstName = ordering.OrderByLastFirstName, OrderComposersByLastFirstName = ordering.OrderComposersByLastFirstName, ProfileId = profileid }, ordering.Ordering, ordering.Direction));
        }

        public List<AlbumLiteVersions> Perform()
        {
            // Same ownership handoff as in the grouping query: old entries are detached before the
            // list is rebuilt.
            foreach (var a in _list)
                a.Owner = null;

            _list = new List<AlbumLiteVersions>();
            // Every backing album becomes a one-album entry; nothing is grouped or sorted here, so
            // the list keeps the backing query's order while Ordering still exposes the comparer.
            foreach (var a in _backing)
            {
                _list.Add(new AlbumLiteVersions(new[] { a }));
            }

            foreach (var a in _list)
                a.Owner = this;

            return _list;
        }

        public bool Accepts(AlbumLiteVersions vs)
        {
            return vs.Owner == this;
        }

        public IComparer<AlbumLiteVersions> Ordering
        {
            get { return _comparer; }
        }

        public int? EstimatedMaximumCount
        {
            get { return null; }
        }

        public void NotifyEndUpdates()
        {
        }

        #endregion
    }

    class AlbumLiteVersionsComparerAdapter : IComparer<AlbumLiteVersions>
    {
        public AlbumLiteVersionsComparerAdapter(IComparer<ISortableAlbum> comp)
        {
            _comp = comp;
        }

        #region IComparer Members

        /// <summary>
        /// Each entry is represented by its first album, cast with as; an album that is not an
        /// ISortableAlbum reaches the inner comparer as null.
        /// </summary>
        public int Compare(AlbumLiteVersions x, AlbumLiteVersions y)
        {
            return _comp.Compare(x.Albums.First() as ISortableAlbum, y.Albums.First() as ISortableAlbum);
        }

        #endregion

        /// <summary>
        /// Two adapters are equal when their inner comparers are equal, and GetHashCode hashes the
        /// inner comparer to match, so adapters built separately around equal comparers count as
        /// the same ordering.
        /// </summary>
        public override bool Equals(object o)
        {
            var j = o as AlbumLiteVersionsComparerAdapter;
            if (j == null)
                return false;
            return j._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }

        readonly IComparer<ISortableAlbum> _comp;
    }
}
