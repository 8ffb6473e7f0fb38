/*
 * Wraps one album for browsing, built from a browse-service item, a library album, or both, with
 * an optional AlbumLite used only when no library album is given. The constructor merges the media
 * sources and quality labels of its inputs into deduplicated lists and picks the library album,
 * else the AlbumLite, as the wrapped value. Last, it computes a fixed sort key by calling the
 * supplied callback on the finished object.
 */
using Zalsabex.ServiceProxies.BrowseService;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Broker.Music
{
  public class AlbumBrowserItem : BrowserItemBase<AlbumBrowserItem,Zalsabex.Broker.Api.AlbumLite>, Zalsabex.Broker.Api.AlbumBrowserItem
  {
    private readonly DataList<MediaSource> _sources;
    private readonly DataList<string> _qualities;
    internal LibraryAlbum LibraryAlbum;
    internal Zalsabex.ServiceProxies.BrowseService.AlbumBrowserItem BrowseItem;
    internal Zalsabex.Broker.Api.AlbumLite _albumlite;
    private readonly string _sortkey;
    private readonly SortEnv _sortEnv;

    public AlbumBrowserItem(Zalsabex.ServiceProxies.BrowseService.AlbumBrowserItem browseitem, Func<AlbumBrowserItem, string> cb_sortkey, SortEnv sortEnv) : this(browseitem, (LibraryAlbum)null, (AlbumLite)null, cb_sortkey, sortEnv)
    {
    }
    
    public AlbumBrowserItem(LibraryAlbum libraryalbum, Func<AlbumBrowserItem, string> cb_sortkey, SortEnv sortEnv) : this((Zalsabex.ServiceProxies.BrowseService.AlbumBrowserItem)null, libraryalbum, (AlbumLite)null, cb_sortkey, sortEnv)
    {
    }

#pragma warning disable SA1118
    public AlbumBrowserItem(
        Zalsabex.ServiceProxies.BrowseService.AlbumBrowserItem browseitem,
        LibraryAlbum libraryalbum,
        AlbumLite mdalbum,
        Func<AlbumBrowserItem, string> cb_sortkey,
        SortEnv sortEnv
      )
    {
      LibraryAlbum = libraryalbum;
      BrowseItem = browseitem;
      _sortEnv = sortEnv;

      // At least one input is required, and the AlbumLite alone is not enough, so a call with only
      // mdalbum throws here.
      if (libraryalbum == null && browseitem == null)
        throw new InvalidOperationException("must have library album or browse item");

      // A HashSet keeps a source reported by both the browse item and the library album as one
      // entry; each browse string is first converted by LibraryUtils.StringToMediaSource.
      HashSet<MediaSource> sources = new HashSet<MediaSource>();

      if (browseitem != null)
        {
          foreach (string s in browseitem.sources)
            {
              var source = LibraryUtils.StringToMediaSource(s);
              sources.Add(source);
            }
        }

      if (libraryalbum != null)
        {
          sources.Add(libraryalbum.ContentSource);
          // The library album takes precedence: when both it and mdalbum are passed, mdalbum is
          // ignored.
          _item = _albumlite = LibraryAlbum;
        }
      else if (mdalbum != null)
        _item = _albumlite = mdalbum;

      _sources = sources.ToDataList();

      HashSet<string> qualities = new HashSet<string>();

      if (browseitem != null)
        foreach (string s in browseitem.qualities)
          {
            qualities.Add(s);
          }

      // The library album adds its one GetBrowserQuality label to the browse item's labels,
      // deduplicated the same way.
      if (libraryalbum != null)
        qualities.Add(libraryalbum.GetBrowserQuality());

      _qualities = qualities.ToDataList();

      // Runs last because sort-key callbacks such as those in AlbumOrderingFactory read
      // BrowseItem, LibraryAlbum and SortEnv from this instance, and all of them are set by now;
      // the key is computed once here and kept.
      _sortkey = cb_sortkey(this);
    }

    protected override System.Sooid ItemId
    {
      get
        {
          return new System.Sooid(BrowseItem.albumId);
        }
    }

    protected override Zalsabex.Broker.Api.AlbumLite LibraryItem
    {
      get
        {
          return LibraryAlbum;
        }
    }

    public string SortKey
    {
      get
        {
          return _sortkey;
        }
    }

    public SortEnv SortEnv
    {
      get
        {
          return _sortEnv;
        }
    }

    public DataList<string> Qualities
    {
      get
        {
          return _qualities;
        }
    }

    public DataList<MediaSource> Sources
    {
      get
        {
          return _sources;
        }
    }

    public Zalsabex.Broker.Api.AlbumLite Album
    {
      get
        {
          return base.Value;
        }
    }
  }
}
