/*
 * Preset bs2b levels, each packing two values into one uint: the first is shifted left 16 bits.
 */
namespace Zalsabex.Audio {
    public sealed class BS2BStreamLevels
    {
        public static readonly uint Default = (45 << 16) + 700;
        public static readonly uint CMoy = (60 << 16) + 700;
        public static readonly uint JMeier = (95 << 16) + 650;
    }
}
