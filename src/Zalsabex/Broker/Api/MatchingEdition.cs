using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// A single release from a remote database, with metadata sufficient for the broker to suggest to a user
    /// </summary>
    [ByVal]
    public sealed class MatchingEdition
    {
        /// <summary>
        /// Null when the remote release has no edition id.
        /// </summary>
        public Int64? AlbumEditionId { get; set; }

        public AlbumLite Album { get; set; }

        public IList<TrackLite> Tracks { get; set; }

        public IList<PerformerLite> Performers { get; set; }

        /// <summary>
        /// A larger value means a closer match; callers compare values within one result set.
        /// </summary>
        public int Confidence { get; set; }

        public NullDate ReleaseDate { get; set; }

        /// <summary>
        /// Null when the release medium is unknown.
        /// </summary>
        public ReleaseMediaFormat? ReleaseMediaFormat { get; set; }

        public String ReleaseTitle { get; set; }

        public IList<String> ReleaseLabels { get; set; }
    }
}
