using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

namespace Eldelin.Broker.Api
{
    /// <summary>
    ///   Shelf value containing data about lyrics for a track, including lyrics content itself if applicable
    /// </summary>
    [ByVal]
    public sealed class LyricsResult
    {
        /// <summary>
        /// Gets the  track for this lyrics value
        /// </summary>
        public TrackLite Track { get; set; }

        /// <summary>
        /// Gets the lyrics object which may have been sourced from any origin, or may be
        /// a failed attempt to lookup lyrics 
        /// </summary>
        public Lyrics Lyrics { get; set; } 

        /// <summary>
        /// Gets the offset for the longest section of the track lyrics which match the tag data on track. 
        /// </summary>
        public int? StartOfLongestMatch { get; set; }

        /// <summary>
        /// Gets the length of the longest section of the track lyrics which match the tag data.
        /// </summary>
        public int? LengthOfLongestMatch { get; set; }
    }
}
