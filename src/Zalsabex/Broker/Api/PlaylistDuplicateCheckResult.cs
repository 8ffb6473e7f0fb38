using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Holds information about the result of a CheckPlaylistForDuplicates operation.
    /// </summary>
    [ByVal]
    public sealed class PlaylistDuplicateCheckResult
    {
        /// <summary>
        /// Count of total tracks in source.
        /// </summary>
        public int TotalTrackCount { get; set; }

        /// <summary>
        /// Count of duplicate tracks in source and destination.
        /// </summary>
        public int DuplicateTrackCount { get; set; }

        /// <summary>
        /// The source of duplicate tracks found, Destination, Both, or None
        /// </summary>
        public DuplicateSource DuplicateSource { get; set; }
    }
}
