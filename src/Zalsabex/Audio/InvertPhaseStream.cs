/*
 * Flips the sign of selected channels of a stream in place, for both floating-point and integer
 * PCM data, by passing a per-channel 0/1 flag array to native code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Audio
{
    public class InvertPhaseStream : AudioStream
    {
        readonly AudioStream _backing;
        readonly byte[] _invert_channels;
        /// <summary>
        /// With no array, every channel is inverted; otherwise the array must have exactly one
        /// entry per channel, or ArgumentException is thrown. The flags are stored as bytes because
        /// the native calls take them in that form.
        /// </summary>
        public InvertPhaseStream(AudioEnv env, AudioStream backing, bool[]? invert_channels = null) : base(env)
        {
            // normalize invert to [1,0,1,0] style
            if (invert_channels == null) {
                _invert_channels = new byte[backing.Format.Channels];
                for (int i=0; i<_invert_channels.Length; i++) {
                    _invert_channels[i] = 1;
                }
            } else {
                if (invert_channels.Length != backing.Format.Channels) {
                    throw new ArgumentException("invalid invert_channels array");
                }
                _invert_channels = invert_channels.Select(x => x ? (byte)1 : (byte)0).ToArray();
            }

            _backing = backing;
            AddSourceAudioStream(backing);
            SetPositionNs(backing.PositionNs);

        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            nsamples = _backing.Read(buf, nsamples);
            if (nsamples == 0) {
                return nsamples;
            }

            // Float data uses the double variant. Integer data uses the variant that also receives
            // BitsPerSample. In both cases buf is rewritten in place, and nothing is processed
            // when the read returns 0.
            unsafe {
                if (_backing.Format.IsFloat) {
                    fixed (double* src = buf.FloatBuffer) {
                        AudioStreamNative.zalsabex_invert_phase_double(
                            src, src, _backing.Format.Channels, nsamples, _invert_channels
                        );
                    }
                } else {
                    fixed (byte* src = buf.ByteBuffer) {
                        AudioStreamNative.zalsabex_invert_phase(
                            src, src, _backing.Format.Channels, _backing.Format.BitsPerSample, nsamples, _invert_channels
                        );
                    }
                }
            }

            return nsamples;
        }

        public override bool CanRead {
            get { return _backing.CanRead; }
        }

        public override StreamFormat Format {
            get { return _backing.Format.CloneForProcessing(); }
        }

        public override long? DurationSamples {
            get { return _backing.DurationSamples; }
        }

        public override string Description {
            // Lists the inverted channel indices; for example, flags [1, 0] on a stereo stream
            // give "InvertPhase(ch0)".
            get { 
                var inverted = new List<string>();
                for (int i=0; i<_invert_channels.Length; i++) {
                    if (_invert_channels[i] == 1) {
                        inverted.Add("ch" + i);
                    }
                }
                return _backing.Description + " -> InvertPhase(" + string.Join(", ", inverted) + ")";
            }
        }
    }
}
