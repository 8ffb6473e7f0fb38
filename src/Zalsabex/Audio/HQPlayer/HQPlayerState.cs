/*
 * Flat snapshot of integer settings, an optional active mode and rate, and a volume; only
 * ActiveMode and ActiveRate may be null.
 */
using Zalsabex.Logging;

namespace Zalsabex.Audio.HQPlayer
{
    public class HQPlayerState
    {
        public int State { get; set; }
        public int Mode { get; set; }
        public int Filter { get; set; }
        public int Shaper { get; set; }
        public int Rate { get; set; }
        public string? ActiveMode { get; set; }
        public int? ActiveRate { get; set; }
        public double Volume { get; set; }
    }
}
