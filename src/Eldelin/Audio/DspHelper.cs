/*
 * Moves interleaved PCM between byte buffers of 8 to 32 bits per sample and int arrays whose
 * samples are normally left-justified, with the value in the top bits. It also applies gain, mixes
 * two inputs and requantizes with dither in fixed point. Frame and sample offsets come from the
 * bits per sample and the channel count fixed at construction. One pseudo-random state per
 * instance feeds every Dither call, so the gain, mix and truncation methods of one instance all
 * advance a single sequence. The pointer-based paths do no bounds checking, so callers must keep
 * offsets and counts inside their arrays.
 */
using System;

namespace Eldelin.Audio
{
    // DspHelper puts together concepts appropriate to processing or handing off audio
    // data that arrives in small bounded chunks, such as some DMA buffers.
    public class DspHelper
    {
        private int _bps;
        private int _nchannels;
        private int _bytespersample;
        private int _bytesperframe;

        public DspHelper(int bps, int nchannels)
        {
            _bps = bps;
            _nchannels = nchannels;
            // Integer division: 24 bits gives 3 bytes per sample, so a stereo 24-bit frame is 6
            // bytes.
            _bytespersample = _bps / 8;
            _bytesperframe = _bytespersample * _nchannels;
        }

        /// <summary>
        /// frame counts whole frames after the byte offset, and channels needs one slot per
        /// channel. 16- and 32-bit values keep their natural magnitude, 24-bit values come back
        /// left-justified, and 8-bit values are sign-extended without shifting.
        /// </summary>
        public void GetFrame(byte[] frames, int offset, int frame, int[] channels)
        {
            var off = _bytesperframe * frame + offset;
            // The stereo path reads through a pinned pointer, in machine byte order for 16 and 32
            // bits, so off plus one frame must fit inside frames.
            if (_nchannels == 2)
            {
                unsafe
                {
                    fixed (byte* frameptr = frames)
                    {
                        switch(_bytespersample)
                        {
                        case 1:
                        {
                            var p = frameptr + off;
                            channels[0] = (sbyte)(*p);
                            channels[1] = (sbyte)(*(p+1));
                            break;
                        }
                        case 2:
                        {
                            var p = (short*)(frameptr + off);
                            channels[0] = (short)(*p);
                            channels[1] = (short)(*(p+1));
                            break;
                        }
                        case 3:
                        {
                            var p = (byte*)(frameptr + off);
                            // Three little-endian bytes land in bits 8..31. For example, bytes 01
                            // 02 03 become 0x03020100, which puts the 24-bit sign bit at bit 31.
                            channels[0] = (int)(*p << 8 | *(p+1) << 16 | *(p+2) << 24);
                            channels[1] = (int)(*(p+3) << 8 | *(p+4) << 16 | *(p+5) << 24);
                            break;
                        }
                        case 4:
                        {
                            var p = (int*)(frameptr + off);
                            channels[0] = (int)(*p);
                            channels[1] = (int)(*(p+1));
                            break;
                        }
                        }
                    }
                }
            }
            else
            {
                for (var c = 0; c < _nchannels; ++c)
                {
                    int l = 0;
                    switch(_bytespersample)
                    {
                    case 1:
                        l = ((sbyte)frames[off++]);
                        break;

                    case 2:
                        // C# evaluates operands left to right, so the first byte read is the low
                        // byte.
                        l = ((short)(frames[off++] | (frames[off++] << 8)));
                        break;

                    case 3:
                        l |= (frames[off++] << 8);
                        l |= (frames[off++] << 16);
                        l |= (frames[off++] << 24);
                        break;

                    case 4:
                        l = frames[off++];
                        l |= (frames[off++] << 8);
                        l |= (frames[off++] << 16);
                        l |= (frames[off++] << 24);
                        break;
                    }
                    channels[c] = l;
                }
            }
        }

