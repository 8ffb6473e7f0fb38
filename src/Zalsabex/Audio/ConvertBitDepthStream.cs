/*
 * Converts a stream to 16, 24 or 32-bit integer samples. A 64-bit float source is truncated with
 * dither, and clipped samples are reported to the environment. A narrower integer source is
 * repacked without dither, while wider or equal-width integer sources are truncated with dither.
 * When the target format equals the source format, reads pass straight through. MQA and MQA_Core
 * metadata survive only for 24 and 32-bit targets, where dither is switched off.
 */
using System;

namespace Zalsabex.Audio {
    public class ConvertBitDepthStream : AudioStream
    {
        readonly AudioStream _backing;
        readonly AudioBuffer _buffer;
        readonly StreamFormat _format;
        readonly Dither _dither = Dither.TPDF;
        
        public ConvertBitDepthStream(AudioEnv env, AudioStream backing, int bitspersample, Dither dither = Dither.TPDF) : base(env)
        {
            switch (bitspersample) {
                case 16:
                case 24:
                case 32:
                    _format = backing.Format.Clone();
                    _dither = dither;
                    // MQA subtypes at 24 or 32 bits keep their metadata and get no dither. Every
                    // other case clears the DTS flag, MQA rate and subtype, so a 16-bit target
                    // always loses them.
                    if (_format.Subtype == StreamSubtype.MQA && bitspersample >= 24) {
                        _dither = Dither.None;
                    } else if (_format.Subtype == StreamSubtype.MQA_Core && bitspersample >= 24) {
                        _dither = Dither.None;
                    } else {
                        _format.IsDts = false;
                        _format.MQASampleRate = null;
                        _format.Subtype = null;
                    }
                    _format.BitsPerSample = bitspersample;
                    _format.IsFloat = false;
                    _backing = backing;
                    _buffer = new AudioBuffer(env);
                    AddSourceAudioStream(backing, dispose:true);
                    SetPositionNs(backing.PositionNs);
                    break;
                default:
                    throw new ArgumentException("invalid bit depth for ConvertBitDepthStream: " + bitspersample);
            }
        }

        protected override unsafe int ReadImp(AudioBuffer buf, int nsamples)
        {
            // When the whole target format equals the source's, the source writes directly into
            // the caller's buffer.
            if (_format.Equals(_backing.Format)) {
                return _backing.Read(buf, nsamples);
            }
            nsamples = _backing.Read(_buffer, nsamples);
            
            if (nsamples == 0) {
                return nsamples;
            }

            buf.Init(_format, nsamples, _buffer);
            if (_backing.Format.IsFloat) {
                if (_backing.Format.BitsPerSample != 64) {
                    throw new InvalidOperationException("the only support float format is 64bit");
                }
                fixed (double* s_buf = _buffer.FloatBuffer) {
                    fixed (byte* d_buf = buf.ByteBuffer) {
                        int clipped;
                        // Only a nonzero clip count is reported, tagged with the current position.
                        AudioStreamNative.zalsabex_dsp_truncate_dither_double(s_buf, d_buf, nsamples, _format.Channels, _format.BitsPerSample, (int)_dither, out clipped);
                        if (clipped > 0) {
                            Env.NotifySamplesClipped(PositionNs, clipped);
                        }
                    }
                }
            } else {
                // Widening, e.g. 16 to 24 bits, uses a plain repack with no dither.
                if (_backing.Format.BitsPerSample < _format.BitsPerSample) {
                    fixed (byte* s_buf = _buffer.ByteBuffer) {
                        fixed (byte* d_buf = buf.ByteBuffer) {
                            AudioStreamNative.zalsabex_dsp_repack(s_buf, d_buf, nsamples, _format.Channels, _backing.Format.BitsPerSample, _format.BitsPerSample);
                        }
                    }
                } else {
                    // Reached for narrowing, e.g. 32 to 16 bits, and also for equal depths whose
                    // formats still differ.
                    fixed (byte* s_buf = _buffer.ByteBuffer) {
                        fixed (byte* d_buf = buf.ByteBuffer) {
                            AudioStreamNative.zalsabex_dsp_truncate_dither(s_buf, d_buf, nsamples, _format.Channels, _backing.Format.BitsPerSample, _format.BitsPerSample, (int)_dither);
                        }
                    }
                }
            }
            return nsamples;
        }
        
        public override bool CanRead => _backing.CanRead;
        public override StreamFormat Format => _format;
        public override long? DurationSamples => _backing.DurationSamples;
        /// <summary>
        /// Follows the same branch order as ReadImp, so the label names the conversion actually
        /// performed.
        /// </summary>
        public override string Description {
            get {
                if (_format.Equals(_backing.Format)) {
                    return _backing.Description + " -> ConvertBitDepth(passthrough int" + _format.BitsPerSample + ")";                
                } else if (_backing.Format.IsFloat) {
                    return _backing.Description + " -> ConvertBitDepth(dither float64 to int" + _format.BitsPerSample + ")";
                } else if (_backing.Format.BitsPerSample < _format.BitsPerSample) {
                    return _backing.Description + " -> ConvertBitDepth(repack int" + _backing.Format.BitsPerSample + " to int" + _format.BitsPerSample + ")";
                } else {
                    return _backing.Description + " -> ConvertBitDepth(dither int" + _backing.Format.BitsPerSample + " to int" + _format.BitsPerSample + ")";
                }
            }
        }

    }
}
