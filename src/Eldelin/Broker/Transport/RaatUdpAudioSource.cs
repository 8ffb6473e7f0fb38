/*
 * Sends RAAT audio to endpoints over UDP. SendFrames builds a 48-byte header and a payload,
 * optionally dropping silent channels, stores the packet under its sequence number and queues it.
 * The SendPacketInWorkQueue worker sends queued packets and sleeps to keep output under a bitrate
 * limit. A receive loop on the same socket handles RAATNACK packets. A NAK for the current stream
 * can cut the limit, at most once per second, and re-queues still-cached packets at high priority.
 * _lock guards the resend cache and the queueing, and RaatDebug can drop outgoing sends to
 * simulate packet loss.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using Base;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;

namespace Eldelin.Broker.Transport {
    /// <summary>
    /// Wraps up the functionality of a RAAT audio source.
    /// </summary>
    /// <example>
    /// RaatUdpAudioSource audiosrc = new RaatUdpAudioSource(max_bitrate, has_chmap);
    /// ... set up transport (port is audiosrc.LocalPort) ...
    /// ... send to endpoints with audiosrc.SendFrames ...
    /// ... when finished, call audiosrc.Flush (if you need to) ...
    /// audiosrc.Dispose();
    /// </example>
    public class RaatUdpAudioSource : RaatAudioSource, IDisposable {
        /// <summary>
        /// Magic written into bytes 0-7 of every data packet.
        /// </summary>
        static readonly byte[] __raatdata = Encoding.ASCII.GetBytes("RAATDATA");

        readonly Socket _socket;
        readonly object _lock = new object();

        /// <summary>
        /// Resend cache: sequence number to packet buffer, trimmed oldest-first through
        /// _recent_seqs; both are cleared on a stream change and on Flush.
        /// </summary>
        readonly Dictionary<int, Base.ByteBuffer> _recent_packets = new Dictionary<int, Base.ByteBuffer>();
        readonly Queue<int> _recent_seqs = new Queue<int>();

        readonly int _local_port;

        bool _isdisposed = false;
        /// <summary>
        /// Only increments; a new stream id does not reset it.
        /// </summary>
        int _nextseq = 0;
        /// <summary>
        /// NAKs whose stream id differs from this are ignored.
        /// </summary>
        int _last_streamid = 0;
        bool HasChannelMappingSupport;

        int? _stream_bitrate;
        /// <summary>
        /// Multiplier on the stream bitrate that sets the floor of the send limit, e.g. 10,000,000
        /// bps becomes 17,500,000.
        /// </summary>
        const double BITRATE_HEADROOM = 1.75;

        /// <summary>
        /// Replaced by the constructor argument, then multiplied by 0.65 on each accepted NAK cut.
        /// </summary>
        int _max_bitrate = 200000000;
        /// <summary>
        /// Time of the latest cut; ev_nak allows another only after one second has passed.
        /// </summary>
        DateTime? _last_reduction = DateTime.MinValue;
        int _reduction_count = 0;

        /// <summary>
        /// Single worker that runs SendPacketInWorkQueue for each queued packet, high-priority
        /// resends included.
        /// </summary>
        WorkQueueThread<PendingPacket> _pq = new WorkQueueThread<PendingPacket>();

        Stopwatch _wqsw = new Stopwatch();
        int _iter = 0;
        /// <summary>
        /// Pacing debt in seconds: grows by each packet's ideal send time and shrinks by the time
        /// actually spent.
        /// </summary>
        double _sleep_needed_seconds;

        public RaatUdpAudioSource(int max_bitrate, bool has_chmap) {
            HasChannelMappingSupport = has_chmap;
            Debug.WriteTrace("[raat/audiosource] new audiosource max bitrate for rate limiting: {0}", max_bitrate);

            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try {
                // A failure here is only logged, so the socket keeps its default send buffer size.
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 256 * 1024);
            } catch (Exception ex) {
                Debug.WriteWarning("Error setting up large send buffer: {0}", ex);
            }
            // Port 0 lets the system choose a free port, which LocalPort then exposes for setting
            // up the transport.
            _socket.Bind(new IPEndPoint(IPAddress.Any, 0));
            _local_port = ((IPEndPoint)_socket.LocalEndPoint).Port;
            // One 4096-byte buffer is reused by every receive in the loop.
            _ReadLoop(_socket, new byte[4096]);

            _pq.ProcessRequest += SendPacketInWorkQueue;
            _pq.Start();

            _max_bitrate = max_bitrate;
        }

        /// <summary>
        /// Resets pacing and empties the resend cache, so NAKs for earlier sequences find nothing
        /// to resend afterwards.
        /// </summary>
        public void Flush() {
            lock (_lock) {
                _pq.Flush();
                _sleep_needed_seconds = 0;
                _iter = 0;
                _recent_packets.Clear();
                _recent_seqs.Clear();
            }
        }

        public int BlockSize { get { return 4096; } }

        /// <summary>
        /// Each completed receive re-arms the loop by calling itself; it stops once _isdisposed is
        /// set or when a socket, IO or disposal exception ends the chain. Any datagram that doesn't
        /// start with RAATNACK is ignored.
        /// </summary>
        void _ReadLoop(Socket sock, byte[] readbuf) {
            if (_isdisposed) return;

            EndPoint remoteep = new IPEndPoint(IPAddress.Any, 0);
            try {
                sock.BeginReceiveFrom(readbuf, 0, readbuf.Length, 0, ref remoteep, ar => {
                    if (_isdisposed) return;
                    try {
                        int len = sock.EndReceiveFrom(ar, ref remoteep);

                        // is it a NAK?
                        if (len >= 8 && Encoding.ASCII.GetString(readbuf, 0, 8) == "RAATNACK") {
                            try {
                                // A malformed NAK is only logged, and the loop still re-arms
                                // below.
                                ev_nak(readbuf, len, (IPEndPoint)remoteep);
                            } catch (Exception ex) {
                                Log.WriteWarning("Error parsing RAATNACK packet: " + ex);
                            }
                        }

                        _ReadLoop(sock, readbuf);
                    }
                    catch (IOException) { }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                    catch (Exception ex) { Log.WriteException("RaatAudioSource::_ReadLoop", ex); }
                }, null);
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception ex) { Log.WriteException("RaatAudioSource::_ReadLoop", ex); }
        }

        /// <summary>
        /// Tell the broker about the stream's bitrate. We use this information to detect
        /// endpoints which aren't capable of receiving.
        /// </summary>
        public void SetStreamBitrate(int bitrate) {
            _stream_bitrate = bitrate;
            Debug.WriteTrace("[raat/audiosource] setting stream bitrate to {0} ({1} with headroom)", bitrate, (int)(bitrate * BITRATE_HEADROOM));
        }

        /// <summary>
        /// Once a stream bitrate is known, the result is max(_max_bitrate, EffectiveMinBitrate),
        /// since that minimum already covers stream×1.75. For example, with a CD stream of
        /// 1,411,200 bps the floor is 20,000,000, so a limit cut to 15,000,000 is still applied as
        /// 20,000,000.
        /// </summary>
        int EffectiveMaxBitrate {
            get {
                if (!_stream_bitrate.HasValue) {
                    return _max_bitrate;
                }

                return Math.Max((int)(_stream_bitrate * BITRATE_HEADROOM), Math.Max(_max_bitrate, EffectiveMinBitrate));
            }
        }


        /// This is used to prevent us from over-reducing. One example
        /// is when you have a group of 3 zones with speakers running at
        /// different bitrates.
        ///
        /// z1: 88k
        /// z2: 5m
        /// z3: 20m
        ///
        /// Ideally we shift as much load as possible onto our lowest endpoint because
        /// that will keep the other two streams good. We must enforce a lower limit
        /// of 20m because that keeps reductions from dragging on until we reach
        /// 88k.
        int EffectiveMinBitrate {
            get {
                // A fixed 20,000,000 bps floor unless stream×1.75 is higher, e.g. 12,288,000 gives
                // 21,504,000.
                return Math.Max((int)((_stream_bitrate ?? 0) * BITRATE_HEADROOM), 20000000);
            }
        }

        void SendPacketInWorkQueue(PendingPacket packet) {
            // Restarted per packet, so the elapsed time subtracted below covers this send plus any
            // sleep.
            _wqsw.Restart();
            if (++_iter % 10000 == 0) {
                Debug.WriteTrace("[raat/audiosource] Sent {0} packets, qdepth={1}", _iter, _pq.Count);
            }

            if (RaatDebug.CanSendPacket) {
                try {
                    // Send errors are swallowed; a packet skipped by RaatDebug or a failed send
                    // still counts toward pacing.
                    _socket.SendTo(packet.Packet.Data, packet.Packet.Length, SocketFlags.None, packet.Sender);
                } catch { }
            }

            // handle bitrate limiting
            double sendtime = (8 * packet.Packet.Length) / (double)(EffectiveMaxBitrate);
            _sleep_needed_seconds += sendtime;
            if (_sleep_needed_seconds >= 0.002) {
                Thread.Sleep((int)(_sleep_needed_seconds * 1000));
            }
            _sleep_needed_seconds -= _wqsw.Elapsed.TotalSeconds;
        }

        class PendingPacket {
            public int Seq;
            public Base.ByteBuffer Packet;
            public IPEndPoint Sender;
            public Stopwatch SendLatency = Stopwatch.StartNew();
        }

        void SendRegulated(int seq, Base.ByteBuffer packet, IPEndPoint sender, bool highpriority = false) {
            lock (_lock) {
                if (highpriority) {
                    // High priority is used for NAK resends so they go ahead of queued new
                    // packets.
                    _pq.QueueRequestHigh(new PendingPacket { Seq = seq, Packet = packet, Sender = sender });
                }
                else {
                    _pq.QueueRequest(new PendingPacket { Seq = seq, Packet = packet, Sender = sender });
                }
            }
        }

        /// This callback gets fired when we receive a NAK.
        void ev_nak(byte[] readbuf, int len, IPEndPoint sender) {
            // The NAK fields are big-endian: stream id in bytes 8-11, count in 12-13, flag in 14,
            // then 4-byte sequence numbers from byte 15, e.g. with 2 seqs at 15-18 and 19-22.
            int streamid = readbuf[ 8] << 24 | readbuf[ 9] << 16 | readbuf[10] << 8 | readbuf[11];
            int numseqs  = readbuf[12] <<  8 | readbuf[13]                                        ;
            bool is_max  = readbuf[14] != 0;

            if (streamid != _last_streamid)
                return;

            // if we haven't already reduced the quality recently, reduce our
            // bitrate so we hopefully don't flood the endpoint.
            if (_max_bitrate > EffectiveMinBitrate) {
                // A cut happens only while _max_bitrate is above EffectiveMinBitrate and at least
                // one second after the previous one, e.g. 200,000,000 → 130,000,000 → 84,500,000.
                var now = Monotonic.Now;
                if (now - _last_reduction > TimeSpan.FromMilliseconds(1000)) {
                    _last_reduction = now;
                    _max_bitrate = (int)(_max_bitrate * 0.65);
                    _reduction_count++;
                    Log.WriteTrace("RAAT endpoint is having trouble keeping up. Setting rate limit to {0}", EffectiveMaxBitrate);
                }
            }

            int sent = 0;
            var sent_seq = new List<int>();
            for (int i=0; i < numseqs; ++i) {
                int seq = readbuf[15+4*i] << 24 | readbuf[16+4*i] << 16 | readbuf[17+4*i] << 8 | readbuf[18+4*i];
                lock (_lock) {
                    Base.ByteBuffer p;
                    // Only sequences still in the cache are resent; ones already evicted are
                    // skipped and show up as the gap between numseqs and sent in the trace.
                    if (_recent_packets.TryGetValue(seq, out p)) {
                        sent++;
                        SendRegulated(seq, p, sender, true);
                        sent_seq.Add(seq);
                    }

                }
            }

            Debug.WriteTrace("[raat/audiosource] got NAK ({0} seqs, {1} satisfied is_max={2})",
                numseqs,
                sent,
                is_max);
        }

        public int NextSequenceNumber { get { return _nextseq; } }

        public void SendFrames(IPEndPoint ep, Int32 stream_id, Int64 streamsample, double buffersize, Zalsabex.Audio.StreamFormat format, double gain, double peak, byte[] buf, int nsamples) {
            // offset 0: 8 bytes: 'RAATDATA'
            // offset 8: 4 bytes: stream ID
            // offset 12: 4 bytes: sequence number
            // offset 16: 8 bytes: stream sample
            // offset 24: 8 bytes: double precision gain for all audio
            // offset 32: 8 bytes: double precision peak for all audio
            // offset 40: 2 bytes: frame/packet size (highest 2 bytes 0: reserved)
            // offset 42: 2 bytes: data length (highest 2 bytes 0: reserved, bytes with no signal are excluded
            // offset 44: 4 bytes: channel bitmap for exclusion of muted channels from data section
            // offset 48...

            // generate payload and channel bitmap
            long payloadlength;
            uint chmap = 0;
            // Example: 16-bit stereo PCM with 1,024 frames gives 1,024×4 = 4,096 bytes; DSD with
            // 4,096 samples and 2 channels gives 512×2 = 1,024 bytes.
            if (format.BitsPerSample == 1) {
                // dsd is in byte chunks with 1 bit per sample
                payloadlength = (nsamples / 8) * format.Channels;
            }
            else {
                // pcm is in frames
                payloadlength = nsamples * format.BytesPerFrame;
            }
            // Sets bit n of chmap when channel n has any byte that differs from silence anywhere
            // in the buffer.
            if (HasChannelMappingSupport) {
                byte silence;
                int bytes_per_sample_part;
                int samples_to_scan;
                if (format.BitsPerSample == 1) {
                    // dsd is in byte chunks with 1 bit per sample
                    silence = 0x69;
                    bytes_per_sample_part = 1;
                    samples_to_scan = nsamples / 8;
                }
                else {
                    // pcm is in frames
                    silence = 0;
                    bytes_per_sample_part = format.BitsPerSample / 8;
                    samples_to_scan = nsamples;
                }

                // i walks the interleaved data sample by sample, then channel, then byte.
                int i = 0;
                for (int j = 0; j < samples_to_scan; j++) {
                    for (int chcounter = 0; chcounter < format.Channels; chcounter++) {
                        for (int part = 0; part < bytes_per_sample_part; part++) {
                            if (buf[i] != silence) {
                                chmap |= 1u << chcounter;
                            }
                            i++;
                        }
                    }
                }

                bool hasmuted = false;
                for (int chcounter = 0; chcounter < format.Channels; chcounter++) {
                    if (((chmap >> chcounter) & 1) == 0) {
                        hasmuted = true;
                    }
                }

                if (hasmuted) {
                    // Compacts in place, keeping only the bytes of set channels; outi never passes
                    // ini, so no unread byte is overwritten. Example: 16-bit stereo with a silent
                    // right channel gives chmap 1, and 1,024 frames shrink to 2,048 bytes.
                    int outi = 0;
                    int ini = 0;
                    for (int j = 0; j < samples_to_scan; j++) {
                        for (int chcounter = 0; chcounter < format.Channels; chcounter++) {
                            if (((chmap >> chcounter) & 1) != 0) {
                                for (int part = 0; part < bytes_per_sample_part; part++) {
                                    buf[outi++] = buf[ini++];
                                }
                            }
                            else {
                                ini += bytes_per_sample_part;
                            }
                        }
                    }

                    // note that we can now use payloadlength below for the final packet
                    payloadlength = Math.Max(0, outi);
                }
                else {
                    // With no silent channel the map is all ones, while without channel-mapping
                    // support it stays 0.
                    chmap = 0xFFFFFFFF;
                }
            }

            lock (_lock) {
                // A new stream id empties the cache, so a NAK can never resend a packet from the
                // previous stream.
                if (_last_streamid != stream_id) {
                    _recent_packets.Clear();
                    _recent_seqs.Clear();
                }
                _last_streamid = stream_id;
            }

            int seq = _nextseq++;

            // we keep about 120% of the buffer size allocated for packet bodies, so at
            // 400 packet bodies an RAAT session with a ~3 second buffer will claim
            // approximately 7 megabytes of memory for its packets.
            var packets_required = (int) Math.Ceiling(format.SampleRate * format.Channels * format.BitsPerSample / 8 * buffersize * 1.2 / 4096);

            // try to recycle packets to avoid generating GC pressure. we don't want to change
            // the size of any individual packet unless we need to, or else we may cause the gen0 heap
            // to be higher than expected.

            const int RAATHEADER_SIZE = 48;
            Base.ByteBuffer recycled_packet = null;
            int total_length = RAATHEADER_SIZE + (int) payloadlength;

            // Evicts oldest-first until the cache holds packets_required entries; an evicted
            // buffer big enough for this packet is reused with its Length set, and smaller ones
            // are released.
            lock (_lock)
            while (_recent_seqs.Count > packets_required) {
                var oldestseq = _recent_seqs.Dequeue();
                Base.ByteBuffer existing;
                if (_recent_packets.TryGetValue(oldestseq, out existing)) {

                    if (existing.Data.Length >= total_length) {
                        recycled_packet = existing;
                        recycled_packet.Length = total_length;
                    }
                    else {
                        existing.Release();
                    }

                    _recent_packets.Remove(oldestseq);
                }
            }

            // Base.ByteBuffer.Get supplies a fresh buffer when no evicted one fits.
            if (recycled_packet == null)
                recycled_packet = Base.ByteBuffer.Get(total_length, false);
            var packet = recycled_packet.Data;

            Buffer.BlockCopy(__raatdata, 0, packet,  0, 8);

            // Multi-byte fields are written most significant byte first, the same order ev_nak
            // uses to read NAKs.
            packet[ 8] = (byte)(stream_id >> 24);
            packet[ 9] = (byte)(stream_id >> 16);
            packet[10] = (byte)(stream_id >>  8);
            packet[11] = (byte)(stream_id >>  0);

            packet[12] = (byte)(seq >> 24);
            packet[13] = (byte)(seq >> 16);
            packet[14] = (byte)(seq >>  8);
            packet[15] = (byte)(seq >>  0);

            packet[16] = (byte)(streamsample >> 56);
            packet[17] = (byte)(streamsample >> 48);
            packet[18] = (byte)(streamsample >> 40);
            packet[19] = (byte)(streamsample >> 32);
            packet[20] = (byte)(streamsample >> 24);
            packet[21] = (byte)(streamsample >> 16);
            packet[22] = (byte)(streamsample >>  8);
            packet[23] = (byte)(streamsample >>  0);

            // Gain and peak are sent as their IEEE 754 bit patterns.
            long gainbits = BitConverter.DoubleToInt64Bits(gain);
            packet[24] = (byte)(gainbits >> 56);
            packet[25] = (byte)(gainbits >> 48);
            packet[26] = (byte)(gainbits >> 40);
            packet[27] = (byte)(gainbits >> 32);
            packet[28] = (byte)(gainbits >> 24);
            packet[29] = (byte)(gainbits >> 16);
            packet[30] = (byte)(gainbits >>  8);
            packet[31] = (byte)(gainbits >>  0);

            long peakbits = BitConverter.DoubleToInt64Bits(peak);
            packet[32] = (byte)(peakbits >> 56);
            packet[33] = (byte)(peakbits >> 48);
            packet[34] = (byte)(peakbits >> 40);
            packet[35] = (byte)(peakbits >> 32);
            packet[36] = (byte)(peakbits >> 24);
            packet[37] = (byte)(peakbits >> 16);
            packet[38] = (byte)(peakbits >>  8);
            packet[39] = (byte)(peakbits >>  0);

            // Only the low 16 bits of nsamples and payloadlength fit in their fields.
            packet[40] = (byte)(nsamples >> 8);
            packet[41] = (byte)(nsamples >> 0);

            packet[42] = (byte)(payloadlength >> 8);
            packet[43] = (byte)(payloadlength >> 0);

            packet[44] = (byte)(chmap >> 24);
            packet[45] = (byte)(chmap >> 16);
            packet[46] = (byte)(chmap >>  8);
            packet[47] = (byte)(chmap >>  0);

            // Copies the payload, compacted if channels were dropped, right after the 48-byte
            // header.
            Buffer.BlockCopy(buf, 0, packet, RAATHEADER_SIZE, (int)payloadlength);

            lock (_lock) {
                // The packet is cached before it is queued, so a NAK that arrives at once can
                // already find it.
                _recent_seqs.Enqueue(seq);
                _recent_packets[seq] = recycled_packet;
            }

            SendRegulated(seq, recycled_packet, ep, false);
        }

        public int LocalPort { get { return _local_port; } }

        public void Dispose() {
            // The worker stops first; setting _isdisposed keeps the receive callback from
            // re-arming, and closing the socket ends any pending receive through one of the
            // swallowed exceptions.
            _pq.Stop();
            _isdisposed = true;
            _socket.Dispose();
        }
    }

    public static class RaatDebug {
        public static readonly bool TcpMode = true;

        /// <summary>
        /// Percentage from -raatpacketloss; when it is null, no packets are dropped.
        /// </summary>
        static int? SimulatePacketLoss;

        /// <summary>
        /// A parse failure or a value outside 0-100 lands in the catch, so the warning is logged
        /// and no loss is simulated.
        /// </summary>
        static RaatDebug() {
            try {
                var loss = Zalsabex.CommandLine.Get("raatpacketloss");
                if (loss != null) {
                    var percent = int.Parse(loss);
                    if (percent < 0 || percent > 100) {
                        throw new FormatException("invalid -raatpacketloss argument");
                    }

                    SimulatePacketLoss = percent;

                    Log.WriteWarning("-----------------------------------------------------------");
                    Log.WriteWarning("-----------------------------------------------------------");
                    Log.WriteWarning("-----------------------------------------------------------");
                    Log.WriteWarning("");
                    Log.WriteWarning("  RAAT is simulating {0}% packet loss for testing", loss);
                    Log.WriteWarning("");
                    Log.WriteWarning("-----------------------------------------------------------");
                    Log.WriteWarning("-----------------------------------------------------------");
                    Log.WriteWarning("-----------------------------------------------------------");
                }
            } catch {
                Log.WriteWarning("invalid -raatpacketloss argument; ignoring");
            }
        }

        public static bool CanSendPacket {
            get {
                // Next(100) returns 0-99 and must be greater than the percentage; with 10, the
                // values 11-99 pass, so 89 of 100 sends go out.
                return SimulatePacketLoss == null || Utils.Random.Next(100) > SimulatePacketLoss;
            }
        }
    }
}
