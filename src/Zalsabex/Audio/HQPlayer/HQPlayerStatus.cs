/*
 * Transport status record with a transport state, a track number, two minute-and-second pairs,
 * clip and output-delay integers, and a double position, without any behaviour.
 */
using Zalsabex.Logging;

namespace Zalsabex.Audio.HQPlayer
{
    public class HQPlayerStatus
    {
        public HQPlayerTransportState State { get; set; }
        public int Track { get; set; }
        public int Min { get; set; }
        public int Sec { get; set; }
        public int Clips { get; set; }
        public int BeginMin { get; set; }
        public int BeginSec { get; set; }
        public int OutputDelay { get; set; }
        public double Position { get; set; }
    }
}
