/*
 * Orders album summaries best quality first, so an ascending sort puts the preferred album at
 * index zero. Each key is checked in turn, and the first one that differs decides: FLAC format,
 * then MQA sample rate, sample rate, bits per sample, and finally explicit content.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Metadata
{

    class MetadataAlbumLiteQualityComparer : IComparer<MetadataAlbumLite>
    {
        /// <summary>
        /// The comparer keeps no state, so this one instance can be passed to sorts.
        /// </summary>
        public static MetadataAlbumLiteQualityComparer Instance = new MetadataAlbumLiteQualityComparer();

        public int Compare(MetadataAlbumLite a, MetadataAlbumLite b)
        {
            // Only the Flac format matches here; a null AlbumFormat counts as not FLAC.
            bool albumAIsFlacOrHigherQuality = a.AlbumFormat != null && a.AlbumFormat.Format == FileFormat.Flac;
            bool albumBIsFlacOrHigherQuality = b.AlbumFormat != null && b.AlbumFormat.Format == FileFormat.Flac;
            if (albumAIsFlacOrHigherQuality && !albumBIsFlacOrHigherQuality)
                return -1;
            else if (albumBIsFlacOrHigherQuality && !albumAIsFlacOrHigherQuality)
                return 1;

            // A missing format or MQA rate counts as 0, so any album with an MQA rate sorts ahead
            // of one without.
            int albumAHiResSampleRate = a.AlbumFormat != null ? a.AlbumFormat.MQASampleRate ?? 0 : 0;
            int albumBHiResSampleRate = b.AlbumFormat != null ? b.AlbumFormat.MQASampleRate ?? 0 : 0;
            if (albumAHiResSampleRate > albumBHiResSampleRate)
                return -1;
            else if (albumAHiResSampleRate < albumBHiResSampleRate)
                return 1;

            int albumASampleRate = a.AlbumFormat != null ? a.AlbumFormat.SampleRate ?? 0 : 0;
            int albumBSampleRate = b.AlbumFormat != null ? b.AlbumFormat.SampleRate ?? 0 : 0;
            // For example, 96000 against 44100 returns -1, placing a first.
            if (albumASampleRate > albumBSampleRate)
                return -1;
            else if (albumASampleRate < albumBSampleRate)
                return 1;

            int albumABitsPerSample = a.AlbumFormat != null ? a.AlbumFormat.BitsPerSample ?? 0 : 0;
            int albumBBitsPerSample = b.AlbumFormat != null ? b.AlbumFormat.BitsPerSample ?? 0 : 0;
            if (albumABitsPerSample > albumBBitsPerSample)
                return -1;
            else if (albumABitsPerSample < albumBBitsPerSample)
                return 1;

            // When every quality key ties, the explicit version is preferred.
            if (a.ContainsExplicitContent && !b.ContainsExplicitContent)
                return -1;
            else if (b.ContainsExplicitContent && !a.ContainsExplicitContent)
                return 1;

            // All keys tie, so the relative order is left to the sort.
            return 0;
        }
    }
}
