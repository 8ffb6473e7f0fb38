using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Data about an album disc (aka volume)
    /// </summary>
    [ByVal]
    public sealed class Disc
    {
        /// <summary>
        /// Parameterless constructor kept for wire serialization.
        /// </summary>
        public Disc()
        {
        }

        public Int32 MediaNumber { get; set; }

        public String Title { get; set; }

        /// <summary>
        /// Nullable because a disc may have no known year.
        /// </summary>
        public Int32? Year { get; set; }

        public Int32 TrackCount { get; set; }

        /// <summary>
        /// Total playing time of the disc in whole seconds.
        /// </summary>
        public Int32 LengthSeconds { get; set; }

        public Image Image { get; set; }

        /// <summary>
        /// The MemberAlbum fields and LinkSource describe the album this disc is linked to; they
        /// are null when the disc is not linked.
        /// </summary>
        public Int64? MemberAlbumId { get; set; }
        public DiscLinkSource? LinkSource { get; set; }

        public string MemberAlbumTitle { get; set; }
        public string MemberAlbumArtist { get; set; }
        public int? MemberAlbumYear { get; set; }

        /// <summary>
        /// Release date of the disc itself, when known. Distinct from MemberAlbumYear,
        /// which describes the single release the disc belongs to. Multi-disc releases
        /// sometimes publish a per-disc date (e.g. Riverside’s "Eye Of The Soundscape"
        /// DVD/CD, where the CD is earlier than the DVD).
        /// </summary>
        public NullDate ReleaseDate { get; set; }
    }
}
