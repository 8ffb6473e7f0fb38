/*
 * Builds comparers and sort-key functions for album browser items from the Ordering named in an
 * AlbumBrowserSpec. Each key function returns the browse item's sortKey unchanged when there is
 * one, and otherwise composes a key from library album fields joined by a newline and tabs.
 * GetPrimarySortKey wraps a key function so only the text before the first separator is kept, and
 * Create pairs the key function with a direction for SortKeyOrdering.
 */
using System;
using System.Collections.Generic;

using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.ServiceProxies.BrowseService;
using AlbumBrowserSpec = Zalsabex.Broker.Api.AlbumBrowserSpec;

namespace Zalsabex.Broker.Music
{
  public static class AlbumOrderingFactory
  {
    /// <summary>
    /// Returns the first argument that has a value as a YYYYMMDD string, so argument order sets the
    /// fallback; with no dates the key is empty.
    /// </summary>
    private static string GetDateSortKey(params NullDateValue [] vals)
    {
      foreach (NullDateValue val in vals)
        {
          if (val.HasValue)
            return val.ToYYYYMMDDString();
        }

      return "";
    }

    private static string TitleSortKeyFunction(AlbumBrowserItem album)
    {
      if (album.BrowseItem != null)
        return album.BrowseItem.sortKey;

      LibraryAlbum libalbum = album.LibraryAlbum;

      string dateKey = GetDateSortKey(
          libalbum.OriginalReleaseDate,
          libalbum.ReleaseDate
        );

      // Sorts by localized title first, then performer, date and album id; AlbumId comes last to
      // separate albums that are equal in every other part.
      return
        libalbum.GetLocalizedSortKey(album.SortEnv) + "\n" +
        libalbum.GetPerformedBySortKey(album.SortEnv) + "\t" +
        dateKey + "\t" +
        libalbum.AlbumId;
    }

    private static string OriginalReleaseDateSortKeyFunction(AlbumBrowserItem album)
    {
      if (album.BrowseItem != null)
        return album.BrowseItem.sortKey;

      LibraryAlbum libalbum = album.LibraryAlbum;

      string dateKey = GetDateSortKey(
          libalbum.OriginalReleaseDate,
          libalbum.ReleaseDate
        );

      return
        dateKey + "\n" +
        libalbum.GetPerformedBySortKey(album.SortEnv) + "\t" +
        dateKey + "\t" +
        libalbum.GetLocalizedSortKey(album.SortEnv) + "\t" +
        libalbum.AlbumId;
    }

    private static string ReleaseDateSortKeyFunction(AlbumBrowserItem album)
    {
      if (album.BrowseItem != null)
        return album.BrowseItem.sortKey;

      LibraryAlbum libalbum = album.LibraryAlbum;

      // Unlike the original-release key, the plain release date is tried first here.
      string dateKey = GetDateSortKey(
          libalbum.ReleaseDate,
          libalbum.OriginalReleaseDate
        );

      return
        dateKey + "\n" +
        libalbum.GetPerformedBySortKey(album.SortEnv) + "\t" +
        dateKey + "\t" +
        libalbum.GetLocalizedSortKey(album.SortEnv) + "\t" +
        libalbum.AlbumId;
    }

    private static string PopularitySortKeyFunction(AlbumBrowserItem album)
    {
      if (album.BrowseItem != null)
        return album.BrowseItem.sortKey;

      LibraryAlbum libalbum = album.LibraryAlbum;

      string dateKey = GetDateSortKey(
          libalbum.OriginalReleaseDate,
          libalbum.ReleaseDate
        );

      // Popularity is scaled by 1000, truncated and padded to four digits, so 0.5 gives "0500" and
      // a missing value gives "0000"; string order matches numeric order for values from 0 up to
      // 9.999.
      return
        ((int)(libalbum.Popularity.GetValueOrDefault() * 1000d)).ToString("D4") + "\n" +
        libalbum.AlbumId.ToString();
    }

    private static readonly char[] _sortkey_separators = new char[] { '\t', '\n' };

    private static Func<AlbumBrowserItem, string> PrimarySortKey(Func<AlbumBrowserItem, string> fun)
    {
      return (item) =>
        {
          // Split cuts at whichever tab or newline comes first, and index 0 keeps the leading
          // part: the localized title for Title, or the date for the date orderings, which is
          // empty when the album has no dates.
          return fun(item).Split(_sortkey_separators)[0];
        };
    }

    public static Func<AlbumBrowserItem, string> GetPrimarySortKey(AlbumBrowserSpec spec)
    {
      return PrimarySortKey(GetSortKey(spec));
    }

    public static Func<AlbumBrowserItem, string> GetSortKey(AlbumBrowserSpec spec)
    {
      switch (spec.Ordering)
        {
          case "Popularity":
            return PopularitySortKeyFunction;

          case "ReleaseDate":
            return ReleaseDateSortKeyFunction;

          case "OriginalReleaseDate":
            return OriginalReleaseDateSortKeyFunction;

          case "Title":
            return TitleSortKeyFunction;

          default:
            throw new InvalidOperationException();
        }
    }

    public static IComparer<AlbumBrowserItem> Create(AlbumBrowserSpec spec)
    {
      bool IsAscending;

      bool GetDefaultIsAscending(string ordering)
      {
        switch (ordering)
          {
            case "Popularity":
            case "ReleaseDate":
            case "OriginalReleaseDate":
              return false;

            case "Title":
              return true;

            default:
              throw new InvalidOperationException();
          }
      }

      // An explicit direction in the spec overrides the default, and the local function runs only
      // when that direction is null.
      IsAscending = spec.OrderingIsAscending ?? GetDefaultIsAscending(spec.Ordering);

      return new SortKeyOrdering<AlbumBrowserItem>(GetSortKey(spec), IsAscending);
    }
  }
}
