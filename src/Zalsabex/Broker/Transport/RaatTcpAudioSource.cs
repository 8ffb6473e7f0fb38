/*
 * Streams audio to one TCP endpoint as framed commands, each a one-byte code followed by
 * big-endian fields. SendFrames and SendFramesRaw work under one lock. They reconnect when the
 * endpoint or format changes, and enqueue normalization, stream id, stream position and (in
 * SendFrames) channel-map frames only when a value differs from the last one queued. They then
 * enqueue the data frame and call _Spin. _Spin is a state machine driven by its own completion
 * callbacks: it connects lazily, dequeues one buffer at a time and reissues BeginSend until the
 * buffer is fully written. A connect or send failure disconnects, empties the queue and resets the
 * remembered values. Queuing more than ten seconds of samples throws.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using Base;
using Eldelin;

namespace Zalsabex.Broker.Transport {
    public class RaatTcpAudioSource : RaatAudioSource, IDisposable {
        readonly object _lock = new object ();
        /// <summary>
        /// When false, SendFrames neither strips silent channels nor sends channel-map frames.
        /// </summary>
        readonly bool _supports_chmap;

        Socket _sock;
        Queue<WriteCmd> _q = new Queue<WriteCmd> ();
        /// <summary>
        /// Samples in queued data frames plus the frame being written. It is reduced only when a
        /// write completes fully.
        /// </summary>
        int _qdepth;

        State _state;
        /// <summary>
        /// _bb is the frame being sent, and _off is how many of its bytes are already written.
        /// </summary>
        ByteBuffer _bb;
        int _off;

        WriteCmd _wcmd;
        IPEndPoint _ep;
        Zalsabex.Audio.StreamFormat _format;
        double _gain;
        double _peak;
        uint? _chmap;
        int _stream_id = -1;
        long _streamsample;
        bool _isdisposed;

        /// <summary>
        /// Frame codes, written as the first byte of each frame.
        /// </summary>
        byte COMMAND_DATA = 0;
        byte COMMAND_CHMAP = 1;
        byte COMMAND_STREAMID = 2;
        byte COMMAND_STREAMSAMPLE = 3;
        byte COMMAND_NORMALIZATION = 4;

        internal const byte COMMAND_CODEC_DATA = 5;

        /// <summary>
        /// Setting read by BlockSize on every access.
        /// </summary>
        static Zalsabex.BitsManagement.Bit __blocksize_bit = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.raat_block_size");

        public RaatTcpAudioSource (bool supports_chmap) {
            _supports_chmap = supports_chmap;
        }

        /// <summary>
        /// Takes _lock, and callbacks reenter it. It returns when nothing is queued and no partial
        /// write remains, or when a connect or send is outstanding. Otherwise it advances one step:
        /// Disconnected starts a connect; Connected dequeues the next frame and recurses;
        /// WritePending sends the remaining bytes.
        /// </summary>
        void _Spin () {
            lock (_lock) {

                if (_isdisposed)
                    return;

                // A disconnected source with an empty queue stays idle, so a connection opens only
                // once a frame is queued.
                if (_q.Count == 0 && _state != State.WritePending)
                    return;

                if (_state == State.Connecting || _state == State.Writing)
                    return;

                if (_state == State.Disconnected) {
                    // _Disconnect nulls _sock whenever it sets Disconnected, so a live socket here
                    // breaks that rule.
                    if (_sock != null)
                        throw new InvalidOperationException ();

                    _sock = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    _sock.NoDelay = true;

                    Debug.WriteDebug ("[raat/tcpaudiosource] connecting to {0}", _ep);
                    _state = State.Connecting;
                    // The captured socket lets each callback detect a replaced connection (_sock
                    // != sock) and discard its result.
                    Socket sock = _sock;
                    _sock.BeginConnect (_ep, ar => {
                        try {
                            sock.EndConnect (ar);

                            lock (_lock) {
                                if (_sock != sock)
                                    return;
                                _state = State.Connected;
                                Debug.WriteDebug ("[raat/tcpaudiosource] connected");
                                _Spin ();
                            }
                        } catch (Exception e) {
                            lock (_lock) {
                                if (_sock != sock)
                                    return;
                                Debug.WriteError ("[raat/tcpaudiosource] connect failed: " + e.Message);
                                OnError ();
                            }
                        }
                    }, null);
                } else if (_state == State.Connected) {
                    // _wcmd is kept until the write completes, so its SampleCount can be
                    // subtracted from _qdepth.
                    _wcmd = _q.Dequeue ();

                    _bb = _wcmd.ByteBuffer;
                    _off = 0;
                    _state = State.WritePending;
                    _Spin ();
                } else if (_state == State.WritePending) {
                    try {
                        int towrite = _bb.Length - _off;
                        _state = State.Writing;

                        Socket sock = _sock;
                        // A send may write less than requested. For example, with a 60,009-byte
                        // frame and 40,000 bytes written, _off becomes 40,000 and the next round
                        // sends the remaining 20,009.
                        _sock.BeginSend (_bb.Data, _off, towrite, SocketFlags.None, ar => {
                            lock (_lock) {
                                if (_sock != sock)
                                    return;
                                try {
                                    int wrote = sock.EndSend (ar);

                                    // A zero-byte write is treated as a failure; otherwise the
                                    // partial-write path would resend forever without progress.
                                    if (wrote <= 0)
                                        throw new Exception ("unexpected write failure");

                                    if (wrote < towrite) {
                                        _off += wrote;
                                        _state = State.WritePending;
                                    } else {
                                        // Release matches the ByteBuffer.Get that created the
                                        // frame.
                                        _bb.Release ();
                                        _bb = null;
                                        _off = 0;
                                        _state = State.Connected;
                                        _qdepth -= _wcmd.SampleCount;
                                    }

                                    _Spin ();
                                } catch (Exception e) {
                                    Debug.WriteWarning ("[raat/tcpaudiosource] send failed: {0}", e.Message);
                                    OnError ();
                                }
                            }
                        }, null);
                    } catch(Exception e) {
                        Debug.WriteWarning ("[raat/tcpaudiosource] send failed: {0}", e.Message);
                        OnError ();
                    }
                } else
                    throw new InvalidOperationException ("invalid state: " + _state);
            }
        }

        /// <summary>
        /// After _Disconnect the queue is empty, so this _Spin returns at once; a new connection
        /// starts only when frames are queued again.
        /// </summary>
        void OnError () {
            Debug.WriteWarning ("[raat/tcpaudiosource] disconnecting + retrying");
            _Disconnect ();
            _Spin ();
        }

        /// <summary>
        /// Does nothing when already disconnected. It nulls _sock before disposing the socket, so
        /// in-flight callbacks see the mismatch and return.
        /// </summary>
        void _Disconnect () {
            lock (_lock) {
                if(_state != State.Disconnected) {
                    Debug.WriteDebug ("[raat/tcpaudiosource] disconnecting");
                    _state = State.Disconnected;
                    Socket s = _sock;
                    _sock = null;

                    _Clear ();

                    if (s != null) {
                        try {
                            s.Dispose ();
                        } catch {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets to sentinels, so the next send re-emits stream id and position for non-negative
        /// values, a channel map, and normalization unless gain and peak are both 0.
        /// </summary>
        void _Clear () {
            lock (_lock) {
                _q.Clear ();
                _stream_id = -1;
                _gain = 0.0;
                _peak = 0.0;
                _chmap = null;
                _streamsample = -1;
                _qdepth = 0;
            }
        }

        /// <summary>
        /// If the source was connected, _Disconnect clears again after this first _Clear.
        /// </summary>
        public void Flush () {
            lock (_lock) {
                _Clear ();
                _Disconnect ();
            }
        }

        public void SendFrames (IPEndPoint ep, int stream_id, long streamsample, double buffersize, Zalsabex.Audio.StreamFormat format, double gain, double peak, byte[] buf, int nsamples) {
            lock (_lock) {
                if (_isdisposed)
                    return;


                if (!ep.Equals (_ep) || !format.Equals (_format)) {
                    _Disconnect ();
                    _format = format;
                    _ep = ep;
                }

                int nbytes;

                // For 1-bit formats nsamples counts bits per channel, eight to a byte, and the
                // remainder is dropped. For example, 100 samples on 2 channels gives 12 × 2 = 24
                // bytes.
                if (format.BitsPerSample == 1) {
                    // make sure not to count the partial byte
                    nbytes = (nsamples / 8) * format.Channels;
                } else {
                    // For example, 480 frames with BytesPerFrame 8 gives 3840 bytes.
                    nbytes = nsamples * format.BytesPerFrame;
                }

                // Stays 0 when the channel map is unsupported; the channel-map frame is then never
                // enqueued.
                uint chmap = 0;

                if (_supports_chmap) {
                    // strip out extra bits

                    // calculate chmap
                    byte silence = (format.BitsPerSample == 1) ? (byte)0x69 : (byte)0;
                    // In 1-bit formats each byte counts as one sample of one channel.
                    int bytespersample = (format.BitsPerSample == 1) ? (1) : (format.BitsPerSample / 8);
                    int samplecount = (format.BitsPerSample == 1) ? nsamples / 8 : nsamples;

                    int i = 0;
                    // Assumes interleaved data: frame, then channel, then byte. A channel's bit is
                    // set if any of its bytes in the block differs from the silence byte.
                    for (int s = 0; s < samplecount; s++) {
                        for (int c = 0; c < format.Channels; c++) {
                            for (int b = 0; b < bytespersample; b++) {
                                if (buf[i] != silence) {
                                    // The bit is built as an int shift, so only channels 0 to 31
                                    // fit.
                                    chmap |= (uint)(1 << c);
                                }
                                i++;
                            }
                        }
                    }

                    // strip
                    bool stripzeros = false;
                    for (int c = 0; c < format.Channels; c++) {
                        if ((chmap & (1 << c)) == 0) {
                            stripzeros = true;
                        }
                    }

                    // Compacts in place. j never passes i2, so forward copying never overwrites
                    // unread bytes. For example, with 3 channels of 2 bytes and channel 1 silent,
                    // the map is 0b101 and each 6-byte frame shrinks to 4. An all-silent block
                    // gives map 0 and zero bytes, while nsamples is still sent.
                    if (stripzeros) {
                        int j = 0;
                        int i2 = 0;
                        for (int s = 0; s < samplecount; s++) {
                            for (int c = 0; c < format.Channels; c++) {
                                if ((chmap & (1 << c)) != 0) {
                                    for (int b = 0; b < bytespersample; b++) {
                                        buf[j++] = buf[i2++];
                                    }
                                }
                                else {
                                    i2 += bytespersample;
                                }
                            }
                        }
                        nbytes = j;
                    } else {
                        // When every channel is active, the map is sent as all ones rather than
                        // the exact mask; for stereo that is 0xffffffff, not 0x3.
                        chmap = 0xffffffff;
                    }
                }

                // A 17-byte frame: the code, then gain and peak as big-endian IEEE 754 double bit
                // patterns.
                if (_gain != gain || _peak != peak) {
                    ByteBuffer data;

                    data = ByteBuffer.Get (17);
                    data.Data[0] = COMMAND_NORMALIZATION;
                    long g = BitConverter.DoubleToInt64Bits (gain);
                    data.Data[1] = (byte) (g >> 56);
                    data.Data[2] = (byte) (g >> 48);
                    data.Data[3] = (byte) (g >> 40);
                    data.Data[4] = (byte) (g >> 32);
                    data.Data[5] = (byte) (g >> 24);
                    data.Data[6] = (byte) (g >> 16);
                    data.Data[7] = (byte) (g >> 8);
                    data.Data[8] = (byte) g;
                    long p = BitConverter.DoubleToInt64Bits (peak);
                    data.Data[9] = (byte) (p >> 56);
                    data.Data[10] = (byte) (p >> 48);
                    data.Data[11] = (byte) (p >> 40);
                    data.Data[12] = (byte) (p >> 32);
                    data.Data[13] = (byte) (p >> 24);
                    data.Data[14] = (byte) (p >> 16);
                    data.Data[15] = (byte) (p >> 8);
                    data.Data[16] = (byte) p;

                    _gain = gain;
                    _peak = peak;
                    // Control frames carry SampleCount 0, so they do not count toward _qdepth.
                    _q.Enqueue (new WriteCmd { ByteBuffer = data, SampleCount = 0});
                }

                if (_stream_id != stream_id) {
                    ByteBuffer data;

                    data = ByteBuffer.Get (5);
                    data.Data[0] = COMMAND_STREAMID;
                    data.Data[1] = (byte) (stream_id >> 24);
                    data.Data[2] = (byte) (stream_id >> 16);
                    data.Data[3] = (byte) (stream_id >> 8);
                    data.Data[4] = (byte) stream_id;

                    _stream_id = stream_id;
                    _q.Enqueue (new WriteCmd { ByteBuffer = data, SampleCount = 0});
                }

                // _streamsample advances by nsamples after each data frame, so contiguous calls
                // send no position frame. For example, after streamsample 0 with 480 samples, a
                // call at 480 sends none, while a call at 1000 sends one.
                if (_streamsample != streamsample) {
                    ByteBuffer data;

                    data = ByteBuffer.Get (9);
                    data.Data[0] = COMMAND_STREAMSAMPLE;
                    data.Data[1] = (byte) (streamsample >> 56);
                    data.Data[2] = (byte) (streamsample >> 48);
                    data.Data[3] = (byte) (streamsample >> 40);
                    data.Data[4] = (byte) (streamsample >> 32);
                    data.Data[5] = (byte) (streamsample >> 24);
                    data.Data[6] = (byte) (streamsample >> 16);
                    data.Data[7] = (byte) (streamsample >> 8);
                    data.Data[8] = (byte) streamsample;

                    _streamsample = streamsample;
                    _q.Enqueue (new WriteCmd { ByteBuffer = data, SampleCount = 0});
                }

                // All parameter frames are queued before the data frame, so on the ordered TCP
                // stream they precede the samples they apply to.
                if (_chmap != chmap) {
                    if (_supports_chmap) {
                        ByteBuffer data;

                        data = ByteBuffer.Get (5);
                        data.Data[0] = COMMAND_CHMAP;
                        data.Data[1] = (byte) (chmap >> 24);
                        data.Data[2] = (byte) (chmap >> 16);
                        data.Data[3] = (byte) (chmap >> 8);
                        data.Data[4] = (byte) chmap;

                        _chmap = chmap;
                        _q.Enqueue (new WriteCmd { ByteBuffer = data, SampleCount = 0});
                    }
                }

                // Data frame: the code, a 4-byte sample count, a 4-byte byte count, then nbytes of
                // payload.
                if (nsamples > 0) {
                    ByteBuffer data;

                    data = ByteBuffer.Get (9 + nbytes);
                    data.Data[0] = COMMAND_DATA;
                    data.Data[1] = (byte) (nsamples >> 24);
                    data.Data[2] = (byte) (nsamples >> 16);
                    data.Data[3] = (byte) (nsamples >> 8);
                    data.Data[4] = (byte) nsamples;
                    data.Data[5] = (byte) (nbytes >> 24);
                    data.Data[6] = (byte) (nbytes >> 16);
                    data.Data[7] = (byte) (nbytes >> 8);
                    data.Data[8] = (byte) nbytes;
                    Buffer.BlockCopy (buf, 0, data.Data, 9, nbytes);

                    _streamsample += nsamples;
                    _q.Enqueue(new WriteCmd {ByteBuffer = data, SampleCount = nsamples});
                    
                    _qdepth += nsamples;
                    // More than SampleRate × 10 queued samples, which is 441,000 at 44.1 kHz,
                    // drops everything and throws while the lock is held. The _Disconnect after
                    // Flush finds the source already disconnected.
                    if(_qdepth > _format.SampleRate * 10) {
                        Flush();
                        _Disconnect();
                        throw new Exception("serverside buffer overrun");
                    }
                }

                _Spin ();
            }
        }

        /// <summary>
        /// Same sequence as SendFrames, but the payload is already encoded: the caller supplies
        /// nbytes and the command byte, and no channel-map scan or frame is made.
        /// </summary>
        internal void SendFramesRaw (IPEndPoint ep, int stream_id, long streamsample, double buffersize, Zalsabex.Audio.StreamFormat format, double gain, double peak, byte[] data, int nbytes, int nsamples, byte command) {
            lock (_lock) {
                if (_isdisposed)
                    return;


                if (!ep.Equals (_ep) || !format.Equals (_format)) {
                    _Disconnect ();
                    _format = format;
                    _ep = ep;
                }

                if (_gain != gain || _peak != peak) {
                    ByteBuffer buf;

                    buf = ByteBuffer.Get (17);
                    buf.Data[0] = COMMAND_NORMALIZATION;
                    long g = BitConverter.DoubleToInt64Bits (gain);
                    buf.Data[1] = (byte) (g >> 56);
                    buf.Data[2] = (byte) (g >> 48);
                    buf.Data[3] = (byte) (g >> 40);
                    buf.Data[4] = (byte) (g >> 32);
                    buf.Data[5] = (byte) (g >> 24);
                    buf.Data[6] = (byte) (g >> 16);
                    buf.Data[7] = (byte) (g >> 8);
                    buf.Data[8] = (byte) g;
                    long p = BitConverter.DoubleToInt64Bits (peak);
                    buf.Data[9] = (byte) (p >> 56);
                    buf.Data[10] = (byte) (p >> 48);
                    buf.Data[11] = (byte) (p >> 40);
                    buf.Data[12] = (byte) (p >> 32);
                    buf.Data[13] = (byte) (p >> 24);
                    buf.Data[14] = (byte) (p >> 16);
                    buf.Data[15] = (byte) (p >> 8);
                    buf.Data[16] = (byte) p;

                    _gain = gain;
                    _peak = peak;
                    _q.Enqueue (new WriteCmd { ByteBuffer = buf, SampleCount = 0});
                }

                if (_stream_id != stream_id) {
                    ByteBuffer buf;

                    buf = ByteBuffer.Get (5);
                    buf.Data[0] = COMMAND_STREAMID;
                    buf.Data[1] = (byte) (stream_id >> 24);
                    buf.Data[2] = (byte) (stream_id >> 16);
                    buf.Data[3] = (byte) (stream_id >> 8);
                    buf.Data[4] = (byte) stream_id;

                    _stream_id = stream_id;
                    _q.Enqueue (new WriteCmd { ByteBuffer = buf, SampleCount = 0});
                }

                if (_streamsample != streamsample) {
                    ByteBuffer buf;

                    buf = ByteBuffer.Get (9);
                    buf.Data[0] = COMMAND_STREAMSAMPLE;
                    buf.Data[1] = (byte) (streamsample >> 56);
                    buf.Data[2] = (byte) (streamsample >> 48);
                    buf.Data[3] = (byte) (streamsample >> 40);
                    buf.Data[4] = (byte) (streamsample >> 32);
                    buf.Data[5] = (byte) (streamsample >> 24);
                    buf.Data[6] = (byte) (streamsample >> 16);
                    buf.Data[7] = (byte) (streamsample >> 8);
                    buf.Data[8] = (byte) streamsample;

                    _streamsample = streamsample;
                    _q.Enqueue (new WriteCmd { ByteBuffer = buf, SampleCount = 0});
                }

                if (nsamples > 0) {
                    ByteBuffer buf;

                    buf = ByteBuffer.Get(9 + nbytes);
                    buf.Data[0] = command;
                    buf.Data[1] = (byte) (nsamples >> 24);
                    buf.Data[2] = (byte) (nsamples >> 16);
                    buf.Data[3] = (byte) (nsamples >> 8);
                    buf.Data[4] = (byte) nsamples;
                    buf.Data[5] = (byte) (nbytes >> 24);
                    buf.Data[6] = (byte) (nbytes >> 16);
                    buf.Data[7] = (byte) (nbytes >> 8);
                    buf.Data[8] = (byte) nbytes;
                    Buffer.BlockCopy (data, 0, buf.Data, 9, nbytes);

                    _streamsample += nsamples;
                    _q.Enqueue(new WriteCmd {ByteBuffer = buf, SampleCount = nsamples});
                    
                    _qdepth += nsamples;
                    if(_qdepth > _format.SampleRate * 10) {
                        Flush();
                        _Disconnect();
                        throw new Exception("serverside buffer overrun");
                    }
                }

                _Spin ();
            }
        }

        /// <summary>
        /// Has no effect in this class.
        /// </summary>
        public void SetStreamBitrate (int bitrate) {
        }

        /// <summary>
        /// Read on each access with a default of 60000; a trace line is written when the setting
        /// overrides it.
        /// </summary>
        public int BlockSize { get {
                int blocksize = __blocksize_bit.GetInt (60000);
                if (blocksize != 60000) {
                    Debug.WriteTrace ("[raat/tcpaudiosource] using alternate block size " + blocksize);
                }
                return blocksize; } }
        /// <summary>
        /// Both report -1, since this class keeps no port or sequence counter.
        /// </summary>
        public int LocalPort { get { return -1; } }
        public int NextSequenceNumber { get { return -1; } }

        /// <summary>
        /// The flag is set under the lock, so later sends and _Spin return early. A second call
        /// returns before disconnecting again.
        /// </summary>
        public void Dispose () {
            lock (_lock) {
                if (_isdisposed)
                    return;

                _isdisposed = true;
            }

            _Disconnect ();
        }

        /// <summary>
        /// Connecting and Writing mark an outstanding asynchronous operation. WritePending means
        /// part of _bb is still unsent.
        /// </summary>
        enum State {
            Disconnected,
            Connecting,
            Connected,
            WritePending,
            Writing
        }

        /// <summary>
        /// Pairs a frame's bytes with the number of audio samples it carries, which is 0 for
        /// control frames.
        /// </summary>
        struct WriteCmd {
            public ByteBuffer ByteBuffer;
            public int SampleCount;
        }
    }
}