        /// <summary>
        /// Generator state, seeded per instance and advanced by every Dither call.
        /// </summary>
        private int __rpdf = 0x3fffffff;

        /// <summary>
        /// Each step shifts the state right by 3 and folds its low three bits back in at bit 28.
        /// This keeps a non-negative state below 2^31. Two steps are taken and their difference is
        /// returned, which always fits an int and may be negative or positive.
        /// </summary>
        public int Dither()
        {
            int temp = __rpdf >> 3;
            __rpdf = (((__rpdf & 7) << 28) ^ temp ^ (temp << 3));
            int t1 = __rpdf;
            temp = __rpdf >> 3;
            __rpdf = (((__rpdf & 7) << 28) ^ temp ^ (temp << 3));
            return t1 - __rpdf;
        }

        public int TruncateAndDither24(double r)
        {
            // Scaling by 2^30 maps ±1.0 to ±2^30. After the shift by 7 below, one 24-bit step is
            // 128 in this domain.
            r *= 0x40000000;
            // Dither >> 24 spans about ±128, so the noise is at most about one output step.
            int accum = (int)(r + (this.Dither() >> 24));
            int output;
            // Adding 64, half a step, makes the later shift round to nearest instead of down.
            accum += (1 << 6);
            // Saturates to the 24-bit limits. Example without dither: r = 0.5 gives 2^29 + 64,
            // which shifts to 0x400000 and returns 0x40000000.
            if (accum > 0x3fffffff)
            {
                output = 0x7fffff;
            }
            else if (accum < -0x40000000)
            {
                output = -0x800000;
            }
            else
            {
                output = (accum >> 7);
            }
            // Left-justified in the int, the layout that Repack32To24 and the 24-bit SetFrame path
            // write out.
            return output << 8;
        }

        public short TruncateAndDither16(double r)
        {
            r *= 0x40000000;
            // Same scheme at 16 bits: a step is 2^15 here, dither >> 16 spans about ±2^15 and 2^14
            // is the half step. The result stays right-justified and is not shifted back up.
            int accum = (int)(r + (this.Dither() >> 16));
            short output;
            accum += (1 << 14);
            if (accum > 0x3fffffff)
            {
                output = 0x7fff;
            }
            else if (accum < -0x40000000)
            {
                output = -0x8000;
            }
            else
            {
                output = (short)(accum >> 15);
            }
            return output;
        }

        /// <summary>
        /// Inverse of GetFrame. 24-bit writes take bits 8..31, 8-bit writes take the low byte, and
        /// the stereo path writes through an unchecked pointer in machine byte order for 16 and 32
        /// bits.
        /// </summary>
        public void SetFrame(byte[] frames, int offset, int frame, int[] channels)
        {
            var off = _bytesperframe * frame + offset;
            if (_nchannels == 2)
            {
                unsafe
                {
                    fixed (byte* frameptr = frames)
                    {
                        switch(_bytespersample)
                        {
                        case 1:
                        {
                            var p = (sbyte*)(frameptr + off);
                            *p = (sbyte)(channels[0]);
                            *(p+1) = (sbyte)(channels[1]);
                            break;
                        }
                        case 2:
                        {
                            var p = (short*)(frameptr + off);
                            *p = (short)(channels[0]);
                            *(p+1) = (short)(channels[1]);
                            break;
                        }
                        case 3:
                        {
                            *(frameptr+off) = (byte)((channels[0] >> 8) & 0xff);
                            var p = (byte*)(frameptr+off+1);
                            *(p) = (byte)((channels[0] >> 16) & 0xff);
                            *(p+1) = (byte)((channels[0] >> 24) & 0xff);
                            *(p+2) = (byte)((channels[1] >> 8) & 0xff);
                            *(p+3) = (byte)((channels[1] >> 16) & 0xff);
                            *(p+4) = (byte)((channels[1] >> 24) & 0xff);
                            break;
                        }
                        case 4:
                        {
                            var p = (int*)(frameptr + off);
                            *p = (int)(channels[0]);
                            *(p+1) = (int)(channels[1]);
                            break;
                        }
                        }
                    }
                }
            }
            else
            {
                for (var c = 0; c < _nchannels; ++c)
                {
                    int l = channels[c];
                    switch(_bytespersample)
                    {
                    case 1:
                        frames[off++] = (byte)(l & 0xff);
                        break;

                    case 2:
                        frames[off++] = (byte)(l & 0xff);
                        frames[off++] = (byte)((l >> 8) & 0xff);
                        break;

                    case 3:
                        frames[off++] = (byte)((l >> 8) & 0xff);
                        frames[off++] = (byte)((l >> 16) & 0xff);
                        frames[off++] = (byte)((l >> 24) & 0xff);
                        break;

                    case 4:
                        frames[off++] = (byte)((l) & 0xff);
                        frames[off++] = (byte)((l >> 8) & 0xff);
                        frames[off++] = (byte)((l >> 16) & 0xff);
                        frames[off++] = (byte)((l >> 24) & 0xff);
                        break;
                    }

                    channels[c] = l;
                }
            }
        }

