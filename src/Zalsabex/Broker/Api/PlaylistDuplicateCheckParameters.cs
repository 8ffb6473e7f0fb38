using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Used when checking to see if there are any duplicates in a playlist
    /// </summary>
	[ByVal]
    public sealed class PlaylistDuplicateCheckParameters
    {
        /// <summary>
        /// Playlist to check for duplicates.  Playlist cannot be null.
        /// Duplicates will first be checked inside the source playlist and will be reported if found (See 'DuplicateSource' in return).
        /// </summary>
        public Playlist Playlist { get; set; }

        /// <summary>
        /// Collection of media to check for duplicates in destination playlist
        /// </summary>
        public IList<long> MediaIds { get; set; }

        /// <summary>
        /// Collection of performers to check for duplicates in destination playlist
        /// </summary>
        public IList<PerformerBase> Performers { get; set; }

        /// <summary>
        /// Collection of composers to check for duplicates in destination playlist
        /// </summary>
        public IList<PerformerBase> Composers { get; set; }

        /// <summary>
        /// Collection of performances to check for duplicates in destination playlist
        /// </summary>
        public IList<PerformanceBase> Performances { get; set; }

        /// <summary>
        /// Collection of playlists to check for duplicates in destination playlist
        /// </summary>
        public IList<Playlist> Playlists { get; set; }

    }
}
