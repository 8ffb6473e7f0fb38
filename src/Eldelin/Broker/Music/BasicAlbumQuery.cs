/*
 * Selects and orders the albums shown for a performer in one of several display modes. The
 * constructor first scans the input to learn whether any Main album lists the performer among its
 * main performers. It then keeps only the albums Accepts approves, optionally removes duplicates
 * and sorts the result once. Accepts reads that scan's flag, so the flag must be final before the
 * filter is enumerated; Perform just hands back the stored list.
 */
using Eldelin.Broker.Api;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    sealed class BasicAlbumQuery : IQueryCriteria<BasicAlbum>
    {
        private readonly GetAlbumsMode _mode;
        private readonly List<BasicAlbum> _albums;
        private readonly long? _performerid;
        private readonly bool _has_main_albums_that_match_artist;

        /// <summary>
        /// Inputs that are not BasicAlbum instances are dropped by the as-cast and null filter
        /// before the main constructor sees them.
        /// </summary>
        public BasicAlbumQuery(IEnumerable<AlbumLite> albums, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, long? performerid = null, bool cleanup = false)
            : this(albums.Select(x => x as BasicAlbum).Where(x => x != null), mode, criteria, performerid, cleanup)
        { }

        public BasicAlbumQuery(IEnumerable<BasicAlbum> albums, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, long? performerid = null, bool cleanup = false)
        {
            _mode = mode;
            _performerid = performerid;

            // At this point, the "real" album is a "main" album that matches the performer. If that exists
            // any "submain" album that matches this performer isn't appropriate for the "main" display context.
            if (performerid != null)
            {
                // Sets the flag if any Main album has the performer among its main performers;
                // because of the |=, once true it stays true.
                foreach (var album in albums)
                {
                    var main_match = _performerid == null || album.MainPerformers.Any(x => x.PerformerId == _performerid.Value);
                    var main_album = album.Type == AlbumType.Main && main_match;
                    _has_main_albums_that_match_artist |= main_album;
                }
            }

            // The filter is lazy and only runs at ToList below, after the flag is final, so every
            // album is judged against the same rule.
            albums = albums.Where(x => { if (Accepts(x)) return true; return false; });
            if (cleanup)
                albums = albums.CleanUpDuplicates();
            _albums = albums.ToList();
            _albums.Sort(AlbumDateOrdering.Instance);
        }

        public List<BasicAlbum> Perform()
        {
            // Returns the stored list itself, not a copy, so changes made by a caller show in
            // later calls.
            return _albums;
        }

        public bool Accepts(BasicAlbum album)
        {
            var match = _performerid == null || album.MainPerformers.Any(x => x.PerformerId == _performerid.Value);
            // Example with performer 7 and albums A (Main, has 7), B (SubMain, has 7), C (Main, no
            // 7): the flag is true, so Default yields A, Details yields B and Productions yields
            // C. Without A, B would count as main and go to Default instead.
            var main = _has_main_albums_that_match_artist ?
                (album.Type == AlbumType.Main && match) :
                (album.Type == AlbumType.Main || album.Type == AlbumType.SubMain) && match;

            switch (_mode)
            {
                case GetAlbumsMode.Default:
                    return match && main;

                case GetAlbumsMode.Details:
                    return match && !main;

                case GetAlbumsMode.Productions:
                    // With no performer id, match is always true, so this mode accepts nothing.
                    return !match;

                case GetAlbumsMode.Artist:
                    return false;

                default:
                    return false;

            }
        }

        public IComparer<BasicAlbum> Ordering { get { return AlbumDateOrdering.Instance; } }

        /// <summary>
        /// The albums are selected once in the constructor, so their count is known.
        /// </summary>
        public int? EstimatedMaximumCount { get { return _albums.Count; } }

        public void NotifyEndUpdates() { }

        sealed class AlbumDateOrdering : IComparer<BasicAlbum>
        {
            public static readonly AlbumDateOrdering Instance = new AlbumDateOrdering();
            public int Compare(BasicAlbum x, BasicAlbum y)
            {
                // We want reverse date sorting, but unknown dates go last. 
                // x.Date.CompareTo(y.Date) will have unknown dates first for ascending and last for descending.
                var ord = x.Date == null ? y.Date == null ? 0
                    : 1 : y.Date == null ? -1
                    : y.Date.CompareTo(x.Date); // descending, unknown dates last.
                // Equal dates, including two unknown dates, fall back to a case-insensitive sort
                // key and then to the album id.
                if (ord == 0)
                    ord = string.Compare(x.SortKey, y.SortKey, true);
                return ord == 0 ? x.AlbumId.CompareTo(y.AlbumId) : ord;
            }
        }
    }
}
