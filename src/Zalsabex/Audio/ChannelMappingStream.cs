/*
 * Produces a stream whose channels are picked from the source's channels by index: mapping[i]
 * names the source channel for output i, or null for none. Each read fills a private buffer from
 * the source. A native routine then copies channels into the caller's buffer, working on doubles
 * for float sources and on packed samples of the source bit depth otherwise.
 */
using System;
using System.Linq;
using System.Runtime;

namespace Zalsabex.Audio {
    public class ChannelMappingStream : AudioStream
    {
                
        AudioStream _backing;
        int[] _mapping;
        StreamFormat _format;
        
        AudioBuffer _buffer;
        
        public ChannelMappingStream(AudioEnv env, AudioStream backing, int?[] mapping, StreamChannelLayout? layout = null) : base(env)
        {
            foreach (var c in mapping) {
                // Rejects indices past the source channel count; e.g. {1, 0} on stereo swaps the
                // two sides.
                if (c != null && c >= backing.Format.Channels) {
                    throw new ArgumentException(string.Format("Invalid channel mapping (src channel spec {0} exceeds source channel count {1})", c, backing.Format.Channels));
                }
            }
            
            _buffer = new AudioBuffer(backing.Env);
            _backing = backing;

            // Unmapped outputs reach the native routine as -1.
            _mapping = mapping.Select(x=>x ?? -1).ToArray();
            _format = _backing.Format.Clone();
            // The output may have more or fewer channels than the source. Its layout comes from
            // the argument or is guessed from the new count.
            _format.Channels = _mapping.Length;
            _format.ChannelLayout = layout ?? StreamChannelLayoutUtils.GuessChannelLayout(_mapping.Length);
            
            AddSourceAudioStream(backing, dispose:true);
            SetPositionNs(backing.PositionNs);
        }

        protected override unsafe int ReadImp(AudioBuffer buf, int nsamples)
        {
            nsamples = _backing.Read(_buffer, nsamples);

            if (nsamples == 0) {
                return 0;
            }
            
            buf.Init(_format, nsamples, _buffer);

            if (_backing.Format.IsFloat) {
                fixed(double* s_buf = _buffer.FloatBuffer) {
                    fixed(double* d_buf = buf.FloatBuffer) {
                        AudioStreamNative.zalsabex_dsp_chmap_double(s_buf, d_buf, nsamples, _backing.Format.Channels, _format.Channels, _mapping);
                    }
                }
            } else {
                fixed(byte* s_buf = _buffer.ByteBuffer) {
                    fixed(byte* d_buf = buf.ByteBuffer) {
                        AudioStreamNative.zalsabex_dsp_chmap(s_buf, d_buf, nsamples, _backing.Format.BitsPerSample, _backing.Format.Channels, _format.Channels, _mapping);
                    }
                }
            }
            return nsamples;
        }
        
        public override bool CanRead => _backing.CanRead;
        public override StreamFormat Format => _format;
        public override long? DurationSamples => _backing.DurationSamples;
        /// <summary>
        /// Lists each output index with its source index, with -1 for unmapped outputs.
        /// </summary>
        public override string Description => _backing.Description + " -> ChannelMap(" + String.Join(", ", _mapping.Select((x,i)=>i.ToString() + " -> " + x.ToString())) + ")";
    }
}
