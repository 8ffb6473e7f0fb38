/*
 * Applies native bs2b crossfeed to a stereo stream. The source is converted to 64-bit float, and
 * each block read from it is processed in place by a native handle. That handle is set up with the
 * source sample rate and a packed level, and it is released in DisposeImp.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio {
    public class BS2BStream : AudioStream
    {
        readonly AudioStream _backing;
        readonly IntPtr _imp;
        readonly StreamFormat _format;
        public BS2BStream(AudioEnv env, AudioStream backing, uint level) : base(env)
        {
            if (backing.Format.Channels != 2) {
                throw new ArgumentException("bs2b only works on 2ch streams");
            }
            // The crossfeed works on doubles, so non-float sources are wrapped; validation inside
            // ToFloatStream can throw here.
            _backing = backing.ToFloatStream();
            _format = _backing.Format.CloneForProcessing();
            _imp = AudioStreamNative.bs2b_open();
            AudioStreamNative.bs2b_set_srate(_imp, backing.Format.SampleRate);
            AudioStreamNative.bs2b_set_level(_imp, level);
            AddSourceAudioStream(backing, dispose:true);
            SetPositionNs(backing.PositionNs);
        }

        /// <summary>
        /// Reads straight into the caller's buffer and crossfeeds it in place. An empty read
        /// returns 0 without calling into the native handle.
        /// </summary>
        protected override unsafe int ReadImp(AudioBuffer buf, int nsamples)
        {
            nsamples = _backing.Read(buf, nsamples);
            if (nsamples == 0) {
                return nsamples;
            }
            
            fixed(double* p = buf.FloatBuffer) {
                AudioStreamNative.bs2b_cross_feed_d(_imp, p, nsamples);
            }

            return nsamples;
        }
        
        public override bool CanRead => _backing.CanRead;
        public override StreamFormat Format => _format;
        public override long? DurationSamples => _backing.DurationSamples;
        public override string Description => _backing.Description + " -> BS2B ";

        public override void DisposeImp()
        {
            AudioStreamNative.bs2b_close(_imp);
        }
    }
}
