/*
 * Adds two derived properties to AlbumFormat: whether the format is lossless, and a short display
 * string such as "FLAC 96/24". The display string is joined from three pieces, a format name, a
 * quality part and a channel part. The last two each start with a space, and any piece is left
 * empty when its data is missing.
 */
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
    [Zendazo.Extension(typeof(AlbumFormat))]
    [Zendazo.ExposeProperty("is_mixed", "IsMixed")]
    [Zendazo.ExposeProperty("format", "Format")]
    [Zendazo.ExposeProperty("sample_rate", "SampleRate")]
    [Zendazo.ExposeProperty("bits_per_sample", "BitsPerSample")]
    [Zendazo.ExposeProperty("mqa_sample_rate", "MQASampleRate")]
    [Zendazo.ExposeProperty("channels", "Channels")]
    public static class brooexposure_BROKERAlbumFormat
    {
        public static bool property_get_is_lossless(AlbumFormat format)
        {
            // A null format counts as lossy. Otherwise only AAC, MP3 and OGG are lossy, and every
            // other value is treated as lossless.
            if (format.Format == null)
                return false;

            switch (format.Format.Value)
            {
                case FileFormat.AAC:
                case FileFormat.MP3:
                case FileFormat.OGG:
                    return false;
                default:
                    return true;
            }
        }

        public static string property_get_compact_string(AlbumFormat format)
        {
            // When the playlist improver is supported, the broker's own FormatString is returned
            // and none of the formatting below applies.
            if (RootBase.Instance.Broker.Library.Playlists.SupportsPlaylistImprover)
            {
                return format.FormatString;
            }
            // A mixed album gets a fixed label only when it is not streaming; a streaming mixed
            // album falls through to the checks below.
            if (format.IsMixed && !format.IsStreaming)
            {
                return "Mixed Formats";
            }
            if (format.MQASampleRate != null)
            {
                return $"MQA {format.MQASampleRate / 1000}kHz";
            }
            string sFormat = string.Empty;
            string sQuality = string.Empty;
            string sChannels = string.Empty;
            bool isLossy = false;
            // A null or unlisted format leaves the name empty and isLossy false, so it takes the
            // sample-rate path.
            if (format.Format != null)
            {
                switch (format.Format.Value)
                {
                    case FileFormat.MP3:
                        sFormat = "MP3";
                        isLossy = true;
                        break;
                    case FileFormat.AAC:
                        sFormat = "AAC";
                        isLossy = true;
                        break;
                    case FileFormat.OGG:
                        sFormat = "OGG";
                        isLossy = true;
                        break;
                    case FileFormat.Flac:
                        sFormat = "FLAC";
                        break;
                    case FileFormat.Alac:
                        sFormat = "ALAC";
                        break;
                    case FileFormat.WAV:
                        sFormat = "WAV";
                        break;
                    case FileFormat.DSF:
                        sFormat = "DSF";
                        break;
                    case FileFormat.DFF:
                        sFormat = "DFF";
                        break;
                    case FileFormat.AIFF:
                        sFormat = "AIFF";
                        break;
                }
            }
            if (isLossy)
            {
                // Lossy formats show only the bit rate, e.g. MP3 at 320 gives "MP3 ~320kbps".
                if (format.LossyBitRate != null)
                {
                    sQuality = " ~" + format.LossyBitRate + "kbps";
                }
            }
            else
            {
                if (format.SampleRate != null && format.BitsPerSample != null)
                {
                    // One bit per sample marks DSD, shown as a multiple of 44100: 2822400 gives "
                    // DSD64". Other depths show kHz and bits, so 96000 and 24 give " 96/24".
                    if (format.BitsPerSample == 1)
                    {
                        sQuality = " DSD" + (format.SampleRate / (44100));
                    }
                    else
                    {
                        sQuality = " " + (format.SampleRate / 1000) + "/" + format.BitsPerSample;
                    }
                }
            }
            // Stereo adds nothing. More than two channels adds the layout if known, else the
            // count, such as " 6ch".
            if (format.Channels == 1)
            {
                sChannels = " MONO";
            }
            else if (format.Channels > 2)
            {
                sChannels = " " + ((format.ChannelLayout != null)
                                        ? format.ChannelLayout
                                        : format.Channels + "ch");
            }
            return sFormat + sQuality + sChannels;
        }
    }
}
