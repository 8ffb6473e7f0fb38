using Zalsabex.Broker.Api;
using Zalsabex.KKBox;

using System;

namespace Zalsabex.Broker.KKBox
{
    /// <summary>
    /// Maps between the service's SoundQuality and the application's KKBoxStreamFormat. The two
    /// mappings are inverses; adding a value to either enum requires a case in both.
    /// </summary>
    public static class Extensions
    {
        public static KKBoxStreamFormat ToApi(this SoundQuality kkbox_quality)
        {
            switch (kkbox_quality)
            {
                case SoundQuality.High: return KKBoxStreamFormat.High;
                case SoundQuality.Normal: return KKBoxStreamFormat.Normal;
                case SoundQuality.Low: return KKBoxStreamFormat.Low;
                // The service's Default corresponds to Auto, letting the service choose the
                // quality.
                case SoundQuality.Default: return KKBoxStreamFormat.Auto;
                // Any value outside the four named ones, such as a cast integer, throws rather
                // than picking a fallback quality.
                default: throw new ArgumentException("kkbox_quality");
            }
        }

        public static SoundQuality ToKKBox(this KKBoxStreamFormat kkbox_quality)
        {
            switch (kkbox_quality)
            {
                case KKBoxStreamFormat.High: return SoundQuality.High;
                case KKBoxStreamFormat.Normal: return SoundQuality.Normal;
                case KKBoxStreamFormat.Low: return SoundQuality.Low;
                case KKBoxStreamFormat.Auto: return SoundQuality.Default;
                default: throw new ArgumentException("kkbox_quality");
            }
        }
    }
}
