/*
 * Filters, deduplicates and sorts album records for a performer query once, during construction,
 * and then returns the same sorted list from every Perform call. Accepts decides which albums
 * belong, based on the get-albums mode, a set of performer ids and an optional in-library
 * exclusion. With cleanup on, albums that share a source album id are grouped and only the first
 * of each group after sorting by MetadataAlbumLiteQualityComparer is kept.
 * MetadataAlbumLiteComparerAdapter hands albums directly to an ISortableAlbum comparer built from
 * the criteria's ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Eldelin;
using System.Collections.Generic;
using System.Linq;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.Metadata
{
    sealed class MetadataAlbumLiteQuery : Eldelin.Broker.IQueryCriteria<MetadataAlbumLite>
    {
        #region Fields
        readonly GetAlbumsMode _mode;
        readonly List<MetadataAlbumLite> _albums;
        readonly IComparer<MetadataAlbumLite> _comparer;
        readonly Music.Library _library;
        readonly Music.SortEnv _env;
        /// <summary>
        /// Empty unless performer ids are passed; an empty set makes every album count as matching
        /// the performer.
        /// </summary>
        readonly HashSet<long> _performerids = new HashSet<long>();
        PerformerAlbumQueryCriteria _criteria;
        #endregion

        #region ctors
        /// <summary>
        /// Overload for plain AlbumLite input: items that are not MetadataAlbumLite are dropped by
        /// the as-cast and the null filter before the main constructor runs.
        /// </summary>
        public MetadataAlbumLiteQuery(Sooid profileid, IEnumerable<AlbumLite> albums, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, Music.Library library, IList<long> performerids = null, bool cleanup = true) : this(profileid, albums.Select(x => x as MetadataAlbumLite).Where(x => x != null), mode, criteria, library, performerids, cleanup)
        {
        }
        #endregion

        #region public

        public MetadataAlbumLiteQuery(Sooid profileid, IEnumerable<MetadataAlbumLite> albums, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, Music.Library library, IList<long> performerids = null, bool cleanup = true)
        {
            _mode = mode;
            var ordering = criteria.Ordering;
            _library = library;
            _env = new Music.SortEnv
            {
                Language = criteria.UiLanguage,
                OrderComposersByLastFirstName = ordering.OrderComposersByLastFirstName,
                OrderByLastFirstName = ordering.OrderByLastFirstName,
                ProfileId = profileid,
                LanguagePreferences = criteria.LanguagePreferences,
                Library = _library
            };
            // _env must be assigned before GetComparer, which reads it.
            _comparer = GetComparer(criteria.Ordering);
            // _criteria, _mode and _performerids must all be set before the filtering below,
            // because Accepts reads each of them.
            _criteria = criteria;
            if (performerids != null)
                _performerids.Replace(performerids);

            if (cleanup)
            {
                // Only albums passing Accepts are grouped. An album joins the group of the first
                // of its source ids already in d, and all its ids are then pointed at that group;
                // an album with no known id starts a new group.
                var d = new Dictionary<long, List<MetadataAlbumLite>>();
                var l = new List<List<MetadataAlbumLite>>();
                foreach (var a in albums.Where(x => Accepts(x)))
                {
                    var added = false;
                    foreach (var id in a.SourceAlbumIds)
                    {
                        if (d.TryGetValue(id, out var x))
                        {
                            x.Add(a);
                            foreach (var i in a.SourceAlbumIds)
                                d[i] = x;
                            added = true;
                            break;
                        }
                    }

                    if (!added)
                    {
                        var aa = new List<MetadataAlbumLite> { a };
                        foreach (var i in a.SourceAlbumIds)
                            d[i] = aa;
                        l.Add(aa);
                    }
                }

                foreach (var x in l)
                    x.Sort(MetadataAlbumLiteQualityComparer.Instance);
                // Each group keeps only its first album after the quality sort, so one album
                // stands for all of its versions.
                _albums = l.Select(x => x.First()).ToList();
            }
            else
            {
                // Without cleanup every accepted album is kept, including albums that share source
                // ids.
                _albums = albums.Where(x => Accepts(x)).ToList();
            }

            // The list is sorted here once, so Perform does no work and hands every caller this
            // same list instance.
            _albums.Sort(_comparer);
        }

        public IComparer<MetadataAlbumLite> GetComparer(AlbumQueryOrdering ordering)
        {
            return new MetadataAlbumLiteComparerAdapter(Music.ComparerFactory.CreateAlbumComparer(_env, ordering.Ordering, ordering.Direction));
        }

        public List<MetadataAlbumLite> Perform()
        {
            return _albums;
        }

        public bool Accepts(MetadataAlbumLite album)
        {
            // In-library albums are rejected first when the criteria ask to exclude them, whatever
            // the mode.
            if (_criteria.ExcludeIsInLibrary && album.IsInLibraryLoose)
                return false;

            var matchesperformer = _performerids.Count == 0 || album.MainPerformers.Any(x => _performerids.Contains(x.PerformerId));
            // An album of unknown type is counted as a main album.
            var isalbum = album.Type == AlbumType.Unknown || album.Type == AlbumType.Main;

            // MainAlbums keeps matching main albums and OtherAlbums keeps matching non-main
            // albums, while Production and AppearsOn both keep albums with no matching main
            // performer. With an empty performer set matchesperformer is true, so those last two
            // accept nothing. Any other mode value falls through to false.
            switch (_mode)
            {
                case GetAlbumsMode.MainAlbums:
                    return matchesperformer && isalbum;
                case GetAlbumsMode.OtherAlbums:
                    return matchesperformer && !isalbum;
                case GetAlbumsMode.Production:
                    return !matchesperformer;
                case GetAlbumsMode.AppearsOn:
                    return !matchesperformer;
            }

            return false;
        }
        #endregion

        #region Eldelin.Broker.IQueryCriteria<MetadataAlbumLite> Members

        public IComparer<MetadataAlbumLite> Ordering
        {
            get { return _comparer; }
        }

        public int? EstimatedMaximumCount
        {
            get { return null; }
        }

        #endregion

        #region IUpdateable Members

        public void NotifyEndUpdates()
        {
        }

        #endregion
    }

    class MetadataAlbumLiteComparerAdapter : IComparer<MetadataAlbumLite>
    {
        public MetadataAlbumLiteComparerAdapter(IComparer<Music.ISortableAlbum> comp)
        {
            _comp = comp;
        }

        #region IComparer Members

        /// <summary>
        /// Albums reach the inner comparer unchanged, with no first-album step as in the versions
        /// adapter.
        /// </summary>
        public int Compare(MetadataAlbumLite x, MetadataAlbumLite y)
        {
            return _comp.Compare(x, y);
        }

        #endregion

        /// <summary>
        /// Equality and the hash both delegate to the inner comparer, so adapters around equal
        /// comparers are interchangeable.
        /// </summary>
        public override bool Equals(object o)
        {
            var j = o as MetadataAlbumLiteComparerAdapter;
            if (j == null)
                return false;
            return j._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }

        readonly IComparer<Music.ISortableAlbum> _comp;
    }
}
