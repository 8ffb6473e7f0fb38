/*
 * Runs a floating-point copy of a stream through a cascade of second-order IIR sections held in
 * native state, filtering each block in place as it is read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio
{
    public class IIRStream : AudioStream
    {
        readonly AudioStream _backing;
        readonly nint _imp;

        /// <summary>
        /// Specs passed here are added before the first read, and AddFilter can add more sections
        /// afterwards.
        /// </summary>
        public IIRStream(AudioEnv env, AudioStream backing, IList<IIRFilterSpec>? specs = null) : base(env)
        {
            _backing = AudioStreamUtil.ToFloatStream(backing);
            _imp = AudioStreamNative.zalsabex_iir_create(_backing.Format.Channels);

            if (specs != null) {
                foreach (var x in specs) {
                    AddFilter(x);
                }
            }
            AddSourceAudioStream(backing);
            SetPositionNs(backing.PositionNs);
        }

        /// <summary>
        /// Adds every second-order section of spec to the native state; a null Channel is passed as
        /// -1.
        /// </summary>
        public void AddFilter(IIRFilterSpec spec)
        {
            foreach (var x in spec.SecondOrderSections) {
                AudioStreamNative.zalsabex_iir_add_filter(_imp, spec.Channel ?? -1, x.A1, x.A2, x.B0, x.B1, x.B2);
            }
        }

        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            nsamples = _backing.Read(buf, nsamples);
            if (nsamples == 0) {
                return nsamples;
            }

            // Source and destination are the same array, so the samples just read are filtered in
            // place; nothing is processed when the read returns 0.
            unsafe {
                fixed (double* src = buf.FloatBuffer) {
                    AudioStreamNative.zalsabex_iir_process(_imp, src, src, nsamples);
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
            get { return _backing.Description + " -> IIR "; }
        }

        /// <summary>
        /// Frees the native filter state created in the constructor.
        /// </summary>
        public override void DisposeImp()
        {
            AudioStreamNative.zalsabex_iir_destroy(_imp);
        }
    }
}
