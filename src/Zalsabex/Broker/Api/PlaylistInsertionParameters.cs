using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Used when filling a playlist
    /// </summary>
    [ByVal]
    public sealed class PlaylistInsertionParameters
    {
        /// <summary>
        /// When true will skip dups and report number of items not added back to caller.
        /// If this is true when a performer is specified only the performer is expanded out and duplicates
        /// against Playlist.CloudIds are checked before adding.  These are the tracks/albums already in the Library
        /// not the contents of the playlist themselves.
        /// 
        /// If true a playlist may be passed in that will be examined for duplicates.  These could be
        /// within the playlist or when added to the existing contents of the target playlist.
        /// </summary>
        public bool ExcludeDuplicates { get; set; }

        /// <summary>
        /// Collection of media to insert into the playlist
        /// </summary>
        public IList<long> MediaIds { get; set; }

        /// <summary>
        /// Collection of performers to insert into the playlist
        /// </summary>
        public IList<PerformerBase> Performers { get; set; }

        /// <summary>
        /// Collection of composers to insert into the playlist
        /// </summary>
        public IList<PerformerBase> Composers { get; set; }

        /// <summary>
        /// Collection of performances to insert into the playlist
        /// </summary>
        public IList<PerformanceBase> Performances { get; set; }

        /// <summary>
        /// Collection of playlists to insert into the playlist
        /// </summary>
        public IList<Playlist> Playlists { get; set; }

        /// <summary>
        /// Profile the playlist insertion should be done for
        /// </summary>
        public Profile Profile { get; set; }
    }
}
