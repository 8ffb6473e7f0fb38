/*
 * Keeps recently sent packets keyed by sequence number so that range resend requests can be
 * answered from memory. Add, TryGet, Count and Clear all go through one lock, and Add evicts by
 * insertion order once more than the capacity is queued. Answer parses a request, resends every
 * packet still held through the caller's send callback, and keeps a running count of packets it
 * could not find. A failure-streak tracker decides when that count is logged as a warning and when
 * full answers are logged again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.Logging;

namespace Zalsabex.Audio.AirPlay
{
    sealed class RetransmitBuffer
    {
        /// <summary>
        /// Capacity bounds queued insertions, not distinct packets; the default keeps 4000.
        /// </summary>
        public RetransmitBuffer(int capacity = 4000)
        {
            _capacity = capacity;
        }

        public void Add(int seq, byte[] packet)
        {
            lock (_lock)
            {
                _packets[seq] = packet;
                _seqs.Enqueue(seq);
                // The queue only ever exceeds capacity by one here, so a single dequeue drops the
                // oldest inserted sequence and its packet.
                if (_seqs.Count > _capacity)
                    _packets.Remove(_seqs.Dequeue());
            }
        }

        public byte[] TryGet(int seq)
        {
            lock (_lock)
            {
                _packets.TryGetValue(seq, out var packet);
                return packet;
            }
        }

        public int Count { get { lock (_lock) return _packets.Count; } }

        /// <summary>
        /// answers an rtcp range resend request by resending the packets we still have.
        /// packets we don't have anymore are left unanswered.
        /// </summary>
        public void Answer(byte[] request, int length, Action<byte[]> send, Logger log)
        {
            // The length check guards the reads of bytes 4 to 7, and any request whose second byte
            // is not 0xD5 is ignored without logging.
            if (length < 8 || request[1] != 0xD5)
                return;

            // Bytes 4–5 are the first sequence and bytes 6–7 the count, both big-endian: 00 10 00
            // 03 asks for 16, 17 and 18.
            var seq = (ushort)((request[4] << 8) | request[5]);
            var count = (request[6] << 8) | request[7];
            log.WriteTrace("receiver lost {0} packets from seq {1}", count, seq);
            var missed = 0;
            for (var i = 0; i < count; i++)
            {
                // The ushort cast wraps the range, so first sequence 65535 with count 2 looks up
                // 65535 and then 0.
                var packet = TryGet((ushort)(seq + i));
                if (packet != null)
                    send(packet);
                else
                    missed++;
            }
            if (missed > 0)
            {
                // Kept with Interlocked because Answer runs outside _lock; the total is reported
                // and reset to zero by the info line once a later request is answered in full.
                Interlocked.Add(ref _missed, missed);
                if (_misses.Failed())
                    log.WriteWarning("{0} of {1} packets from seq {2} not found for retransmit; later misses are counted",
                        missed, count, seq);
            }
            else if (count > 0 && _misses.Succeeded())
            {
                log.WriteInfo("retransmit requests are answered in full again, after {0} packets not found",
                    Interlocked.Exchange(ref _missed, 0));
            }
        }

        public void Clear() { lock (_lock) { _packets.Clear(); _seqs.Clear(); } }

        readonly object _lock = new();
        readonly int _capacity;
        readonly Dictionary<int, byte[]> _packets = new();
        readonly Queue<int> _seqs = new();
        readonly FailureStreak _misses = new();
        int _missed;
    }
}
