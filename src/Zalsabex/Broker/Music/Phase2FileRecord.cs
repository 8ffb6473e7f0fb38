using System;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// One track: its file and audio signatures, its format and the album fields read from its metadata. Optional values
    /// are nullable rather than zero filled.
    /// </summary>
    internal sealed class Phase2FileRecord
    {
        public byte[] FileSignature;
        public long FileBytes;
        public byte[] AudioSignature;
        /// <summary>
        /// A null here means the value is unknown, not zero.
        /// </summary>
        public long? SignatureRegionBytes;
        public byte[] PcmMd5;
        public string Format;
        public int? SampleRate;
        public int? BitsPerSample;
        public int? Channels;
        public int? DurationMs;
        public int? SignatureAlgorithmVersion;
        /// <summary>
        /// The core's album id, when the track has one. Nullable rather than zero or empty, so null is a genuine
        /// "no evidence" that can be told apart from any real id.
        /// </summary>
        public string ZalsabexAlbumId;
        /// <summary>The disc number from the track's metadata, when present.</summary>
        public int? DiscNumber;
        /// <summary>The track number from the track's metadata, when present.</summary>
        public int? TrackNumber;
        /// <summary>The album's track count from the track's metadata, when present.</summary>
        public int? AlbumTrackCount;
    }

    /// <summary>
    /// One track's album fields. <see cref="Phase2AlbumFields.None"/> when no metadata is available.
    /// </summary>
    internal readonly struct Phase2AlbumFields
    {
        public string ZalsabexAlbumId { get; }
        public int? DiscNumber { get; }
        public int? TrackNumber { get; }
        public int? AlbumTrackCount { get; }

        public Phase2AlbumFields(string zalsabex_album_id, int? disc_number, int? track_number, int? album_track_count)
        {
            ZalsabexAlbumId = zalsabex_album_id;
            DiscNumber = disc_number;
            TrackNumber = track_number;
            AlbumTrackCount = album_track_count;
        }

        /// <summary>
        /// Every field is null, so a track with no metadata reports no album evidence rather than
        /// zeros.
        /// </summary>
        public static readonly Phase2AlbumFields None = new Phase2AlbumFields(null, null, null, null);
    }
}
