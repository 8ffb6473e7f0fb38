/*
 * Lists the states a search can end in and the result set a search exposes, with one DataList per
 * kind of hit, from labels to tags.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  public enum SearchResultState
  {
    Complete,
    Timeout,
    Error,
    Cancelled,
  }

  /// <summary>
  /// Disposable, so the holder disposes it once the results are no longer needed.
  /// </summary>
  [ByRef]
  public interface SearchResults : IDisposable
  {
    DataList<LabelLite> Labels {get;}
    DataList<BrowserGenre> Genres {get;}
    DataList<PerformerLite> MainPerformers {get;}
    DataList<PerformerLite> Performers {get;}
    DataList<PerformerLite> Production {get;}
    DataList<PerformerLite> Composers {get;}
    DataList<Playlist> Playlists {get;}
    DataList<AlbumLite> Albums {get;}
    DataList<TrackLite> Tracks {get;}
    DataList<WorkLite> Works {get;}
    DataList<Tag> Tags {get;}
    event Action<SearchResults> Changed;
  }
}
