/*
 * Comparers over sortable albums, performers, works and tracks are built on a shared SortEnv. Each
 * one walks a chain of keys, moves to the next key only on a tie, and ends with an id comparison.
 * The adapter classes let a comparer written for ISortableAlbum or ISortableTrack sort
 * LibraryAlbum, TrackLite, PlaylistItem and LibraryTrack collections. TrackFallbackOrdering takes
 * its first key from the album comparer that the SortEnv exposes.
 */
using System.Collections.Generic;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
        internal class LibraryAlbumComparerAdapter : IComparer<LibraryAlbum>
        {
            private readonly IComparer<ISortableAlbum> _comp;
            public LibraryAlbumComparerAdapter(IComparer<ISortableAlbum> comp) { _comp = comp; }
            /// <summary>
            /// No cast is written, so this compiles only because LibraryAlbum converts to
            /// ISortableAlbum implicitly; the wrapped comparer then decides the order alone.
            /// </summary>
            public int Compare(LibraryAlbum x, LibraryAlbum y) => _comp.Compare(x, y);
            /// <summary>
            /// Adapters are equal when their wrapped comparers are equal, and GetHashCode hashes
            /// the same comparer, so the two stay consistent for use as dictionary or set keys.
            /// </summary>
            public override bool Equals(object o)
            {
                var a = o as LibraryAlbumComparerAdapter;
                if (a == null) { return false; }
                return a._comp.Equals(_comp);
            }
            public override int GetHashCode() => _comp.GetHashCode();
        }

        internal class TrackLiteComparerAdapter : IComparer<Zalsabex.Broker.Api.TrackLite>
        {
            private readonly IComparer<ISortableTrack> _comp;
            public TrackLiteComparerAdapter(IComparer<ISortableTrack> comp) { _comp = comp; }
            /// <summary>
            /// Each TrackLite is converted with an explicit cast to ISortableTrack before the
            /// wrapped comparer sees it.
            /// </summary>
            public int Compare(Zalsabex.Broker.Api.TrackLite x, Zalsabex.Broker.Api.TrackLite y) => _comp.Compare((ISortableTrack)x, (ISortableTrack)y);
            public override bool Equals(object o)
            {
                var a = o as TrackLiteComparerAdapter;
                if (a == null) { return false; }
                return a._comp.Equals(_comp);
            }
            public override int GetHashCode() => _comp.GetHashCode();
        }

        internal class PlaylistItemComparerAdapter : IComparer<PlaylistItem>
        {
            private readonly IComparer<ISortableTrack> _comp;
            public PlaylistItemComparerAdapter(IComparer<ISortableTrack> comp) { _comp = comp; }
            /// <summary>
            /// Playlist items are ordered only by their Track, so two items holding tracks that
            /// compare equal tie here.
            /// </summary>
            public int Compare(PlaylistItem x, PlaylistItem y) => _comp.Compare((ISortableTrack)x.Track, (ISortableTrack)y.Track);
            public override bool Equals(object o)
            {
                var a = o as PlaylistItemComparerAdapter;
                if (a == null) { return false; }
                return a._comp.Equals(_comp);
            }
            public override int GetHashCode() => _comp.GetHashCode();
        }

        internal class LibraryTrackComparerAdapter : IComparer<LibraryTrack>
        {
            private readonly IComparer<ISortableTrack> _comp;
            public LibraryTrackComparerAdapter(IComparer<ISortableTrack> comp) { _comp = comp; }
            public int Compare(LibraryTrack x, LibraryTrack y) => _comp.Compare(x, y);
            public override bool Equals(object o)
            {
                var a = o as LibraryTrackComparerAdapter;
                if (a == null) { return false; }
                return a._comp.Equals(_comp);
            }
            public override int GetHashCode() => _comp.GetHashCode();
            /// <summary>
            /// Builds a label from the wrapped comparer's private _env and _asc fields read by
            /// reflection. A missing field makes GetField return null, and the ?. then yields null,
            /// which interpolates as empty text. For example, TrackFallbackOrdering has _env but no
            /// _asc, so the label shows asc= with nothing after it.
            /// </summary>
            public override string ToString()
            {
                var env = _comp.GetType().GetField("_env", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(_comp);
                var asc = _comp.GetType().GetField("_asc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(_comp);
                return $"{_comp.GetType().Name}(asc={asc}, env=[{env}])";
            }
        }

    /// <summary>
    /// Orders albums by performed-by key, then release year, then localized sort key, then AlbumId.
    /// </summary>
    internal class AlbumFallbackOrdering : IComparer<ISortableAlbum>
    {
        private readonly SortEnv _env;

        public AlbumFallbackOrdering(SortEnv env)
        {
            _env = env;
        }

        public int Compare(ISortableAlbum x, ISortableAlbum y)
        {
            var t = 0;
            t = _env.LanguageTitleStringCompare(x.GetPerformedBySortKey(_env), y.GetPerformedBySortKey(_env));
            if (t != 0)
            {
                return t;
            }
            var ad = x.GetDate(_env);
            var bd = y.GetDate(_env);
            // An album with a date sorts after one without a date. If neither has a date, t is
            // still 0 from the tie above and the next key decides.
            if (ad.HasValue && !bd.HasValue)
            {
                return 1;
            }
            else if (!ad.HasValue && bd.HasValue)
            {
                return -1;
            }
            else if (ad.HasValue && bd.HasValue)
            {
                // Only the year is subtracted, so 1998 against 2003 gives -5 and the earlier album
                // comes first. Two albums from the same year fall through to the localized key.
                t = ad.Year - bd.Year;
            }
            if (t != 0)
            {
                return t;
            }
            // This key uses LanguageStringCompare, while the performed-by key at the top uses
            // LanguageTitleStringCompare.
            t = _env.LanguageStringCompare(x.GetLocalizedSortKey(_env), y.GetLocalizedSortKey(_env));
            if (t != 0)
            {
                return t;
            }
            t = x.AlbumId.CompareTo(y.AlbumId);
            return t;
        }
    }

    /// <summary>
    /// Composers tie-break on PerformerId after the composer sort key, so equal names still get a
    /// fixed order.
    /// </summary>
    internal class ComposerFallbackOrdering : IComparer<ISortablePerformer>
    {
        private readonly SortEnv _env;

        public ComposerFallbackOrdering(SortEnv env)
        {
            _env = env;
        }

        public int Compare(ISortablePerformer x, ISortablePerformer y)
        {
            var t = 0;
            t = _env.LanguageTitleStringCompare(x.GetComposerSortKey(_env), y.GetComposerSortKey(_env));
            if (t != 0)
            {
                return t;
            }
            t = x.PerformerId.CompareTo(y.PerformerId);
            return t;
        }
    }

    /// <summary>
    /// Has the same shape as the composer ordering but reads the performer sort key instead.
    /// </summary>
    internal class PerformerFallbackOrdering : IComparer<ISortablePerformer>
    {
        private readonly SortEnv _env;

        public PerformerFallbackOrdering(SortEnv env)
        {
            _env = env;
        }

        public int Compare(ISortablePerformer x, ISortablePerformer y)
        {
            var t = 0;
            t = _env.LanguageTitleStringCompare(x.GetPerformerSortKey(_env), y.GetPerformerSortKey(_env));
            if (t != 0)
            {
                return t;
            }
            t = x.PerformerId.CompareTo(y.PerformerId);
            return t;
        }
    }

    internal class WorkFallbackOrdering : IComparer<ISortableWork>
    {
        private readonly SortEnv _env;

        public WorkFallbackOrdering(SortEnv env)
        {
            _env = env;
        }

        /// <summary>
        /// Each step runs only while t is still 0: composers key, then work SortKey, then
        /// performance count, then WorkId.
        /// </summary>
        public int Compare(ISortableWork x, ISortableWork y)
        {
            var t = 0;
            if (t == 0)
            {
                t = _env.LanguageTitleStringCompare(x.GetComposersSortKey(_env), y.GetComposersSortKey(_env));
            }
            if (t == 0)
            {
                t = _env.LanguageTitleStringCompare(x.SortKey, y.SortKey);
            }
            if (t == 0)
            {
                // The operands are swapped so that a higher count sorts first, and a missing count
                // counts as 0. With x at 12 and y null, 0.CompareTo(12) is negative, so x comes
                // first.
                t = (y.GetPerformanceCount(_env) ?? 0).CompareTo(x.GetPerformanceCount(_env) ?? 0);
            }
            if (t == 0)
            {
                t = x.WorkId.CompareTo(y.WorkId);
            }

            return t;
        }
    }

    internal class TrackFallbackOrdering : IComparer<ISortableTrack>
    {
        private readonly SortEnv _env;

        public TrackFallbackOrdering(SortEnv env)
        {
            _env = env;
        }

        public int Compare(ISortableTrack x, ISortableTrack y)
        {
            var t = 0;
            // Tracks are grouped by album first, using the album comparer held by the SortEnv, and
            // only then by media and track number.
            t = _env.AlbumFallbackOrdering.Compare(x.Album, y.Album);
            if (t != 0)
            {
                return t;
            }
            t = x.MediaNumber.CompareTo(y.MediaNumber);
            if (t != 0)
            {
                return t;
            }
            t = x.TrackNumber.CompareTo(y.TrackNumber);
            if (t != 0)
            {
                return t;
            }
            // The track SortKey uses its own CompareTo rather than one of the SortEnv language
            // comparisons used for the other keys.
            t = x.SortKey.CompareTo(y.SortKey);
            if (t != 0)
            {
                return t;
            }
            t = x.TrackId.CompareTo(y.TrackId);
            return t;
        }
    }

}
