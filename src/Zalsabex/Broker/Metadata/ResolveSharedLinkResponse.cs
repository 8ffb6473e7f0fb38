using Base;

using Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Broker.Metadata
{
    /// <summary>
    /// Result of resolving a shared album link. SpecificAlbum goes with ZalsabexReleaseId and
    /// FallbackAlbum with ZalsabexAlbumId; any of them may be null.
    /// </summary>
    public class ResolveSharedAlbumLinkResponse
    {
        public Sooid? ZalsabexReleaseId;
        public AlbumLite SpecificAlbum;
        public Sooid? ZalsabexAlbumId;
        public AlbumLite FallbackAlbum;
    }

    /// <summary>
    /// Nullable ids and two fallback tracks let the caller take the most specific track that
    /// resolved.
    /// </summary>
    public class ResolveSharedTrackLinkResponse
    {
        public Sooid? ZalsabexTrackId;
        public Sooid? ZalsabexReleaseId;
        public TrackLite SpecificTrack;
        public Sooid? ZalsabexRecordingId;
        public Sooid? ZalsabexAlbumId;
        public TrackLite FallbackTrack1;
        public TrackLite FallbackTrack2;
    }

    /// <summary>
    /// Both fields may be null when the artist link did not resolve.
    /// </summary>
    public class ResolveSharedArtistLinkResponse
    {
        public Sooid? ZalsabexArtistId;
        public PerformerLite Artist;
    }
}
