/*
 * Orders albums and tracks so the preferred copy sorts first: each Compare returns -1 when the
 * first argument is better, 1 when the second is, and 0 on a full tie, so an ascending sort puts
 * the best candidate at index 0. Both album comparers test the same criteria (library membership,
 * IsDuplicate, FLAC format, an estimated bitrate, MQA sample rate and explicit content) and differ
 * only in where the library and IsDuplicate checks fall in that order. The track comparers rank by
 * each track's Album, and the library-last one first puts playable tracks ahead.
 */
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.Storage;

namespace Zalsabex.Broker
{
    /// <summary>
    /// Library albums come first whatever their format, then albums without IsDuplicate set; audio
    /// quality decides only between albums equal on both of those.
    /// </summary>
    internal class AlbumLiteQualityComparer : IComparer<AlbumLite>
    {
        /// <summary>
        /// The comparer keeps no state, so this one shared object serves every caller, including
        /// TrackLiteQualityComparer.
        /// </summary>
        public static AlbumLiteQualityComparer Instance = new AlbumLiteQualityComparer();

        public int Compare(AlbumLite a, AlbumLite b)
        {
            // Scores an album for the bitrate tier: 0 without format info, a fixed 1728000 for any
            // MQA album, else sample rate times bits per sample. For example, 96000 Hz at 24 bits
            // gives 2304000 and beats MQA, while 96000 Hz at 16 bits gives 1536000 and loses to
            // it.
            int getBitrate(AlbumLite alb)
            {
                var inf = alb.AlbumFormat;

                if (inf == null) return 0;

                if (inf.MQASampleRate != null) return 1728000;
                if ((inf.SampleRate != null) && (inf.BitsPerSample != null)) return inf.SampleRate.Value * inf.BitsPerSample.Value;

                // Otherwise, assume 16/44.1
                return 44100 * 16;
            }

            bool IsLocalLibraryAlbum(AlbumLite alb) => alb is LibraryAlbum;
            bool IsUnidentifiedAlbum(AlbumLite alb) => alb.IsDuplicate;
            // A null AlbumFormat counts as not FLAC, so such albums fall behind FLAC ones here and
            // also score 0 in getBitrate.
            bool IsFlacAlbum(AlbumLite alb) => (alb.AlbumFormat != null) && (alb.AlbumFormat.Format == FileFormat.Flac);

            {
                bool aIsLocalLibraryAlbum = IsLocalLibraryAlbum(a), bIsLocalLibraryAlbum = IsLocalLibraryAlbum(b);
                if (aIsLocalLibraryAlbum && !bIsLocalLibraryAlbum) return -1;
                if (bIsLocalLibraryAlbum && !aIsLocalLibraryAlbum) return 1;
            }

            {
                bool aIsUnidentified = IsUnidentifiedAlbum(a), bIsUnidentified = IsUnidentifiedAlbum(b);
                if (!aIsUnidentified && bIsUnidentified) return -1;
                if (!bIsUnidentified && aIsUnidentified) return 1;
            }

            {
                bool aIsFlacAlbum = IsFlacAlbum(a), bIsFlacAlbum = IsFlacAlbum(b);
                if (aIsFlacAlbum && !bIsFlacAlbum) return -1;
                if (bIsFlacAlbum && !aIsFlacAlbum) return 1;
            }

            {
                // A higher score sorts first. Two MQA albums both score 1728000 and tie here,
                // which is why their MQA sample rates are compared next.
                int aBitrate = getBitrate(a), bBitrate = getBitrate(b);
                if (aBitrate > bBitrate) return -1;
                if (aBitrate < bBitrate) return 1;
            }

            var aFormat = a.AlbumFormat;
            var bFormat = b.AlbumFormat;
            // Reached only on a bitrate tie. MQA sample rates are compared only when both albums
            // carry one; otherwise control falls through.
            if ((aFormat != null) && (aFormat.MQASampleRate != null) && (bFormat != null) && (bFormat.MQASampleRate != null))
            {
                if (aFormat.MQASampleRate > bFormat.MQASampleRate) return -1;
                if (bFormat.MQASampleRate > aFormat.MQASampleRate) return 1;
            }

            // The last tiebreak prefers the album with explicit content.
            if (a.ContainsExplicitContent && !b.ContainsExplicitContent) return -1;
            if (b.ContainsExplicitContent && !a.ContainsExplicitContent) return 1;

            return 0;
        }
    }

