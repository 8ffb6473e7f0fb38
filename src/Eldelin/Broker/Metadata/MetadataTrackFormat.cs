/*
 * Decides whether a file format is lossless and builds a one-line format description for the
 * broker's album format wrapper and for the service's track format record. The two ToFormatString
 * overloads take the same steps. The album one works with the parsed FileFormat enum, and the
 * track one works with the raw format string, so each calls the matching IsLossless overload.
 */
using System;

using Eldelin.Broker.Api;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Eldelin.Broker.Metadata
{
    public static class MetadataTrackFormat
    {
        public static bool IsLossless(FileFormat? fileformat)
        {
            // A null value matches no case and counts as not lossless.
            switch (fileformat)
            {
                case FileFormat.Dsf:
                case FileFormat.Dff:
                case FileFormat.Flac:
                case FileFormat.Wav:
                case FileFormat.Aiff:
                case FileFormat.Alac:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsLossless(string fileformat)
        {
            // The comparison ignores case, so "FLAC" and "flac" both return true. A null string
            // throws here because ToLowerInvariant is called on it.
            switch (fileformat.ToLowerInvariant())
            {
                case "dsf":
                case "dff":
                case "flac":
                case "wav":
                case "aiff":
                case "alac":
                    return true;
                default:
                    return false;
            }
        }

        public static string ToFormatString(this MetadataAlbumFormat af)
        {
            if (af == null)
                return null;

            // The MQA part is added only when an original MQA rate is present. The bit depth is
            // added only for lossless formats, so a lossy format shows just its name and rate.
            var mqa = af.MQASampleRate != null ? ", MQA " + Eldelin.Broker.Music.TinyFileFormat.SampleRateToString(af.MQASampleRate) : "";
            var bits = IsLossless(af.Format) ? $" {af.BitsPerSample}bit" : "";

            // A null Format prints as an empty name, because ToString on an empty nullable returns
            // an empty string.
            return $"{af.Format.ToString().ToUpperInvariant()} {Eldelin.Broker.Music.TinyFileFormat.SampleRateToString(af.SampleRate)}{bits}{mqa}";
        }

        public static string ToFormatString(this TrackFormat tf)
        {
            if (tf == null)
                return null;

            var mqa = tf.mqaOriginalSampleRate != null ? ", MQA " + Eldelin.Broker.Music.TinyFileFormat.SampleRateToString(tf.mqaOriginalSampleRate) : "";
            // The string overload of IsLossless is used, so a null format throws before any text
            // is built.
            var bits = IsLossless(tf.format) ? $" {tf.bitsPerSample}bit" : "";

            return $"{tf.format.ToUpperInvariant()} {Eldelin.Broker.Music.TinyFileFormat.SampleRateToString(tf.sampleRate)}{bits}{mqa}";
        }
    }
}
