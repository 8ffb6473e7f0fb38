/*
 * Builds comparers for track browser lists by turning each track into a sort-key string chosen by
 * the spec's ordering name. Each key function returns the browse service's own sortKey when a
 * browse item is present; otherwise it composes one from library track fields. The primary part
 * comes before a newline, and tie-breaker fields follow, separated by tabs. TrackBrowserItem
 * computes its key once in its constructor by calling the supplied key function on itself.
 * GetPrimarySortKey cuts any key down to its leading part.
 */
using System;
using Zalsabex;
using Zalsabex.ServiceProxies.BrowseService;
using TrackBrowserSpec = Zalsabex.Broker.Api.TrackBrowserSpec;
using System.Collections.Generic;
using CalriRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
  public static class TrackOrderingFactory
  {
    /// <summary>
    /// Newline ends the primary part of a composed key and tabs split the tie-breakers;
    /// PrimarySortKey splits on both.
    /// </summary>
    private static readonly char[] _sortkeyseparators = new[] { '\t', '\n' };

    /// <summary>
    /// Uses the secondary date only when the preferred one has no value; with neither, the date
    /// part of the key is empty.
    /// </summary>
    private static string GetDateSortKey(NullDateValue preferred, NullDateValue secondary)
    {
      string v = "";
      if (preferred.HasValue)
        v = preferred.ToYYYYMMDDString();
      else if (secondary.HasValue)
        v = secondary.ToYYYYMMDDString();
      return v;
    }

    static string AlbumTitleSortKeyFunction(TrackBrowserItem track)
    {
      if (track.BrowseItem != null)
        return track.BrowseItem.sortKey;
      var x = track.LibraryTrack;
      // Media and track numbers break ties within an album, and the track id comes last so
      // distinct tracks get distinct keys.
      return $"{x.Album.GetLocalizedSortKey(track.SortEnv)}\n{x.MediaNumber}\t{x.TrackNumber}\t{x.TrackId}";
    }

    static string TitleSortKeyFunction(TrackBrowserItem track)
    {
      if (track.BrowseItem != null)
        return track.BrowseItem.sortKey;
      var x = track.LibraryTrack;
      return $"{x.SortKey}\n{x.TrackId}";
    }

    static string OriginalReleaseDateSortKeyFunction(TrackBrowserItem track)
    {
      if (track.BrowseItem != null)
        return track.BrowseItem.sortKey;
      var t = track.LibraryTrack;
      // Prefers the original release date and falls back to the release date, the reverse of
      // ReleaseDateSortKeyFunction.
      var date = GetDateSortKey(t.Album.OriginalReleaseDate, t.Album.ReleaseDate);
      return $"{date}\n{t.Album.AlbumId}\t{t.MediaNumber}\t{t.TrackNumber}\t{t.TrackId}";
    }

    static string ReleaseDateSortKeyFunction(TrackBrowserItem track)
    {
      if (track.BrowseItem != null)
        return track.BrowseItem.sortKey;
      var t = track.LibraryTrack;
      var date = GetDateSortKey(t.Album.ReleaseDate, t.Album.OriginalReleaseDate);
      return $"{date}\n{t.Album.AlbumId}\t{t.MediaNumber}\t{t.TrackNumber}\t{t.TrackId}";
    }

    static string DateSortKeyFunction(TrackBrowserItem track)
    {
      if (track.BrowseItem != null)
        return track.BrowseItem.sortKey;
      LibraryTrack t = track.LibraryTrack;
      // Performance start date first, end date as the fallback.
      var date = GetDateSortKey(t.PerformanceStartDate, t.PerformanceEndDate);
      return $"{date}\n{t.Album.AlbumId}\t{t.MediaNumber}\t{t.TrackNumber}\t{t.TrackId}";
    }

    static string PopularitySortKeyFunction(TrackBrowserItem track)
    {
      if (track.BrowseItem != null)
        return track.BrowseItem.sortKey;
      var t = track.LibraryTrack;
      var popularity = t.Popularity;
      // Scales popularity by 1000 and pads it to four digits, so 0.42 gives "0420" and a null
      // popularity gives "0000"; padding keeps string order equal to numeric order.
      return $"{((int)((popularity ?? 0.0) * 1000)),4:D4}\n{t.TrackId}";
    }

    static Func<TrackBrowserItem, string> PrimarySortKey(Func<TrackBrowserItem, string> fun)
    {
      // Keeps the text before the first newline or tab, so "20200101\n55\t1\t3\t9" yields
      // "20200101".
      return (item) => fun(item).Split(_sortkeyseparators)[0];
    }

    public static Func<TrackBrowserItem, string> GetPrimarySortKey(TrackBrowserSpec spec)
    {
      return PrimarySortKey(GetSortKey(spec));
    }

    public static Func<TrackBrowserItem, string> GetSortKey(TrackBrowserSpec spec)
    {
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
          // Unknown ordering names throw here and in Create.
          throw new InvalidOperationException();
      }
    }

    public static IComparer<TrackBrowserItem> Create(TrackBrowserSpec spec)
    {
      // Date and popularity orderings default to descending, and title orderings to ascending.
      bool GetDefaultIsAscending(string ordering)
      {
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
      var orderingName = spec.Ordering;
      // An explicit direction on the spec overrides the per-ordering default.
      var isAscending = spec.OrderingIsAscending ?? GetDefaultIsAscending(orderingName);
      return new SortKeyOrdering<TrackBrowserItem>(GetSortKey(spec), isAscending);
    }
  }

  public class TrackBrowserItem : BrowserItemBase<TrackBrowserItem, TrackLite>, Zalsabex.Broker.Api.TrackBrowserItem
  {
    private readonly Zalsabex.Broker.Api.DataList<MediaSource> _sources;
    internal LibraryTrack LibraryTrack;
    internal Zalsabex.ServiceProxies.BrowseService.TrackBrowserItem BrowseItem;
    internal Zalsabex.Broker.Api.TrackLite _tracklite;
    private readonly string _sortkey;
    private readonly SortEnv _sortEnv;

    public TrackBrowserItem(Zalsabex.ServiceProxies.BrowseService.TrackBrowserItem browseitem, Func<TrackBrowserItem, string> cb_sortkey, SortEnv sortEnv)
      : this(browseitem, null, null, cb_sortkey, sortEnv)
    {
    }

    public TrackBrowserItem(LibraryTrack librarytrack, Func<TrackBrowserItem, string> cb_sortkey, SortEnv sortEnv)
        : this(null, librarytrack, null, cb_sortkey, sortEnv)
    {
    }

    public TrackBrowserItem(Zalsabex.ServiceProxies.BrowseService.TrackBrowserItem browseitem, LibraryTrack librarytrack, Zalsabex.Broker.Api.TrackLite mdtrack, Func<TrackBrowserItem, string> cb_sortkey, SortEnv sortEnv)
    {
      LibraryTrack = librarytrack;
      BrowseItem = browseitem;
      _sortEnv = sortEnv;
      // At least one source of track data is required, because the key functions read one or the
      // other.
      if (librarytrack == null && browseitem == null)
        throw new InvalidOperationException("must have library track or browse item");

      // The set merges sources from the browse item and the library track, so a source reported by
      // both appears once.
      var hashSet = new HashSet<MediaSource>();
      if (browseitem != null)
        foreach (var i in browseitem.sources)
          hashSet.Add(LibraryUtils.StringToMediaSource(i));

      if (librarytrack != null)
      {
        hashSet.Add(librarytrack.ContentSource);
        // A library track takes precedence as the wrapped item, and mdtrack is used only when
        // there is none.
        _item = _tracklite = LibraryTrack;
      }
      else if (mdtrack != null)
        _item = _tracklite = mdtrack;

      _sources = hashSet.ToDataList();
      // Must stay last: the key function reads LibraryTrack, BrowseItem and SortEnv, which are
      // assigned above.
      _sortkey = cb_sortkey(this);
    }

    /// <summary>
    /// Reads BrowseItem, so it requires an item built with a browse item.
    /// </summary>
    protected override Sooid ItemId => new Sooid(BrowseItem.trackId);
    protected override TrackLite LibraryItem => LibraryTrack;
    public string SortKey => _sortkey;
    public SortEnv SortEnv => _sortEnv;

    public DataList<MediaSource> Sources
    {
      get { return _sources; }
    }

    public TrackLite Track => Value;
  }
}
