using System;
using Zalsabex.Logging;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// When a session sends its RTP sync packets on the control channel: a first sync (0x90)
    /// before the first audio packet after RECORD or SetFirstSync, then one sync (0x80) a second
    /// after each audio packet, whose NTP time counts the frames sent since the first sync.
    /// </summary>
    internal sealed class SyncSchedule
    {
        readonly int _buffer_length;
        readonly int _frames_per_packet;
        readonly Logger _log;

        bool _first_sync;
        DateTime? _last_sync_packet;
        DateTime _first_sync_time;
        long _frames_since_first_sync;

        public SyncSchedule(int bufferLength, int framesPerPacket, Logger log)
        {
            _buffer_length = bufferLength;
            _frames_per_packet = framesPerPacket;
            _log = log;
            Restart();
        }

        /// <summary>A new session: the next packet carries the first sync.</summary>
        public void Restart()
        {
            _first_sync = true;
            _last_sync_packet = null;
        }

        /// <summary>The next packet carries a first sync (a new track).</summary>
        public void FirstSyncNext()
        {
            _first_sync = true;
        }

        /// <summary>The first sync packet, when one is due before the packet at rtptime.</summary>
        public byte[] BeforePacket(uint rtptime, DateTime now)
        {
            if (!_first_sync || !Due(now))
                return null;

            uint time_minus_latency = rtptime - (uint)_buffer_length;
            _first_sync_time = now;
            // Elapsed frames are counted from here.
            _frames_since_first_sync = 0;
            var packet = Packet(0x90, time_minus_latency, _first_sync_time, rtptime);
            _log.WriteTrace("Sending first sync packet rtptime={0} synctime={1}", time_minus_latency, rtptime);
            _last_sync_packet = now;
            _first_sync = false;
            return packet;
        }

        /// <summary>
        /// Counts the packet at rtptime as sent, and returns a sync packet when one is due after it.
        /// </summary>
        public byte[] AfterPacket(uint rtptime, DateTime now)
        {
            _frames_since_first_sync += _frames_per_packet;
            if (_first_sync || !Due(now))
                return null;

            uint time_last_latency = rtptime - (uint)_buffer_length - (uint)_frames_per_packet;
            // The NTP time follows the frames sent, not the wall clock.
            var ntp = _first_sync_time + TimeSpan.FromSeconds((double)_frames_since_first_sync / 44100.0);
            _last_sync_packet = now;
            return Packet(0x80, time_last_latency, ntp, rtptime);
        }

        bool Due(DateTime now) => _last_sync_packet == null || (now - _last_sync_packet.Value).TotalSeconds > 1.0;

        static byte[] Packet(byte first, uint rtptime, DateTime ntp, uint next_rtptime)
        {
            var packet = new byte[20];
            packet[0] = first;
            packet[1] = 0xd4;
            packet[2] = 0;
            packet[3] = 7;
            AirPlayCrypto.WriteUInt32BE(packet, 4, rtptime);
            AirPlayCrypto.WriteNTPTime(packet, 8, ntp);
            AirPlayCrypto.WriteUInt32BE(packet, 16, next_rtptime);
            return packet;
        }
    }
}
