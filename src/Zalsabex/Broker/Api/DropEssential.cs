using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Essential Drops on an artist page are a small number of user nominated tracks from the same collection
    /// </summary>
    [ByVal]
    public sealed class DropEssential
    {
        /// <summary>
        /// Album cover image URL.
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Unique track id in the Zalsabex metadata system. Can be used to fetch playback information.
        /// </summary>
        public string ZalsabexTrackId { get; set; }

        /// <summary>
        /// Sharer's own namespace for this drop.
        /// </summary>
        public string DropId { get; set; }

        /// <summary>
        /// Sharer's own namespace for this track.
        /// </summary>
        public string DropTrackId { get; set; }

        /// <summary>
        /// Which file to ask for analytics purposes.
        /// </summary>
        public string Collection { get; set; }

        /// <summary>
        /// Whether the sharer had indicated this collection.
        /// </summary>
        public bool CollectionStated { get; set; }

        /// <summary>
        /// URL for HEAD request to return a 30-second m4a clip, if non-null.
        /// </summary>
        public string ClipM4aUrl { get; set; }

        /// <summary>
        /// Length of clip to request, in ms.
        /// </summary>
        public int? ClipLengthMs { get; set; }

        /// <summary>
        /// Display text sent with the drop so the client need not fetch track metadata first.
        /// </summary>
        public string TrackTitle { get; set; }

        public string AlbumTitle { get; set; }

        /// <summary>
        /// Null when the release year is unknown.
        /// </summary>
        public int? ReleaseYear { get; set; }

        /// <summary>
        /// The user who nominated the track.
        /// </summary>
        public DropSharer Sharer { get; set; }

    }
}