        public void Repack24To32(byte[] buf, int offset, int frames, int[] output, bool msbShift)
        {
            Repack24To32(buf, offset, frames, output, 0, msbShift);
        }

        /// <summary>
        /// offset and outoffset count frames here, unlike the 16- and 32-bit repack methods, which
        /// take a byte offset into buf.
        /// </summary>
        public void Repack24To32(byte[] buf, int offset, int frames, int[] output, int outoffset, bool msbShift)
        {
            if (frames == 0) { return; }
            int count = frames * _nchannels;
            int bufoff = offset * _nchannels;
            int outputoff = outoffset * _nchannels;
            // All but the last sample are read as four bytes at a 3-byte stride. Shifting left by
            // 8 drops the fourth byte, which belongs to the next sample. On a little-endian
            // machine BitConverter places the sample in the low three bytes.
            for (int i=0; i<count - 1; ++i)
            {
                int val = BitConverter.ToInt32(buf, (bufoff + i) * 3) << 8;
                output[outputoff + i] = (msbShift ? val : val >> 8);
            }
            // The last sample is assembled from its own three bytes, so the read never goes past
            // the final sample.
            int val2 = ((buf[(bufoff + count - 1) * 3 + 2] << 24) | ((buf[(bufoff + count - 1) * 3 + 1] & 0xff) << 16) | ((buf[(bufoff + count - 1) * 3] & 0xff) << 8));
            // msbShift keeps the value left-justified. Otherwise the arithmetic shift gives a
            // sign-extended 24-bit number, e.g. bytes 00 00 80 give 0x80000000 or -8388608.
            output[outputoff + count - 1] = (msbShift ? val2 : val2 >> 8);
        }

        public void Repack16To32(byte[] buf, int offset, int frames, int[] output, bool msbShift)
        {
            Repack16To32(buf, offset, frames, output, 0, msbShift);
        }

        /// <summary>
        /// Raw copy of 32-bit samples. offset is a byte offset into buf, outoffset counts frames,
        /// and no bounds are checked.
        /// </summary>
        public void Repack32To32(byte[] buf, int offset, int frames, int[] output, int outoffset)
        {
            int count = frames * _nchannels;

            unsafe
            {
                fixed (int* outptr = output)
                {
                    fixed(byte* inptr = buf)
                    {
                        int * finalOutputPtr = outptr + outoffset * _nchannels;
                        int* inbuf = (int *)(inptr + offset);
                        for (int i=0; i<count; ++i)
                        {
                            finalOutputPtr[i] = inbuf[i];
                        }
                    }
                }
            }
        }
        