    internal class TrackLiteQualityComparer : IComparer<TrackLite>
    {
        public static TrackLiteQualityComparer Instance = new TrackLiteQualityComparer();

        /// <summary>
        /// Delegates entirely to the album comparer, so Album must be set on both tracks, since
        /// that comparer dereferences it.
        /// </summary>
        public int Compare(TrackLite at, TrackLite bt)
        {
            return AlbumLiteQualityComparer.Instance.Compare(at.Album, bt.Album);
        }
    }

    /// <summary>
    /// Uses the same criteria as AlbumLiteQualityComparer, but format, bitrate, MQA rate and
    /// explicit content decide first; library membership and IsDuplicate only break ties that
    /// remain after all of those.
    /// </summary>
    internal class AlbumLiteLibraryLastQualityComparer : IComparer<AlbumLite>
    {
        public static AlbumLiteLibraryLastQualityComparer Instance = new AlbumLiteLibraryLastQualityComparer();

        public int Compare(AlbumLite a, AlbumLite b)
        {
            int getBitrate(AlbumLite alb)
            {
                var inf = alb.AlbumFormat;

                if (inf == null) return 0;

                if (inf.MQASampleRate != null) return 1728000;
                if ((inf.SampleRate != null) && (inf.BitsPerSample != null)) return inf.SampleRate.Value * inf.BitsPerSample.Value;

                // Otherwise, assume 16/44.1
                return 44100 * 16;
            }

            bool IsLocalLibraryAlbum(AlbumLite alb) => alb is LibraryAlbum;
            bool IsUnidentifiedAlbum(AlbumLite alb) => alb.IsDuplicate;
            bool IsFlacAlbum(AlbumLite alb) => (alb.AlbumFormat != null) && (alb.AlbumFormat.Format == FileFormat.Flac);

            {
                // Because format comes first here, a FLAC album from any source outranks a
                // non-FLAC library album.
                bool aIsFlacAlbum = IsFlacAlbum(a), bIsFlacAlbum = IsFlacAlbum(b);
                if (aIsFlacAlbum && !bIsFlacAlbum) return -1;
                if (bIsFlacAlbum && !aIsFlacAlbum) return 1;
            }

            {
                int aBitrate = getBitrate(a), bBitrate = getBitrate(b);
                if (aBitrate > bBitrate) return -1;
                if (aBitrate < bBitrate) return 1;
            }

            var aFormat = a.AlbumFormat;
            var bFormat = b.AlbumFormat;
            if ((aFormat != null) && (aFormat.MQASampleRate != null) && (bFormat != null) && (bFormat.MQASampleRate != null))
            {
                if (aFormat.MQASampleRate > bFormat.MQASampleRate) return -1;
                if (bFormat.MQASampleRate > aFormat.MQASampleRate) return 1;
            }

            if (a.ContainsExplicitContent && !b.ContainsExplicitContent) return -1;
            if (b.ContainsExplicitContent && !a.ContainsExplicitContent) return 1;

            // Prioritize local library albums & remote versions of unidentified albums
            {
                bool aIsLocalLibraryAlbum = IsLocalLibraryAlbum(a), bIsLocalLibraryAlbum = IsLocalLibraryAlbum(b);
                if (aIsLocalLibraryAlbum && !bIsLocalLibraryAlbum) return -1;
                if (bIsLocalLibraryAlbum && !aIsLocalLibraryAlbum) return 1;
            }

            {
                bool aIsUnidentified = IsUnidentifiedAlbum(a), bIsUnidentified = IsUnidentifiedAlbum(b);
                if (!aIsUnidentified && bIsUnidentified) return -1;
                if (!bIsUnidentified && aIsUnidentified) return 1;
            }

            return 0;
        }
    }

    internal class TrackLiteLibraryLastQualityComparer : IComparer<TrackLite>
    {
        public static TrackLiteLibraryLastQualityComparer Instance = new TrackLiteLibraryLastQualityComparer();

        public int Compare(TrackLite at, TrackLite bt)
        {
            // Prioritize playable tracks
            if (at.IsPlayable && !bt.IsPlayable) return -1;
            if (bt.IsPlayable && !at.IsPlayable) return 1;

            // Album quality decides only between two playable or two unplayable tracks.
            return AlbumLiteLibraryLastQualityComparer.Instance.Compare(at.Album, bt.Album);
        }
    }
}
