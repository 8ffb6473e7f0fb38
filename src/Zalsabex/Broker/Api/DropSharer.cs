using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Public identity of the user who shared a drop.
    /// </summary>
    [ByVal]
    public sealed class DropSharer
    {
        public string Username { get; set; }

        /// <summary>
        /// Null when the sharer has no avatar.
        /// </summary>
        public string AvatarUrl { get; set; }
    }

    /// <summary>
    /// Sharing functionality.
    /// 
    /// Drops are user-nominated tracks on an artist page which may be favoured, or recent, or just a random selection from a previously nominated collection.
    /// 
    /// Gap Drops are generic tracks supplied with little context. About 4-5 is expected. Long lists
    /// of these shouldn't be used, because the API will return where it's up to in the generation process.
    /// </summary>
    [ByVal]
    public sealed class DropGapTrack
    {
        /// <summary>
        /// The same id that DropPlaybackStartedRequest and DropPlaybackEndedRequest carry back.
        /// </summary>
        public string ZalsabexTrackId { get; set; }

        public string Title { get; set; }

        public string AlbumTitle { get; set; }

        public string ImageUrl { get; set; }

        /// <summary>
        /// Null when no year is known.
        /// </summary>
        public int? Year { get; set; }

        /// <summary>
        /// Opaque id to fetch media for playing this track. May be null.
        /// </summary>
        public string MediaTrackId { get; set; }
    }

    /// <summary>
    /// And at the end of the set of Essentials or as part of it a selection of nine tracks may be supplied.
    /// 
    /// These are generated based on aggregate popularity, with a preference for more recently played tracks, also
    /// matching the most popular Essentials for better "synergy".
    /// 
    /// They are supposed to give a complete stranger who can't pick just impressions, nine impressions to get a flavour of the artist.
    /// </summary>
    [ByVal]
    public sealed class DropsForYou
    {
        /// <summary>
        /// Tracks starts empty so a partly generated selection can be sent before any track is
        /// ready.
        /// </summary>
        public DropsForYou()
        {
            Tracks = new List<DropGapTrack>();
        }

        /// <summary>
        /// May hold fewer entries than Count while generation is still running; the client should
        /// fetch again until the two match.
        /// </summary>
        public IList<DropGapTrack> Tracks { get; set; }

        /// <summary>
        /// Total count of completed track generated, until Count == Tracks.Count it's possible an
        /// additional fetch of gaps might extend this selection. Also applicable is this all of up to 9 tracks, or
        /// just some of them that can be put reasonably in UI terms together.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Indication of what the clumping selection was.
        /// </summary>
        public string ClumpKind { get; set; }

        /// <summary>
        /// User-facing label for the actual supplied selection. This can be used when
        /// appropriate to show the clumping selection, e.g. guitarist - John McLaughlin
        /// </summary>
        public string ClumpLabel { get; set; }

        /// <summary>
        /// Count of tracks that match, in the event that you'd need to
        /// grab a second set. This may also be useful for UI reasons (showing that it
        /// may need more fetching the click short of matching count).
        /// </summary>
        public int ClumpCount { get; set; }

        /// <summary>
        /// User-facing headline/call to action, "Of Interest"
        /// </summary>
        public string Headline { get; set; }
    }


    /// <summary>
    /// Essential Drops are the main input content from a Drops collection.
    /// 
    /// While DropsForYou are the interesting, they're all limited to up to nine tracks,
    /// and are system selected. For truly populor artists that ought to still be enough to paint
    /// a general impressions, and those can again be refreshed weekly or so.
    /// </summary>
    [ByVal]
    public sealed class ArtistDrops
    {
        /// <summary>
        /// Essentials starts empty, but ForYou is left null and must be checked before use.
        /// </summary>
        public ArtistDrops()
        {
            Essentials = new List<DropEssential>();
        }

        /// <summary>
        /// User-nominated tracks. When the fetch fails this stays empty and EssentialsFailed is
        /// set.
        /// </summary>
        public IList<DropEssential> Essentials { get; set; }

        /// <summary>
        /// Null when no system selection came with the response.
        /// </summary>
        public DropsForYou ForYou { get; set; }

        /// <summary>
        /// Whether the last Essential fetch failed. Note: is independent
        /// of UrlsExpire.
        /// </summary>
        public bool EssentialsFailed { get; set; }

        /// <summary>
        /// Time that any returned audio URLs become invalid by.
        /// </summary>
        public DateTime? UrlsExpire { get; set; }
    }

    /// <summary>
    /// Provided upon starting playback of a track from Essentials or For You.
    /// Generally called at the start or restart of playback.
    /// </summary>
    [ByVal]
    public sealed class DropPlaybackStartedRequest
    {
        /// <summary>
        /// The collection the track came from. e.g. PICKS.
        /// 
        /// Analytics purposes only, so whatever was passed with the track. May be null if came from For You.
        /// </summary>
        public string Collection { get; set; }

        /// <summary>
        /// The opaque playback id of the track we actually got. Read from DropEssential or DropGapTrack.
        /// </summary>
        public string MediaTrackId { get; set; }

        /// <summary>
        /// Also to do this for post-"hard"-reject counting, which requests may need to be last (in that context) for the server to see it.
        /// </summary>
        public string ZalsabexTrackId { get; set; }

        /// <summary>
        /// Passed back unchanged from the DropEssential the track came from, for analytics.
        /// </summary>
        public bool CollectionStated { get; set; }
    }

    /// <summary>
    /// Last call to tell Drops that the listener has stopped.
    /// </summary>
    [ByVal]
    public sealed class DropPlaybackEndedRequest
    {
        /// <summary>
        /// Must match the id sent in the start request so the server can pair the two calls.
        /// </summary>
        public string ZalsabexTrackId { get; set; }

        /// <summary>
        /// Last position in playback, so that forward skips can be determined.
        /// The delta per track should be summed, and associated with the initial (continued) impression.
        /// </summary>
        public long AccountingSeconds { get; set; }
    }
}