        public void Repack16To32(byte[] buf, int offset, int frames, int[] output, int outoffset, bool msbShift)
        {
            int count = frames * _nchannels;

            unsafe
            {
                fixed (int* outptr = output)
                {
                    fixed(byte* inptr = buf)
                    {
                        int * finalOutputPtr = outptr + outoffset * _nchannels;
                        short* inbuf = (short *)(inptr + offset);
                        for (int i=0; i<count; ++i)
                        {
                            // With msbShift a 16-bit value moves to bits 16..31, e.g. 0x1234
                            // becomes 0x12340000. Without it the sign-extended value is kept as
                            // is.
                            finalOutputPtr[i] = (msbShift ? inbuf[i] << 16 : inbuf[i]);
                        }
                    }
                }
            }
        }

        // output buf is tail of 3 byte per sample
        public unsafe void Repack32To24(int[] input, byte[] buf, int offset, int frames)
        {
            if (frames == 0) { return; }
            // The bounds check is in bytes: offset is a byte offset and each sample takes 3 bytes.
            if (offset + (frames * _nchannels * 3) > buf.Length)
            {
                throw new ArgumentException(String.Format("out of range. buflen={0}, offset={1} frames={2} nchannels={3} bytesperframe={4}", buf.Length, offset, frames, _nchannels, _nchannels * 3));
            }

            int count = frames * _nchannels;
            fixed (byte* outbuf = buf)
            {
                byte* outptr = outbuf + offset;
                for (int f = 0; f < count; ++f)
                {
                    int sample = input[f];
                    // Writes bits 8..31 of a left-justified sample as three little-endian bytes.
                    // Bits 0..7 are dropped, not rounded.
                    outptr[(f * 3) + 0] = (byte)((sample >> 8 ) & 0xff);
                    outptr[(f * 3) + 1] = (byte)((sample >> 16) & 0xff);
                    outptr[(f * 3) + 2] = (byte)((sample >> 24) & 0xff);
                }
            }
        }

        public unsafe void Repack32To32Low(int[] input, byte[] buf, int offset, int frames)
        {
            if (frames == 0) { return; }
            if (offset + (frames * _nchannels) * 4 > buf.Length) {
                throw new ArgumentException(String.Format("out of range. buflen={0}, offset={1} frames={2} nchannels={3} bytesperframe={4}", buf.Length, offset, frames, _nchannels, _nchannels * 2));
            }

            int count = frames * _nchannels;
 
            fixed (byte* outbuf = buf)
            {
                var outaddr = (int *)(outbuf + offset);
                for (int f = 0; f < count; ++f)
                {
                    // Right-justifies a left-justified sample. At 24 bits the shift is 8 and
                    // 0x12345600 becomes 0x123456; at 32 bits the value is unchanged.
                    outaddr[f] = (input[f] >> (32 - _bps));
                }
            }
        }

        public unsafe void Repack32To32(int[] input, byte[] buf, int offset, int frames)
        {
            if (frames == 0) { return; }
            if (offset + (frames * _nchannels) * 4 > buf.Length)
            {
                throw new ArgumentException(String.Format("out of range. buflen={0}, offset={1} frames={2} nchannels={3} bytesperframe={4}", buf.Length, offset, frames, _nchannels, _nchannels * 2));
            }

            int count = frames * _nchannels;
 
            fixed (byte* outbuf = buf)
            {
                var outaddr = (int *)(outbuf + offset);
                for (int f = 0; f < count; ++f)
                {
                    outaddr[f] = (input[f]);
                }
            }
        }

        // output buf is tail of 2 byte per sample
        public unsafe void Repack32To16(int[] input, byte[] buf, int offset, int frames)
        {
            if (frames == 0) { return; }
            if (offset + (frames * _nchannels) * 2 > buf.Length) {
                throw new ArgumentException(String.Format("out of range. buflen={0}, offset={1} frames={2} nchannels={3} bytesperframe={4}", buf.Length, offset, frames, _nchannels, _nchannels * 2));
            }

            int count = frames * _nchannels;

            fixed (byte* outbuf = buf)
            {
                var outaddr = (short *)(outbuf + offset);
                for (int f = 0; f < count; ++f)
                {
                    // Keeps the top 16 bits, with no rounding or dither.
                    outaddr[f] = (short)((input[f] >> 16) & 0xffff);
                }
            }
        }

