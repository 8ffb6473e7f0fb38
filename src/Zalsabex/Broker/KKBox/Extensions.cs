/*
 * Converts between the service's SoundQuality and the broker API's KKBoxStreamFormat in both
 * directions: LOSSLESS pairs with 24-bit FLAC, CD with 16-bit FLAC, HIGH with 320 AAC, and NONE
 * with NONE. Because the two switches are exact inverses, converting a value and then converting
 * it back returns the original.
 */
using Zalsabex.Broker.Api;
using Zalsabex.KKBox;

using System;

namespace Zalsabex.Broker.KKBox
{
    public static class Extensions
    {
        public static KKBoxStreamFormat ToApi(this SoundQuality kkbox_quality)
        {
            switch (kkbox_quality)
            {
                case SoundQuality.LOSSLESS: return KKBoxStreamFormat.FLAC_24_PLAIN;
                case SoundQuality.CD: return KKBoxStreamFormat.FLAC_16_PLAIN;
                case SoundQuality.HIGH: return KKBoxStreamFormat.AAC_320_PLAIN;
                // The service's NONE corresponds to NONE, the default format.
                case SoundQuality.NONE: return KKBoxStreamFormat.NONE;
                // Any value outside these four cases throws, instead of falling back to a default
                // format.
                default: throw new ArgumentException("kkbox_quality");
            }
        }

        public static SoundQuality ToKKBox(this KKBoxStreamFormat kkbox_quality)
        {
            switch (kkbox_quality)
            {
                case KKBoxStreamFormat.FLAC_24_PLAIN: return SoundQuality.LOSSLESS;
                case KKBoxStreamFormat.FLAC_16_PLAIN: return SoundQuality.CD;
                case KKBoxStreamFormat.AAC_320_PLAIN: return SoundQuality.HIGH;
                case KKBoxStreamFormat.NONE: return SoundQuality.NONE;
                // Unmapped formats are rejected here too, which keeps both directions symmetric.
                default: throw new ArgumentException("kkbox_quality");
            }
        }
    }
}
