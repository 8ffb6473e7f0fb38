/*
 * Adds derived values to an album's audio format description: whether the format is lossless, and
 * a short display string built from the raw format fields.
 */
namespace Zalsabex.Client.Models
{
    using Broker.Api;
    using Zendazo;

    [Extension(typeof(AlbumFormat))]
    [ExposeProperty("is_mixed", "IsMixed")]
    [ExposeProperty("format", "Format")]
    [ExposeProperty("sample_rate", "SampleRate")]
    [ExposeProperty("bits_per_sample", "BitsPerSample")]
    [ExposeProperty("mqa_sample_rate", "MQASampleRate")]
    [ExposeProperty("channels", "Channels")]
    public static class brooexposure_BROKERAlbumFormat
    {
        public static bool property_get_is_lossless(AlbumFormat format)
        {
            if (!format.Format.HasValue) return false;
            // A missing format counts as lossy. Mp3, Aac, Ogg and Unknown are lossy, and every
            // other FileFormat value, including any added later, is reported as lossless.
            switch (format.Format.Value)
            {
                case FileFormat.Mp3:
                case FileFormat.Aac:
                case FileFormat.Ogg:
                case FileFormat.Unknown:
                    return false;
                default:
                    return true;
            }
        }

        public static string property_get_compact_string(AlbumFormat format)
        {
            // The format enum is passed by name (its ToString), or null when no format is set.
            return AlbumFormatText.Compact(format.IsMixed, format.IsStreaming, format.MQASampleRate, format.Format.HasValue ? format.Format.Value.ToString() : null, format.SampleRate, format.BitsPerSample, format.Channels, format.ChannelLayout, format.LossyBitRate);
        }
    }
}