        public void ApplyDigitalGain16(int[] input, int[] output, int frames, float gain)
        {
            int samples = frames * _nchannels;
            // Gain is clamped to 0..256. Below 1 the gain goes through DspUtil.GainToInt with a
            // total shift of 31; from 1 up it uses 23 fractional bits and a shift of 23.
            if (gain < 0.0f)
            {
                gain = 0.0f;
            }
            if (gain > 256.0f)
            {
                gain = 256.0f;
            }
            if (gain < 1.0f)
            {
                var g16 = DspUtil.GainToInt(gain);
                for (int f = 0; f < samples; ++f)
                {
                    int sample = input[f];
                    long lTmp1 = DspUtil.Int32x32To64(g16, sample);
                    // Dither scaled by 2^16 and then shifted by 31 adds at most about one 16-bit
                    // step (2^16) of noise.
                    lTmp1 += DspUtil.Int32x32To64(0x00010000, Dither());
                    lTmp1 = DspUtil.Int64ShraMod32(lTmp1, 15+16);
                    // Adding 32768, half of the 2^16 step, rounds to nearest before the low 16
                    // bits are masked off.
                    lTmp1 += 32768;
                    int output_sample;
                    if (lTmp1 > Int32.MaxValue)
                    {
                        output_sample = ((Int32.MaxValue >> 16) << 16);
                    }
                    else if (lTmp1 < Int32.MinValue)
                    {
                        output_sample = ((Int32.MinValue >> 16) << 16);
                    }
                    else
                    {
                        output_sample = (int)(((Int64)0xFFFF << 16) & lTmp1);
                    }
                    output[f] = output_sample;
                }
            }
            else
            {
                int g16;
                if (gain > 255.99998f) {
                    // 256 * 2^23 would be 2^31, so gains above 255.99998 use Int32.MaxValue
                    // instead.
                    g16 = Int32.MaxValue;
                } else {
                    g16 = (int)(gain * (1 << 23));
                }
                for (int f = 0; f < samples; ++f)
                {
                    int sample = input[f];
                    long lTmp1 = DspUtil.Int32x32To64(g16, sample);
                    lTmp1 += DspUtil.Int32x32To64(0x00000100, Dither());
                    // Example at gain 1.0: g16 = 2^23, so the product shifted by 23 returns the
                    // sample. The dither times 256, shifted by 23, adds up to about ±2^16, one
                    // 16-bit step.
                    lTmp1 = DspUtil.Int64ShraMod32(lTmp1, 15 + 8);
                    lTmp1 += 32768;
                    int output_sample;
                    // Saturates to the extremes with zero low 16 bits: 0x7FFF0000 and 0x80000000.
                    if (lTmp1 > Int32.MaxValue)
                    {
                        output_sample = ((Int32.MaxValue >> 16) << 16);
                    }
                    else if (lTmp1 < Int32.MinValue)
                    {
                        output_sample = ((Int32.MinValue >> 16) << 16);
                    }
                    else
                    {
                        // The mask is a positive 64-bit constant, so it also clears the upper 32
                        // bits. The cast back to int restores the sign held in bit 31.
                        output_sample = (int)(((Int64)0xFFFF << 16) & lTmp1);
                    }
                    output[f] = output_sample;
                }
            }
        }

