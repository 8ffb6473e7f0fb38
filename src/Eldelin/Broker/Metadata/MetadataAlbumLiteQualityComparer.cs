/*
 * Orders album entries best quality first: a negative result means a ranks ahead of b. Keys are
 * checked in turn (MQA format, MQA sample rate, sample rate, bits per sample, explicit content),
 * and the first difference decides.
 */
using System.Collections.Generic;

namespace Eldelin.Broker.Metadata
{
    internal class MetadataAlbumLiteQualityComparer : IComparer<MetadataAlbumLite>
    {
        /// <summary>
        /// Holds no state, so this one shared instance can be passed wherever a comparer is needed.
        /// </summary>
        public static MetadataAlbumLiteQualityComparer Instance = new MetadataAlbumLiteQualityComparer();

        public int Compare(MetadataAlbumLite a, MetadataAlbumLite b)
        {
            // A null AlbumFormat counts as non-MQA here and as zero for every numeric key below.
            bool aIsMQA = a.AlbumFormat !=null && a.AlbumFormat.Format == Api.FileFormat.MQA;
            bool bIsMQA = b.AlbumFormat != null && b.AlbumFormat.Format == Api.FileFormat.MQA;

            if ( aIsMQA!=bIsMQA )
                return (aIsMQA) ? -1 : 1;

            int aSample = a.AlbumFormat?.MQASampleRate ?? 0;
            int bSample = b.AlbumFormat?.MQASampleRate ?? 0;

            // Higher values win, e.g. 192000 against 96000 returns -1, putting a first.
            if (aSample!=bSample)
                return (aSample>bSample) ? -1 : 1;

            aSample = a.AlbumFormat?.SampleRate ?? 0;
            bSample = b.AlbumFormat?.SampleRate ?? 0;

            if (aSample != bSample)
                return (aSample >bSample) ? -1 : 1;

            aSample = a.AlbumFormat?.BitsPerSample ?? 0;
            bSample = b.AlbumFormat?.BitsPerSample ?? 0;

            if (aSample != bSample)
                return (aSample >bSample) ? -1 : 1;

            // Explicit content is only the last tie-break, and 0 results when both flags match.
            if (a.ContainsExplicitContent && !b.ContainsExplicitContent)
                return -1;

            if (b.ContainsExplicitContent && !a.ContainsExplicitContent )
                return 1;

            return 0;
        }
    }
}
