/*
 * Declares data shapes for deleting tracks in the broker API: a preview of what a delete would
 * touch, such as a local path and favorites to remove on Deezer, Tidal and Qobuz, and a result
 * that pairs that preview with a status. A separate disposable home-screen interface exposes
 * featured lists and a change event.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

namespace Eldelin.Broker.Api
{
    [ByVal]
    public sealed class DeleteTrackPreview
    {
        /// <summary>
        /// Sets nothing, so every list property stays null until a caller assigns it.
        /// </summary>
        public DeleteTrackPreview() { }

        public DeleteAction Action { get; set; }
        public TrackLite Track { get; set; }
        public string Format { get; set; }
        public string UserVisiblePath { get; set; }
        public IList<string> DeezerPlaylists { get; set; }
        public IList<string> DeezerAlbums { get; set; }
        public bool DeezerUnstar { get; set; }
        public IList<TidalRemoveFavorite> TidalRemoveFavorites { get; set; }
        public IList<QobuzRemoveFavorite> QobuzRemoveFavorites { get; set; }
    }

    [ByVal]
    public sealed class TidalRemoveFavorite
    {
        public TidalRemoveFavoriteType Type { get; set; }

        public string ArtistName { get; set; }

        public string AlbumTitle { get; set; }
    }

    [ByVal]
    public sealed class QobuzRemoveFavorite
    {
        public QobuzRemoveFavoriteType Type { get; set; }

        public string ArtistName { get; set; }

        public string AlbumTitle { get; set; }
    }

    [ByVal]
    public sealed class DeleteTrackResult
    {
        /// <summary>
        /// Holds the preview the delete was based on, so callers can tell which track the status
        /// belongs to.
        /// </summary>
        public DeleteTrackPreview PreviewTrack { get; set; }
        public DeleteStatus Status { get; set; }
    }

    [ByRef]
    public interface HomeResult : IDisposable
    {
        DataList<FeaturedPerformer> Composers { get; }
        DataList<FeaturedPerformer> MainPerformers { get; }
        DataList<FeaturedAlbum> RecentlyImportedAlbums { get; }
        DataList<FeaturedStyle> Styles { get; }

        /// <summary>
        /// Handlers receive the HomeResult instance itself as the argument.
        /// </summary>
        event Action<HomeResult> Changed;
    }

    public enum TidalRemoveFavoriteType
    {
        Artist = 0,
        Album = 1,
        Track = 2,
    }

    /// <summary>
    /// Has the same member names and numbers as TidalRemoveFavoriteType but is a separate type, so
    /// converting between them needs an explicit cast or mapping.
    /// </summary>
    public enum QobuzRemoveFavoriteType
    {
        Artist = 0,
        Album = 1,
        Track = 2,
    }
}
