/*
 * Stream messages carry a nanosecond position, and Clone lets forwarders shift it without changing
 * the original.
 */
namespace Zalsabex.Audio {
    public abstract class AudioStreamMessage
    {
        protected AudioStreamMessage(long position_ns)
        {
            PositionNs = position_ns;
        }

        public long PositionNs { get; set; }

        public abstract AudioStreamMessage Clone();
    }
}
