using System;

namespace Eldelin.Audio
{
    /// <summary>
    /// This class is intended to allow comparison between SoundCardOutputParams instances.
    /// </summary>
    public class SoundCardOutputParams
    {
        /// <summary>
        /// BytesPerFrame assumes two channels: 16 bits gives 16/8*2 = 4 bytes, 24 bits gives 6.
        /// </summary>
        public readonly Int32 SampleRate;
        public readonly Int32 BitsPerSample;        
        public readonly Boolean Force1x;
        public readonly Boolean IsDts;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="srate">sample rate, in frames per second</param>
        /// <param name="bps">bits per sample carried over hardware</param>
        /// <param name="force1x">force 1x rate</param>
        /// <param name="isdts">if true, then hardware must be capable of handling DTS</param>
        public SoundCardOutputParams(Int32 srate, Int32 bps, Boolean force1x = false, Boolean isdts = false)
        {
            // Values are not checked, so a zero or negative rate or width is stored as given.
            SampleRate = srate;
            BitsPerSample = bps;            
            Force1x = force1x;
            IsDts = isdts;
        }

        /// <summary>
        /// how wide is a frame
        /// </summary>
        public Int32 BytesPerFrame { get { if (BitsPerSample == 1) return 1; else return BitsPerSample / 8 * 2; } }


        /// <summary>
        /// for debugging
        /// </summary>
        public override string ToString()
        {
            // The channel count is always printed as 2, e.g. 44100 Hz, 16 bits, DTS gives
            // "44100/16/2,dts".
            return String.Format("{0}/{1}/{2}{3}{4}", new object[] {
                SampleRate,
                BitsPerSample,
                2,
                (Force1x ? ",force1x" : ""),
                (IsDts ? ",dts" : "")
            });
        }

        /// <summary>
        /// for constructing a 'rate id' unique to the rates currently in-use
        /// </summary>
        public override Int32 GetHashCode()
        {
            // XOR of the four fields keeps equal params hashing equally, but distinct params can
            // collide, e.g. rates whose bits differ only where another field's bits cancel them.
            return SampleRate.GetHashCode() ^ BitsPerSample.GetHashCode() ^ Force1x.GetHashCode() ^ IsDts.GetHashCode();
        }

        /// <summary>
        /// for comparing two rates (checking if a rate change is needed)
        /// </summary>
        public override Boolean Equals(Object o)
        {
            var p = o as SoundCardOutputParams;
            if (p == null) return false;

            // Every field must match, so a change in rate, width, force1x or DTS counts as a rate
            // change.
            return  (p.SampleRate == SampleRate
                    && p.BitsPerSample == BitsPerSample                        
                    && p.Force1x == Force1x
                    && p.IsDts == IsDts);
        }
    }
}
