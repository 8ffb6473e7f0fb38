/*
 * Holds ByVal result shapes for performer and album pages. They cover a performer with
 * touchstones, biography, tracks, albums and works; an album with its review; recommended, latest
 * and appears-on albums; timeline and in-library albums; and popular against in-library tracks.
 * None of them contain logic, so every value is whatever the producer assigned.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class PerformerWithExtras
    {
        public PerformerLite Performer { get; set; }
        public DataList<string> Touchstones { get; set; }
        public Biography Biography { get; set; }
        public DataList<TrackLite> Tracks { get; set; }
        public DataList<AlbumLite> Albums { get; set; }
        public DataList<WorkLite> Works { get; set; }
    }

    /// <summary>
    /// AlbumId is a separate Int64 next to Album, so the id can be carried even when Album itself
    /// is null.
    /// </summary>
    [ByVal]
    public sealed class AlbumWithExtras
    {
        public AlbumLite Album { get; set; }
        public Review Review { get; set; }
        public Int64 AlbumId { get; set; }
    }

    [ByVal]
    public sealed class PerformerRecommendedAlbums
    {
        public DataList<AlbumLite> RecommendedAlbums { get; set; }
        public DataList<AlbumLite> LatestAlbums { get; set; }
        public DataList<AlbumLite> AppearsOnAlbums { get; set; }
        public bool IsComposer { get; set; }
    }

    [ByVal]
    public sealed class TimelineAlbums
    {
        public DataList<AlbumLite> Albums { get; set; }
        public bool IsFallback { get; set; }
    }

    /// <summary>
    /// Wraps a TimelineAlbums, whose IsFallback flag travels together with its own album list,
    /// beside an independent InLibrary list.
    /// </summary>
    [ByVal]
    public sealed class AlbumMoreFromArtist
    {
        public TimelineAlbums Timeline { get; set; }
        public DataList<AlbumLite> InLibrary { get; set; }
    }

    [ByVal]
    public sealed class PerformerTopTracks
    {
        public DataList<TrackLite> Popular { get; set; }
        public DataList<TrackLite> InLibrary { get; set; }
    }

}
