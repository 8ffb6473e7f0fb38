/*
 * Plain data holder for one player status report, with public fields and no logic of its own.
 */
namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// STAT frame from a Squeezebox player.
    /// </summary>
    public class SqueezeboxStat
    {
        public string EventCode;
        public int CrLfCount;
        public char MasInitialized;
        public int MasMode;
        public int BufferSize;
        public int BufferFullness;
        /// <summary>
        /// Declared long rather than int, so byte counts above int.MaxValue still fit.
        /// </summary>
        public long BytesRecieved;
        public int WirelessSignal;
        public uint Jiffies;
        public bool HasExtendedFields;
        public int OutputBufferSize;
        public int OutputBufferFullness;
        public int ElapsedSeconds;
        public int Voltage;
        public uint ElapsedMilliseconds;
        /// <summary>
        /// Declared uint, the same width as SqueezeboxClock tick values.
        /// </summary>
        public uint ServerTimestamp;
        public int ErrorCode;
    }
}
