/*
 * Keeps a byte ring of outgoing frames so that a reconnecting peer can be sent everything from a
 * given sequence number onward. Each record is a flex-int length prefix followed by the frame
 * bytes, and records are numbered by consecutive sequence numbers. Write appends a record and
 * calls Reserve to evict the oldest records when space runs out. ResumeFrom walks the records from
 * the oldest and yields copies. _oldptr and _oldseq mark the oldest record, _ptr and _newseq the
 * newest, and _fill counts the bytes held between them.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Logging;
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Remoting
{
    class EfficientHistoryBuffer : IHistoryBuffer
    {
        private readonly Logger Log = new Logger("remoting/remotingprotocolv2/historybuffer", "remotingdebug", Bits.Gate(new[] { "zalsabex.broker.remoting_debug" }));
        public EfficientHistoryBuffer(RemotingBaseProtocolV2 protocol) { _protocol = protocol; }
        readonly RemotingBaseProtocolV2 _protocol;

        /// <summary>
        /// Scratch space for one flex-int prefix; both five-byte buffers rely on a prefix never
        /// exceeding five bytes.
        /// </summary>
        private byte[] _writeWork = new byte[5];
        private byte[] _reserveWork = new byte[5];
        private int _oldptr;
        private long _oldseq;
        /// <summary>
        /// Last sequence number written while the protocol had a socket; Reserve will not evict
        /// past it.
        /// </summary>
        private long _lastconnectedseq;
        private int _ptr;

        private byte[] _ring = new byte[16 * 1024 * 1024];
        private long _newseq = -1;
        private int _fill;

        /// <summary>
        /// Evicts whole records from the oldest end until len bytes fit. A prefix may wrap past the
        /// ring's end, so its five bytes are first gathered into _reserveWork and then decoded.
        /// </summary>
        private bool Reserve(int len)
        {
            while (len > (_ring.Length - _fill))
            {
                // Once the oldest record is the last one written while connected, eviction stops.
                // The connection is broken hard and false is returned, so the caller's record is
                // not written.
                if (_oldseq == _lastconnectedseq)
                {
                    Log.WriteTrace("crossed the max history buffer size while disconnected. It's now impossible for anyone to resume, so killing the logical connection");
                    _protocol.BreakConnection();
                    return false;
                }

                int reserveoff = 0;
                for (var i = 0; i < 5; i++)
                    _reserveWork[i] = _ring[(_oldptr + i) % _ring.Length];
                int flexsize = RemotingUtils.ReadFlexInt(_reserveWork, ref reserveoff);

                _oldptr = (_oldptr + reserveoff + flexsize) % _ring.Length;
                _oldseq++;
                _fill -= reserveoff + flexsize;
            }
            return true;
        }

        private bool Write(byte[] buf, int len)
        {
            if (!Reserve(len))
                return false;

            for (var i = 0; i < len; i++)
                _ring[(_ptr + i) % _ring.Length] = buf[i];

            _fill += len;
            _ptr = (_ptr + len) % _ring.Length;
            return true;
        }

        /// <summary>
        /// Sequence numbers must follow on without gaps from -1, so the first write is 0. The
        /// prefix and the body are reserved and written separately; if either fails, _newseq and
        /// _lastconnectedseq stay unchanged.
        /// </summary>
        public void Write(long seq, byte[] data, int len)
        {
            if (seq != (_newseq + 1))
                throw new InvalidOperationException($"Seq number discontinuity when inserting into ringbuffer {_newseq} => {seq}");

            if (data.Length > _ring.Length + 5)
                throw new InvalidOperationException($"Tried to put data of length {len} into ringbuffer with max length {_ring.Length + 5}");

            int flexlen = 0;
            RemotingUtils.WriteFlexInt(len, _writeWork, ref flexlen);

            bool success = Write(_writeWork, flexlen);

            if (!success)
                return;

            success = Write(data, len);
            if (!success)
                return;

            if (_protocol._socket != null)
                _lastconnectedseq = seq;

            _newseq = seq;
        }

        public long EarliestBufferedSeq
        {
            get
            {
                return _oldseq;
            }
        }

        /// <summary>
        /// Enumeration reads the live ring, so writes during the loop would shift it; SetSocket
        /// enumerates while holding the protocol lock. Records below from_seq are stepped over
        /// using their prefixes only, and a from_seq past _newseq yields nothing.
        /// </summary>
        public IEnumerable<(byte[], int)> ResumeFrom(long from_seq)
        {
            byte[] work = new byte[5];
            int ptr = _oldptr;
            long seq = _oldseq;
            while (seq <= _newseq)
            {
                int lensize = 0;
                for (int i = 0; i < 5; i++)
                    work[i] = _ring[(ptr + i) % _ring.Length];
                int size = RemotingUtils.ReadFlexInt(work, ref lensize);

                if (seq >= from_seq)
                {
                    var packet = new byte[size];
                    for (int i = 0; i < size; i++)
                        packet[i] = _ring[(ptr + lensize + i) % _ring.Length];
                    yield return (packet, size);
                }

                ptr = (ptr + lensize + size) % _ring.Length;
                seq = seq + 1;
            }
        }
    }
}
