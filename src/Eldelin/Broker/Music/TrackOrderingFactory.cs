/*
 * Maps the ordering name in a TrackBrowserSpec to a function that builds a string sort key for a
 * TrackBrowserItem, then pairs that function with an ascending or descending flag in a
 * SortKeyOrdering comparer. An item that carries a browse-service item reuses that item's prebuilt
 * sortKey. Otherwise the key is built from the library track: a primary field, a newline, then
 * tab-separated tie-breakers ending in the track id. GetPrimarySortKey uses the same functions but
 * keeps only the text before the first separator.
 */
using Eldelin.Broker.Api;
using Eldelin.Broker.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// For each type of track ordering we need a method which produces a sort key
    /// from a track browser item.
    /// 
    /// For queries that are quadric magnitude computational intensive
    /// a consistent sort key must be computed at construction time of the
    /// track browser.
    /// </summary>
	public static class TrackOrderingFactory
	{
        /// <summary>
        /// Returns the preferred date as YYYYMMDD, else the secondary date, else an empty string
        /// when neither has a value.
        /// </summary>
        private static string GetDateSortKey(NullDateValue preferred, NullDateValue secondary)
        {
            var datesortkey = "";
            if (preferred.HasValue)
                datesortkey = preferred.ToYYYYMMDDString();
            else if (secondary.HasValue)
                datesortkey = secondary.ToYYYYMMDDString();
            return datesortkey;
        }

        /// <summary>
        /// The key is the album's localized sort key, then the media number and track number, with
        /// the track id as the last tie-breaker. This keeps an album's tracks together and in media
        /// and track order.
        /// </summary>
        private static string AlbumTitleSortKeyFunction(TrackBrowserItem track)
        {
            // The library browse item (from eg discovery) comes prebuilt so
            // just use it directly:
            if (track.BrowseItem != null)
                return track.BrowseItem.sortKey;

            var librarytrack = track.LibraryTrack;
            return string.Format("{0}\n{1}\t{2}\t{3}",
                librarytrack.Album.GetLocalizedSortKey(track.SortEnv),
                librarytrack.MediaNumber, librarytrack.TrackNumber,
                librarytrack.TrackId);
        }

        private static string TitleSortKeyFunction(TrackBrowserItem track)
        {
            if (track.BrowseItem != null)
                return track.BrowseItem.sortKey;

            var librarytrack = track.LibraryTrack;
            // The track's own sort key, with the track id as the tie-breaker.
            return string.Format("{0}\n{1}",
                librarytrack.SortKey,
                librarytrack.TrackId);
        }

        private static string OriginalReleaseDateSortKeyFunction(TrackBrowserItem track)
        {
            if (track.BrowseItem != null)
                return track.BrowseItem.sortKey;

            var librarytrack = track.LibraryTrack;
            // The original release date is preferred, falling back to the release date. The album
            // id that follows keeps each album's tracks grouped when several albums share a date.
            var datesortkey = GetDateSortKey(librarytrack.Album.OriginalReleaseDate,
                librarytrack.Album.ReleaseDate);
            return string.Format("{0}\n{1}\t{2}\t{3}\t{4}",
                datesortkey,
                librarytrack.Album.AlbumId,
                librarytrack.MediaNumber,
                librarytrack.TrackNumber,
                librarytrack.TrackId);
        }

        private static string ReleaseDateSortKeyFunction(TrackBrowserItem track)
        {
            if (track.BrowseItem != null)
                return track.BrowseItem.sortKey;

            var librarytrack = track.LibraryTrack;
            // Same layout as the original-release key, but the two dates swap priority.
            var datesortkey = GetDateSortKey(librarytrack.Album.ReleaseDate,
                librarytrack.Album.OriginalReleaseDate);
            return string.Format("{0}\n{1}\t{2}\t{3}\t{4}",
                datesortkey,
                librarytrack.Album.AlbumId,
                librarytrack.MediaNumber,
                librarytrack.TrackNumber,
                librarytrack.TrackId);
        }

        private static string DateSortKeyFunction(TrackBrowserItem track)
        {
            if (track.BrowseItem != null)
                return track.BrowseItem.sortKey;

            var librarytrack = track.LibraryTrack;
            // The performance start date leads the key, else the end date. Tracks with neither
            // date get an empty date field.
            var datesortkey = GetDateSortKey(librarytrack.PerformanceStartDate,
                librarytrack.PerformanceEndDate);
            return string.Format("{0}\n{1}\t{2}\t{3}\t{4}",
                datesortkey,
                librarytrack.Album.AlbumId,
                librarytrack.MediaNumber,
                librarytrack.TrackNumber,
                librarytrack.TrackId);
        }

        private static string PopularitySortKeyFunction(TrackBrowserItem track)
        {
            if (track.BrowseItem != null)
                return track.BrowseItem.sortKey;

            var librarytrack = track.LibraryTrack;
            // Popularity is scaled by 1000, truncated and zero-padded to four digits, so text
            // order follows numeric order. For example, 0.4567 becomes 456.7, truncates to 456 and
            // is written "0456". A null popularity gives "0000".
            return string.Format("{0,4:D4}\n{1}",
                (int)((librarytrack.Popularity ?? 0) * 1000d),
                librarytrack.TrackId);
        }

        private static Func<TrackBrowserItem, string> PrimarySortKey(
            Func<TrackBrowserItem, string> fun)
        {
            return (item) =>
            {
                // Keeps only the text before the first tab or newline. For example, "0456\n12"
                // gives "0456". A prebuilt browse-item sortKey is cut the same way.
                return fun(item).Split(new char[] { '\t', '\n' })[0];
            };
        }

        public static Func<TrackBrowserItem, string> GetPrimarySortKey(TrackBrowserSpec spec)
        {
            return PrimarySortKey(GetSortKey(spec));
        }

        public static Func<TrackBrowserItem, string> GetSortKey(TrackBrowserSpec spec)
        {
            // The ordering name must match exactly. Any other name throws
            // InvalidOperationException with no message.
            switch (spec.Ordering)
            {
                case "Popularity":
                    return PopularitySortKeyFunction;
                case "Date":
                    return DateSortKeyFunction;
                case "ReleaseDate":
                    return ReleaseDateSortKeyFunction;
                case "OriginalReleaseDate":
                    return OriginalReleaseDateSortKeyFunction;
                case "AlbumTitle":
                    return AlbumTitleSortKeyFunction;
                case "Title":
                    return TitleSortKeyFunction;
                default:
                    throw new InvalidOperationException();
            }
        }

        private static Boolean GetDefaultIsAscending(String ordering)
        {
            // Popularity and all three date orderings default to descending. The two title
            // orderings default to ascending.
            switch (ordering)
            {
                case "Popularity":
                    return false;
                case "Date":
                    return false;
                case "ReleaseDate":
                    return false;
                case "OriginalReleaseDate":
                    return false;
                case "AlbumTitle":
                    return true;
                case "Title":
                    return true;
                default:
                    throw new InvalidOperationException();
            }
        }

        public static IComparer<TrackBrowserItem> Create(TrackBrowserSpec spec)
        {
            string ordering = spec.Ordering;
            // An explicit OrderingIsAscending in the spec overrides the per-ordering default.
            Boolean ordering_isascending =
                spec.OrderingIsAscending == null ?
                    GetDefaultIsAscending(ordering) :
                        (Boolean)spec.OrderingIsAscending;
            // The key function is resolved once here, so an unknown ordering fails when the
            // comparer is created, before any items are compared.
            return new SortKeyOrdering<TrackBrowserItem>(GetSortKey(spec), ordering_isascending);
        }
	}
}