        /// <summary>
        /// Inputs must be left-justified, and gains use 23 fractional bits, as Crossfade.Compute
        /// produces. Frame offsets into all three sample arrays are multiplied by the channel
        /// count.
        /// </summary>
        public void Mix24(int[] inputa, int frameoffa, int[] inputb, int frameoffb, int[] output, int outputoff, int frames, int[] gaina, int[] gainb)
        {
            int samples = frames * _nchannels;
            int aoff = frameoffa * _nchannels;
            int boff = frameoffb * _nchannels;
            int outoff = outputoff * _nchannels;
            for (int f=0; f<samples; ++f)
            {
                // One gain per frame, applied to all of its channels. Gain arrays must hold one
                // entry per frame.
                var gA = gaina[f/_nchannels];
                // Gain arrays are indexed from 0 whatever frameoffa and frameoffb are.
                var gB = gainb[f/_nchannels];
                var sampleA = inputa[aoff + f];
                var sampleB = inputb[boff + f];
                long lTmp1 = DspUtil.Int32x32To64(gA, sampleA);
                lTmp1 += DspUtil.Int32x32To64(gB, sampleB);
                // Unscaled dither of up to about ±2^31 equals one 24-bit output step, since that
                // step is 256 after the shift by 23, or 2^31 before it.
                lTmp1 += Dither();
                // 0x40000000 is half of that 2^31 step, so clearing the low 8 bits after the shift
                // rounds to nearest.
                lTmp1 += 0x40000000;
                lTmp1 = DspUtil.Int64ShraMod32(lTmp1, 23);
                int output_sample;
                if (lTmp1 > Int32.MaxValue)
                {
                    output_sample = ((Int32.MaxValue >> 8) << 8);
                }
                else if (lTmp1 < (Int64)Int32.MinValue)
                {
                    output_sample = ((Int32.MinValue >> 8) << 8);
                }
                else
                {
                    // Keeps bits 8..31 for a left-justified 24-bit result. The saturated values
                    // above are 0x7FFFFF00 and 0x80000000.
                    output_sample = (int)(((Int64)0xFFFFFF << 8) & lTmp1);
                }
                output[outoff + f] = output_sample;
            }
        }

        public void ApplyDigitalGain32(int[] input, int[] output, int frames, double gain)
        {
            int count = frames * _nchannels;

            for (int f = 0; f < count; ++f)
            {
                // A plain double multiply clamped to the int range. The cast truncates toward zero
                // and no dither is added.
                var result = (double)input[f] * gain;
                if (result > 2147483647.0)
                {
                    result = 2147483647.0;
                }
                else if (result < -2147483648.0)
                {
                    result = -2147483648.0;
                }
                output[f] = (int)result;
            }
        }

        public void ApplyDigitalGain24(int[] input, int[] output, int frames, float gain)
        {
            int samples = frames * _nchannels;

            if (gain < 0.0f)
            {
                gain = 0.0f;
            }
            if (gain > 256.0f)
            {
                gain = 256.0f;
            }
            // Same structure as ApplyDigitalGain16 but rounding at 24 bits: the half step is 128
            // after the shift by 31, and the low 8 bits are cleared.
            if (gain < 1.0f)
            {
                var G24 = DspUtil.GainToInt(gain);

                for (int f = 0; f < samples; ++f)
                {
                    int sample = input[f];
                    long lTmp1 = DspUtil.Int32x32To64(G24, sample);
                    lTmp1 += DspUtil.Int32x32To64(0x00000100, Dither());
                    lTmp1 = DspUtil.Int64ShraMod32(lTmp1, 23 + 8);
                    lTmp1 += 128;
                    int outputSample;
                    if (lTmp1 > Int32.MaxValue)
                    {
                        outputSample = (Int32.MaxValue & ~0xFF);
                    }
                    else if (lTmp1 < Int32.MinValue)
                    {
                        outputSample = (Int32.MinValue & ~0xFF);
                    }
                    else
                    {
                        outputSample = (int)(~0xFF & lTmp1);
                    }
                    output[f] = outputSample;
                }
            }
            else
            {
                int g24;
                if (gain > 255.99998f)
                {
                    g24 = Int32.MaxValue;
                } else {
                    g24 = (int)(gain * (1 << 23));
                }

                for (int f = 0; f < samples; ++f)
                {
                    int sample = input[f];
                    long lTmp1 = DspUtil.Int32x32To64(g24, sample);
                    // This path matches Mix24 with a single input: unscaled dither, then
                    // 0x40000000 as the half step before the shift by 23.
                    lTmp1 += Dither();
                    lTmp1 += 0x40000000;
                    lTmp1 = DspUtil.Int64ShraMod32(lTmp1, 23);
                    int outputSample;
                    if (lTmp1 > Int32.MaxValue)
                    {
                        outputSample = (Int32.MaxValue & ~0xFF);
                    }
                    else if (lTmp1 < Int32.MinValue)
                    {
                        outputSample = (Int32.MinValue & ~0xFF);
                    }
                    else
                    {
                        outputSample = (int)(~0xFF & lTmp1);
                    }
                    output[f] = outputSample;
                }
            }
        }

