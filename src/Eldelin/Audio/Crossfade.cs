/*
 * Builds per-frame gain arrays for blending an outgoing stream A with an incoming stream B over a
 * fixed crossfade length. The constructor sets aside the first 30% of that length as a prelude in
 * which only A fades out, and B fades in over the frames that remain. Compute is called once per
 * buffer with that buffer's position in the fade. It reads precomputed curve tables and leaves
 * fixed-point gains with 23 fractional bits in the two buffers the properties expose.
 */
using System;

namespace Eldelin.Audio
{
    // Crossfade computes a fade-in and fade-out gain over an overlap period
    // with an optional 'prelude' time that is a pure fade out.
    public class Crossfade
    {
        public Crossfade(long crossfadeframes)
        {
            _crossfadeframes = (int)crossfadeframes;

            // Example: 1000 crossfade frames give a 300-frame prelude, which leaves 700 frames for
            // the fade-in.
            _preludelen = (int)(_FadeInOffset() * _crossfadeframes);
        }

        public static double _FadeIn(double howmuch)
        {
            return Math.Sqrt(Math.Sin(howmuch * Math.PI / 2.0));
        }

        /// <summary>
        /// Falls from 1 at 0 to 0 at 1 and reaches 0.25 at the midpoint, since
        /// ((cos(pi/2)/2)+0.5)^2 = 0.5^2.
        /// </summary>
        public static double _FadeOut(double howmuch)
        {
            var r = (Math.Cos(howmuch * Math.PI) / 2) + 0.5;
            return r * r;
        }

        public double _FadeInOffset()
        {
            return 0.3;
        }

        public int PreludeLength { get { return _preludelen; } }
        public int[] FadeOutGainBuffer { get { return _gainabuf; } }
        public int[] FadeInGainBuffer { get { return _gainbbuf; } }

        const int LOOKUPRES = 4096;
        /// <summary>
        /// Index i holds the curve at i/4096, so callers must scale a 0..1 position into 0..4095.
        /// </summary>
        static Crossfade()
        {
            __fadeinlookup = new float[LOOKUPRES];
            __fadeoutlookup = new float[LOOKUPRES];
            for (int i = 0; i < LOOKUPRES; ++i)
            {
                // The fade functions take on the range of 0-1
                __fadeinlookup[i] = (float)(_FadeIn(i * (1.0/LOOKUPRES)));
                __fadeoutlookup[i] = (float)(_FadeOut(i * (1.0/LOOKUPRES)));
            }
        }

        public unsafe void Compute(int frames, int frameposinfade, int fadeframesinbuf, float again, float bgain)
        {
            // The buffers only grow. A smaller frames value reuses the larger array, and entries
            // past fadeframesinbuf keep whatever an earlier call left there.
            if (_gainabuf == null || frames > _gainabuf.Length)
            {
                _gainabuf = new int[frames];
            }
            if (_gainbbuf == null || frames > _gainbbuf.Length)
            {
                _gainbbuf = new int[frames];
            }

            // Apply fades - and this thing gets smart about additionally getting rid of the
            // prelude length, ensuring we only apply a fade out once the prelude is done.
            int fadelen = _crossfadeframes - _preludelen;
            int fadepos = frameposinfade - _preludelen;

            // Capping below 256 keeps gain * 2^23 under 2^31, so the scaled value fits an int; 256
            // * 2^23 would be exactly 2^31. The 23 fractional bits match the shift by 23 in Mix24.
            if (again > 255.99998f)
            {
                again = 255.99998f;
            }
            if (bgain > 255.99998f)
            {
                bgain = 255.99998f;
            }
            again *= (1 << 23);
            bgain *= (1 << 23);

            fixed (int* gainaptr = _gainabuf)
            fixed (int* gainbptr = _gainbbuf)
            {
                if (frameposinfade > _preludelen)
                {
                    // we are past the prelude portion of the fade. fade
                    // out and fade in with a bit more nicety.
                    for (int f = 0; f < fadeframesinbuf; ++f)
                    {
                        // Callers must keep frameposinfade + f below the crossfade length, or the
                        // index passes 4095. Example: with 1000 frames, position 500 gives index
                        // 500*4096/1000 = 2048.
                        int lutsamplefadeout = (int)(((frameposinfade + f) * (long)LOOKUPRES) / _crossfadeframes);
                        gainaptr[f] = (int)(__fadeoutlookup[lutsamplefadeout] * again);

                        // The fade-in runs from the end of the prelude over the shorter length. At
                        // position 500 with a 300-frame prelude, the index is 200*4096/700 = 1170.
                        int lutsamplefadein = (int)(((fadepos+f) * (long)LOOKUPRES) / fadelen);
                        gainbptr[f] = (int)(__fadeinlookup[lutsamplefadein] * bgain);
                    }
                }
                else if (frameposinfade + fadeframesinbuf < _preludelen)
                {
                    for (int f = 0; f < fadeframesinbuf; ++f)
                    {
                        int lutsamplefadeout = (int)(((frameposinfade + f) * (long)LOOKUPRES) / _crossfadeframes);
                        gainaptr[f] = (int)(__fadeoutlookup[lutsamplefadeout] * again);
                        gainbptr[f] = 0;
                    }
                }
                else
                {
                    // straddling the prelude. fade for this frame becomes a reasonable fade in.
                    for (int f = 0; f < fadeframesinbuf; ++f)
                    {
                        int lutsamplefadeout = (int)(((frameposinfade + f) * (long)LOOKUPRES) / _crossfadeframes);
                        gainaptr[f] = (int)(__fadeoutlookup[lutsamplefadeout] * again);
                        
                        // Frames at or before the prelude boundary keep B at zero, because fadepos
                        // + f would be zero or negative there.
                        if ((f + frameposinfade) > _preludelen)
                        {
                            int lutsamplefadein = (int)(((fadepos+f) * (long)LOOKUPRES) / fadelen);
                            gainbptr[f] = (int)(__fadeinlookup[lutsamplefadein] * bgain);
                        }
                        else
                        {
                            gainbptr[f] = 0;                        
                        }
                    }
                }
            }
        }

        private int[] _gainabuf;
        private int[] _gainbbuf;
        private int _crossfadeframes;
        private int _preludelen;

        private static float[] __fadeinlookup;
        private static float[] __fadeoutlookup;
    }
}
