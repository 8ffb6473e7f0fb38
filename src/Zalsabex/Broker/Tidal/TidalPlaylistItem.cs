/*
 * Represents one track at a zero-based position in a TidalPlaylist and exposes it through the
 * broker playlist item interfaces.
 */
using System;

using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Tidal;
using Playlist = Zalsabex.Broker.Api.Playlist;

namespace Zalsabex.Broker.Tidal
{
  public class TidalPlaylistItem : PlaylistItem
  {
    public long PlaylistItemId { get; private set; }
    public TrackLite Track { get; private set; }

    internal TidalPlaylist Playlist { get; private set; }
    internal int Index { get; private set; }
    TrackBase PlaylistItemBase.Track { get { return Track; } }
    int PlaylistItem.Index { get { return Index; } }
    Playlist PlaylistItemBase.Playlist { get { return Playlist; } }

    public TidalPlaylistItem(TidalPlaylist playlist, int index, TrackLite track)
    {
      Playlist = playlist;
      Track = track;
      // Item ids are one-based positions, so the track at index 0 gets id 1.
      PlaylistItemId = index + 1;
      Index = index;
    }
    /// <summary>
    /// Handlers are accepted and dropped, so an item never raises Changed.
    /// </summary>
    public event Action<PlaylistItem> Changed { add { } remove { } }
  }

}
