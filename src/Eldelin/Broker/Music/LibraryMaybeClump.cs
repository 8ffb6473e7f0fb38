/*
 * Declares version numbers for clumping and track computation, a counter, and a cache from a
 * performer-plus-readers key to a Sooid. It also defines the placeholder names for unknown albums,
 * unknown performers and compilations. The key struct compares its performer by id and its reader
 * list element by element, so two keys built from separate but equal lists find the same cache
 * entry.
 */
using Base;
using System;
using System.Collections.Generic;
using Zalsabex.Media;
using Metadata.Messages;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        public const int ClumpingVersion = 77;
        private int _clump_count = 0;

        /// <summary>
        /// Cache entries are found through ClumpingPerformerKey equality, meaning performer id plus
        /// an element-wise match of the reader list.
        /// </summary>
        private readonly Dictionary<ClumpingPerformerKey, Sooid> _clumping_performer_cache
            = new Dictionary<ClumpingPerformerKey, Sooid>();

        private struct ClumpingPerformerKey : IEquatable<ClumpingPerformerKey>
        {
            public readonly IReadOnlyList<LibraryPerformer> Readers;
            public readonly LibraryPerformer Performer;
            public ClumpingPerformerKey(IReadOnlyList<LibraryPerformer> readers, LibraryPerformer performer)
            {
                Readers = readers;
                Performer = performer;
            }
            /// <summary>
            /// Separate list instances with the same readers in the same order compare equal.
            /// Readers in a different order do not.
            /// </summary>
            public bool Equals(ClumpingPerformerKey other) =>
                Performer.PerformerId == other.Performer.PerformerId &&
                SequenceEqualityComparer<LibraryPerformer>.Default.Equals(Readers, other.Readers);
            public override bool Equals(object obj) => obj is ClumpingPerformerKey && Equals((ClumpingPerformerKey)obj);
            /// <summary>
            /// Hashes the same two inputs that Equals compares, so keys that are equal also produce
            /// equal hashes.
            /// </summary>
            public override int GetHashCode() =>
                System.HashCode.Combine(Performer.PerformerId, SequenceEqualityComparer<LibraryPerformer>.Default.GetHashCode(Readers));
        }

        private const string UnknownAlbumString = "Unknown Album";
        private const string UnknownPerformerString = "Unknown Artist";
        private const string VariousArtistsString = "Various Artists";

        public const int TrackComputeVersion = 35;
    }
}