        public void EnsureDspBuf(ref double[] buf, int frames)
        {
            // Grows only when too small. A new array starts zeroed and drops the old contents,
            // while a larger existing array is kept as is. The ref parameter hands the new array
            // back to the caller's field.
            if (buf == null || buf.Length < frames * _nchannels)
            {
                buf = new double[frames * _nchannels];
            }
        }

        public void EnsureDspBuf(ref float[] buf, int frames)
        {
            if (buf == null || buf.Length < frames * _nchannels)
            {
                buf = new float[frames * _nchannels];
            }
        }

        public void EnsureDspBuf(ref int[] buf, int frames)
        {
            if (buf == null || buf.Length < frames * _nchannels)
            {
                buf = new int[frames * _nchannels];
            }
        }

        /// <summary>
        /// offset is in bytes. 16 and 24 bits keep the top bits of each left-justified sample,
        /// while 32 bits copies the whole value. Any other size throws ArgumentException.
        /// </summary>
        public void RepackFrom32(int[] input, byte[] buffer, int offset, int frames)
        {
            switch(_bps)
            {
            case 16:
                Repack32To16(input, buffer, offset, frames);
                break;
            case 24:
                Repack32To24(input, buffer, offset, frames);
                break;
            case 32:
                Repack32To32(input, buffer, offset, frames);
                break;
            default:
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// offset counts bytes for every format; for 24-bit it is turned into the frame offset that
        /// Repack24To32 takes.
        /// </summary>
        public void UnpackTo32(byte[] buffer, int offset, int frames, int[] output, int outoffset, bool msbShift = true)
        {
            switch(_bps)
            {
            case 16:
                Repack16To32(buffer, offset, frames, output, outoffset, msbShift);
                break;
            case 24:
                // A byte offset that is not a whole number of frames is truncated to the frame
                // below.
                Repack24To32(buffer, offset / _bytesperframe, frames, output, outoffset, msbShift);
                break;
            case 32:
                // msbShift has no effect on 32-bit data, which is copied unchanged.
                Repack32To32(buffer, offset, frames, output, outoffset);
                break;
            default:
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Same dispatch as the overload above with outoffset fixed at 0. offset is still a byte
        /// offset.
        /// </summary>
        public void UnpackTo32(byte[] buffer, int offset, int frames, int[] output, bool msbShift = true)
        {
            switch(_bps)
            {
            case 16:
                Repack16To32(buffer, offset, frames, output, 0, msbShift);
                break;
            case 24:
                Repack24To32(buffer, offset / _bytesperframe, frames, output, 0, msbShift);
                break;
            case 32:
                Repack32To32(buffer, offset, frames, output, 0);
                break;
            default:
                throw new ArgumentException();
            }
        }

        public void GenerateSilence(int[] output, int frames)
        {
            // Zeroes frames * channel count entries from the start of output.
            for (int i=0; i< frames * _nchannels; ++i)
            {
                output[i] = 0;
            }
        }
    }
}
