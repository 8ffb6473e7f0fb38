/*
 * Builds a short label for an album's audio format. It tries mixed formats first, then MQA, then
 * codec-specific rate text, then the channel count, and returns null when nothing is left to show.
 * A mixed but streaming album skips the first check.
 */
namespace Zalsabex.Broker.Api
{
    public static class AlbumFormatText
    {
        public static string Compact(bool isMixed, bool isStreaming,
                                      int? mqaSampleRate, string codec, int? sampleRate, int? bitsPerSample, int? channels, string channelLayout, int? lossyBitRate)
        {
            if (isMixed && !isStreaming)
            {
                return "Mixed Formats";
            }

            if (mqaSampleRate.HasValue)
            {
                // Integer division truncates, so 192000 gives "MQA 192kHz" and 44100 gives "MQA
                // 44kHz", even when codec is null.
                return $"MQA {mqaSampleRate.Value / 1000}kHz";
            }

            if (codec == null)
            {
                return null;
            }

            var codecName = codec.ToUpperInvariant();
            var rate = "";

            switch (codecName)
            {
                case "MP3":
                case "AAC":
                case "OGG":
                case "WMA":
                    if (lossyBitRate.HasValue)
                    {
                        rate = $" ~{lossyBitRate}kbps";
                    }
                    break;
                case "WAV":
                case "DSF":
                case "DFF":
                case "FLAC":
                case "ALAC":
                case "AIFF":
                    rate = LosslessRate(sampleRate, bitsPerSample);
                    break;
                // An unrecognized codec drops its name but keeps the rate, so "xyz" at 44100 Hz
                // and 16 bits yields " 44/16", which is trimmed later to "44/16".
                default:
                    codecName = "";
                    rate = LosslessRate(sampleRate, bitsPerSample);
                    break;
            }

            // One channel adds " MONO". More than two adds the layout or, when that is null, a
            // count such as " 6ch". Two or null channels add nothing, since null > 2 is false.
            var channelspan = channels == 1 ? " MONO" : channels > 2 ? " " + (channelLayout ?? $"{channels}ch") : "";
            var ret = (codecName + rate + channelspan).TrimStart();
            return ret.Length > 0 ? ret : null;
        }

        private static string LosslessRate(int? sampleRate, int? bitsPerSample)
        {
            if (sampleRate.HasValue && bitsPerSample.HasValue)
            {
                // Bit depth 1 is shown as a multiple of 44100 Hz: 2822400 Hz gives " DSD64".
                // Otherwise 96000 Hz at 24 bits gives " 96/24".
                if (bitsPerSample.Value == 1)
                    return $" DSD{sampleRate.Value / 44100}";
                return $" {sampleRate.Value / 1000}/{bitsPerSample.Value}";
            }
            return "";
        }
    }
}
