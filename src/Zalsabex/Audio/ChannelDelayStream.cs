/*
 * Delays channels relative to each other, using a per-channel delay line that is drained before
 * fresh samples and refilled with the samples that did not fit. Delays are shifted so the smallest
 * is zero; if all become zero, reads pass straight through. Each read pulls a block into a private
 * buffer, interleaves delayed and fresh data into the caller's buffer in the source format, and
 * then carries the overflow forward. Once the source runs short, the pending samples are flushed,
 * so output outlasts the source by the largest delay.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio {
    public class ChannelDelayStream : AudioStream
    {
        readonly AudioStream _backing;
        readonly StreamFormat _format;

        readonly int[] _delaysamples;
        private long _maxdelaysamples;

        private readonly AudioBuffer _buffer;
        
        private bool _passthrough;

        /// <summary>
        /// Delay lines: bytes for PCM and DSD, doubles for float; only one set is allocated.
        /// </summary>
        private byte[][] _intbufs;
        private double[][] _floatbufs;
        /// <summary>
        /// Pending units per delay line, output before any fresh data. Units are samples, or bytes
        /// of 8 samples for DSD.
        /// </summary>
        private int[] _fills;

        /// <summary>
        /// Shifts delays so the smallest is zero, e.g. {3, 5, 3} becomes {0, 2, 0}.
        /// </summary>
        private static int[] Normalize(int[] delay) {
            int[] normalized = new int[delay.Length];
            int minima = delay.Min();
            for (int i = 0; i < delay.Length; i++) {
                normalized[i] = delay[i] - minima;
            }
            return normalized;
        }
        
        public ChannelDelayStream(AudioEnv env, AudioStream backing, int[] delaysamples) : base(env)
        {
            if (delaysamples.Length != backing.Format.Channels) {
                throw new ArgumentException("the number of elements in delaysamples must match the channel count of the backing stream");
            }
            if (backing.Format.BitsPerSample == 1) {
                // DSD delays are rounded toward zero to whole bytes of 8 samples, e.g. 13 becomes
                // 8.
                delaysamples = delaysamples.Select(x=>(x / 8) * 8).ToArray();
            }
            _buffer = new AudioBuffer(backing.Env);
            _backing = backing;
            _format = backing.Format.CloneForProcessing();
            _delaysamples = Normalize(delaysamples);
            _passthrough = _delaysamples.All(x => x == 0);
            _maxdelaysamples = _delaysamples.Max();

            AddSourceAudioStream(backing, dispose:true);
            SetPositionNs(backing.PositionNs);

            if (_backing.Format.IsFloat) {
                _floatbufs = new double[_backing.Format.Channels][];
                _fills = new int[_backing.Format.Channels];
                for (int i = 0; i < _backing.Format.Channels; i++) {
                    // Each line starts full of zeros, so a channel delayed by d first emits d zero
                    // samples.
                    _floatbufs[i] = new double[_delaysamples[i]];
                    _fills[i] = _delaysamples[i];
                }
            } else if (_backing.Format.BitsPerSample == 1) {
                _intbufs = new byte[_backing.Format.Channels][];
                _fills = new int[_backing.Format.Channels];
                var fmt = _backing.Format.CloneForProcessing();
                fmt.Channels = 1;
                for (int i = 0; i < _backing.Format.Channels; i++) {
                    // DSD lines hold delay/8 bytes, and their fill is counted in bytes.
                    _intbufs[i] = new byte[fmt.ComputeByteBufferSize(_delaysamples[i])];
                    _fills[i] = _delaysamples[i] / 8;
                    for (int j = 0; j < _intbufs[i].Length; j++) {
                        _intbufs[i][j] = 0x69;
                    }
                }
            } else {
                _intbufs = new byte[_backing.Format.Channels][];
                _fills = new int[_backing.Format.Channels];
                var fmt = _backing.Format.CloneForProcessing();
                fmt.Channels = 1;
                for (int i = 0; i < _backing.Format.Channels; i++) {
                    _intbufs[i] = new byte[fmt.ComputeByteBufferSize(_delaysamples[i])];
                    _fills[i] = _delaysamples[i];
                }
            }
        }

        protected override int ReadImp(AudioBuffer buf, int req_nsamples)
        {
            if (_passthrough) {
                return _backing.Read(buf, req_nsamples);
            }
            
            // Reads into the private buffer because the output mixes this data with delay-line
            // content.
            int n = _backing.Read(_buffer, req_nsamples);

            int avail = n;

            // as we start reading, we need to output all the fill samples until we have to actually read more
            // at the end of the stream, we need to output all the delayed samples
            if (n < req_nsamples) {
                // A short read means the source is ending, so output is extended by the longest
                // pending line, capped at the request. DSD byte fills are scaled by 8. For
                // example, avail 100, fills {0, 40} and a request of 4096 give n = 140.
                if (_backing.Format.BitsPerSample == 1) {
                    n = Math.Min(n + _fills.Max() * 8, req_nsamples);
                } else {
                    n = Math.Min(n + _fills.Max(), req_nsamples);
                }
            }
            if (n == 0) {
                return 0;
            }
            
            var ch = _backing.Format.Channels;
            var frc = new int[ch];
            for (int i = 0; i < ch; i++) {
                frc[i] = avail;
            }
            // frp counts units taken from each delay line, and frr counts units taken from the
            // fresh read.
            var frp = new int[ch];
            var frr = new int[ch];
            
            buf.Init(_backing.Format, n, _buffer);
            
            if (_backing.Format.IsFloat) {
                // For channel c, the first _fills[c] frames come from the delay line and the next
                // avail frames come from fresh data shifted by the fill. Anything after that is
                // zero, which only happens while flushing channels with shorter delays.
                for (int i = 0; i < n; i++) {
                    for (int c = 0; c < ch; c++) {
                        if (i < _fills[c]) {
                            buf.FloatBuffer[i * ch + c] = _floatbufs[c][i];
                            frp[c]++;
                        } else if ((i - _fills[c]) < avail) {
                            buf.FloatBuffer[i * ch + c] = _buffer.FloatBuffer[(i - _fills[c]) * ch + c];
                            frr[c]++;
                        } else {
                            buf.FloatBuffer[i * ch + c] = 0;
                        }
                    }
                }
                // Moves unconsumed entries to the front, then appends fresh frames that were read
                // but not output. Because s is at most frp, a line never exceeds its delay length.
                // Example with delays {0, 2} and 4 fresh frames: channel 1 outputs 2 pending
                // frames and fresh frames 0–1, keeps fresh frames 2–3, and its fill stays 2.
                for (int c = 0; c < ch; c++) {
                    int o = 0;
                    if (frp[c] < _fills[c]) {
                        System.Array.Copy(_floatbufs[c], frp[c], _floatbufs[c], 0, _fills[c]-frp[c]);
                        o = _fills[c] - frp[c];
                    }
                    // This is zero at end of stream, so fills shrink as they flush.
                    var s = Math.Min(frp[c], avail - frr[c]);
                    for (int i = 0; i < s; i++) {
                        _floatbufs[c][o + i] = _buffer.FloatBuffer[(frr[c] + i) * ch + c];
                    }
                    _fills[c] = _fills[c] - frp[c] + s;
                }
            } else if (_backing.Format.BitsPerSample == 1) {
                // Each interleaved DSD byte carries 8 samples of one channel, so the same logic
                // runs per byte on frame counts divided by 8.
                int nn = n / 8;
                int av = avail / 8;
                for (int i = 0; i < nn; i++) {
                    for (int c = 0; c < ch; c++) {
                        if (i < _fills[c]) {
                            buf.ByteBuffer[i * ch + c] = _intbufs[c][i];
                            frp[c]++;
                        } else if ((i - _fills[c]) < av) {
                            buf.ByteBuffer[i * ch + c] = _buffer.ByteBuffer[(i - _fills[c]) * ch + c];
                            frr[c]++;
                        } else {
                            buf.ByteBuffer[i * ch + c] = 0;
                        }
                    }
                }
                for (int c = 0; c < ch; c++) {
                    int o = 0;
                    if (frp[c] < _fills[c]) {
                        System.Array.Copy(_intbufs[c], frp[c], _intbufs[c], 0, _fills[c]-frp[c]);
                        o = _fills[c] - frp[c];
                    }
                    var s = Math.Min(frp[c], av - frr[c]);
                    for (int i = 0; i < s; i++) {
                        _intbufs[c][o + i] = _buffer.ByteBuffer[(frr[c] + i) * ch + c];
                    }
                    _fills[c] = _fills[c] - frp[c] + s;
                }
            } else {
                // PCM samples are copied byte by byte; sample (i, c) starts at (i * ch + c) *
                // bytes.
                int bytes = _backing.Format.BitsPerSample / 8;
                for (int i = 0; i < n; i++) {
                    for (int c = 0; c < ch; c++) {
                        if (i < _fills[c]) {
                            for (int j = 0; j < bytes; j++) {
                                buf.ByteBuffer[(i * ch + c) * bytes + j] = _intbufs[c][i * bytes + j];
                            }
                            frp[c]++;
                        } else if ((i - _fills[c]) < avail) {
                            for (int j = 0; j < bytes; j++) {
                                buf.ByteBuffer[(i * ch + c) * bytes + j] = _buffer.ByteBuffer[((i - _fills[c]) * ch + c) * bytes + j];
                            }
                            frr[c]++;
                        } else {
                            for (int j = 0; j < bytes; j++) {
                                buf.ByteBuffer[(i * ch + c) * bytes + j] = 0;
                            }
                        }
                    }
                }
                for (int c = 0; c < ch; c++) {
                    int o = 0;
                    if (frp[c] < _fills[c]) {
                        System.Buffer.BlockCopy(_intbufs[c], frp[c] * bytes, _intbufs[c], 0, (_fills[c]-frp[c]) * bytes);
                        o = _fills[c] - frp[c];
                    }
                    var s = Math.Min(frp[c], avail - frr[c]);
                    for (int i = 0; i < s; i++) {
                        for (int j = 0; j < bytes; j++) {
                            _intbufs[c][((o + i)) * bytes + j] = _buffer.ByteBuffer[((frr[c] + i) * ch + c) * bytes + j];
                        }
                    }
                    _fills[c] = _fills[c] - frp[c] + s;
                }
            }
            return n;
        }
        
        public override bool CanRead => _backing.CanRead;
        public override StreamFormat Format => _format;
        /// <summary>
        /// Adds the largest delay because flushing emits that many extra samples; a null source
        /// duration stays null.
        /// </summary>
        public override long? DurationSamples => _backing.DurationSamples + _maxdelaysamples;
        public override string Description => _backing.Description + " -> ChannelDelay(" + String.Join(", ", _delaysamples.Select(x=>x.ToString() + " samples"))+")";
    }
}
