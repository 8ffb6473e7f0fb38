using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Holds information about the result of an InsertIntoMyPlaylist operation.
    /// </summary>
    [ByVal]
    public sealed class PlaylistInsertionResult
    {
        /// <summary>
        /// Count of total final tracks inserted.
        /// </summary>
        public int TotalTrackCount { get; set; } 

        /// <summary>
        /// Count of untranslated track count in the end playlist.
        /// </summary>
        public int UntranslatedTrackCount { get; set; }
    }
}
